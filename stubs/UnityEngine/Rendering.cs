/*
 * Stand-in for the Unity engine's drawing and UI members that the game's scripts call. A renderer
 * is not rebuilt: textures keep their pixels (row 0 at the bottom, each channel held between 0 and
 * 1 as the engine's 8-bit formats hold it), GL keeps the vertices issued since the frame began,
 * and the other renderers only keep what is set on them.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A pixel written to a Texture2D stays readable at once, and GL.vertices and the renderers'
    /// fields are the other state tests can read back.
    /// </summary>
    public enum TextureFormat { RGB24, RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color c)
        {
            // A write outside the texture is dropped here, while Unity clamps or repeats the
            // coordinates by the texture's wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[x + y * width] = Stored(c);
        }

        public Color GetPixel(int x, int y)
        {
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[x + y * width];
        }

        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(colors[i]); }
        static Color Stored(Color c) { return new Color(Mathf.Clamp(c.r, 0, 1), Mathf.Clamp(c.g, 0, 1), Mathf.Clamp(c.b, 0, 1), Mathf.Clamp(c.a, 0, 1)); }
        /// <summary>
        /// Does nothing here, whereas Unity's Apply uploads the pixels to the GPU; GetPixel reads
        /// the stored array at once.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect, pivot and pixelsPerUnit are ignored here.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture };
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a shader here, even for a name that does not exist, where Unity gives null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public readonly Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public void SetInt(string property, int value) { }
        public bool SetPass(int pass) { return true; }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        /// <summary>The vertices issued since the frame began.</summary>
        public static readonly List<Vector3> vertices = new List<Vector3>();

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { vertices.Add(new Vector3(x, y, z)); }
    }

    public class AnimationCurve
    {
        public readonly List<Vector2> keys = new List<Vector2>();
        public int AddKey(float time, float value)
        {
            keys.Add(new Vector2(time, value));
            return keys.Count - 1;
        }
    }

    public class LineRenderer : Behaviour
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public int numCapVertices;
        public Material material;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetPosition(int index, Vector3 p) { positions[index] = p; }
    }

    public class TrailRenderer : Behaviour
    {
        public float minVertexDistance, time;
        public int numCapVertices;
        public AnimationCurve widthCurve;
        public Material material;
        public Color startColor, endColor;
        public void Clear() { }
    }

    public class Camera : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>World x and y are screen pixels here.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text = "";
        public TextAnchor alignment;
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Only here so that the scripts' using lines compile; scenes are built by the host.</summary>
    public static class SceneManager { }
}
