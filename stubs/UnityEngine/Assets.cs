// Stand-in for the Unity engine: assets (textures as blank placeholders that keep their size, text assets,
// audio clips, materials, shaders, meshes), Resources reading src/Assets/Resources, and AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public int anisoLevel;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }
        /// <summary>
        /// Only the width and height are read from a PNG or JPEG header; the pixels are not decoded
        /// and stay blank, whereas Unity decodes the image into the texture.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            width = w;
            height = h;
            return true;
        }
        private Color[] _pixels;
        private Color[] Pixels { get { return _pixels ?? (_pixels = new Color[width * height]); } }
        /// <summary>
        /// Outside the texture this gives Color.clear, whereas Unity clamps or repeats the
        /// coordinates by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return x >= 0 && y >= 0 && x < width && y < height ? Pixels[y * width + x] : Color.clear; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors) { System.Array.Copy(colors, Pixels, System.Math.Min(colors.Length, Pixels.Length)); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Does nothing, whereas Unity uploads the changed pixels to the GPU; GetPixel here reads
        /// the stored array either way.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads the width and height of a PNG or JPEG image.</summary>
        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            for (int i = 2; d.Length > 1 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active;
        public RenderTextureFormat format;
        public bool isPowerOfTwo;
        private bool _created;
        public bool Create() { _created = true; return true; }
        public bool IsCreated() { return _created; }
        public void Release() { _created = false; }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Color> _globalColors = new Dictionary<string, Color>();
        /// <summary>
        /// Any name gives a new shader, whereas Unity returns null for a shader it can't find;
        /// isSupported is likewise always true.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalColor(string property, Color color) { _globalColors[property] = color; }
        public bool isSupported { get { return true; } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; }
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Material(Material source)
        {
            shader = source.shader;
            foreach (var p in source._props) _props[p.Key] = p.Value;
            name = source.name;
        }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetTexture(string p, Texture t) { _props[p] = t; }
        public Texture GetTexture(string p) { object v; return _props.TryGetValue(p, out v) ? v as Texture : null; }
        public void SetColor(string p, Color c) { _props[p] = c; }
        public Color GetColor(string p) { object v; return _props.TryGetValue(p, out v) && v is Color ? (Color)v : Color.white; }
        public void SetFloat(string p, float f) { _props[p] = f; }
        public float GetFloat(string p) { object v; return _props.TryGetValue(p, out v) && v is float ? (float)v : 0f; }
        public bool HasProperty(string p) { return _props.ContainsKey(p); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void RecalculateBounds() { }
    }

    public static class Resources
    {
        private static readonly string[] TextExt = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        private static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp" };
        private static readonly string[] AudioExt = { ".wav", ".ogg", ".mp3" };
        private static readonly List<Object> _loaded = new List<Object>();
        private static string _root;

        /// <summary>The Resources folder: GAME_RESOURCES, else src/Assets/Resources above the current or the program's folder.</summary>
        public static string Root
        {
            get
            {
                if (_root != null) return _root;
                _root = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    for (DirectoryInfo d = new DirectoryInfo(start); string.IsNullOrEmpty(_root) && d != null; d = d.Parent)
                    {
                        string p = Path.Combine(d.FullName, "src", "Assets", "Resources");
                        if (Directory.Exists(p)) _root = p;
                    }
                }
                return _root ?? (_root = Path.Combine(Directory.GetCurrentDirectory(), "Resources"));
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// Reads loose files under Root on disk by base name, whereas Unity reads resources packed
        /// into the built player.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*")
                .Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), Path.GetFileName(full), StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(f => type.IsInstanceOfType(Peek(f)));
            return file == null ? null : FromFile(file, path);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
                .Select(f => FromFile(f, Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/')))
                .Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }

        private static Object Peek(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (TextExt.Contains(ext)) return new TextAsset();
            if (ImageExt.Contains(ext)) return new Texture2D(0, 0);
            if (AudioExt.Contains(ext)) return new AudioClip();
            return new Object();
        }

        private static Object FromFile(string file, string path)
        {
            Object o = Peek(file);
            if (o.GetType() == typeof(Object)) return null;
            o.name = Path.GetFileName(path);
            if (o is TextAsset) ((TextAsset)o).bytes = File.ReadAllBytes(file);
            if (o is Texture2D) ((Texture2D)o).LoadImage(File.ReadAllBytes(file));
            // Only a .wav clip gets a length, from its header; .ogg and .mp3 clips report zero,
            // whereas Unity reports their real length.
            if (o is AudioClip && Path.GetExtension(file).ToLowerInvariant() == ".wav") ((AudioClip)o).length = WavSeconds(File.ReadAllBytes(file));
            _loaded.Add(o);
            return o;
        }

        /// <summary>A PCM wave's play time: its data size over its bytes a second (header fields at 28 and 40).</summary>
        private static float WavSeconds(byte[] b)
        {
            int rate = b.Length >= 44 ? BitConverter.ToInt32(b, 28) : 0;
            return rate > 0 ? BitConverter.ToInt32(b, 40) / (float)rate : 0f;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return _loaded.Where(o => o && type.IsInstanceOfType(o))
                .Concat(GameObject.All().SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c)).Cast<Object>())
                .Distinct().ToArray();
        }
        public static void UnloadAsset(Object asset) { _loaded.Remove(asset); }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public Object mainAsset { get { return _assets.Values.FirstOrDefault(); } }
        public Object Load(string name) { Object o; return _assets.TryGetValue(name, out o) ? o : null; }
        public Object Load(string name, Type type) { Object o = Load(name); return o != null && type.IsInstanceOfType(o) ? o : null; }
        public bool Contains(string name) { return _assets.ContainsKey(name); }
        public Object[] LoadAll(Type type) { return _assets.Values.Where(o => type.IsInstanceOfType(o)).ToArray(); }
        /// <summary>
        /// Only empties the name table and ignores its argument, whereas Unity, given true, also
        /// destroys the objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { _assets.Clear(); }
    }
}
