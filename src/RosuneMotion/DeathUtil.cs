/*
 * Uses reflection helpers to reach the game's player controller and dead body types by name,
 * without a compile-time reference. FindController tries the model's parents first, then the
 * BodyReplacementBase whose replacementModel field holds the model, then the nearest controller
 * within 5 units. IsDead tries a chain of tests in turn: a dead body parent, an owner field whose
 * name contains "dead", the owner's isPlayerDead flag, and finally any dead body within 1 unit.
 * Resolved types and per-type field lists are kept in static fields that all callers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RosuneModel;
using UnityEngine;

namespace RosuneMotion {
    // 死体・Controller解決のロジック
    public static class DeathUtil {

        /// <summary>
        /// These stay null when no loaded assembly defines the type name, and the callers then fall
        /// back to doing nothing.
        /// </summary>
        private static Type playerType;  // GameNetcodeStuff.PlayerControllerB
        private static Type deadBodyType;  // DeadBodyInfo
        private static FieldInfo deadField; // PlayerControllerB.isPlayerDead
        const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        public static Type PlayerType { get {
            Resolve(); return playerType;
        } }
        private static void Resolve() {
            // Once the player type is found, later calls return at once, so deadBodyType is looked
            // up only in the same pass that finds it.
            if(playerType != null) return;
            foreach(var a in AppDomain.CurrentDomain.GetAssemblies()) {
                // Assembly.GetType returns null for names it does not define, so the first
                // assembly that defines each name is kept.
                if(playerType == null) playerType = a.GetType("GameNetcodeStuff.PlayerControllerB");
                if(deadBodyType == null) deadBodyType = a.GetType("DeadBodyInfo");
            }
            if(playerType != null)
                deadField = playerType.GetField("isPlayerDead", InstanceFlags);
        }

        /// <summary>
        /// Walks up the base types because Type.GetField does not return private fields declared on
        /// a base class.
        /// </summary>
        public static FieldInfo GetFieldDeep(Type t, string name) {
            for(Type c = t; c != null; c = c.BaseType) {
                var f = c.GetField(name, InstanceFlags);
                if(f != null) return f;
            }
            return null;
        }

        // 一度見た型のGameObjectフィールド配列をキャッシュ
        private static readonly Dictionary<Type, FieldInfo[]> gameObjectFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Gathers fields whose type is exactly GameObject across the whole inheritance chain.
        /// DeclaredOnly stops inherited fields from being listed again at each level. Results are
        /// cached per type, empty arrays included.
        /// </summary>
        private static FieldInfo[] GetGameObjectFields(Type type) {
            FieldInfo[] cached;
            if(gameObjectFields.TryGetValue(type, out cached)) return cached;
            var list = new List<FieldInfo>();
            for(Type t = type; t != null; t = t.BaseType) {
                foreach(var f in t.GetFields(InstanceFlags | BindingFlags.DeclaredOnly)) if(f.FieldType == typeof(GameObject)) list.Add(f);
            }
            cached = list.ToArray();
            gameObjectFields[type] = cached;
            return cached;
        }

        // モデルを掴んでるPlayerControllerBを特定する
        public static Component FindController(GameObject model) {
            Resolve();
            if(playerType == null) return null;

            // GetComponentInParent also checks the model object itself.
            Component c = model.GetComponentInParent(playerType);  // 遡り直接所有
            if(c != null) return c;

            // 所有側から探す
            foreach(var repl in UnityEngine.Object.FindObjectsOfType<ModelReplacement.BodyReplacementBase>()) {
                // A replacement without a replacementModel field gives a null field, which never
                // matches the model.
                var f = GetFieldDeep(repl.GetType(), "replacementModel");
                var m = f != null ? f.GetValue(repl) as GameObject : null;
                if(m == model) {
                    c = repl.GetComponent(playerType);
                    if(c != null) return c;
                }
            }

            // Last resort: the closest controller strictly under 5 units away. With controllers at
            // 3 and 4.5 units, the one at 3 is returned; if none is under 5, the result is null.
            float best = 5f;
            Component nearest = null;
            foreach(var pcb in UnityEngine.Object.FindObjectsOfType(playerType)) {
                float d = Vector3.Distance(((Component)pcb).transform.position, model.transform.position);
                if(d < best) {
                    best = d;
                    nearest = (Component)pcb;
                }
            }
            return nearest;
        }

        // 死んでいるかを判定する
        public static bool IsDead(GameObject model, ref Component controller) {
            Resolve();
            // When the controller type cannot be found, every model counts as alive.
            if(playerType == null) return false;

            // 自身が DeadBodyInfo の子
            if(deadBodyType != null && model.GetComponentInParent(deadBodyType) != null) return true;

            // 持ち主 BodyReplacementBase の GameObject 型フィールドを巡回。死体用のフィールドは名前に"dead"を含むので名前で拾う
            bool owner = false;
            // A match in a field whose name contains "dead" (any case) returns true at once. A
            // match in replacementModel overwrites the caller's cached controller through ref,
            // possibly with null.
            foreach(var repl in UnityEngine.Object.FindObjectsOfType<ModelReplacement.BodyReplacementBase>()) {
                foreach(var field in GetGameObjectFields(repl.GetType())) {
                    if(field.GetValue(repl) as GameObject != model) continue;
                    if(field.Name.ToLower().Contains("dead")) return true;
                    if(field.Name == "replacementModel") { controller = repl.GetComponent(playerType); owner = true; }
                }
            }

            // PlayerControllerB.isPlayerDead
            if(owner && controller != null && deadField != null) return (bool)deadField.GetValue(controller);

            // あと最後は死体Prefab近くにいるか
            if(deadBodyType != null) {
                // Any dead body closer than 1 unit counts, whoever owns it.
                foreach(var d in UnityEngine.Object.FindObjectsOfType(deadBodyType))
                    if(Vector3.Distance(((Component)d).transform.position, model.transform.position) < 1f)
                        return true;
            }
            return false;
        }
    }

}
