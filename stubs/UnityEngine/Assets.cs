// Stand-in for the Unity engine (UnityEngine): assets (textures, materials, shaders, meshes, sprites,
// text) that keep what is set on them; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum FilterMode { Point, Trilinear = 2 }
  public enum TextureWrapMode { Repeat, Clamp }
  public enum TextureFormat { ARGB32 = 5 }
  public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

  public class Texture : Object {
    public int width { get; set; }
    public int height { get; set; }
    public int anisoLevel { get; set; } = 1;
    public FilterMode filterMode { get; set; }
    public TextureWrapMode wrapMode { get; set; }
  }

  public class Texture2D : Texture {
    Color[] pixels;
    public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
    public Color[] GetPixels() => (Color[])pixels.Clone();
    public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
    public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);
    public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i]; }
    public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
    /// <summary>
    /// This does nothing in this stub, so the texture's pixels stay as they were. Unity copies the
    /// given rectangle of the active render target into the texture at destX, destY.
    /// </summary>
    public void ReadPixels(Rect source, int destX, int destY) { }
    public void Apply(bool updateMipmaps = true) { }
  }

  public class RenderTexture : Texture {
    public static RenderTexture active { get; set; }
    public int antiAliasing { get; set; } = 1;
    public RenderTextureFormat format { get; set; }
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
    public bool Create() => true;
    public void DiscardContents() { }
  }

  public class MovieTexture : Texture {
    public bool loop { get; set; }
    public void Play() { }
  }

  public class Shader : Object {
    static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
    /// <summary>
    /// Every name gives a shader here, made on first ask and cached by name. Unity's Shader.Find
    /// gives null for a name it can't find.
    /// </summary>
    public static Shader Find(string name) => shaders.TryGetValue(name, out var s) ? s : shaders[name] = new Shader { nm = name };
    public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat) { }
  }

  public class Material : Object {
    Dictionary<string, object> props = new Dictionary<string, object>();
    public Shader shader { get; set; }
    public int renderQueue { get; set; } = -1;
    public Material(Shader shader) { this.shader = shader; nm = ""; }
    public Material(Material source) { nm = source.nm; CopyPropertiesFromMaterial(source); }
    public void CopyPropertiesFromMaterial(Material mat) { shader = mat.shader; renderQueue = mat.renderQueue; props = new Dictionary<string, object>(mat.props); }
    public bool HasProperty(string propertyName) => props.ContainsKey(propertyName);
    T Get<T>(string name, T otherwise) => props.TryGetValue(name, out var v) ? (T)v : otherwise;
    public void SetColor(string propertyName, Color color) => props[propertyName] = color;
    public Color GetColor(string propertyName) => Get(propertyName, default(Color));
    public void SetVector(string propertyName, Vector4 vector) => props[propertyName] = vector;
    public Vector4 GetVector(string propertyName) => Get(propertyName, default(Vector4));
    public void SetFloat(string propertyName, float value) => props[propertyName] = value;
    public void SetTexture(string propertyName, Texture texture) => props[propertyName] = texture;
    public void SetTextureOffset(string propertyName, Vector2 offset) => props[propertyName + "_ST.offset"] = offset;
    public void SetTextureScale(string propertyName, Vector2 scale) => props[propertyName + "_ST.scale"] = scale;
    public Vector2 GetTextureScale(string propertyName) => Get(propertyName + "_ST.scale", Vector2.one);
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => SetTexture("_MainTex", value); }
  }

  public class Mesh : Object {
    readonly List<int[]> subs = new List<int[]> { new int[0] };
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add(new int[0]); if (value < subs.Count) subs.RemoveRange(value, subs.Count - value); } }
    public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subMeshCount = 1; subs[0] = value; } }
    public void SetTriangles(int[] triangles, int submesh) => subs[submesh] = triangles;
    public void RecalculateBounds() { }
    public void RecalculateNormals() { }
  }

  public class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Rect textureRect => rect;
    public Bounds bounds { get; private set; }
    // 100 pixels a unit
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
      var size = new Vector3(rect.width / 100, rect.height / 100, 0);
      return new Sprite { texture = texture, rect = rect, bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y), size) };
    }
  }

  public class TextAsset : Object {
    public byte[] bytes { get; internal set; }
    public string text => new System.IO.StreamReader(new System.IO.MemoryStream(bytes)).ReadToEnd();
  }

  public class Font : Object { }
  public class PhysicMaterial : Object { }
  public class ScriptableObject : Object { }
}
