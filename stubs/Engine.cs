// Stand-in for the Unity engine's player loop: the life cycle (Awake, OnEnable, Start, Update,
// FixedUpdate, OnDisable), coroutines, end-of-frame destroys and scene loading, plus Time,
// SceneManager, Application, Debug, Cursor, Screen and Gizmos. Engine itself is the host's side:
// the start registers its scene builders here and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float dt = 0.02f;
        public static float time;
        public static int frame;
        public static int scene = -1;
        public static bool quit;
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int? pendingScene;
        static bool building;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        class Routine { public MonoBehaviour owner; public IEnumerator body; public float wake; public int frame; }

        // Destroys the scene's objects, builds scene n with its fields wired, then wakes it.
        public static void Load(int n)
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent is null).ToArray()) Kill(go);
            objects.Clear();
            routines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            scene = n;
            building = true;
            try { scenes[n](); }
            finally { building = false; }
            foreach (GameObject go in objects.Where(g => g.transform.parent is null).ToArray())
                if (go.activeSelf) Activate(go, true);
        }

        // Takes an object out of the scene as a prefab: it and its children never run.
        public static GameObject Prefab(GameObject go)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>())
            {
                t.gameObject.prefab = true;
                objects.Remove(t.gameObject);
            }
            return go;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)MathF.Round(seconds / dt); i > 0 && !quit; i--) Frame();
        }

        public static void Frame()
        {
            SendAll("FixedUpdate");
            Physics.Step();
            SendAll("Update");
            foreach (Routine r in routines.ToArray())
            {
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (r.frame != frame && time + 1e-4f >= r.wake) Advance(r);
            }
            foreach (Object o in destroyQueue.ToArray())
            {
                if (o is GameObject go) Kill(go);
                else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            }
            destroyQueue.Clear();
            if (pendingScene is int n) Load(n);
            time += dt;
            frame++;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Advance(r);
        }

        static void Advance(Routine r)
        {
            r.frame = frame;
            if (!r.body.MoveNext()) routines.Remove(r);
            else r.wake = r.body.Current is WaitForSeconds w ? time + w.seconds : 0;
        }

        // Runs Awake once and OnEnable on each behaviour of an object that became active, and
        // OnDisable on one that became inactive, children included.
        internal static void Activate(GameObject go, bool on)
        {
            if (building || go.prefab) return;
            foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (on && go.activeInHierarchy) Wake(m);
                else if (!on && m.enabled) Send(m, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        internal static void Wake(MonoBehaviour m)
        {
            if (building || m.gameObject.prefab || m.destroyed) return;
            if (!m.awoken)
            {
                m.awoken = true;
                Send(m, "Awake");
            }
            if (m.enabled && m.gameObject.activeInHierarchy) Send(m, "OnEnable");
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy) Activate(go, false);
            foreach (Transform t in go.GetComponentsInChildren<Transform>())
            {
                t.gameObject.destroyed = true;
                t.gameObject.components.ForEach(c => c.destroyed = true);
                objects.Remove(t.gameObject);
            }
        }

        static bool Live(MonoBehaviour m) => !m.destroyed && m.enabled && m.gameObject.activeInHierarchy;

        // Start runs once, before the first FixedUpdate or Update of an enabled, active behaviour.
        static void SendAll(string message)
        {
            foreach (MonoBehaviour m in objects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
            {
                if (!Live(m)) continue;
                if (!m.started)
                {
                    m.started = true;
                    Send(m, "Start");
                }
                if (Live(m)) Send(m, message);
            }
        }

        // Finds a message by name, private ones too, and logs what it throws, as the engine does.
        internal static void Send(MonoBehaviour m, string message, params object[] args)
        {
            Type type = m.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
                methods[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method?.Invoke(m, method.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float deltaTime => Engine.dt;
    }

    public static class Application
    {
        public static void Quit() => Engine.quit = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    // The editor draws gizmos; here they draw nothing.
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loads at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
    }
}
