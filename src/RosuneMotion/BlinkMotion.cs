/*
 * Animates a "blink" blend shape at random intervals of 2 to 5 seconds. Each blink follows a
 * close, hold and open envelope. While DeathUtil reports the model dead, the eyes are held shut
 * instead. The death check is throttled to twice a second, and the resolved controller is cached
 * through the ref parameter between checks.
 */
using UnityEngine;

namespace RosuneMotion {
    public class BlinkMotion : MonoBehaviour {
        /// <summary>
        /// Stays -1 when Start finds no renderer with the shape, and smr stays null with it.
        /// </summary>
        private int index = -1;
        private const string blinkName = "blink";
        private const float minInterval = 2f;
        private const float maxInterval = 5f;
        private const float closeTime = 0.06f;
        private const float holdTime = 0.07f;
        private const float openTime = 0.14f;
        private const float maxWeight = 100f;

        private SkinnedMeshRenderer smr;
        private float nextBlink;
        private float timer;
        private bool blinking;
        private Component controller;
        private float nextCheck;
        private bool dead;

        private void Start() {
            // Inactive children are searched too, and the first renderer in hierarchy order whose
            // mesh has the shape wins.
            foreach(var s in GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                if(s.sharedMesh == null) {
                    continue;
                }

                int i = s.sharedMesh.GetBlendShapeIndex(blinkName);
                if(i >= 0) {
                    smr = s;
                    index = i;
                    break;
                }
            }
            if(smr == null) Debug.LogWarning("[BlinkMotion] blink のシェイプキーが見つかりません");
            nextBlink = Time.time + Random.Range(minInterval, maxInterval);
        }

        private void LateUpdate() {
            if(smr == null) return;

            // 死亡判定（共通ヘルパーに一元化）
            if(Time.time >= nextCheck) {
                // nextCheck starts at 0, so the first frame always checks. After that the
                // reflection-heavy scan runs at most every 0.5 s.
                nextCheck = Time.time + 0.5f;
                dead = DeathUtil.IsDead(this.gameObject, ref controller);
            }

            // 死体は瞬きせず目を閉じた状態で固定する
            if(dead) {
                // Dropping the blink state means a revived model starts a fresh envelope instead
                // of resuming one halfway.
                blinking = false;
                smr.SetBlendShapeWeight(index, maxWeight);
                return;
            }

            float w = 0f;
            if(!blinking && Time.time >= nextBlink) {
                blinking = true;
                timer = 0f;
            }
            if(blinking) {
                timer += Time.deltaTime;
                // The total is 0.27 s. For example, timer 0.03 gives w 0.5 (weight 50), and timer
                // 0.2 gives 1 − 0.07/0.14 = 0.5 on the way open.
                float total = closeTime + holdTime + openTime;
                if(timer < closeTime) w = timer / closeTime;
                else if(timer < closeTime + holdTime) w = 1f;
                else if(timer < total) w = 1f - (timer - closeTime - holdTime) / openTime;
                else {
                    // On the frame a blink ends, w stays 0. There is a 15% chance that the next
                    // blink comes after only 0.2 s.
                    blinking = false;
                    // たまに続けて瞬きする
                    nextBlink = Time.time + ((Random.value < 0.15f) ? 0.2f : Random.Range(minInterval, maxInterval));
                }
            }
            // The weight is written every frame, so outside a blink the shape is set back to 0.
            smr.SetBlendShapeWeight(index, w * maxWeight);
        }
    }
}
