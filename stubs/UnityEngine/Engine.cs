// Stand-in for the Unity engine's player loop: frames and time, messages, coroutines, destruction, scenes, Debug.
// Engine.Frame, Engine.Run, Engine.Reset and Engine.Prefab are the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = 0.02f;

        /// <summary>Frames run since the reset; frame n runs at time n × 0.02 s.</summary>
        internal static int frameCount;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of 0.02 s.</summary>
        public static void Frame()
        {
            frameCount++;
            foreach (MonoBehaviour b in LiveBehaviours().Where(b => !b.started))
                if (!b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            // Exactly one FixedUpdate and one physics step run per frame, with a fixed 0.02 s
            // delta. In Unity the frame time varies and FixedUpdate runs zero or more times a
            // frame.
            Each("FixedUpdate");
            Physics2D.Step();
            Input.SendMouseMessages();
            Each("Update");
            foreach (Coroutine c in coroutines.ToList())
                if (c.owner.destroyed || c.done) coroutines.Remove(c);
                else if (c.owner.go.activeInHierarchy && c.Due()) c.MoveNext();
            Each("LateUpdate");
            Mirror.NetworkServer.CheckSyncVars();
            foreach (var entry in pendingDestroy.Where(e => e.due <= Time.time + 1e-4f).ToList())
            {
                pendingDestroy.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Step); i > 0; i--) Frame();
        }

        /// <summary>Empties the world and the scenes and resets time, input, Random and the stand-ins' statics.</summary>
        public static void Reset()
        {
            roots.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            frameCount = 0;
            SceneManager.Reset();
            Input.Reset();
            Random.Reset();
            Physics2D.Reset();
            Mirror.NetworkServer.Reset();
        }

        /// <summary>A GameObject outside every scene, as a prefab asset is: it gets no messages and is found by nothing.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        internal static void AddRoot(GameObject go)
        {
            go.parent = null;
            go.inWorld = true;
            roots.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject root in roots.ToList())
                foreach (GameObject go in Live(root)) yield return go;
        }

        static IEnumerable<GameObject> Live(GameObject go)
        {
            if (go.destroyed || !go.activeSelf) yield break;
            yield return go;
            foreach (GameObject child in go.children.ToList())
                foreach (GameObject g in Live(child)) yield return g;
        }

        internal static IEnumerable<MonoBehaviour> LiveBehaviours()
            => LiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        static void Each(string message)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Send(b, message);
        }

        /// <summary>Calls the most derived declaration of a message on the behaviour's runtime type, if any.</summary>
        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(b, args);
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        /// <summary>Awake for every behaviour under go that is now active and has not had it.</summary>
        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (GameObject g in Live(go).ToList())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                    if (!b.awoken && !b.destroyed) Awake(b);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            c.MoveNext();
            if (!c.done) coroutines.Add(c);
            return c;
        }

        /// <summary>
        /// Sends OnDisable but never OnDestroy, unlike Unity, which calls OnDestroy on destroyed
        /// behaviours that were active. Destroying a Transform does nothing here, whereas Unity
        /// refuses it with an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (MonoBehaviour b in Live(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                    if (b.enabled) Send(b, "OnDisable");
                foreach (GameObject g in go.Tree().ToList())
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) Destroyed(c);
                }
                if (go.parent != null) go.parent.children.Remove(go);
                else roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Send(b, "OnDisable");
                c.go.components.Remove(c);
                Destroyed(c);
            }
        }

        static void Destroyed(Component c)
        {
            c.destroyed = true;
            if (c is Mirror.NetworkIdentity identity) identity.Unspawned();
        }

        /// <summary>Copies a hierarchy with every component and field value, pointing references inside it at the copy.</summary>
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = Clone(source, null, map, pairs);
            foreach (var (from, to) in pairs)
                for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized) f.SetValue(to, Remap(f.GetValue(from), map));
            foreach (var (from, to) in pairs)
                if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            return copy;
        }

        static GameObject Clone(GameObject source, GameObject parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) copy.SetActive(false);
            copy.parent = parent;
            parent?.children.Add(copy);
            map[source] = copy;
            foreach (Component c in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AddInternal(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));
            foreach (GameObject child in source.children) Clone(child, copy, map, pairs);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
                default:
                    return value;
            }
        }
    }

    public static class Time
    {
        public static float time => (float)(Engine.frameCount * 0.02);
        public static float deltaTime => Engine.Step;
        public static float fixedDeltaTime => Engine.Step;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        float resumeAt;
        int resumeFrame;

        internal bool Due() => Engine.frameCount >= resumeFrame && Time.time >= resumeAt - 1e-4f;

        internal void MoveNext()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
            if (done) return;
            resumeFrame = Engine.frameCount + 1;
            resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects()
        {
            bool kept = name == "DontDestroyOnLoad";
            string sceneName = name;
            return Engine.roots.Where(r => kept ? r.kept : !r.kept && sceneName == SceneManager.active).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static string active = "";

        /// <summary>Raised after a load; the host lays the scene's objects here, as the engine would from the scene file.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = active };
        public static Scene GetSceneByName(string name) => new Scene { name = name };

        public static void LoadScene(string sceneName)
        {
            // The load, sceneLoaded included, completes within this call. Unity's LoadScene
            // completes it in the next frame.
            foreach (GameObject root in Engine.roots.Where(r => !r.kept).ToList()) Engine.DestroyNow(root);
            active = sceneName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            Mirror.NetworkManager.SceneLoaded(sceneName);
        }

        internal static void Reset()
        {
            active = "";
            sceneLoaded = null;
        }
    }
}
