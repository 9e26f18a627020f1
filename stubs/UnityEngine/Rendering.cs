// Stand-in for the Unity engine's rendering, animation and sound components. Nothing is drawn,
// animated or played: each component holds the values the game gives it, so the game's code can
// run and a test can read them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public int pixelHeight { get { return Screen.height; } }
        public RenderTexture targetTexture { get; set; }

        // The enabled camera of the active scene, else any enabled camera.
        public static Camera main
        {
            get
            {
                var active = SceneManagement.SceneManager.GetActiveScene();
                var cameras = Engine.liveObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Camera>()).Where(c => c.enabled).ToList();
                // No tag is checked, unlike Unity, where Camera.main gives only an enabled camera
                // tagged MainCamera.
                return cameras.FirstOrDefault(c => c.gameObject.scene == active) ?? cameras.FirstOrDefault();
            }
        }

        // An orthographic view: the screen's height spans twice orthographicSize world units.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            var p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel, p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
        }

        public void Render() { }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; } = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < Math.Min(positions.Length, this.positions.Length); i++)
                this.positions[i] = positions[i];
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public static class SortingLayer
    {
        /// <summary>
        /// Gives back the ID it is given, unlike Unity, which returns the sorting layer's place in
        /// the layer order.
        /// </summary>
        public static int GetLayerValueFromID(int id) { return id; }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Holds its pixels; image files are kept as the bytes they were given, with no decoder.
    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] image;

        public Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0)
                return Color.clear;
            // Coordinates are always clamped, whatever wrapMode says, unlike Unity, which repeats
            // them when the wrap mode is Repeat.
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            image = data;
            // Any non-empty data counts as loaded and the size stays as it was, unlike Unity,
            // which decodes PNG or JPG data, resizes the texture and fails on other bytes.
            return data != null && data.Length > 0;
        }

        // Reads the blank render target: nothing is drawn here.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToJPG()
        {
            // No JPEG is encoded: the result is the bytes given to LoadImage, or else three raw
            // bytes per pixel.
            return image ?? pixels.SelectMany(c => new[] { (byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255) }).ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds { get; private set; }

        public Sprite() : this(new Texture2D(), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit;
            bounds = new Bounds { min = new Vector3(-w * pivot.x, -h * pivot.y, 0), max = new Vector3(w * (1 - pivot.x), h * (1 - pivot.y), 0) };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }
    }

    // Holds its parameters and the state last played; nothing animates, so where the game waits
    // for an animation event, the start or a test calls that event's method.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1f;

        public int playedState { get; private set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (var ch in name)
                    hash = (hash ^ ch) * 16777619;
                return hash;
            }
        }

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }

        /// <summary>
        /// Ignored: no trigger parameter is set or kept, unlike Unity.
        /// </summary>
        public void SetTrigger(string name) { }

        public void Play(string stateName, int layer, float normalizedTime) { playedState = StringToHash(stateName); }

        public void Play(int stateNameHash, int layer, float normalizedTime) { playedState = stateNameHash; }
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Plays nothing and always reports success.
        /// </summary>
        public bool Play() { return true; }
    }

    public class AudioSource : Behaviour
    {
        public bool loop { get; set; }
        public bool mute { get; set; }
        public void Play() { }

        public void Stop() { }
    }

    public class Canvas : Behaviour
    {
        public int sortingLayerID { get; set; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
}
