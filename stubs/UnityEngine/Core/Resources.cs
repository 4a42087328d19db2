// Stand-in for Unity's engine (UnityEngine): Resources, answering blank placeholders for the missing art and prefabs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>How many blank assets LoadAll answers for any folder.</summary>
        const int LoadAllCount = 32;

        /// <summary>Set by the host: puts in a missing prefab (path, blank asset) what it carries; what it adds becomes the asset's.</summary>
        public static Action<string, GameObject> Contents;

        /// <summary>What a placeholder GameObject adds on GetComponent, as the missing prefab would have carried it.</summary>
        internal static bool Answers(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && t != typeof(Camera) && !AddedByGame.Contains(t);
        }

        /// <summary>Set by the host: scripts that the game adds to its objects itself, which no prefab carries.</summary>
        public static readonly HashSet<Type> AddedByGame = new HashSet<Type>();

        internal static Object Blank(Type t, string name)
        {
            Object o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            string key = systemTypeInstance.FullName + ":" + path;
            if (!cache.TryGetValue(key, out o))
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    o = ((GameObject)Load(path, typeof(GameObject))).GetComponent(systemTypeInstance);
                }
                else if (systemTypeInstance == typeof(GameObject))
                {
                    GameObject go = new GameObject(name, true, false);
                    go.asset = go.placeholder = true;
                    Contents?.Invoke(path, go);
                    foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    {
                        Frames.objects.Remove(t.go);
                        t.go.asset = t.go.placeholder = true;
                    }
                    o = go;
                }
                else
                {
                    o = Blank(systemTypeInstance, name);
                }
                cache[key] = o;
            }
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Enumerable.Range(0, LoadAllCount).Select(i => Load<T>(path + "/" + i)).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
