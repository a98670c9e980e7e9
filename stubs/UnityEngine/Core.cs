// Stand-in for the Unity engine: objects, components, the scene, lifecycle messages, coroutines and the
// frame loop that the player runs. Written from the project's calls and Unity's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        // A component's name is its object's.
        public string name
        {
            get => this is Component c ? c.gameObject._name : _name;
            set => _name = value;
        }

        // As in Unity, the object goes at the end of the frame, with its children.
        public static void Destroy(Object obj) => PlayerLoop.destroyQueue.Add(obj);

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        static Object Alive(Object o) => (o as GameObject ?? (o as Component)?.gameObject)?.destroyed == true ? null : o;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static T FindAnyObjectByType<T>() where T : Component =>
            PlayerLoop.roots.ToList().SelectMany(r => r.gameObject.GetComponentsInChildren<T>()).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        // Every object has a RectTransform, which stands in for Transform too.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            this.components.Add(transform);
            PlayerLoop.roots.Add(transform);
            foreach (var t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            PlayerLoop.Sync(this);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            PlayerLoop.Sync(this);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return Enumerable.Empty<GameObject>();
            return new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree(includeInactive)));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored in this stub, which keeps the local values. Unity, given
        /// true, changes the local position so that the world position stays.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            (parent?.children ?? PlayerLoop.roots).Remove(this);
            parent = newParent;
            (parent?.children ?? PlayerLoop.roots).Add(this);
            PlayerLoop.Sync(gameObject);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, isOn, started;

        // Unity calls its messages by name, whatever their access; an exception is logged, not thrown.
        internal void Send(string message)
        {
            var m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>
        /// This stub starts the coroutine even on an inactive object; Unity refuses then and logs
        /// an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            c.Step();
            if (!c.done) PlayerLoop.coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingFor;
        internal int frame;
        internal bool done;

        internal void Step()
        {
            try { done = done || !routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; }
            waitingFor = done ? null : routine.Current;
            frame = PlayerLoop.frameCount;
        }
    }

    public sealed class WaitForEndOfFrame { }

    public class AsyncOperation
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task.IsCompleted;
    }

    // Not in Unity: what the player does each frame, and the scene load that clears everything.
    public static class PlayerLoop
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int frameCount;

        public static IEnumerable<GameObject> ActiveObjects => roots.ToList().SelectMany(r => r.gameObject.Tree(false));

        // What the host did between frames counts as part of the last one, so its destroys are done first.
        public static void RunFrame()
        {
            DestroyQueued();
            frameCount++;
            foreach (var b in Behaviours().Where(b => !b.started && b.isOn)) { b.started = true; b.Send("Start"); }
            foreach (var b in Behaviours().Where(b => b.started && b.isOn)) b.Send("Update");
            ResumeCoroutines(false);
            Canvas.ForceUpdateCanvases();
            ResumeCoroutines(true);
            DestroyQueued();
        }

        static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                // Only GameObjects are destroyed here. A queued component is dropped without
                // effect, whereas Unity removes that component from its object.
                if (o is GameObject go) DestroyNow(go);
            }
        }

        public static void Clear()
        {
            foreach (var r in roots.ToList()) DestroyNow(r.gameObject);
            coroutines.Clear();
            destroyQueue.Clear();
        }

        static List<MonoBehaviour> Behaviours() => ActiveObjects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                // Unity ends the coroutines of an object that is deactivated or destroyed.
                if (!c.owner.gameObject.activeInHierarchy) c.done = true;
                // Any other yielded value, including a nested IEnumerator or Coroutine, waits one
                // frame in this stub; Unity waits for that routine to finish.
                bool ready = c.waitingFor is WaitForEndOfFrame ? endOfFrame
                    : c.waitingFor is AsyncOperation op ? !endOfFrame && op.isDone
                    : !endOfFrame && c.frame < frameCount;
                if (ready && !c.done) c.Step();
                if (c.done) coroutines.Remove(c);
            }
        }

        internal static void Sync(GameObject go)
        {
            foreach (var g in go.Tree(true).ToList())
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (g.activeInHierarchy && !b.isOn)
                    {
                        if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
                        b.isOn = true;
                        b.Send("OnEnable");
                    }
                    else if (!g.activeInHierarchy && b.isOn)
                    {
                        b.isOn = false;
                        b.Send("OnDisable");
                    }
                }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            var all = go.Tree(true).ToList();
            all.ForEach(g => g.destroyed = true);
            Sync(go);
            foreach (var b in all.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.awoken)) b.Send("OnDestroy");
            (go.transform.parent?.children ?? roots).Remove(go.transform);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 1/60 second every frame, unlike Unity, where it is the measured time of the last
        /// frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Application
    {
        // The setting PERSISTENT_DATA_PATH points it at another folder.
        public static string persistentDataPath => Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProjectMenu");
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// The values live only in memory for this process, whereas Unity writes PlayerPrefs to
        /// disk, where they outlast a restart.
        /// </summary>
        static readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => _values[key] = value;
        public static void DeleteAll() => _values.Clear();
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }
}
