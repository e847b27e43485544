// Stand-in for the Unity engine (not to be had here): a scene of GameObjects with components, their
// hierarchy without scale, Unity's messages (Awake, Start, LateUpdate), asset bundles read from the
// project's placeholder text form, and a frame loop that only this stand-in has (Engine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        private string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        // シーン上のGameObject（アセットは含まない）
        internal static readonly List<GameObject> scene = new List<GameObject>();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) =>
            scene.SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();

        // シーン上のコピーを作る：名前・ローカル姿勢・メッシュ・コンポーネントの型を写す
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            var copies = new List<Component>();
            GameObject copy = Copy((GameObject)(Object)original, copies);
            copy.transform.Link(parent);
            foreach(var c in copies) Engine.Send(c, "Awake");
            return (T)(Object)copy;
        }
        private static GameObject Copy(GameObject original, List<Component> copies) {
            var copy = new GameObject(original.name);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach(var c in original.components.Skip(1)) {
                // Only the component's type is copied, so the copy keeps default field values,
                // where Unity's Instantiate copies serialized fields.
                var added = copy.AddComponent(c.GetType(), false);
                if(c is SkinnedMeshRenderer s) ((SkinnedMeshRenderer)added).sharedMesh = s.sharedMesh;
                copies.Add(added);
            }
            foreach(var child in original.transform.children) Copy(child.gameObject, copies).transform.Link(copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool inScene;
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene) {
            this.name = name;
            this.inScene = inScene;
            if(inScene) scene.Add(this);
            transform = (Transform)AddComponent(typeof(Transform), false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponent(type, inScene);
        internal Component AddComponent(Type type, bool awake) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if(awake) Engine.Send(c, "Awake");
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        // 自身から親へ遡って探す
        public Component GetComponentInParent(Type type) {
            for(Transform t = transform; t != null; t = t.parent) {
                Component c = t.gameObject.GetComponent(type);
                if(c != null) return c;
            }
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        // 深さ優先、自身が先頭
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }
        private static void Collect<T>(Transform t, List<T> found) {
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach(var child in t.children) Collect(child, found);
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        // Unity と同じくワールド姿勢を保ったまま親を替える
        public Transform parent {
            get => parentTransform;
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                Link(value);
                position = p;
                rotation = r;
            }
        }
        internal void Link(Transform newParent) {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
    }

    public class Mesh : Object {
        internal readonly List<string> blendShapeNames = new List<string>();
        public int GetBlendShapeIndex(string blendShapeName) => blendShapeNames.IndexOf(blendShapeName);
    }

    public class SkinnedMeshRenderer : Component {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float w) ? w : 0f;
    }

    /// <summary>
    /// Reads the placeholder bundle's text: '#' lines are skipped, and each other line is one object,
    /// "path | x y z | blend shape names", the position and the shapes being optional.
    /// </summary>
    public class AssetBundle : Object {
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream) {
            if(stream == null) return null;
            var bundle = new AssetBundle();
            var objects = new Dictionary<string, GameObject>();
            var reader = new StreamReader(stream);
            for(string line; (line = reader.ReadLine()) != null;) {
                if(line.Trim() == "" || line.StartsWith("#")) continue;
                string[] parts = line.Split('|').Select(p => p.Trim()).ToArray();
                int slash = parts[0].LastIndexOf('/');
                var go = new GameObject(parts[0].Substring(slash + 1), false);
                if(slash < 0) bundle.prefabs[go.name] = go;
                else go.transform.Link(objects[parts[0].Substring(0, slash)].transform);
                objects[parts[0]] = go;
                if(parts.Length > 1 && parts[1] != "") {
                    float[] p = Words(parts[1]).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
                }
                if(parts.Length > 2) {
                    var mesh = new Mesh { name = go.name };
                    mesh.blendShapeNames.AddRange(Words(parts[2]));
                    go.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
                }
            }
            return bundle;
        }
        private static string[] Words(string s) => s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        public T LoadAsset<T>(string name) where T : Object =>
            prefabs.TryGetValue(name, out GameObject go) ? go as T : null;
    }

    /// <summary>
    /// Only in this stand-in: plays the engine's frame loop for the example and the tests.
    /// </summary>
    public static class Engine {
        // 1フレーム進める：未開始のコンポーネントに Start、続いて全てに LateUpdate（実行順序どおり）
        public static void PlayFrame(float seconds) {
            Time.deltaTime = seconds;
            Time.time += seconds;
            var ordered = Object.FindObjectsOfType<Component>().OrderBy(Order).ToList();
            foreach(var c in ordered.Where(started.Add)) Send(c, "Start");
            foreach(var c in ordered) Send(c, "LateUpdate");
        }
        // シーンを空にして時間を0に戻す（テスト用）
        public static void Clear() {
            Object.scene.Clear();
            started.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
        }

        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static int Order(Component c) =>
            c.GetType().GetCustomAttribute<DefaultExecutionOrderAttribute>()?.order ?? 0;

        // Unity のメッセージ：クラスか基底クラスで宣言されたメソッドを呼ぶ
        internal static void Send(Component c, string message) {
            for(Type t = c.GetType(); t != null; t = t.BaseType) {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if(m != null) {
                    m.Invoke(c, null);
                    return;
                }
            }
        }
    }
}
