// Stand-in for the Unity engine (not rebuilt here): cameras, lights, renderers, meshes, materials,
// textures, sprites, fonts and text assets. Nothing is drawn; each object keeps its fields.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Renderers and filters tag their private copies with instanceOwner so each copy is made once,
    /// and Renderer.bounds builds its box from the mesh's cached min and max corners.
    /// </summary>
    public class Camera : Behaviour
    {
        // Set by the host to name the main camera; otherwise the first active, enabled camera is main.
        public static Camera hostMain;

        /// <summary>
        /// Unlike Unity, which returns the first enabled camera tagged MainCamera, this uses
        /// hostMain or else the first active, enabled camera of any tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (hostMain != null) return hostMain;
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        float setAspect = -1f;

        public float aspect
        {
            get { return setAspect > 0f ? setAspect : (float)Screen.width / Screen.height; }
            set { setAspect = value; }
        }

        public void ResetAspect() { setAspect = -1f; }

        /// <summary>
        /// Does nothing, unlike Unity, which draws the camera's view into its target texture or the
        /// screen.
        /// </summary>
        public void Render() { }
    }

    public class Light : Behaviour { }

    public class ReflectionProbe : Behaviour { }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[1];

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new Material[] { value }; }
        }

        // As in Unity: reading gives the renderer its own copies of its materials, made once.
        public Material material
        {
            get { return materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null && m_Materials[i].instanceOwner != this)
                    {
                        m_Materials[i] = new Material(m_Materials[i]);
                        m_Materials[i].name += " (Instance)";
                        m_Materials[i].instanceOwner = this;
                    }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); }
        }

        // World box of the MeshFilter's mesh, or a point at the object's position.
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh m = f != null ? f.sharedMesh : null;
                if (m == null || m.m_Vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = m.m_Min, hi = m.m_Max;
                Bounds b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
                    b.Encapsulate(new Bounds(transform.TransformPoint(c), Vector3.zero));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // As in Unity: reading gives the filter its own copy of the mesh, made once.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh.instanceOwner != this)
                {
                    Mesh copy = new Mesh();
                    copy.name = m_Mesh.name + " Instance";
                    copy.vertices = m_Mesh.vertices;
                    copy.uv = m_Mesh.uv;
                    copy.instanceOwner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public class Mesh : Object
    {
        internal Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        internal Vector3 m_Min, m_Max;
        internal MeshFilter instanceOwner;

        // The arrays are copied both ways, as in Unity.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = (Vector2[])value.Clone(); }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Min = m_Max = Vector3.zero; return; }
            m_Min = m_Max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                m_Min = new Vector3(Math.Min(m_Min.x, v.x), Math.Min(m_Min.y, v.y), Math.Min(m_Min.z, v.z));
                m_Max = new Vector3(Math.Max(m_Max.x, v.x), Math.Max(m_Max.y, v.y), Math.Max(m_Max.z, v.z));
            }
        }

        /// <summary>
        /// Empty: this stub keeps no tangents, while Unity computes them from normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
    }

    public class Shader : Object
    {
        static Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Never gives null: an unknown name makes and caches a new shader of that name, whereas
        /// Unity returns null when no shader matches.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s)) { s = new Shader(); s.name = name; found[name] = s; }
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal Renderer instanceOwner;

        public Material(Shader shader)
        {
            this.shader = shader;
            colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color c; colors.TryGetValue(name, out c); return c; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; textures.TryGetValue(name, out t); return t; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int anisoLevel { get; set; } = 1;
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] imageData;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mip flag are ignored; Unity uses them for the pixel layout and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        // Nothing is drawn, so every pixel is blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public Color GetPixel(int x, int y) { return new Color(0f, 0f, 0f, 0f); }
        public void Apply() { }
    }

    public static class ImageConversion
    {
        // Reads the width and height of a PNG or JPEG and keeps the bytes; false for anything else.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        /// <summary>
        /// markNonReadable is ignored and no pixels are decoded; Unity decodes the image into the
        /// texture, resizing and reformatting it.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            int w = 0, h = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    // SOF0..SOF15 carry the size, except DHT (C4), JPG (C8) and DAC (CC).
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            if (w <= 0 || h <= 0) return false;
            tex.width = w;
            tex.height = h;
            tex.imageData = data;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// The depth-buffer bits are ignored; Unity allocates a depth buffer of that size.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// Pivot and pixelsPerUnit are ignored here, while Unity stores them on the sprite and uses
        /// them to size and place it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            return s;
        }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }

        // The .ttf/.otf files under /usr/share/fonts and ~/.fonts.
        public static string[] GetPathsToOSFonts()
        {
            List<string> paths = new List<string>();
            string home = Environment.GetEnvironmentVariable("HOME") ?? "";
            foreach (string dir in new string[] { "/usr/share/fonts", Path.Combine(home, ".fonts") })
            {
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext == ".ttf" || ext == ".otf") paths.Add(f);
                }
            }
            return paths.ToArray();
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }

        public TextAsset(string text) { this.text = text; }
    }

    // Named only by a `using static`; nothing in it is used.
    public sealed class GraphicsBuffer { }
}
