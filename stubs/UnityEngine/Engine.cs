// The host's side of the engine stand-in (not a Unity type): the frame loop the host drives, scene
// loading through a host callback, delayed calls, message dispatch by name, and the count of exceptions
// that callbacks threw (each is logged with its stack and the loop goes on, as in Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> built = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static List<Object> pendingDestroy = new List<Object>();
        static List<(float time, int frame, Action action)> timers = new List<(float, int, Action)>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static bool buildingAssets;
        static string pendingScene;
        static Action sceneLoaded;
        static float fixedTime;

        public static Action<string> sceneBuilder;
        public static int exceptions;

        // Builds prefabs: objects made inside get no messages and stay out of the scene.
        public static T Asset<T>(Func<T> build)
        {
            buildingAssets = true;
            try { return build(); }
            finally { buildingAssets = false; }
        }

        public static void Delay(float seconds, Action action) { timers.Add((Time.time + seconds, Time.frameCount, action)); }

        // Loads a scene at the end of the frame: the old scene's objects are destroyed, then the host builds the new one.
        public static void LoadScene(string name, Action loaded = null)
        {
            pendingScene = name;
            sceneLoaded = loaded;
        }

        internal static void Add(Component c)
        {
            if (c is MonoBehaviour m) behaviours.Add(m);
            if (c is Collider col) colliders.Add(col);
            if (c is Rigidbody r) bodies.Add(r);
        }

        public static void Frame(float dt)
        {
            Time.time += dt;
            Time.timeSinceLevelLoad += dt;
            // Unlike Unity, no Time.maximumDeltaTime caps the catch-up: with fixedDeltaTime 0.02,
            // one Frame(1) runs 50 FixedUpdate and physics steps.
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            Each("Update");
            foreach (var t in timers.Where(t => t.time <= Time.time && t.frame < Time.frameCount).ToArray())
            {
                timers.Remove(t);
                Try(t.action);
            }
            foreach (var b in Live()) b.RunCoroutines();
            Each("LateUpdate");
            foreach (var b in Live()) b.NetworkFrame();
            Camera.current = Camera.main;
            // Sent once per frame whether or not any camera sees the object, with Camera.current
            // set to the main camera; Unity sends it once for each camera that renders the visible
            // object.
            foreach (var b in Live()) if (b.GetComponent<Renderer>() != null) Send(b, "OnWillRenderObject");
            EndOfFrame();
            Time.frameCount++;
            Input.keysDown.Clear();
        }

        static MonoBehaviour[] Live() { return behaviours.Where(b => b.gameObject.live && !b.destroyed).ToArray(); }

        static void Each(string message)
        {
            foreach (var b in Live())
                if (b.enabled && !b.started && b.gameObject.live) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live())
                if (b.enabled && b.started) Send(b, message);
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (pendingScene == null) return;
            var scene = pendingScene;
            var loaded = sceneLoaded;
            pendingScene = null;
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
            Time.timeSinceLevelLoad = 0;
            built.Clear();
            Asset(() => { sceneBuilder(scene); return 0; });
            var roots = built.Where(g => g.transform.parent == null).ToArray();
            foreach (var g in built) g.isAsset = false;
            foreach (var r in roots) r.Register();
            foreach (var r in roots) if (r.activeSelf) r.Propagate(true);
            loaded?.Invoke();
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            var list = go != null ? go.Tree().SelectMany(g => g.components).ToList() : new List<Component> { (Component)o };
            foreach (var c in list)
            {
                var b = c as Behaviour;
                if (b == null || !b.awoken) continue;
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                (b as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (var c in list)
            {
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
                colliders.Remove(c as Collider);
                bodies.Remove(c as Rigidbody);
                c.gameObject.components.Remove(c);
            }
            if (go == null) return;
            foreach (var g in go.Tree().ToArray()) { g.destroyed = true; objects.Remove(g); }
            go.transform.SetParent(null, false);
        }

        internal static void Send(Component target, string message, object arg = null)
        {
            MethodInfo m;
            var key = (target.GetType(), message, arg != null);
            if (!methods.TryGetValue(key, out m))
            {
                for (var t = target.GetType(); m == null && t != null; t = t.BaseType)
                {
                    var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == message).ToArray();
                    m = found.FirstOrDefault(x => x.GetParameters().Length == (arg != null ? 1 : 0)) ?? found.FirstOrDefault(x => x.GetParameters().Length == 0);
                }
                methods[key] = m;
            }
            if (m != null) Try(() => m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null));
        }

        internal static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                exceptions++;
                Debug.LogError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return false;
            }
        }
    }
}
