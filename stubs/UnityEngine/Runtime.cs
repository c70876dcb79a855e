// Stand-in for the Unity engine (UnityEngine): Time, Application, Input, Debug, Screen, SystemInfo,
// Physics (bodies that fall and collide, rays against the colliders' world boxes), Resources, WWW and the immediate-mode GUI (draws nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace UnityEngine {
  public static class Time {
    internal const float frame = 1 / 60f;
    internal static float t, ut, ft;
    internal static bool inFixed;
    public static float timeScale { get; set; } = 1;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    /// <summary>
    /// Every frame counts as exactly 1/60 s, scaled by timeScale, where Unity measures how long the
    /// frame really took.
    /// </summary>
    public static float deltaTime => inFixed ? fixedDeltaTime : frame * timeScale;
    public static float unscaledDeltaTime => frame;
    public static float time => inFixed ? ft : t;
    public static float fixedTime => ft;
    public static float unscaledTime => ut;
    /// <summary>
    /// Grows by a fixed 1/60 s each frame, like unscaledTime, where Unity gives wall-clock time.
    /// </summary>
    public static float realtimeSinceStartup => ut;
    public static int frameCount { get; private set; }
    internal static void Advance() { frameCount++; t += frame * timeScale; ut += frame; }
    internal static void Reset() { t = ut = ft = 0; frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
  }

  public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
  public enum ThreadPriority { Low = 0 }
  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    internal static LogCallback log;
    internal static bool quit;
    public static int loadedLevel { get; internal set; }
    public static string loadedLevelName { get; internal set; } = "";
    public static bool isEditor => false;
    public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    /// <summary>
    /// Reading it creates a Data folder beside the program, where Unity only returns the path of
    /// the game's data folder.
    /// </summary>
    public static string dataPath => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Data")).FullName;
    public static ThreadPriority backgroundLoadingPriority { get; set; }
    public static void RegisterLogCallback(LogCallback handler) => log = handler;
    public static void Quit() => quit = true;
    /// <summary>
    /// Only logs the link, where Unity opens it in the system browser.
    /// </summary>
    public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    static int Index(string name) => Engine.scenes.FirstOrDefault(s => string.Equals(s.Value.name, name, StringComparison.OrdinalIgnoreCase), new(-1, default)).Key;
    public static void LoadLevel(int index) => Engine.pendingLevel = index;
    public static void LoadLevel(string name) => LoadLevel(Index(name));
    public static AsyncOperation LoadLevelAsync(int index) { LoadLevel(index); return Engine.pendingOp = new AsyncOperation(); }
    public static AsyncOperation LoadLevelAsync(string name) => LoadLevelAsync(Index(name));
    internal static void Reset() { log = null; quit = false; loadedLevel = 0; loadedLevelName = ""; }
  }

  public static class Debug {
    public static bool developerConsoleVisible { get; set; }
    public static void Log(object message) => Emit(LogType.Log, message, "");
    public static void LogWarning(object message) => Emit(LogType.Warning, message, "");
    public static void LogError(object message) => Emit(LogType.Error, message, "");
    /// <summary>
    /// Drops the context object, which Unity uses to point at the object in its editor.
    /// </summary>
    public static void LogError(object message, Object context) => LogError(message);
    internal static void Exception(Exception e) => Emit(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
    static void Emit(LogType type, object message, string stack) {
      string text = message?.ToString() ?? "Null";
      if (type == LogType.Log) Console.WriteLine(text); else Console.Error.WriteLine(type + ": " + text + (stack == "" ? "" : "\n" + stack));
      Application.log?.Invoke(text, stack, type);
    }
    /// <summary>
    /// Draws nothing, as Gizmos and Cursor.SetCursor below also do nothing.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
  }

  public static class Input {
    internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
    internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    internal static string nextText = "";
    public static Vector3 mousePosition { get; internal set; }
    public static string inputString { get; private set; } = "";
    public static bool anyKey => held.Count > 0;
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    /// <summary>
    /// An axis that was never set reads 0 here, where Unity throws an ArgumentException for an axis
    /// that is not set up.
    /// </summary>
    public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
    internal static void NewFrame() {
      down.UnionWith(nextDown); up.UnionWith(nextUp); nextDown.Clear(); nextUp.Clear();
      inputString = nextText; nextText = "";
    }
    internal static void EndFrame() { down.Clear(); up.Clear(); inputString = ""; }
    internal static void Reset() { held.Clear(); EndFrame(); nextDown.Clear(); nextUp.Clear(); axes.Clear(); nextText = ""; mousePosition = Vector3.zero; }
  }

  public struct Resolution {
    public int width { get; set; }
    public int height { get; set; }
  }

  public static class Screen {
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;
    public static bool fullScreen { get; set; } = true;
    // The display's modes, lowest first, as a display offers them.
    public static Resolution[] resolutions => new[] { (1024, 768), (1280, 720), (1366, 768), (1600, 900), (1920, 1080), (2560, 1440) }
      .Select(r => new Resolution { width = r.Item1, height = r.Item2 }).ToArray();
    /// <summary>
    /// The size changes at once, where Unity applies a new resolution when the current frame ends.
    /// </summary>
    public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
  }

  public static class SystemInfo {
    public static string graphicsDeviceName => "none";
    public static string graphicsDeviceVersion => "none";
    public static int graphicsMemorySize => 0;
    public static string operatingSystem => RuntimeInformation.OSDescription;
    public static int processorCount => Environment.ProcessorCount;
    /// <summary>
    /// Gives the process architecture, such as X64, where Unity gives the processor's model name.
    /// </summary>
    public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
    public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
  }

  public static class Physics {
    public static Vector3 gravity { get; } = new Vector3(0, -9.81f, 0);
    const int defaultRaycastLayers = ~(1 << 2);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, defaultRaycastLayers);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
      hitInfo = RaycastAll(ray.origin, ray.direction, distance, layerMask).FirstOrDefault();
      return hitInfo.collider != null;
    }
    public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, defaultRaycastLayers);
    // The enabled colliders of shown objects on the layers of the mask that the ray enters within
    // distance (not those it starts inside), nearest first; each collider is its world bounds.
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) {
      var hits = new List<RaycastHit>();
      Vector3 d = direction.normalized;
      foreach (GameObject g in Engine.objects.Where(g => (layerMask & (1 << g.layer)) != 0 && !g.dead && g.activeInHierarchy).ToList())
        foreach (Collider c in g.comps.OfType<Collider>()) {
          if (!c.enabled) continue;
          Bounds b = c.bounds;
          float enter = 0, exit = float.PositiveInfinity;
          for (int i = 0; i < 3 && enter <= exit; i++) {
            if (Mathf.Approximately(d[i], 0)) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) exit = -1; continue; }
            float t0 = (b.min[i] - origin[i]) / d[i], t1 = (b.max[i] - origin[i]) / d[i];
            enter = Mathf.Max(enter, Mathf.Min(t0, t1));
            exit = Mathf.Min(exit, Mathf.Max(t0, t1));
          }
          if (enter <= exit && enter <= distance && !b.Contains(origin)) hits.Add(new RaycastHit(origin + d * enter, c, enter));
        }
      return hits.OrderBy(h => h.distance).ToArray();
    }
    static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
    static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
    public static void IgnoreCollision(Collider collider1, Collider collider2) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }

    // One physics step: each moving body (a rigidbody that is not kinematic) falls by gravity and
    // moves by its velocity; its solid colliders are pushed out of the other solid colliders they
    // overlap (not the ignored pairs), along the shortest way, which stops the velocity that way;
    // what it rests on slows its sliding (the default material's friction, 0.6).
    // The pairs in contact get OnCollisionEnter, OnCollisionStay and OnCollisionExit.
    internal static void Reset() { ignored.Clear(); touching.Clear(); }
    internal static void Step(float dt) {
      // Trigger colliders are left out, and no OnTrigger messages are ever sent, unlike Unity.
      var solids = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && !c.isTrigger).ToList();
      var now = new HashSet<(Collider, Collider)>();
      foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
        if (body.isKinematic) continue;
        Vector3 v = body.velocity;
        if (body.useGravity) v += gravity * dt;
        v *= Mathf.Clamp01(1 - body.drag * dt);
        Transform t = body.transform;
        t.position += v * dt;
        foreach (Collider own in solids.Where(c => c.GetComponentInParent<Rigidbody>() == body))
          foreach (Collider other in solids) {
            if (other.GetComponentInParent<Rigidbody>() == body || ignored.Contains((own, other))) continue;
            Bounds a = own.bounds, b = other.bounds;
            Vector3 push = Vector3.zero;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
              float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
              if (up <= 0 || down <= 0) { least = -1; break; }
              if (Mathf.Min(up, down) < least) { least = Mathf.Min(up, down); push = Vector3.zero; push[i] = up < down ? up : -down; }
            }
            if (least < 0) continue;
            t.position += push;
            for (int i = 0; i < 3; i++) if (push[i] != 0 && v[i] * push[i] < 0) v[i] = 0;
            if (push.y > 0) { float f = 0.6f * -gravity.y * dt; v.x -= Mathf.Clamp(v.x, -f, f); v.z -= Mathf.Clamp(v.z, -f, f); }
            now.Add((own, other));
          }
        body.velocity = v;
      }
      foreach (var (own, other) in now) {
        string message = touching.Contains((own, other)) ? "OnCollisionStay" : "OnCollisionEnter";
        own.SendMessage(message, new Collision(other), SendMessageOptions.DontRequireReceiver);
        other.SendMessage(message, new Collision(own), SendMessageOptions.DontRequireReceiver);
      }
      foreach (var (own, other) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2)) {
        own.SendMessage("OnCollisionExit", new Collision(other), SendMessageOptions.DontRequireReceiver);
        other.SendMessage("OnCollisionExit", new Collision(own), SendMessageOptions.DontRequireReceiver);
      }
      touching = now;
    }
  }

  public static class Resources {
    internal static string path = Path.Combine(AppContext.BaseDirectory, "Resources");
    public static T Load<T>(string path) where T : Object {
      if (Engine.prefabs.TryGetValue(path, out var p) && p is T t) return t;
      if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
      // Unity finds resources whatever the case of the path.
      var file = Directory.Exists(Resources.path) ? Directory.EnumerateFiles(Resources.path, "*", SearchOption.AllDirectories).OrderBy(f => f)
        .FirstOrDefault(f => string.Equals(Path.ChangeExtension(Path.GetRelativePath(Resources.path, f), null), path, StringComparison.OrdinalIgnoreCase)) : null;
      return file == null ? null : (T)(Object)new TextAsset { nm = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
    }
    public static T[] LoadAll<T>(string path) where T : Object => Engine.prefabs.Where(p => p.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).OfType<T>().ToArray();
    /// <summary>
    /// Loads in the call and is done at once, where Unity finishes the request over later frames.
    /// </summary>
    public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path), isDone = true };
    public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
  }

  public class WWW : IDisposable {
    static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    readonly Task<byte[]> task;
    public WWW(string url) { var u = new Uri(url); task = u.IsFile ? File.ReadAllBytesAsync(u.LocalPath) : http.GetByteArrayAsync(u); }
    public bool isDone => task.IsCompleted;
    public string error => task.IsFaulted ? task.Exception.InnerException.Message : task.IsCanceled ? "timed out" : null;
    public string text => task.IsCompletedSuccessfully ? System.Text.Encoding.UTF8.GetString(task.Result) : "";
    public void Dispose() { }
  }

  public enum CursorMode { Auto }
  public static class Cursor {
    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
  }

  public static class Gizmos {
    public static Color color { get; set; } = Color.white;
    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawCube(Vector3 center, Vector3 size) { }
  }

  public enum EventType { MouseUp = 1, KeyDown = 4, Repaint = 7 }
  public sealed class Event {
    public static Event current { get; internal set; }
    public EventType type { get; set; }
    public KeyCode keyCode { get; set; }
    public int button { get; set; }
    public bool isKey => type == EventType.KeyDown;
    public bool isMouse => type == EventType.MouseUp;
  }

  public enum TextAnchor { MiddleCenter = 4 }
  public enum FontStyle { Bold = 1 }
  public class GUIStyleState { public Color textColor { get; set; } = Color.black; }
  public class GUIStyle {
    public GUIStyleState normal { get; } = new GUIStyleState();
    public Font font { get; set; }
    public int fontSize { get; set; }
    public FontStyle fontStyle { get; set; }
    public TextAnchor alignment { get; set; }
    public bool wordWrap { get; set; }
  }
  public class GUI {
    public static void Label(Rect position, string text, GUIStyle style) { }
    /// <summary>
    /// Returns the text unchanged, so typing never edits it, where Unity draws the box and returns
    /// the edited text.
    /// </summary>
    public static string TextArea(Rect position, string text) => text;
  }

  public class Graphics {
    /// <summary>
    /// Copies nothing into dest, where Unity copies the source texture into it.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest) { }
  }
}
