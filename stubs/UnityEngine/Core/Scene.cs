// Stand-in for Unity's engine (UnityEngine): SceneManager and AsyncOperation, scenes built by the builders the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only isDone is offered, set once the load has run; Unity's AsyncOperation also reports
    /// progress and can hold activation back.
    /// </summary>
    public class AsyncOperation
    {
        internal string scene;
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static List<AsyncOperation> queue = new List<AsyncOperation>();
        static string active = "";

        internal static bool Pending { get { return queue.Count > 0; } }

        /// <summary>Names the code that builds a scene's objects in place of Unity's scene file.</summary>
        public static void RegisterBuilder(string sceneName, Action builder) { builders[sceneName] = builder; }

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        /// <summary>Loads at once when called between frames; from inside a frame, at the start of the next one, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            if (Frames.inFrame)
            {
                LoadSceneAsync(sceneName);
            }
            else
            {
                Load(sceneName);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation { scene = sceneName };
            queue.Add(op);
            return op;
        }

        /// <summary>
        /// Every queued load runs here in one call, oldest first, each replacing the last scene, so
        /// the last one queued stays active; Unity spreads an async load over frames.
        /// </summary>
        internal static void RunPending()
        {
            while (queue.Count > 0)
            {
                AsyncOperation op = queue[0];
                queue.RemoveAt(0);
                Load(op.scene);
                op.isDone = true;
            }
        }

        internal static void Reset()
        {
            queue.Clear();
            active = "";
        }

        static void Load(string sceneName)
        {
            Action builder;
            if (!builders.TryGetValue(sceneName, out builder))
            {
                Debug.LogError("Scene '" + sceneName + "' has no builder");
                return;
            }
            foreach (GameObject go in Frames.objects.Where(g => g.transform.parent == null).ToArray())
            {
                go.DestroyNow();
            }
            active = sceneName;
            Frames.loading++;
            try
            {
                builder();
                Filler.FillScene();
            }
            finally
            {
                Frames.loading--;
            }
            foreach (GameObject go in Frames.objects.Where(g => g.transform.parent == null).ToArray())
            {
                Frames.Activate(go);
            }
            // Then OnLevelWasLoaded(build index: the order the scenes were registered in) on each active script.
            int level = builders.Keys.ToList().IndexOf(sceneName);
            foreach (MonoBehaviour b in Frames.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray())
            {
                try
                {
                    b.GetType().GetMethod("OnLevelWasLoaded", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(int) }, null)?.Invoke(b, new object[] { level });
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException);
                }
            }
        }
    }
}
