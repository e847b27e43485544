/*
 * Drives a mouth-open blend shape from the owning player's voice state, read by reflection. Start
 * picks the shape. LateUpdate then finds the controller (retrying every second), checks death
 * every 0.5 s, reads IsSpeaking and Amplitude, and eases the weight toward a target. The reflected
 * members are static, so every instance shares them once resolved.
 */
using UnityEngine;
using System.Reflection;

namespace RosuneMotion {
    public class MouthMotion : MonoBehaviour {
        private int index = -1;
        private const float maxWeight = 100f; // シェイプキーの最大値
        private const float sensitivity = 25f; // 振幅の感度

        private const float minOpen = 0.4f;
        private const float smooth = 18f; // 開口速度[1/sec]（大きいと速く動く）

        private SkinnedMeshRenderer smr;
        private float weight;
        private Component controller;
        private float nextFind;
        private float nextDeadCheck;
        private bool dead;

        /// <summary>
        /// The names are tried in this order within each renderer, so an earlier renderer with any
        /// of them beats a later one with a higher-priority name.
        /// </summary>
        private static readonly string[] mouthNames = {
            "vrc.v_aa", "あ", "MouthOpen", "Mouth Open", "aa"
        };

        private void Start() {
            foreach(var s in GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                if(s.sharedMesh == null) {
                    continue;
                }

                foreach(string n in mouthNames) {
                    int i = s.sharedMesh.GetBlendShapeIndex(n);
                    if(i >= 0) {
                        smr = s;
                        index = i;
                        // Returning here skips the warning below.
                        return;
                    }
                }
            }

            Debug.LogWarning("[MouthMotion] 口のシェイプキーが見つかりません");
        }

        /// <summary>
        /// These are filled lazily. The property infos come from the type of the first voice object
        /// seen.
        /// </summary>
        private static FieldInfo voiceField;
        private static PropertyInfo speakingProp;
        private static PropertyInfo ampProp;

        private void LateUpdate() {
            if(smr == null || index < 0) return;

            // IsDead can overwrite this through ref. A null there sends the next frame back into
            // this one-second search.
            if(controller == null) {
                // 見つかるまで1秒おきに探す
                if(Time.time < nextFind) return;
                nextFind = Time.time + 1f;
                controller = DeathUtil.FindController(this.gameObject);
                if(controller == null) {
                    return;
                }
            }

            // ★死体判定（共通ヘルパーに一元化）
            if(Time.time >= nextDeadCheck) {
                nextDeadCheck = Time.time + 0.5f;
                dead = DeathUtil.IsDead(this.gameObject, ref controller);
            }

            // PlayerControllerB.voicePlayerState.Amplitude / IsSpeaking
            if(voiceField == null) voiceField = DeathUtil.GetFieldDeep(DeathUtil.PlayerType, "voicePlayerState");
            float target = 0f;
            bool speaking = false;
            float amp = 0f;
            object voice = voiceField != null ? voiceField.GetValue(controller) : null;
            if(voice != null) {
                if(speakingProp == null) {
                    speakingProp = voice.GetType().GetProperty("IsSpeaking");
                    ampProp = voice.GetType().GetProperty("Amplitude");
                }
                speaking = speakingProp != null && (bool)speakingProp.GetValue(voice, null);
                amp = ampProp != null ? (float)ampProp.GetValue(voice, null) : 0f;
                // The square root lifts quiet speech. For example, amp 0.01 gives sqrt(0.25) =
                // 0.5, amp 0.001 gives 0.158 which is raised to 0.4, and amp 0.1 gives sqrt(2.5),
                // clamped to 1. When not speaking, the target stays 0.
                if(speaking) target = Mathf.Max(minOpen, Mathf.Clamp01(Mathf.Sqrt(amp * sensitivity)));
            }
            // A dead model's mouth closes even if the voice state still reports speaking.
            if(dead) target = 0f;

            // フレームレート非依存の平滑化
            weight = Mathf.Lerp(weight, target * maxWeight, 1f - Mathf.Exp(-smooth * Time.deltaTime));
            smr.SetBlendShapeWeight(index, weight);
        }
    }
}
