/*
 * Two body replacement types each load a named prefab from the shared bundle and attach the motion
 * components before handing the model back. Both go through AddMotions, which adds each component
 * only when it is missing.
 */
using RosuneModel;
using RosuneMotion;
using UnityEngine;

namespace RosuneModel {
    public class MRROSUNEMODEL : ModelReplacement.BodyReplacementBase {
        protected override GameObject LoadAssetsAndReturnModel() {
            string modelName = "RosuneModel";
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>(modelName);
            AddMotions(model);
            return model;
        }

        // 二次振動・口パク・瞬きを取り付ける
        internal static void AddMotions(GameObject model) {
            // If the prefab name is not in the bundle, LoadAsset gives null, and that null is
            // returned unchanged.
            if(model == null) return;
            if(model.GetComponent<SecondaryMotion>() == null) model.AddComponent<SecondaryMotion>();
            if(model.GetComponent<MouthMotion>() == null) model.AddComponent<MouthMotion>();
            if(model.GetComponent<BlinkMotion>() == null) model.AddComponent<BlinkMotion>();
        }
    }

    /// <summary>
    /// Follows the same path as MRROSUNEMODEL with a different prefab name, reusing its AddMotions.
    /// </summary>
    public class MRLETHALCOMPANYROSUNE : ModelReplacement.BodyReplacementBase {
        protected override GameObject LoadAssetsAndReturnModel() {
            string modelName = "LethalCompany用Rosune";
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>(modelName);
            MRROSUNEMODEL.AddMotions(model);
            return model;
        }
    }
}
