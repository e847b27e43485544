/*
 * Simulates springy tail and ear bones. Start collects every transform under each named root, the
 * root included, and records its rest local rotation and a tip point. Each LateUpdate, with
 * execution order 1000, integrates each tip in world space with Verlet steps, keeps it at bone
 * length, and turns the bone toward it. Nodes are stored parent before child, so a child's rest
 * rotation is built from its parent's rotation already updated this frame.
 */
using System.Collections.Generic;
using System.Linq;
using RosuneModel;
using UnityEngine;

namespace RosuneMotion {
    // ターゲット階層を自動で拾い、オフセット(子が無ければ『親→先端』方向)を取って二次振動を再現する。
    [DefaultExecutionOrder(1000)]
    public class SecondaryMotion : MonoBehaviour {
        /// <summary>
        /// Per-root tuning. Drag is the share of tip velocity removed each frame, stiffness scales
        /// the pull toward the rest direction, and gravity scales a downward pull.
        /// </summary>
        private class Target {
            public string root;     // モデル内を再帰検索する名前
            public float stiffness;
            public float drag;
            public float gravity;
            public Target(string r, float s, float d, float g) {
                root = r;
                stiffness = s;
                drag = d;
                gravity = g;
            }
        }
        /// <summary>
        /// Gravity is 0 for every target, so nothing droops. The tail has the lower stiffness and
        /// drag of the two settings.
        /// </summary>
        private static readonly Target[] targets = {
            new Target("tailroot", 6f, 0.25f, 0f),
            new Target("EarRoot.L", 10f, 0.4f, 0f),
            new Target("EarRoot.R", 10f, 0.4f, 0f),
        };

        private class Node {
            public Transform t;
            /// <summary>
            /// restLocalRot is the pose the spring returns to. localChildPos and boneAxis are in
            /// the bone's own space, and the two tail positions are in world space for the Verlet
            /// step.
            /// </summary>
            public Quaternion restLocalRot;
            public Vector3 localChildPos;
            public Vector3 boneAxis;      // ボーン軸（ローカル空間・正規化済み）
            public Vector3 currentTail;
            public Vector3 prevTail;
            public Target cfg;
        }
        private readonly List<Node> nodes = new List<Node>();

        private void Start() {
            foreach(var tg in targets) {
                // A missing root is skipped silently, so a model lacking the ears still animates
                // its tail.
                Transform root = FindDeep(transform, tg.root);
                if(root == null) {
                    continue;
                }

                foreach(Transform t in root.GetComponentsInChildren<Transform>()) {
                    // A parent is required because the rest rotation is later built from the
                    // parent's world rotation.
                    if(t.parent == null) {
                        continue;
                    }

                    // ボーンの向きは最初の子ボーンの位置で決める
                    Vector3 childLocal;
                    // Only the first child sets the bone direction, given in t's local space.
                    if(t.childCount > 0) childLocal = t.GetChild(0).localPosition;
                    else {
                        // 子がないノードは親→自分の方向に同じ長さだけ延ばした点で代用する
                        Vector3 d = t.position - t.parent.position;
                        if(d.sqrMagnitude < 1e-10f) {
                            continue;
                        }
                        // For a leaf 0.1 units above its parent, the tip is placed 0.1 units
                        // further along the same world direction, then converted into t's local
                        // space.
                        childLocal = t.InverseTransformPoint(t.position + d);
                    }
                    if(childLocal.sqrMagnitude < 1e-12f) {
                        continue; // ゼロ長 → 向きが定義できない
                    }
                    var n = new Node {
                        t = t,
                        restLocalRot = t.localRotation,
                        localChildPos = childLocal,
                        boneAxis = childLocal.normalized,
                        cfg = tg
                    };
                    // The tip starts at rest with zero velocity, since the current and previous
                    // positions are equal.
                    n.currentTail = n.prevTail = t.TransformPoint(childLocal);
                    nodes.Add(n);
                }
            }
        }

        private void LateUpdate() {
            // Capping dt at 0.033 s keeps a long frame from taking an oversized spring step. A
            // zero dt, as when paused, skips the update.
            float dt = Mathf.Min(Time.deltaTime, 0.033f);
            if(dt <= 0f) return;

            foreach(var n in nodes) {
                Transform t = n.t;
                // Rebuilt every frame so the rest pose follows the body's and the parent bones'
                // current rotation.
                Quaternion restRot = t.parent.rotation * n.restLocalRot;

                // ワールド空間で積分するためスケール込みの長さを使う
                // 子先端までの距離
                Vector3 tipAlign = t.TransformPoint(n.localChildPos);
                // The length is taken in world units, scale included, and measured fresh so scale
                // changes are picked up.
                float len = (tipAlign - t.position).magnitude;
                if(len < 1e-6f) {
                    continue;
                }

                // 移動・回転に追従できずチェーンが伸びきったら姿勢に戻す
                if((n.currentTail - t.position).sqrMagnitude > 4f) {
                    Vector3 reset = t.position + restRot * n.boneAxis * len;
                    n.currentTail = n.prevTail = reset;
                }

                // Verlet積分：慣性(dragで減衰) + rest方向への復元 + 重力
                Vector3 next = n.currentTail
                    + (n.currentTail - n.prevTail) * (1f - n.cfg.drag)
                    + restRot * n.boneAxis * (len * n.cfg.stiffness * dt)
                    + Vector3.down * (len * n.cfg.gravity * dt);

                // 長さ拘束前の方向
                Vector3 pendDir = next - t.position;
                // The step above adds the last displacement times (1 − drag), a pull along the
                // rest axis of len·stiffness·dt, and len·gravity·dt downward. For the tail with
                // len 0.1 and dt 0.016, the pull is 0.0096 units per frame. A tip landing on the
                // bone origin has no direction, so it is skipped.
                if(pendDir.sqrMagnitude < 1e-12f) {
                    continue;
                }

                // ボーン長を保つよう先端を拘束する
                next = t.position + pendDir.normalized * len;

                // 履歴を更新する
                n.prevTail = n.currentTail;
                // Because the stored tip is the length-constrained point, the next frame's
                // velocity is the constrained displacement. The bone is then given restRot plus
                // the smallest rotation taking its rest axis onto the tip direction.
                n.currentTail = next;

                // rest回転からボーン軸を先端方向へ向ける
                t.rotation = Quaternion.FromToRotation(restRot * n.boneAxis, next - t.position) * restRot;


            }
        }

        /// <summary>
        /// Checks the given transform itself and its active descendants, and returns the first name
        /// match in hierarchy order.
        /// </summary>
        private static Transform FindDeep(Transform parent, string name) {
            foreach(var c in parent.GetComponentsInChildren<Transform>()) {
                if(c.name == name) {
                    return c;
                }
            }
            return null;
        }
    }
}
