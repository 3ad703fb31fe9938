// Stand-in for the Unity engine: only the types and members that the mod reaches. Nothing is
// drawn; textures are arrays of pixels in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Nothing here is destroyed, so every object made stays live.
        /// </summary>
        static readonly List<Object> Live = new List<Object>();
        public string name = "";
        public Object() { Live.Add(this); }
        /// <summary>
        /// Only a null test in this stub, which destroys nothing; in Unity a destroyed object also
        /// converts to false.
        /// </summary>
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
        public static T[] FindObjectsByType<T>() where T : Object => Live.OfType<T>().ToArray();
    }

    public class Component : Object { }
    public class MonoBehaviour : Component { }

    /// <summary>
    /// Reading Unity's Renderer.materials gives a new array of material instances made for that
    /// renderer; this stub's field gives back the same array and the same materials that were set,
    /// with no copying.
    /// </summary>
    public class Renderer : Component
    {
        /// <summary>
        /// The renderer's own material instances.
        /// </summary>
        public Material[] materials = new Material[0];
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(To255(c.r), To255(c.g), To255(c.b), To255(c.a));
        static byte To255(float f) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);

        /// <summary>
        /// Hue, saturation and value in 0..1.
        /// </summary>
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float r = rgbColor.r, g = rgbColor.g, b = rgbColor.b;
            float max = Math.Max(r, Math.Max(g, b)), delta = max - Math.Min(r, Math.Min(g, b));
            V = max;
            S = max > 0f ? delta / max : 0f;
            if (delta == 0f) H = 0f;
            else if (max == r) H = ((g - b) / delta + 6f) % 6f / 6f;
            else if (max == g) H = ((b - r) / delta + 2f) / 6f;
            else H = ((r - g) / delta + 4f) / 6f;
        }

        public static Color HSVToRGB(float H, float S, float V)
        {
            float h = H * 6f % 6f, f = h - (int)h;
            float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
            var (r, g, b) = new[] { (V, t, p), (q, V, p), (p, V, t), (p, q, V), (t, p, V), (V, p, q) }[(int)h];
            return new Color(r, g, b);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        /// <summary>
        /// Halves round to even, as in Unity: 2.5 gives 2 and 7.5 gives 8.
        /// </summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum ShaderPropertyType { Color, Float, Texture }

    public class Texture : Object
    {
        public int width, height, anisoLevel, mipmapCount = 1;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        /// <summary>
        /// Row by row, as the graphics card would hold them.
        /// </summary>
        internal Color32[] pixels = new Color32[0];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            mipmapCount = mipChain ? 1 + (int)Math.Log(Math.Max(width, height), 2) : 1;
        }

        /// <summary>
        /// Copies the source rectangle of RenderTexture.active to destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
        /// <summary>
        /// Nothing is uploaded, as nothing is drawn.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
            RenderTextureReadWrite readWrite) =>
            new RenderTexture { width = width, height = height, pixels = new Color32[width * height] };
        /// <summary>
        /// This stub keeps no pool: GetTemporary always makes a new texture and ReleaseTemporary
        /// does nothing, whereas Unity reuses released temporaries.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unlike Unity, this stub does not scale or filter: it copies dest.pixels.Length raw
        /// pixels in row order. So a source with other dimensions is not resized but copied row by
        /// row, and a smaller source throws.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => Array.Copy(source.pixels, dest.pixels, dest.pixels.Length);
    }

    public class Shader : Object
    {
        readonly (string name, ShaderPropertyType type)[] properties;
        public Shader(string name, params (string, ShaderPropertyType)[] properties)
        {
            this.name = name;
            this.properties = properties;
        }
        public int GetPropertyCount() => properties.Length;
        public string GetPropertyName(int propertyIndex) => properties[propertyIndex].name;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        /// <summary>
        /// The material has a texture slot for each texture property of its shader.
        /// </summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            for (int i = 0; i < shader.GetPropertyCount(); i++)
                if (shader.GetPropertyType(i) == ShaderPropertyType.Texture) textures[shader.GetPropertyName(i)] = null;
        }
        public string[] GetTexturePropertyNames() => textures.Keys.ToArray();
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var texture) ? texture : null;
        public void SetTexture(string name, Texture value) { textures[name] = value; }
    }
}
