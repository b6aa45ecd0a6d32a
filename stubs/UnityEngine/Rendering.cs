// Stand-in for Unity's rendering types: cameras, renderers, meshes, materials, textures, sprites,
// lights and particles hold their values and render nothing. A texture keeps its pixels, and its
// encoded bytes load back into the same pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        D16_UNorm = 90
    }
}

namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>Parses "#RRGGBB" or "#RRGGBBAA" (the leading # is optional).</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrEmpty(htmlString)) return false;
            string h = htmlString.TrimStart('#');
            // Unlike Unity, "#RGB", "#RGBA" and colour names such as "red" fail here, and hex
            // without a leading # is accepted.
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader comes back for any name, while Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            name = source.name;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void EnableKeyword(string keyword) => properties[keyword] = true;
        public void DisableKeyword(string keyword) => properties.Remove(keyword);
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) && v is float f ? f : 0;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Nothing is drawn, so nothing is seen.</summary>
        public bool isVisible => false;

        /// <summary>
        /// A unit box at the object's position, not the box around the mesh as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        public Material material
        {
            // Gives the shared material itself, while Unity first copies it for this renderer.
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color32[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
        }

        public void Apply() { }

        /// <summary>Reads the active render target: nothing is drawn, so the pixels read are black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        // The encoded form: "TEX0", width, height, then the RGBA bytes.
        public byte[] EncodeToJPG() => Encode();

        /// <summary>
        /// The quality is ignored, and the bytes are not JPEG data.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => Encode();

        byte[] Encode()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new[] { (byte)'T', (byte)'E', (byte)'X', (byte)'0' });
            w.Write(width);
            w.Write(height);
            foreach (var p in m_Pixels) w.Write(new[] { p.r, p.g, p.b, p.a });
            return ms.ToArray();
        }

        /// <summary>
        /// Only bytes made by Encode load, so real PNG or JPEG files give false, unlike Unity.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 12 || data[0] != 'T' || data[1] != 'E' || data[2] != 'X' || data[3] != '0') return false;
            var r = new BinaryReader(new MemoryStream(data, 4, data.Length - 4));
            int w = r.ReadInt32(), h = r.ReadInt32();
            if (w < 0 || h < 0 || data.Length < 12 + w * h * 4) return false;
            width = w;
            height = h;
            m_Pixels = new Color32[w * h];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var b = r.ReadBytes(4);
                m_Pixels[i] = new Color32(b[0], b[1], b[2], b[3]);
            }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, 0)
        {
            depthStencilFormat = textureToCopy.depthStencilFormat;
        }

        public Experimental.Rendering.GraphicsFormat depthStencilFormat { get; set; }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }

        /// <summary>
        /// The pivot is ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float farClipPlane { get; set; } = 1000;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main =>
            (Camera)Engine.FindObjects(typeof(Camera), false).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).CompareTag("MainCamera"));

        /// <summary>
        /// Unity's current is the camera now rendering, and null outside rendering.
        /// </summary>
        public static Camera current => main;

        float Aspect => targetTexture != null && targetTexture.height > 0 ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;

        float PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        float PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Renders nothing.</summary>
        public void Render() { }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = (pos.x / PixelWidth * 2 - 1) * tan * Aspect;
            float ny = (pos.y / PixelHeight * 2 - 1) * tan;
            return new Ray(transform.position, transform.TransformDirection(new Vector3(nx, ny, 1)));
        }

        public Vector3 ScreenToWorldPoint(Vector3 pos)
        {
            var ray = ScreenPointToRay(pos);
            float cos = Vector3.Dot(ray.direction, transform.forward);
            return ray.GetPoint(cos > 1e-5f ? pos.z / cos : pos.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(local.z) < 1e-6f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (local.z * tan * Aspect) * 0.5f + 0.5f, local.y / (local.z * tan) * 0.5f + 0.5f, local.z);
        }
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10;
        public LightType type { get; set; } = LightType.Point;
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Rate = 10;

        public struct EmissionModule
        {
            internal ParticleSystem m_System;

            public float rateOverTimeMultiplier
            {
                get { return m_System.m_Rate; }
                set { m_System.m_Rate = value; }
            }
        }

        public bool isPlaying => m_Playing;
        public bool isStopped => !m_Playing;

        /// <summary>Nothing is simulated, so no particle is alive.</summary>
        public int particleCount => 0;

        public EmissionModule emission => new EmissionModule { m_System = this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren)) p.m_Playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren)) p.m_Playing = false;
        }

        public void Clear(bool withChildren = true) { }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
