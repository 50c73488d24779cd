// Stand-in for the Unity engine (UnityEngine): a scene of GameObjects and components that the frame
// loop (Frames.cs) runs. It draws and plays nothing. Only the members that the game's scripts and
// the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
    public class Object {
        string objectName;
        [JsonIgnore] public virtual string name { get => objectName; set => objectName = value; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// Copies the whole hierarchy: new components with their public and [SerializeField] fields
        /// copied, references into the original hierarchy pointing at their copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            // worldPositionStays is ignored. Arrays are not generic types, so Remap leaves
            // references inside arrays pointing at the original hierarchy; Unity remaps those to
            // the copies as well.
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (var pair in map) {
                if (pair.Key is Component from && !(from is Transform)) {
                    for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                            if (f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(pair.Value, Remap(f.GetValue(from), map));
                        }
                    }
                }
            }
            return (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1)) map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform.children) CopyHierarchy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map) {
            if (value is Object o && map.TryGetValue(o, out Object copy)) return copy;
            if (value is IList list && value.GetType().IsGenericType) {
                var newList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) newList.Add(Remap(item, map));
                return newList;
            }
            return value;
        }

        /// <summary>Takes the object out of the scene at once; a second call does nothing.</summary>
        public static void Destroy(Object obj) {
            // The removal happens at once; Unity defers Destroy until the end of the frame, so an
            // object destroyed there still answers Find until then.
            if (obj is GameObject go) {
                go.transform.SetParent(null);
                Frames.roots.Remove(go);
            } else if (obj is Component c) {
                c.gameObject.components.Remove(c);
            }
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            Frames.SceneObjects().Where(o => includeInactive || o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name) {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives non-UI objects a plain
            // Transform.
            AddComponent(typeof(RectTransform));
            Frames.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : Frames.roots.Contains(this));
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);

        /// <summary>Depth first, the object itself first; inactive objects only when asked for.</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList()) {
                foreach (GameObject o in child.gameObject.Descendants(includeInactive)) yield return o;
            }
        }

        public static GameObject Find(string name) => Frames.SceneObjects().FirstOrDefault(o => o.activeInHierarchy && o.name == name);
    }

    public class Component : Object {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            owner.Descendants(includeInactive).SelectMany(o => o.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Quaternion rotation;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Frames.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Frames.roots.Add(gameObject);
        }

        public void SetSiblingIndex(int index) {
            // A root object has no parent, so this throws on null; Unity reorders the scene's
            // roots instead.
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition;
        public Rect rect;
    }

    public struct Rect {
        public float width, height;
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;
        public void StartCoroutine(IEnumerator routine) => Frames.StartCoroutine(routine);
    }

    public class ScriptableObject : Object { }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Keeps the parameters it is given; no animation is played.</summary>
    public class Animator : Behaviour {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetTrigger(string name) => parameters[name] = true;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
    }

    public class AnimationState {
        public float speed = 1;
    }

    public class Animation : Behaviour {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name] => states.TryGetValue(name, out AnimationState s) ? s : states[name] = new AnimationState();
        /// <summary>
        /// isPlaying is always false here, so any wait on it ends at once.
        /// </summary>
        public bool isPlaying => false;
        public void Play(string name) { }
        public void Stop() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public void PlayOneShot(AudioClip clip) { }
    }

    /// <summary>What the build's Resources folder would hold; the start adds the entries.</summary>
    public static class Resources {
        static readonly Dictionary<string, Object> entries = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) => entries[path] = asset;
        public static T Load<T>(string path) where T : Object => entries.TryGetValue(path, out Object asset) ? asset as T : null;
    }

    /// <summary>Fields only, as the engine's serializer; enums by name.</summary>
    public static class JsonUtility {
        /// <summary>
        /// Enums are written by name here, while Unity's JsonUtility writes their numbers. Public
        /// properties are written too, which Unity's JsonUtility skips.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    /// <summary>The log goes to standard error, so that it stays apart from the screen.</summary>
    public static class Debug {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Random {
        static readonly System.Random generator = new System.Random();
        public static int Range(int min, int max) => generator.Next(min, max);
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Mathf {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Abs(int value) => Math.Abs(value);
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
        public static Color Lerp(Color from, Color to, float t) {
            t = Math.Clamp(t, 0, 1);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) {
            this.x = x; this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;
    }

    public struct Quaternion {
        public Vector3 eulerAngles;
        /// <summary>
        /// eulerAngles returns the angles exactly as given; Unity rebuilds them from the rotation,
        /// so Euler(0, 0, -90) reads back z = 270 there.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3 { x = x, y = y, z = z } };
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class CreateAssetMenuAttribute : Attribute { }
}
