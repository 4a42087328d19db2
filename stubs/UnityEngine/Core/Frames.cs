// Stand-in for Unity's engine (UnityEngine): the player loop (Frames, driven by the host and tests) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Frames
    {
        internal class Timer
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Timer> timers = new List<Timer>();
        static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int loading;
        internal static bool inFrame;

        /// <summary>Game seconds ahead within which a pending animation end event or WaitForSeconds keeps the game from being Idle.</summary>
        const float IdleHorizon = 10f;

        /// <summary>No request in flight, no scene load, Start or animation end event pending, no coroutine waiting on a request or load or within IdleHorizon.</summary>
        public static bool Idle
        {
            get
            {
                return WWW.InFlight == 0 && !SceneManager.Pending && !behaviours.Any(b => b.live && !b.started)
                    && !timers.Any(t => t.at - Time.time < IdleHorizon)
                    && !routines.Any(c => c.waitingOn is WWW || c.waitingOn is AsyncOperation
                        || (c.waitingOn is WaitForSeconds && c.resumeAt - Time.time < IdleHorizon));
            }
        }

        /// <summary>One frame of 1/60 s game time (times timeScale): requests, scene load, Start, FixedUpdate, Update, animation end events, coroutines, LateUpdate, destroys, end of frame.</summary>
        public static void Step()
        {
            inFrame = true;
            try
            {
                Time.Advance();
                WWW.Complete();
                SceneManager.RunPending();
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (!b.started && b.live)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
                }
                Time.fixedAccum += Time.deltaTime;
                while (Time.fixedAccum >= Time.fixedDeltaTime)
                {
                    Time.fixedAccum -= Time.fixedDeltaTime;
                    Time.inFixed = true;
                    Run("FixedUpdate");
                    Time.inFixed = false;
                }
                Run("Update");
                foreach (Timer t in timers.ToArray())
                {
                    if (Time.time >= t.at && timers.Remove(t) && !t.owner.destroyed)
                    {
                        Call(t.owner, t.method);
                    }
                }
                Resume(false);
                Run("LateUpdate");
                foreach (var d in destroys.ToArray())
                {
                    if (Time.time >= d.Value && destroys.Remove(d))
                    {
                        d.Key.DestroyNow();
                    }
                }
                Resume(true);
                Input.EndFrame();
            }
            finally
            {
                inFrame = false;
            }
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause on each live behaviour, as Unity sends it.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                MethodInfo m = b.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
                if (m != null && b.live && !b.destroyed)
                {
                    m.Invoke(b, new object[] { paused });
                }
            }
        }

        /// <summary>Drops every object (they count as destroyed; no callbacks run), the scene, timers and requests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            timers.Clear();
            destroys.Clear();
            loading = 0;
            Time.Reset();
            Input.ClearTouches();
            Input.SetMouse(Vector3.zero, false);
            Input.EndFrame();
            WWW.Abandon();
            SceneManager.Reset();
            Resources.cache.Clear();
            PlayerPrefs.Reload();
        }

        static void Run(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b.live && !b.destroyed)
                {
                    Call(b, method);
                }
            }
        }

        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (!c.done && c.Ready(endOfFrame))
                {
                    c.Advance();
                }
            }
        }

        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo m;
            if (!methods.TryGetValue((type, name), out m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                IEnumerator e = m.Invoke(b, null) as IEnumerator;
                if (e != null)
                {
                    b.StartCoroutine(e);
                }
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        internal static void AddTimer(MonoBehaviour b, string method, float time)
        {
            timers.Add(new Timer { owner = b, method = method, at = Time.time + time });
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (!obj.destroyQueued || t > 0f)
            {
                obj.destroyQueued = t <= 0f;
                destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        /// <summary>Set by the host: the project's script execution order; a lower order runs Start and the updates first (0 unless named).</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        static int Order(MonoBehaviour b)
        {
            int order;
            return ExecutionOrder.TryGetValue(b.GetType(), out order) ? order : 0;
        }

        static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || loading > 0 || b.go.asset || !b.go.activeInHierarchy)
            {
                return;
            }
            if (!b.awoken)
            {
                // The list stays in execution order: a script goes after every one of its order or lower.
                int order = Order(b), at = behaviours.Count;
                while (at > 0 && Order(behaviours[at - 1]) > order)
                {
                    at--;
                }
                behaviours.Insert(at, b);
                b.RunAwake();
            }
            if (b.enabled && !b.live && !b.destroyed && b.go.activeInHierarchy)
            {
                b.RunEnable();
            }
        }

        internal static void Activate(Component c)
        {
            if (c is MonoBehaviour)
            {
                Wake((MonoBehaviour)c);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                WakeTree(go);
            }
        }

        static void WakeTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Activate(c);
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                if (go.transform.GetChild(i).go.active)
                {
                    WakeTree(go.transform.GetChild(i).go);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null)
                {
                    if (b.live)
                    {
                        b.RunDisable();
                    }
                    b.StopAllCoroutines();
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).go;
                if (child.active)
                {
                    Deactivate(child);
                }
            }
        }

        internal static void Teardown(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.live)
                {
                    b.RunDisable();
                }
                if (b.awoken)
                {
                    Call(b, "OnDestroy");
                }
                b.StopAllCoroutines();
                b.CancelInvoke();
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        const float Frame = 1f / 60f;
        internal static float fixedAccum;
        internal static bool inFixed;
        static float scale = 1f;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : Frame * scale; } }
        public static float unscaledDeltaTime { get { return Frame; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale { get { return scale; } set { scale = value; } }
        public static int frameCount { get; private set; }

        /// <summary>Frame time, not the wall clock: the stand-in's frames take no real time.</summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += Frame;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedAccum = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
