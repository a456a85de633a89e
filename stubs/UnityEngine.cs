// Stand-in for the Unity engine, which is not on these machines and is not rebuilt: objects,
// components, the frame loop, time, scenes and the small services the game's scripts call.
// Engine plays the player loop; the start program (example/Program.cs) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) => type = requiredComponent;
    }

    public sealed class DefaultExecutionOrder : Attribute
    {
        public readonly int order;
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null ? b.destroyed : b is null && a.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o) => Engine.doomed.Add(o);

        /// <summary>
        /// Takes only a GameObject. A component passed here throws InvalidCastException, whereas
        /// Unity keeps that component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        // Prefabs are kept inactive outside the scene in this stand-in, so their copies are activated.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject;
            var copy = new GameObject(source.name + "(Clone)") { layer = source.layer, tag = source.tag };
            copy.SetActive(false);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var c in source.components.Where(c => c is not Transform))
            {
                var clone = (Component)c.MemberwiseClone();
                if (clone is Behaviour b) b.awake = b.started = false;
                copy.Attach(clone);
            }
            copy.SetActive(true);
            return copy as T;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool kept;
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) Engine.behaviours.Add(m);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var required in type.GetCustomAttributes<RequireComponent>())
                if (GetComponent(required.type) == null) AddComponent(required.type);
            var c = Attach((Component)Activator.CreateInstance(type));
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Engine.SetLive(this, value);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return null;
            return GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool on = true;
        internal bool awake, started;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && awake && gameObject.activeInHierarchy) Engine.Send(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs to the first yield now; Engine resumes it once a frame after Update.
        public void StartCoroutine(IEnumerator routine)
        {
            // The yielded value is ignored, so a WaitForSeconds and a null both wait one frame
            // here, unlike Unity, which honours the yield instruction. Nothing is returned, where
            // Unity returns a Coroutine.
            if (routine.MoveNext()) Engine.routines.Add((this, routine));
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) (position, rotation) = (pos, rot);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    /// <summary>
    /// Stand-in for the Unity player loop, driven by the start program and the tests.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new();
        internal static readonly List<Object> doomed = new();

        static bool Live(Behaviour b) => !b.destroyed && b.awake && b.enabled && b.gameObject.activeInHierarchy;

        /// <summary>
        /// Each frame is a fixed 1/60 s, and no FixedUpdate or LateUpdate is sent, unlike Unity's
        /// player loop.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            InputSystem.InputSystem.Update();
            var order = behaviours.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            foreach (var b in order.Where(b => Live(b) && !b.started)) { b.started = true; Send(b, "Start"); }
            foreach (var b in order.Where(b => b.started)) if (Live(b)) Send(b, "Update");
            foreach (var r in routines.ToArray())
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy || !r.routine.MoveNext()) routines.Remove(r);
            EndOfFrame();
        }

        /// <summary>
        /// Destroys what was marked this frame and loads a requested scene, as Unity does after the frame.
        /// </summary>
        public static void EndOfFrame()
        {
            if (SceneManager.pending is int index)
            {
                SceneManager.pending = null;
                foreach (var go in objects.Where(g => !g.kept && g.transform.parent == null).ToArray()) Kill(go);
                SceneManager.Open(index);
            }
            foreach (var o in doomed.ToArray()) Kill(o);
            doomed.Clear();
        }

        /// <summary>
        /// Destroys every object and sets time, cursor and input back, for a new start in the same process.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) Kill(go);
            routines.Clear();
            doomed.Clear();
            SceneManager.Clear();
            Time.frameCount = 0;
            Time.time = 0f;
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.quitCalled = false;
            InputSystem.InputSystem.all.Clear();
            Keyboard.current.eKey.pressFrame = -1;
        }

        internal static void Wake(Component c)
        {
            if (c is not MonoBehaviour m) return;
            if (!m.awake)
            {
                m.awake = true;
                Send(m, "Awake");
            }
            if (m.enabled && !m.destroyed) Send(m, "OnEnable");
        }

        internal static void SetLive(GameObject go, bool on)
        {
            foreach (var c in go.components.ToArray())
            {
                if (on) Wake(c);
                else if (c is MonoBehaviour m && m.awake && m.enabled) Send(m, "OnDisable");
            }
            foreach (var t in go.transform.children.Where(t => t.gameObject.activeSelf).ToArray()) SetLive(t.gameObject, on);
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var t in go.transform.children.ToArray()) Kill(t.gameObject);
                foreach (var c in go.components.ToArray()) Kill(c);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m && Live(m)) Send(m, "OnDisable");
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
            o.destroyed = true;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethod(message, flags, Type.EmptyTypes);
                if (method == null) continue;
                method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        /// <summary>Stand-in only: set by Quit, read by the start program, which then ends.</summary>
        public static bool quitCalled { get; internal set; }

        public static void Quit() => quitCalled = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Editor drawing: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    /// <summary>
    /// Kept in a key=value file beside the program, read once and written on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, float> values;

        /// <summary>
        /// Only float values are held, in a key=value file beside the program, and they are written
        /// only on Save. Unity keeps them in a platform store and also saves them on quit.
        /// </summary>
        static Dictionary<string, float> Values => values ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture))
            : new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value.ToString("R", CultureInfo.InvariantCulture)));

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        // The build settings: each scene's layout in build order, registered by the start program.
        static readonly List<(string name, Action layOut)> scenes = new();
        static Scene active;
        internal static int? pending;

        public static void AddToBuild(string name, Action layOut) => scenes.Add((name, layOut));

        public static void LoadScene(string sceneName) => LoadScene(scenes.FindIndex(s => s.name == sceneName));

        // Loads at the end of the frame, as Unity's LoadScene does.
        public static void LoadScene(int sceneBuildIndex)
        {
            // A scene not in the build throws here, including a name that was not found (index
            // -1), whereas Unity logs an error instead.
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count) throw new ArgumentException("Scene is not in the build: " + sceneBuildIndex);
            pending = sceneBuildIndex;
        }

        public static Scene GetActiveScene() => active;

        internal static void Open(int index)
        {
            active = new Scene { name = scenes[index].name, buildIndex = index };
            scenes[index].layOut();
        }

        internal static void Clear()
        {
            scenes.Clear();
            pending = null;
            active = default;
        }
    }
}
