// Plain stand-in for the Unity engine's core: objects, components, life cycle, scenes, input, time and the other engine services the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) ? (b is null || b.destroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) { if (obj) Engine.destroyQueue.Add(obj); }
        /// <summary>
        /// Any object is moved into this scene along with its children, even one that has a parent,
        /// whereas Unity applies this only to root objects and otherwise just warns.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) => Engine.SetScene((obj as GameObject) ?? ((Component)obj).gameObject, "DontDestroyOnLoad");
        public static Object Instantiate(Object original) => Engine.Clone(original, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal string scene;
        bool active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && scene != null && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object here gets a RectTransform, whereas in Unity a plain object has a
            // Transform and only UI objects have a RectTransform.
            transform = new RectTransform();
            Attach(transform);
            scene = Engine.assetMode > 0 ? null : Engine.activeScene;
            Engine.objects.Add(this);
        }

        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            // Activating only runs Awake on components that have not yet awoken, and no OnEnable
            // or OnDisable is called, unlike Unity.
            if (!was && activeInHierarchy) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy && Engine.loading == 0) Engine.Awake(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool isEnabled = true;
        /// <summary>
        /// This is a plain field, so switching it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get => isEnabled; set => isEnabled = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            if (c.Step()) Engine.coroutines.Add(c);
            return c;
        }
        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.invokes.Add(new Engine.Invocation { target = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;

        internal bool Step()
        {
            try { return routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); return false; }
        }
        /// <summary>
        /// Only an unfinished AsyncOperation holds a coroutine back, and any other yielded value
        /// resumes it on the next frame, whereas Unity also waits on timed yields and nested
        /// coroutines.
        /// </summary>
        internal bool Waiting => routine.Current is AsyncOperation op && !op.isDone;
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                Engine.SetScene(gameObject, newParent.gameObject.scene);
            }
            if (worldPositionStays) position = world;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Scale(parentTransform.lossyScale, localScale);
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        /// <summary>
        /// Transforms here carry no rotation, so points map by parent position and scale alone,
        /// unlike Unity, which also rotates them.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + Scale(lossyScale, point);
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 d = point - position, s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }
        public void Translate(Vector3 translation) => position += translation;

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// This is just the x and y of localPosition, whatever the anchors, whereas Unity measures
        /// it from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The rect is always centred on the local origin, as if the pivot sat in the middle,
        /// whereas Unity places it by the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>Runs the frames, the scenes and the assets, as the Unity player would; the start drives it.</summary>
    public static class Engine
    {
        internal class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        static List<(int frame, Action action)> later = new List<(int, Action)>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static int loading, assetMode;
        internal static string activeScene;

        public static IEnumerable<GameObject> Objects => objects.Where(g => !g.destroyed && g.scene != null);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Builds a prefab asset: its objects are in no scene and get no life cycle until instantiated.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            assetMode++;
            try { return build(); } finally { assetMode--; }
        }

        /// <summary>Calls the game's [RuntimeInitializeOnLoadMethod]s around the first scene, as the player does at start.</summary>
        public static void Boot(Assembly game, string firstScene)
        {
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadScene(firstScene);
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(Assembly game, RuntimeInitializeLoadType when)
        {
            foreach (MethodInfo m in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (a != null && a.loadType == when) Call(null, m);
            }
        }

        /// <summary>Destroys every object and forgets scenes, assets and timers, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
            objects.Clear(); destroyQueue.Clear(); coroutines.Clear(); invokes.Clear(); later.Clear(); scenes.Clear();
            Resources.assets.Clear();
            activeScene = null;
            Time.time = Time.realtimeSinceStartup = 0; Time.frameCount = 0;
            Input.Clear();
        }

        internal static void LoadScene(string name)
        {
            foreach (GameObject g in objects.ToArray())
                if (g.scene != null && g.scene != "DontDestroyOnLoad" && g.transform.parent == null) DestroyNow(g);
            Sweep();
            activeScene = name;
            int first = objects.Count;
            loading++;
            // A name that was never registered throws KeyNotFoundException after the old scene's
            // objects are already gone, whereas Unity logs an error and keeps the current scene.
            try { scenes[name](); } finally { loading--; }
            foreach (GameObject g in objects.Skip(first).ToArray()) if (g.activeInHierarchy) AwakeObject(g);
            SceneManager.sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        }

        /// <summary>Runs an action once the next frame's updates are done (the start of a connection, for instance).</summary>
        public static void NextFrame(Action action) => later.Add((Time.frameCount, action));

        /// <summary>One frame: Start, Update, invokes, coroutines, then the destroys of this frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += Time.deltaTime;
            MonoBehaviour[] live = Live().ToArray();
            foreach (MonoBehaviour b in live)
                if (Alive(b) && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in live)
                if (Alive(b) && b.started) Call(b, "Update");
            foreach (Invocation i in invokes.Where(i => i.at <= Time.time).ToArray())
            {
                if (i.repeat < 0) invokes.Remove(i); else i.at += i.repeat;
                if (i.target) Call(i.target, i.method);
            }
            foreach (Coroutine c in coroutines.ToArray())
                if (!Alive(c.owner)) coroutines.Remove(c);
                else if (!c.Waiting && !c.Step()) coroutines.Remove(c);
            foreach (var l in later.Where(l => l.frame < Time.frameCount).ToArray()) { later.Remove(l); l.action(); }
            foreach (Object o in destroyQueue.ToArray())
            {
                if (o is GameObject g) DestroyNow(g);
                else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
                else o.destroyed = true;
            }
            destroyQueue.Clear();
            Sweep();
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Live() => objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>());
        static bool Alive(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static void SetScene(GameObject g, string scene)
        {
            g.scene = scene;
            foreach (Transform t in g.transform.children) SetScene(t.gameObject, scene);
        }

        static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            foreach (Transform t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
            }
            g.destroyed = true;
            g.transform.parent?.children.Remove(g.transform);
        }

        /// <summary>Forgets destroyed objects and their coroutines and invokes, in one pass after a batch of destroys.</summary>
        static void Sweep()
        {
            objects.RemoveAll(g => g.destroyed);
            coroutines.RemoveAll(c => !c.owner);
            invokes.RemoveAll(i => !i.target);
        }

        internal static void AwakeTree(GameObject g)
        {
            if (loading > 0 || !g.activeInHierarchy) return;
            AwakeObject(g);
            foreach (Transform t in g.transform.children.ToArray()) AwakeTree(t.gameObject);
        }
        static void AwakeObject(GameObject g) { foreach (Component c in g.components.ToArray()) Awake(c); }
        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
        }

        /// <summary>Calls a message method (Awake, Update, an invoked name) as Unity does: any visibility, logged when it throws.</summary>
        public static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!methodCache.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methodCache[(type, method)] = m;
            }
            if (m != null) Call(target, m);
        }
        static void Call(object target, MethodInfo m)
        {
            // A message method that returns IEnumerator, such as a coroutine Start, is only
            // invoked, so its body never runs, whereas Unity starts it as a coroutine.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = (original as GameObject) ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            loading++;
            GameObject clone;
            try
            {
                clone = CopyTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToArray())
                    for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (IsSerialized(f))
                                f.SetValue(pair.Value, MapValue(f.GetValue(pair.Key), map));
            }
            finally { loading--; }
            clone.name = source.name + "(Clone)";
            SetScene(clone, parent != null ? parent.gameObject.scene : activeScene);
            if (parent != null) clone.transform.SetParent(parent, false);
            AwakeTree(clone);
            return map[original];
        }

        /// <summary>Unity's rule for the fields it serializes: public or [SerializeField], not [NonSerialized], not readonly.</summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            map[source] = copy;
            map[source.transform] = copy.transform;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            to.localPosition = from.localPosition; to.localScale = from.localScale; to.sizeDelta = from.sizeDelta;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            if (!source.activeSelf) copy.SetActive(false);
            return copy;
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case UnityEventBase e: return e.CloneFor(map);
                case Array a when !a.GetType().GetElementType().IsPrimitive:
                    Array copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map), i);
                    return copy;
                // Lists and instances of serializable classes are shared with the original,
                // whereas Unity's Instantiate gives the clone its own copies.
                default: return value;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, LeftShift, LeftControl,
    }

    /// <summary>Input kept by the stand-in: the start sets it as a device would, the game reads it.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool[] buttons = new bool[3];
        public static Vector3 mousePosition;
        public static float scrollDelta;

        public static bool anyKey => held.Count > 0 || buttons.Any(b => b);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];

        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                // Only these three axes exist, fixed to these keys, whereas Unity reads its axes
                // from the project's input settings.
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse ScrollWheel": return scrollDelta;
                default: throw new ArgumentException("Input Axis " + axis + " is not setup.");
            }
        }
        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }
        public static void SetMouseButton(int button, bool pressed) => buttons[button] = pressed;
        internal static void EndFrame() { down.Clear(); scrollDelta = 0; }
        internal static void Clear() { EndFrame(); held.Clear(); buttons = new bool[3]; }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public RenderTexture targetTexture;
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        float unitsPerPixel => 2 * orthographicSize / Screen.height;
        /// <summary>
        /// This always maps as an orthographic camera with no rotation, unlike Unity, which also
        /// handles perspective cameras.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            new Vector3(transform.position.x + (p.x - Screen.width / 2f) * unitsPerPixel, transform.position.y + (p.y - Screen.height / 2f) * unitsPerPixel, transform.position.z + p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) =>
            new Vector3((p.x - transform.position.x) / unitsPerPixel + Screen.width / 2f, (p.y - transform.position.y) / unitsPerPixel + Screen.height / 2f, p.z - transform.position.z);
        /// <summary>
        /// Draws nothing, unlike Unity, which renders to the target texture or the screen.
        /// </summary>
        public void Render() { }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, LinuxEditor, WebGLPlayer }
    public static class Application
    {
        public static string dataPath = ".";
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => platform == RuntimePlatform.LinuxEditor;
        public static bool isFocused = true;
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Opening URL: " + url);
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName = "Stand-in graphics device";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Register(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
    }

    public class Canvas : Behaviour { }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class Collider2D : Behaviour { }

    public class AudioClip : Object
    {
        public float length = 1;
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float playedAt = float.NegativeInfinity;
        public bool isPlaying => clip != null && Time.time < playedAt + clip.length;
        /// <summary>
        /// Only logs and records the start time, so no sound plays, and isPlaying follows Time.time
        /// and the clip length.
        /// </summary>
        public void Play() { playedAt = Time.time; Debug.Log("Playing " + clip?.name); }
        /// <summary>
        /// Only logs, unlike Unity, which plays the clip from a temporary object at that point.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Debug.Log("Sound " + clip?.name + " at " + position);
    }
    public static class AudioListener
    {
        public static float volume = 1;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { this.loadType = loadType; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteAlways : Attribute { }
    public class MultilineAttribute : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class AsyncOperation
    {
        public bool isDone { get; set; }
        public float progress => isDone ? 1f : 0f;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene { public string name; }

    public static class SceneManager
    {
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        /// <summary>
        /// Loads at once and destroys the current scene during the call, whereas Unity completes
        /// the load in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
