// Stand-in for the Unity engine's assets (Resources, textures, materials, meshes, text assets,
// WWW). Nothing is drawn: missing art comes back as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Loads from the folder of setting UNITY_RESOURCES_PATH (default: the nearest
    /// 001_Mineria/Resources above the program or the working directory). A path names a file
    /// without extension: .prefab is a layout (one object a line, indented two spaces per level:
    /// name, then component type names; a leading '-' on the name makes it inactive; a name with
    /// spaces is written in double quotes); .png/.jpg
    /// a Texture2D; any other file a TextAsset. Missing art of a requested type is a blank one.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static string s_Root;

        public static string Root
        {
            get
            {
                if (s_Root == null)
                    s_Root = Settings.Get("UNITY_RESOURCES_PATH", null) ?? Find(AppContext.BaseDirectory) ?? Find(Directory.GetCurrentDirectory()) ?? "Resources";
                return s_Root;
            }
        }

        static string Find(string dir)
        {
            for (; dir != null; dir = Path.GetDirectoryName(dir))
            {
                string p = Path.Combine(dir, "001_Mineria", "Resources");
                if (Directory.Exists(p))
                    return p;
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.Name;
            Object o;
            lock (s_Cache)
            {
                if (!s_Cache.TryGetValue(key, out o) || !o)
                    s_Cache[key] = o = Read(path, systemTypeInstance);
            }
            return o;
        }

        public static void UnloadUnusedAssets()
        {
            lock (s_Cache)
                s_Cache.Clear();
        }

        static Object Read(string path, Type type)
        {
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string file = null;
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                    if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                        file = f;
            Object o = null;
            if (file != null)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".prefab")
                {
                    o = Layout(File.ReadAllLines(file));
                    UnityHost.BuildPrefab(path, (GameObject)o);
                }
                else if ((ext == ".png" || ext == ".jpg") && type != typeof(TextAsset))
                {
                    Texture2D t = new Texture2D(4, 4);
                    t.LoadImage(File.ReadAllBytes(file));
                    o = type == typeof(Sprite) ? new Sprite { rect = new Rect(0, 0, t.width, t.height) } : (Object)t;
                }
                else
                    o = new TextAsset(File.ReadAllBytes(file));
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture))
                o = new Texture2D(4, 4);
            else if (type == typeof(Material) || type == typeof(AudioClip) || type == typeof(Font) || type == typeof(Sprite))
                o = (Object)Activator.CreateInstance(type, true);
            if (o != null)
                o.name = Path.GetFileName(path);
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }

        static GameObject Layout(string[] lines)
        {
            List<Transform> stack = new List<Transform>();
            GameObject root = null;
            UnityHost.s_BuildingAsset = true;
            try
            {
                foreach (string line in lines)
                {
                    string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0].StartsWith("#"))
                        continue;
                    int depth = (line.Length - line.TrimStart().Length) / 2;
                    bool inactive = parts[0].StartsWith("-");
                    string name = inactive ? parts[0].Substring(1) : parts[0];
                    // A quoted name may hold spaces: the name is then up to the closing quote.
                    if (name.StartsWith("\""))
                    {
                        string rest = line.Trim().Substring(inactive ? 2 : 1);
                        name = rest.Substring(0, rest.IndexOf('"'));
                        List<string> named = new List<string> { name };
                        named.AddRange(rest.Substring(name.Length + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                        parts = named.ToArray();
                    }
                    GameObject go = new GameObject(name);
                    go.m_ActiveSelf = !inactive;
                    for (int i = 1; i < parts.Length; i++)
                        go.AddComponent(ComponentType(parts[i]));
                    if (root == null)
                        root = go;
                    else
                        go.transform.Adopt(stack[Math.Min(depth, stack.Count) - 1]);
                    stack.RemoveRange(Math.Min(depth, stack.Count), stack.Count - Math.Min(depth, stack.Count));
                    stack.Add(go.transform);
                }
            }
            finally
            {
                UnityHost.s_BuildingAsset = false;
            }
            return root;
        }

        static Type ComponentType(string name)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                    if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t))
                        return t;
            }
            throw new TypeLoadException("No component type " + name);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, DXT5 = 12 }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGB24, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void Apply() { }

        /// <summary>Takes the size from a PNG or JPEG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P')
            {
                Resize(Big(data, 16), Big(data, 20));
                return true;
            }
            for (int i = 2; data != null && i + 9 < data.Length && data[0] == 0xFF && data[1] == 0xD8; i += 2 + ((data[i + 2] << 8) | data[i + 3]))
                if (data[i] == 0xFF && (data[i + 1] == 0xC0 || data[i + 1] == 0xC2))
                {
                    Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                    return true;
                }
            return false;
        }

        static int Big(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }
        Material() { }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color32[] colors32 { get; set; } = new Color32[0];

        /// <summary>Nothing is lit here, so there are no normals to keep.</summary>
        public void RecalculateNormals() { }
    }

    /// <summary>Covers its whole texture; a blank one is 4x4 like the blank texture.</summary>
    public class Sprite : Object
    {
        public Rect rect { get; internal set; } = new Rect(0, 0, 4, 4);
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Fetches the URL in the background; isDone once it has the bytes or an error.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();
        readonly Task<byte[]> m_Task;

        public WWW(string url)
        {
            this.url = url;
            m_Task = s_Http.GetByteArrayAsync(url);
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Task.IsCompleted; } }
        public byte[] bytes { get { return m_Task.IsCompletedSuccessfully ? m_Task.Result : new byte[0]; } }
        public string error { get { return m_Task.IsFaulted ? m_Task.Exception.GetBaseException().Message : null; } }
        public void Dispose() { }

        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return System.Net.WebUtility.UrlDecode(s); }
    }
}
