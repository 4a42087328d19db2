// Stand-in for Unity's engine (UnityEngine): GameObject, its components and active state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true, placeholder, asset;
        Transform tf;

        /// <summary>
        /// Any string can be stored as the tag here, whereas Unity throws when a tag not defined in
        /// the tag manager is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components) : this(name, false, true)
        {
            foreach (Type t in components ?? new Type[0])
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect, bool register)
        {
            this.name = name;
            tf = rect ? new RectTransform() : new Transform();
            tf.go = this;
            components.Add(tf);
            if (register)
            {
                Frames.objects.Add(this);
            }
        }

        public Transform transform { get { return tf; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (tf.parent == null || tf.parent.go.activeInHierarchy); } }

        public bool CompareTag(string tag) { return this.tag == tag; }

        internal void SwapTransform(Transform t)
        {
            t.go = this;
            t.CopyFrom(tf);
            components[0] = tf = t;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (was && !value)
            {
                Frames.Deactivate(this);
            }
            else if (!was && activeInHierarchy)
            {
                Frames.Activate(this);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            WakeComponents();
            return c;
        }

        void WakeComponents()
        {
            foreach (Component x in components.ToArray())
            {
                Frames.Activate(x);
            }
        }

        internal Component Attach(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(tf is RectTransform))
                {
                    SwapTransform(new RectTransform());
                }
                return tf;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(r.m_Type0.IsInstanceOfType))
                {
                    Attach(r.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            Component c = components.FirstOrDefault(type.IsInstanceOfType);
            // On a placeholder object, a missing component is created, filled and activated when
            // it is asked for; Unity's GetComponent never adds a component and returns null.
            if (c == null && placeholder && Resources.Answers(type))
            {
                c = Attach(type);
                Filler.Fill(c);
                Frames.Activate(c);
            }
            return c;
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            for (int i = 0; i < tf.childCount; i++)
            {
                foreach (GameObject g in tf.GetChild(i).go.Tree(includeInactive))
                {
                    yield return g;
                }
            }
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            // The object itself is searched whether active or not, as Unity documents.
            T found = components.OfType<T>().Concat(GetComponentsInChildren<T>(includeInactive)).FirstOrDefault();
            // On a placeholder that is searched, a failed search falls back to GetComponent, which
            // may add the component; Unity would return null here.
            return found != null || !placeholder || !(includeInactive || activeInHierarchy) ? found : GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }

        public T[] GetComponentsInParent<T>()
        {
            List<T> found = new List<T>();
            // Every ancestor is searched, active or not, whereas Unity's GetComponentsInParent
            // without includeInactive skips inactive objects.
            for (Transform t = tf; t != null; t = t.parent)
            {
                found.AddRange(t.go.components.OfType<T>());
            }
            return found.ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            for (int i = tf.childCount - 1; i >= 0; i--)
            {
                tf.GetChild(i).go.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                Frames.Teardown(c);
            }
            if (tf.parentTf != null)
            {
                tf.parentTf.children.Remove(tf);
                tf.parentTf = null;
            }
            destroyed = true;
            Frames.objects.Remove(this);
        }
    }
}
