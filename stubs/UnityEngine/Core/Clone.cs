// Stand-in for Unity's engine (UnityEngine): Instantiate's copy of an object, or of a whole hierarchy with its components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(src, map);
            foreach (KeyValuePair<Object, Object> p in map)
            {
                if (p.Key is Component)
                {
                    CopyFields((Component)p.Key, (Component)p.Value, map);
                }
            }
            root.name = src.name + "(Clone)";
            if (parent != null)
            {
                root.transform.parentTf = parent;
                parent.children.Add(root.transform);
            }
            if (pos.HasValue)
            {
                root.transform.position = pos.Value;
                root.transform.rotation = rot.Value;
            }
            else if (parent == null)
            {
                root.transform.position = src.transform.position;
                root.transform.rotation = src.transform.rotation;
            }
            if (src.placeholder)
            {
                foreach (GameObject g in map.Values.OfType<GameObject>())
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Filler.Fill(c);
                    }
                }
            }
            Frames.Activate(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name, src.transform is RectTransform, true);
            g.tag = src.tag;
            g.layer = src.layer;
            g.active = src.active;
            g.placeholder = src.placeholder;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CopyTree(child.go, map);
                cg.transform.parentTf = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        /// <summary>
        /// Scripts get their serialized fields, as Unity copies them; engine components all their values but their
        /// event objects (a clone keeps its own). References into the original point at the clone's parts.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            HashSet<FieldInfo> serialized = new HashSet<FieldInfo>(Filler.Fields(src.GetType(), true));
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(MonoBehaviour) || (t == typeof(Transform) && (f.Name == "parentTf" || f.Name == "children")) || (Filler.IsGame(t) && !serialized.Contains(f)))
                    {
                        continue;
                    }
                    object v = f.GetValue(src);
                    if (v == null || v is Object || v is string || v is ValueType || v is Array || (v is IList && v.GetType().IsGenericType))
                    {
                        f.SetValue(dst, Remap(v, map));
                    }
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            Object r;
            if ((object)o != null)
            {
                return map.TryGetValue(o, out r) ? r : o;
            }
            Array a = v as Array;
            if (a != null && a.Rank == 1)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            IList list = v as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return v;
        }
    }
}
