// Stand-in for the engine's object model (UnityEngine): objects, components, transforms, the one
// scene, MonoBehaviour messages in the engine's order, coroutines, time, logging, resources and
// JsonUtility. Only what this project calls; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)GameObject.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)GameObject.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Destroy acts at once in this stub; Unity waits until the end of the current frame, so
        /// the object stays usable until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in FrameLoop.objects.ToArray())
            {
                if (go is T g && go.activeInHierarchy) found.Add(g);
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is T tc && (c is not Behaviour b || b.enabled)) found.Add(tc);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            FrameLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(UI.Graphic).IsAssignableFrom(type) && GetComponent<UI.Graphic>() != null)
            {
                Debug.LogError($"Can't add {type.Name} to {name}: it already has a Graphic.");
                return null;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            if (component is Transform rect)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                Transform old = transform;
                rect.gameObject = this;
                rect.CopyFrom(old);
                components[components.IndexOf(old)] = rect;
                transform = rect;
                return rect;
            }
            Attach(component);
            component.Create(activeInHierarchy);
            return component;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b && b.enabled && activeInHierarchy && b.awoken) FrameLoop.Send(b, "OnDisable");
            c.destroyed = true;
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null || !activeInHierarchy) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) ActivationChanged(activeInHierarchy);
        }

        void ActivationChanged(bool nowActive)
        {
            foreach (Component c in components.ToArray())
                if (c is Behaviour b)
                {
                    if (nowActive) b.Create(true);
                    else if (b.enabled && b.awoken) FrameLoop.Send(b, "OnDisable");
                }
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.ActivationChanged(nowActive);
        }

        internal void DestroyNow()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            if (activeInHierarchy) ActivationChanged(false);
            foreach (Component c in components) c.destroyed = true;
            transform.SetParent(null, false);
            destroyed = true;
            FrameLoop.objects.Remove(this);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            GameObject copy = CloneTree(source, parent);
            copy.name = source.name + "(Clone)";
            copy.WakeTree();
            return original is Component c ? copy.components[source.components.IndexOf(c)] : copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, active = source.active };
            copy.transform.CopyFrom(source.transform);
            copy.transform.SetParent(parent, false);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                // Copies every instance field by value, private ones included, and leaves
                // references to objects inside the copied tree pointing at the originals. Unity
                // copies only serialized fields and points such references at the copies.
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(clone, f.GetValue(c));
                clone.destroyed = false;
                if (clone is Behaviour b) { b.awoken = false; b.started = false; }
                copy.Attach(clone);
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, copy.transform);
            return copy;
        }

        void WakeTree()
        {
            foreach (Component c in components.ToArray()) if (c is not Transform) c.Create(activeInHierarchy);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.WakeTree();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        internal virtual void Create(bool active) { }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!gameObject.activeInHierarchy || !awoken) return;
                FrameLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

        internal override void Create(bool active)
        {
            if (!active) return;
            if (!awoken)
            {
                awoken = true;
                FrameLoop.Send(this, "Awake");
            }
            if (isEnabled) FrameLoop.Send(this, "OnEnable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.MoveNext();
            if (!coroutine.done) FrameLoop.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in FrameLoop.coroutines) if (c.owner == this) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        float resumeAt;
        int yieldedFrame;
        Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void MoveNext()
        {
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            yieldedFrame = Time.frameCount;
            resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            waitingFor = routine.Current as Coroutine;
        }

        internal void Resume()
        {
            if (done || owner.destroyed || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (Time.frameCount == yieldedFrame || Time.time < resumeAt || (waitingFor != null && !waitingFor.done)) return;
            MoveNext();
        }
    }

    /// Runs the frame loop: the engine's part that calls the scripts. Step is for tests, Run for
    /// the example (real time, until Application.Quit).
    public static class FrameLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static volatile bool quitRequested;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !quitRequested; i++) Frame(Time.fixedDeltaTime);
        }

        public static void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!quitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
                double wait = Time.fixedDeltaTime * Time.frameCount - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// Empties the scene and the clock, so that each test starts from nothing.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            objects.Clear();
            coroutines.Clear();
            Physics.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            quitRequested = false;
        }

        static void Frame(float unscaled)
        {
            Time.unscaledDeltaTime = unscaled;
            // deltaTime is always fixedDeltaTime here, and each frame runs exactly one
            // FixedUpdate, whatever real time passed. In Unity, deltaTime follows real frame time,
            // and FixedUpdate runs as many times as the elapsed time needs.
            Time.deltaTime = Time.fixedDeltaTime;
            Graphics.instancedBatches.Clear();
            Behaviour[] live = Live();
            foreach (Behaviour b in live)
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            Each("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            Each("Update");
            foreach (Coroutine c in coroutines.ToArray()) c.Resume();
            coroutines.RemoveAll(c => c.done);
            Each("LateUpdate");
            Time.time += Time.fixedDeltaTime;
            Time.frameCount++;
        }

        static Behaviour[] Live() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>()).ToArray();

        static void Each(string message)
        {
            foreach (Behaviour b in Live())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, message);
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, message, arg);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledDeltaTime { get; internal set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.Report(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Report(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        /// <summary>
        /// Only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        /// <summary>
        /// Only stops the frame loop; Unity also sends OnApplicationQuit and ends the player.
        /// </summary>
        public static void Quit() => FrameLoop.quitRequested = true;
        public static bool isQuitting => FrameLoop.quitRequested;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes that code can assign; in Unity these report the real screen or window and
        /// are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// Files under Resources/ beside the program; any file of that name, whatever its extension.
        public static T Load<T>(string path) where T : Object
        {
            lock (loaded)
            {
                if (loaded.TryGetValue(typeof(T).Name + ":" + path, out Object cached)) return (T)cached;
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                    : null;
                if (file == null) return null;
                // Only a VisualTreeAsset is read from the file; any other type is a blank new
                // instance whatever the file holds, unlike Unity, which loads the asset's data.
                Object asset = typeof(T) == typeof(UIElements.VisualTreeAsset)
                    ? UIElements.VisualTreeAsset.FromFile(file)
                    : (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileName(path);
                loaded[typeof(T).Name + ":" + path] = asset;
                return (T)asset;
            }
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        // Public fields and [SerializeField] fields, as the engine serializes; no properties.
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (info.Properties[i].AttributeProvider is not FieldInfo) info.Properties.RemoveAt(i);
            foreach (FieldInfo f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (f.GetCustomAttribute<SerializeField>() == null || f.Name.Contains('<')) continue;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = f.GetValue;
                p.Set = f.SetValue;
                info.Properties.Add(p);
            }
        }

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static implicit operator int(LayerMask m) => m.value;

        /// Built-in layers by name; a project layer gets the next free user layer the first time it is named.
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int index = names.IndexOf(layerName);
                if (index >= 0) return index;
                // A name not yet listed is added here; Unity returns -1 for a layer name the
                // project does not define.
                names.Add(layerName);
                return names.Count - 1;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Game";
        public bool isLoaded => true;
        public GameObject[] GetRootGameObjects() =>
            FrameLoop.objects.Where(o => o.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which moves the root object into the given
        /// scene.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { }
    }
}
