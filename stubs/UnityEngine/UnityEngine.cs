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
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
        public static T[] FindObjectsByType<T>() where T : Object => Live.OfType<T>().ToArray();
    }

    public class Component : Object { }
    public class MonoBehaviour : Component { }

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
        public static implicit operator Color(Color32 c) => new Color();
        public static implicit operator Color32(Color c) => new Color32();
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V) { H = S = V = 0; }
        public static Color HSVToRGB(float H, float S, float V) => new Color();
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
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        public Color32[] GetPixels32() => new Color32[0];
        public void SetPixels32(Color32[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
            RenderTextureReadWrite readWrite) => new RenderTexture();
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Shader : Object
    {
        public int GetPropertyCount() => 0;
        public string GetPropertyName(int propertyIndex) => "";
        public ShaderPropertyType GetPropertyType(int propertyIndex) => ShaderPropertyType.Texture;
    }

    public class Material : Object
    {
        public Shader shader;
        public string[] GetTexturePropertyNames() => new string[0];
        public Texture GetTexture(string name) => null;
        public void SetTexture(string name, Texture value) { }
    }
}
