// Stand-in for Unity's engine (UnityEngine.UI mesh effects): UIVertex, VertexHelper, BaseMeshEffect, Shadow and Outline, working on vertex lists.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;

        public static readonly UIVertex simpleVert = new UIVertex { normal = Vector3.back, color = new Color32(255, 255, 255, 255) };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public VertexHelper() { }

        public VertexHelper(Mesh m)
        {
            for (int i = 0; i < m.vertices.Length; i++)
            {
                UIVertex v = UIVertex.simpleVert;
                v.position = m.vertices[i];
                if (i < m.colors32.Length) v.color = m.colors32[i];
                if (i < m.uv.Length) v.uv0 = m.uv[i];
                if (i < m.normals.Length) v.normal = m.normals[i];
                verts.Add(v);
            }
            indices.AddRange(m.triangles);
        }

        public int currentVertCount { get { return verts.Count; } }

        public void Clear()
        {
            verts.Clear();
            indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }

        // Each three vertices of the stream are one triangle.
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (UIVertex v in verts)
            {
                indices.Add(this.verts.Count);
                this.verts.Add(v);
            }
        }

        // The triangles as a stream of three vertices each.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in indices) stream.Add(verts[i]);
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.vertices = verts.ConvertAll(v => v.position).ToArray();
            mesh.colors32 = verts.ConvertAll(v => v.color).ToArray();
            mesh.uv = verts.ConvertAll(v => v.uv0).ToArray();
            mesh.normals = verts.ConvertAll(v => v.normal).ToArray();
            mesh.triangles = indices.ToArray();
        }

        public void Dispose() { }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        // Unity 5.2's form, kept for effects that override it.
        public virtual void ModifyMesh(Mesh mesh)
        {
            using (VertexHelper vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);

        protected Shadow() { }

        // Copies vertices start..end-1 to the end of the list and turns the originals into the
        // shadow: moved by (x, y), in the effect colour.
        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);
                vt.position.x += x;
                vt.position.y += y;
                Color32 c = color;
                c.a = (byte)(c.a * verts[i].color.a / 255);
                vt.color = c;
                verts[i] = vt;
            }
        }

        protected void Apply(VertexHelper vh, params Vector2[] offsets)
        {
            List<UIVertex> output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            int start = 0;
            foreach (Vector2 o in offsets)
            {
                int end = output.Count;
                ApplyShadowZeroAlloc(output, effectColor, start, end, o.x, o.y);
                start = end;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (IsActive())
            {
                Apply(vh, effectDistance);
            }
        }
    }

    /// <summary>
    /// Unlike Unity's Outline, which draws the shadow four times at plus and minus x and y of
    /// effectDistance, this one keeps Shadow's ModifyMesh and draws one copy at effectDistance.
    /// </summary>
    public class Outline : Shadow
    {
        protected Outline() { }
    }
}
