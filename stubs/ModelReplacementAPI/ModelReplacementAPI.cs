// Stand-in for the ModelReplacementAPI mod (not to be had here): it keeps each suit's registered
// class and, when a player puts a suit on, adds that class to the player's GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModelReplacement {
    public static class ModelReplacementAPI {
        private static readonly Dictionary<string, Type> suits = new Dictionary<string, Type>();

        public static void RegisterSuitModelReplacement(string suitNameToReplace, Type type) {
            suits[suitNameToReplace] = type;
        }

        // ゲームでプレイヤーがスーツを着た時の処理。登録のないスーツなら何もしない
        public static BodyReplacementBase PutOnSuit(GameObject player, string suitName) {
            Type type;
            return suits.TryGetValue(suitName, out type) ? (BodyReplacementBase)player.AddComponent(type) : null;
        }
    }

    public abstract class BodyReplacementBase : MonoBehaviour {
        public GameObject replacementModel;
        public GameObject replacementDeadBody;

        protected abstract GameObject LoadAssetsAndReturnModel();

        private void Awake() {
            replacementModel = UnityEngine.Object.Instantiate(LoadAssetsAndReturnModel(), transform);
        }
    }
}
