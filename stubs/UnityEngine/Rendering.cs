// Stand-in for Unity's rendering (renderers, materials, textures, meshes, lights, render settings):
// only what the game's scripts call; holds values and draws nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum AmbientMode { Flat }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 }
    public enum TextAlignment { Center }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // Every name resolves, so the game's runtime materials always get a shader.
        public static Shader Find(string name)
        {
            // Unlike Unity, where Find returns null for a shader name it does not know, any name
            // here gets a new Shader that is cached for later calls.
            if (!found.TryGetValue(name, out Shader s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        // URP's _BaseColor/_BaseMap and the built-in _Color/_MainTex name the same slot here.
        static readonly int ColorId = Shader.PropertyToID("_Color"), BaseColorId = Shader.PropertyToID("_BaseColor");
        static readonly int TexId = Shader.PropertyToID("_MainTex"), BaseTexId = Shader.PropertyToID("_BaseMap");
        Dictionary<int, object> props = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();
        Dictionary<string, string> tags = new Dictionary<string, string>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<int, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
            tags = new Dictionary<string, string>(source.tags);
            renderQueue = source.renderQueue;
        }

        static int Key(int id) => id == BaseColorId ? ColorId : id == BaseTexId ? TexId : id;

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => props.TryGetValue(TexId, out object t) ? (Texture)t : null; set => props[TexId] = value; }
        /// <summary>
        /// Both overloads return true for any name or id, while Unity answers from the material's
        /// shader.
        /// </summary>
        public bool HasProperty(string name) => true;
        public bool HasProperty(int id) => true;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => props[Key(id)] = value;
        public Color GetColor(int id) => props.TryGetValue(Key(id), out object v) ? (Color)v : Key(id) == ColorId ? Color.white : Color.black;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetInt(string name, int value) => props[Shader.PropertyToID(name)] = value;
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
        public int renderQueue { get; set; }
        public void SetTexture(string name, Texture value) => props[Key(Shader.PropertyToID(name))] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain arguments are ignored here, while Unity uses them to choose the
        /// pixel storage and whether mipmaps are made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) => System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));
        /// <summary>
        /// Empty here: pixel changes live only in the managed array, while Unity's Apply uploads
        /// them to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot argument is dropped, so the sprite keeps only its texture and rect, unlike
        /// Unity, which stores the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Mesh : Object
    {
        static readonly Dictionary<string, Mesh> primitives = new Dictionary<string, Mesh>();
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        int[] tris = new int[0];

        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here, while Unity reports the mesh's read/write setting.
        /// </summary>
        public bool isReadable => true;
        public Vector3[] vertices => (Vector3[])verts.Clone();
        public void SetVertices(List<Vector3> v) => verts = v.ToArray();
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        /// <summary>
        /// The submesh index is ignored and each call replaces the single triangle list, while
        /// Unity keeps a separate list per submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => tris = t.ToArray();

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }

        internal static Vector3 Corner(Bounds b, int i) =>
            new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);

        // The box of a built-in primitive (for CreatePrimitive's MeshFilter), by PrimitiveType name.
        internal static Mesh ForPrimitive(string type)
        {
            if (primitives.TryGetValue(type, out Mesh m) && m != null) return m;
            Vector3 size = type == "Plane" ? new Vector3(10f, 0f, 10f) : type == "Quad" ? new Vector3(1f, 1f, 0f)
                : type == "Cylinder" || type == "Capsule" ? new Vector3(1f, 2f, 1f) : Vector3.one;
            var box = new Bounds(Vector3.zero, size);
            var v = new List<Vector3>();
            // The mesh holds only the eight corners of the primitive's box, with no triangles or
            // normals, unlike Unity's primitive meshes, which carry their full geometry.
            for (int i = 0; i < 8; i++) v.Add(Corner(box, i));
            m = new Mesh { name = type };
            m.SetVertices(v);
            m.RecalculateBounds();
            return primitives[type] = m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        static Material defaultMaterial;
        Material shared, own;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;

        // A renderer without a material shows the default one, as primitives do.
        public Material sharedMaterial
        {
            get
            {
                if (shared != null) return shared;
                if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return defaultMaterial;
            }
            set => shared = value;
        }

        // First access copies the shared material into this renderer's own instance.
        public Material material
        {
            get
            {
                if (own == null || shared != own) shared = own = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                return own;
            }
            set => shared = own = value;
        }

        /// <summary>
        /// Always one element here, the material instance, while Unity returns one instance per
        /// material slot of the renderer.
        /// </summary>
        public Material[] materials => new[] { material };

        internal virtual Bounds LocalBounds()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                var b = new Bounds(transform.TransformPoint(Mesh.Corner(local, 0)), Vector3.zero);
                for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(Mesh.Corner(local, i)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
    }

    public class Camera : Behaviour
    {
        static Camera cachedMain;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                if (cachedMain != null && cachedMain.isActiveAndEnabled && cachedMain.CompareTag("MainCamera")) return cachedMain;
                cachedMain = null;
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return cachedMain = c;
                return null;
            }
        }

        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        float TanHalfFov => System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // x, y in 0..1 from the bottom left of the view; z is the distance along the view direction.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = p.z * TanHalfFov;
            return new Vector3(0.5f + 0.5f * p.x / (h * Aspect), 0.5f + 0.5f * p.y / h, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        // The ray starts on the near plane.
        public Ray ViewportPointToRay(Vector3 position)
        {
            float t = TanHalfFov;
            Vector3 d = transform.rotation * new Vector3((position.x * 2f - 1f) * t * Aspect, (position.y * 2f - 1f) * t, 1f);
            return new Ray(transform.position + d * nearClipPlane, d);
        }
    }

    // Each scene load starts from these defaults, as a scene brings its own lighting settings.
    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }

        static RenderSettings() => Reset();

        internal static void Reset()
        {
            ambientMode = default;
            ambientSkyColor = new Color(0.21f, 0.23f, 0.26f);
            ambientEquatorColor = new Color(0.11f, 0.13f, 0.13f);
            ambientGroundColor = new Color(0.05f, 0.04f, 0.03f);
            ambientIntensity = 1f;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f);
            fogDensity = 0.01f;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
