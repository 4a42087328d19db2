// Stand-in for Unity's engine (UnityEngine): Transform and RectTransform, the object hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTf;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal virtual void CopyFrom(Transform t)
        {
            parentTf = t.parentTf;
            children = t.children;
            localPos = t.localPosition;
            localRot = t.localRot;
            localScl = t.localScl;
            foreach (Transform c in children)
            {
                c.parentTf = this;
            }
            if (parentTf != null)
            {
                parentTf.children[parentTf.children.IndexOf(t)] = this;
            }
        }

        public Transform parent { get { return parentTf; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }

        public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentTf == null ? localPosition : parentTf.TransformPoint(localPosition); }
            set { localPosition = parentTf == null ? value : parentTf.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTf == null ? localRot : parentTf.rotation * localRot; }
            set { localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// Parent and own scales multiply axis by axis, ignoring rotation, so under a rotated
        /// parent with unequal scale this can differ from Unity, which reads the scale from the
        /// world matrix.
        /// </summary>
        public Vector3 lossyScale { get { return parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPosition;
            return parentTf == null ? v : parentTf.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTf == null ? p : parentTf.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPosition);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        // A zero scale keeps the value instead of collapsing it.
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Translate(Vector3 translation) { position += TransformDirection(translation); }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

        public void Rotate(Vector3 eulers) { localRot = localRot * Quaternion.Euler(eulers); }

        public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(d, worldUp);
            }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            if (parentTf != null)
            {
                parentTf.children.Remove(this);
            }
            parentTf = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != go.activeInHierarchy && !go.asset)
            {
                if (was)
                {
                    Frames.Deactivate(go);
                }
                else
                {
                    Frames.Activate(go);
                }
            }
        }

        public Transform GetChild(int index) { return children[index]; }

        public Transform FindChild(string n) { return Find(n); }

        public Transform Find(string n)
        {
            string[] parts = n.Split(new[] { '/' }, 2);
            foreach (Transform c in children)
            {
                Transform t = c.go.name != parts[0] ? null : parts.Length == 1 ? c : c.Find(parts[1]);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        List<Transform> Siblings { get { return parentTf != null ? parentTf.children : null; } }

        /// <summary>
        /// A root transform always gives 0 here, and SetSiblingIndex leaves it where it is, unlike
        /// Unity, which keeps and changes the order of the root objects in a scene.
        /// </summary>
        public int GetSiblingIndex() { return Siblings == null ? 0 : Siblings.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            if (s != null)
            {
                s.Remove(this);
                s.Insert(Mathf.Clamp(index, 0, s.Count), this);
            }
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        internal override void DestroyNow() { go.DestroyNow(); }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f);
        Vector2 anchoredPos, size = new Vector2(100f, 100f);

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            anchoredPos = new Vector2(t.localPos.x, t.localPos.y);
            localPos = new Vector3(0f, 0f, t.localPos.z);
        }

        Rect ParentRect { get { RectTransform p = parentTf as RectTransform; return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect; } }

        Vector2 AnchorRef
        {
            get
            {
                Rect r = ParentRect;
                Vector2 a = anchorMinV + Vector2.Scale(anchorMaxV - anchorMinV, pivotV);
                return new Vector2(r.x + r.width * a.x, r.y + r.height * a.y);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 a = AnchorRef + anchoredPos; return new Vector3(a.x, a.y, localPos.z); }
            set { anchoredPos = new Vector2(value.x, value.y) - AnchorRef; localPos.z = value.z; }
        }

        public Vector2 anchoredPosition { get { return anchoredPos; } set { anchoredPos = value; } }
        public Vector3 anchoredPosition3D { get { return new Vector3(anchoredPos.x, anchoredPos.y, localPos.z); } set { anchoredPos = value; localPos.z = value.z; } }
        public Vector2 anchorMin { get { return anchorMinV; } set { anchorMinV = value; } }
        public Vector2 anchorMax { get { return anchorMaxV; } set { anchorMaxV = value; } }
        public Vector2 pivot { get { return pivotV; } set { pivotV = value; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }

        public Rect rect
        {
            get
            {
                Rect r = ParentRect;
                Vector2 s = new Vector2(r.width * (anchorMaxV.x - anchorMinV.x), r.height * (anchorMaxV.y - anchorMinV.y)) + size;
                return new Rect(-pivotV.x * s.x, -pivotV.y * s.y, s.x, s.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPos - Vector2.Scale(size, pivotV); }
            set
            {
                Vector2 d = value - offsetMin;
                size -= d;
                anchoredPos += Vector2.Scale(d, Vector2.one - pivotV);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPos + Vector2.Scale(size, Vector2.one - pivotV); }
            set
            {
                Vector2 d = value - offsetMax;
                size += d;
                anchoredPos += Vector2.Scale(d, pivotV);
            }
        }
    }
}
