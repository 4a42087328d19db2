// Stand-in for Unity's engine (UnityEngine): fills the serialized references that the missing scene files and prefabs would set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Filler
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static List<Type> chain = new List<Type>();

        internal static bool IsGame(Type t) { return t.Assembly != engine; }

        /// <summary>Unity's serialized fields of a script: public and not hidden or non-serialized, or [SerializeField].</summary>
        internal static IEnumerable<FieldInfo> Fields(Type type, bool hiddenToo)
        {
            for (Type t = type; t != null && IsGame(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool open = f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) && (hiddenToo || !f.IsDefined(typeof(HideInInspector)));
                    if (!f.IsInitOnly && (open || f.IsDefined(typeof(SerializeField))))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static void FillScene()
        {
            foreach (GameObject go in Frames.objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    Fill(c);
                }
            }
        }

        /// <summary>
        /// Each null field gets the scene's instance of a game script, else a new child named after the field
        /// carrying what it needs, whose own fields are filled in turn. A type already being filled further up
        /// this chain gets nothing new (its field stays null), so filling ends.
        /// </summary>
        internal static void Fill(Component c)
        {
            Type type = c.GetType();
            if (!IsGame(type) || chain.Contains(type))
            {
                return;
            }
            chain.Add(type);
            try
            {
                foreach (FieldInfo f in Fields(type, false))
                {
                    if (f.GetValue(c) == null)
                    {
                        f.SetValue(c, Value(c, f.FieldType, f.Name));
                    }
                    else if (f.GetValue(c) is Array a && typeof(Component).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        // An array the code sizes (new T[3]) gets from the scene file a child object for each element.
                        for (int i = 0; i < a.Length; i++)
                        {
                            if (a.GetValue(i) == null)
                            {
                                Component made = Child(c, f.Name + i, f.FieldType.GetElementType().Namespace == "UnityEngine.UI").Attach(f.FieldType.GetElementType());
                                Fill(made);
                                a.SetValue(made, i);
                            }
                        }
                    }
                }
            }
            finally
            {
                chain.Remove(type);
            }
        }

        static object Value(Component owner, Type t, string name)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t == typeof(GameObject))
            {
                return Child(owner, name, false);
            }
            // Unity's serializer never leaves an array or list null: one the scene file doesn't fill is empty.
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);
            }
            if (t.IsAbstract || !typeof(Object).IsAssignableFrom(t))
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(t))
            {
                return Child(owner, name, t == typeof(RectTransform)).transform;
            }
            if (!typeof(Component).IsAssignableFrom(t))
            {
                return Resources.Blank(t, name);
            }
            if (IsGame(t))
            {
                // Only a whole-scene script is shared: one the scene's builder made (not a filled or prefab part) and
                // holds once, as a manager or a window. Two fields of one object (an OK and a Cancel label) are two parts, never one.
                Component[] scene = Frames.objects.Where(g => !g.placeholder).SelectMany(g => g.components).Where(t.IsInstanceOfType).Take(2).ToArray();
                Component existing = scene.Length == 1 ? scene[0] : null;
                if (existing != null && !Fields(owner.GetType(), true).Any(x => ReferenceEquals(x.GetValue(owner), existing)))
                {
                    return existing;
                }
            }
            if (chain.Contains(t))
            {
                return null;
            }
            GameObject child = Child(owner, name, t.Namespace == "UnityEngine.UI");
            Component made = child.Attach(t);
            Fill(made);
            return made;
        }

        static GameObject Child(Component owner, string name, bool rect)
        {
            GameObject parent = owner.gameObject;
            GameObject g = new GameObject(name, rect || parent.transform is RectTransform, !parent.asset);
            g.asset = parent.asset;
            g.placeholder = true;
            g.transform.parentTf = parent.transform;
            parent.transform.children.Add(g.transform);
            return g;
        }
    }
}
