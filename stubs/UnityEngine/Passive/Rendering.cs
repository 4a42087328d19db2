// Stand-in for Unity's engine (UnityEngine rendering): textures, sprites, materials, meshes and renderers keep their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
    }

    // A blank texture; a placeholder is 8 x 8.
    public class Texture2D : Texture
    {
        public Texture2D() : this(8, 8) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;

        /// <summary>
        /// The depth argument is ignored here, unlike Unity, which keeps it as the depth buffer's
        /// bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        // A placeholder: the whole of a blank texture.
        public Sprite()
        {
            texture = new Texture2D();
            rect = new Rect(0, 0, texture.width, texture.height);
        }

        public Rect textureRect { get { return rect; } }

        /// <summary>
        /// The pivot is dropped, unlike Unity, which gives the sprite that pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material() { }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; properties = new Dictionary<string, object>(source.properties); }

        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) ? (float)v : 0f; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { object v; return properties.TryGetValue(name, out v) ? (Vector4)v : Vector4.zero; }
        public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST.offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { properties[name + "_ST.scale"] = value; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors32 = new Color32[0];
            triangles = new int[0];
        }

        public void RecalculateBounds() { }
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public int sortingOrder;
        public string sortingLayerName = "Default";

        /// <summary>
        /// Unlike Unity, whose getter hands back a copy of the material for this renderer, this
        /// returns the shared material itself, so changes reach every renderer sharing it.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color = Color.white;
    }
}
