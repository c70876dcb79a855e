// Stand-in for the Unity engine (UnityEngine): renderers, colliders, bodies, cameras, lights, particles
// and animation components. They keep the values set on them; nothing is drawn or simulated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Renderer : Component {
    Material shared;
    [NonSerialized] bool own;
    public bool enabled { get; set; } = true;
    public string sortingLayerName { get; set; } = "Default";
    public Material sharedMaterial { get => shared; set { shared = value; own = false; } }
    public Material material {
      get { if (!own && shared != null) { shared = new Material(shared); own = true; } return shared; }
      set { shared = value; own = true; }
    }
    // The materials after the first, for a mesh with several submeshes; instanced on first use too.
    Material[] rest = new Material[0];
    [NonSerialized] bool ownRest;
    public Material[] sharedMaterials {
      get => shared == null ? new Material[0] : new[] { shared }.Concat(rest).ToArray();
      set { sharedMaterial = value.FirstOrDefault(); rest = value.Skip(1).ToArray(); ownRest = false; }
    }
    public Material[] materials {
      get {
        if (!ownRest) { rest = rest.Select(m => new Material(m)).ToArray(); ownRest = true; }
        return shared == null ? new Material[0] : new[] { material }.Concat(rest).ToArray();
      }
    }
    /// <summary>
    /// Here visible means enabled on an active object. In Unity it means some camera renders the
    /// renderer, so an enabled renderer outside every view is visible here but not there.
    /// </summary>
    public bool isVisible => enabled && go.activeInHierarchy;
    internal virtual Vector3 size => Vector3.one;
    internal virtual Vector3 center => Vector3.zero;
    /// <summary>
    /// Only the center point goes through the transform, and the size is scaled by lossyScale, so
    /// rotation never widens the box. Unity's bounds enclose the rotated geometry. Mesh, line and
    /// trail renderers use a unit box here.
    /// </summary>
    public Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size));
  }

  public class MeshRenderer : Renderer { }

  public class SpriteRenderer : Renderer {
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    internal override Vector3 size => sprite == null ? Vector3.zero : sprite.bounds.size;
    internal override Vector3 center => sprite == null ? Vector3.zero : sprite.bounds.center;
  }

  // A new line has two points, as the engine's does, until its vertex count is set.
  public class LineRenderer : Renderer {
    internal Vector3[] points = new Vector3[2];
    public bool useWorldSpace { get; set; } = true;
    public void SetVertexCount(int count) => Array.Resize(ref points, count);
    public void SetPosition(int index, Vector3 position) => points[index] = position;
    /// <summary>
    /// SetColors and SetWidth drop their arguments in this stub. Unity draws the line with these
    /// colors and widths.
    /// </summary>
    public void SetColors(Color start, Color end) { }
    public void SetWidth(float start, float end) { }
  }

  public class TrailRenderer : Renderer {
    /// <summary>
    /// time is fixed at 5 seconds with no setter here. Unity's TrailRenderer lets it be set.
    /// </summary>
    public float time { get; } = 5;
    public float startWidth { get; set; } = 1;
    public float endWidth { get; set; } = 1;
  }

  public class MeshFilter : Component { public Mesh mesh { get; set; } }

  // A collider's world bounds: its local box (center and size) through its transform; a disabled
  // collider, or one on an inactive object, has empty bounds at the origin, as in the engine.
  public class Collider : Component {
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public PhysicMaterial material { get; set; }
    internal virtual Vector3 localCenter => Vector3.zero;
    internal virtual Vector3 localSize => Vector3.zero;
    public Bounds bounds {
      get {
        if (!enabled || !go.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
        Vector3 c = localCenter, e = localSize * 0.5f;
        var b = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
        for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
        return b;
      }
    }
  }
  public class BoxCollider : Collider {
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override Vector3 localCenter => center;
    internal override Vector3 localSize => size;
  }
  public class SphereCollider : Collider {
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    internal override Vector3 localCenter => center;
    internal override Vector3 localSize => Vector3.one * radius * 2;
  }
  public class MeshCollider : Collider { }

  public struct ContactPoint { public Collider otherCollider { get; internal set; } }
  public class Collision {
    public Collider collider { get; }
    public ContactPoint[] contacts { get; }
    internal Collision(Collider other) { collider = other; contacts = new[] { new ContactPoint { otherCollider = other } }; }
  }

  public enum ForceMode { Force = 0, Impulse = 1 }
  [Flags] public enum RigidbodyConstraints { FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeAll = 126 }

  public class Rigidbody : Component {
    public Vector3 velocity { get; set; }
    public Vector3 angularVelocity { get; set; }
    /// <summary>
    /// Mass is fixed at 1 and can't be set here, unlike Unity's Rigidbody.mass.
    /// </summary>
    public float mass { get; } = 1;
    public float drag { get; set; }
    public float angularDrag { get; set; } = 0.05f;
    public bool useGravity { get; set; } = true;
    public bool isKinematic { get; set; }
    public RigidbodyConstraints constraints { get; set; }
    /// <summary>
    /// Velocity changes at once in this stub, even on a kinematic body. Unity applies forces in the
    /// next physics step and not to kinematic bodies. For example, Force mode with 10 and
    /// fixedDeltaTime 0.02 adds 0.2.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += force / mass * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime);
  }

  public class Rigidbody2D : Component {
    public Vector2 velocity { get; set; }
    public float drag { get; set; }
    public float gravityScale { get; set; } = 1;
    public bool isKinematic { get; set; }
  }

  public class Joint2D : Behaviour { }
  public class AnchoredJoint2D : Joint2D { }
  public class SpringJoint2D : AnchoredJoint2D {
    public Rigidbody2D connectedBody { get; set; }
    public float distance { get; set; } = 1;
    public float dampingRatio { get; set; }
    public float frequency { get; set; } = 1;
  }

  public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
  [Flags] public enum DepthTextureMode { None = 0, Depth = 1 }
  public enum RenderingPath { Forward = 1 }

  public class Camera : Behaviour {
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
    public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
    public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
    public int cullingMask { get; set; } = -1;
    public DepthTextureMode depthTextureMode { get; set; }
    public RenderingPath renderingPath { get; set; } = RenderingPath.Forward;
    public RenderTexture targetTexture { get; set; }
    public float nearClipPlane { get; set; } = 0.3f;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5;
    public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    internal float fieldOfView = 60;
    public float pixelWidth => (targetTexture != null ? targetTexture.width : Screen.width) * rect.width;
    public float pixelHeight => (targetTexture != null ? targetTexture.height : Screen.height) * rect.height;
    public void CopyFrom(Camera other) {
      backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; cullingMask = other.cullingMask; depthTextureMode = other.depthTextureMode;
      renderingPath = other.renderingPath; targetTexture = other.targetTexture; nearClipPlane = other.nearClipPlane; orthographic = other.orthographic;
      orthographicSize = other.orthographicSize; rect = other.rect; fieldOfView = other.fieldOfView;
      transform.position = other.transform.position; transform.rotation = other.transform.rotation;
    }
    public void Render() { }
    static readonly Matrix4x4 flipZ = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
    public Matrix4x4 worldToCameraMatrix => flipZ * transform.worldToLocalMatrix;
    public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
    // half the height of the view at distance z in front of the camera
    float Half(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
    float Aspect => pixelHeight == 0 ? 1 : pixelWidth / pixelHeight;
    public Vector3 WorldToViewportPoint(Vector3 p) {
      Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
      float h = Half(l.z);
      return h == 0 ? new Vector3(0.5f, 0.5f, l.z) : new Vector3(l.x / (h * Aspect) / 2 + 0.5f, l.y / h / 2 + 0.5f, l.z);
    }
    public Vector3 ViewportToWorldPoint(Vector3 v) {
      float h = Half(v.z);
      return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * h * Aspect, (v.y - 0.5f) * 2 * h, v.z);
    }
    Rect Pixels => new Rect(rect.x * pixelWidth / rect.width, rect.y * pixelHeight / rect.height, pixelWidth, pixelHeight);
    public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(Pixels.x + v.x * pixelWidth, Pixels.y + v.y * pixelHeight, v.z);
    Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3((s.x - Pixels.x) / pixelWidth, (s.y - Pixels.y) / pixelHeight, s.z);
    public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
    public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
    public Ray ScreenPointToRay(Vector3 s) {
      var v = ScreenToViewportPoint(s); v.z = nearClipPlane;
      Vector3 o = ViewportToWorldPoint(v);
      return new Ray(o, orthographic ? transform.forward : o - transform.position);
    }
  }

  public enum LightType { Spot = 0, Point = 2 }
  public enum LightRenderMode { ForcePixel = 1 }
  public class Light : Behaviour {
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1;
    public float range { get; set; } = 10;
    public float spotAngle { get; set; } = 30;
    public Texture cookie { get; set; }
    public LightRenderMode renderMode { get; set; }
  }

  public class ParticleSystem : Component {
    public struct Particle {
      public float lifetime { get; set; }
      public float startLifetime { get; }
      public Vector3 velocity { get; set; }
    }
    public bool isPlaying { get; private set; }
    public float emissionRate { get; set; } = 10;
    public bool enableEmission { get; set; } = true;
    public int maxParticles { get; set; } = 1000;
    /// <summary>
    /// This is always 0, and GetParticles copies none, since no particles are made here. In Unity
    /// both report the live particles.
    /// </summary>
    public int particleCount => 0;
    public Color startColor { get; set; } = Color.white;
    public float startLifetime { get; set; } = 5;
    public float startRotation { get; set; }
    public float startSize { get; set; } = 1;
    IEnumerable<ParticleSystem> All(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    public void Play(bool withChildren = true) { foreach (var p in All(withChildren)) p.isPlaying = true; }
    public void Stop(bool withChildren = true) { foreach (var p in All(withChildren)) p.isPlaying = false; }
    public void Pause() { foreach (var p in All(true)) p.isPlaying = false; }
    public void Clear(bool withChildren = true) { }
    public void Simulate(float t, bool withChildren = true, bool restart = true) { }
    public int GetParticles(Particle[] particles) => 0;
    public void SetParticles(Particle[] particles, int size) { }
  }

  public struct AnimatorStateInfo {
    internal int hash; internal float time;
    public int nameHash => hash;
    public float normalizedTime => time;
    public bool IsName(string name) => Animator.Hash(name) == hash;
  }

  public class Animator : Behaviour {
    int state; float time;
    public float speed { get; set; } = 1;
    public int layerCount => 1;
    internal static int Hash(string s) { uint h = 2166136261; foreach (char c in s) h = (h ^ c) * 16777619; return (int)h; }
    public void Play(string stateName, int layer = -1) => Play(Hash(stateName), layer);
    public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0) { state = stateNameHash; time = normalizedTime; }
    /// <summary>
    /// This jumps to the state at once, ignoring transitionDuration. Unity blends into it over that
    /// time.
    /// </summary>
    public void CrossFade(string stateName, float transitionDuration, int layer = -1) => Play(stateName, layer);
    /// <summary>
    /// layerIndex is ignored, and normalizedTime stays where Play set it because nothing advances
    /// it. In Unity it grows as the state plays.
    /// </summary>
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { hash = state, time = time };
    public void SetBool(string name, bool value) { }
    public void SetInteger(string name, int value) { }
    // A trigger leads to the state of its name in the controller, if it has one, whose clip turns on
    // the objects it names under the animator's object.
    public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    public void SetTrigger(string name) {
      if (!enabled || runtimeAnimatorController == null || !runtimeAnimatorController.states.TryGetValue(name, out string[] shown)) return;
      Play(name);
      foreach (string path in shown) transform.Find(path)?.gameObject.SetActive(true);
    }
  }

  // An animator controller as the editor makes it: its states by the triggers that lead to them, each
  // with the paths of the objects that its clip turns on.
  public class RuntimeAnimatorController : Object {
    internal readonly Dictionary<string, string[]> states = new Dictionary<string, string[]>();
    public RuntimeAnimatorController State(string trigger, params string[] shown) { states[trigger] = shown; return this; }
  }

  public enum WrapMode { Once = 1 }
  public enum AnimationBlendMode { Blend }
  public class AnimationClip : Object {
    public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
  }
  public class AnimationState {
    public AnimationClip clip { get; internal set; }
    public int layer { get; set; }
    public AnimationBlendMode blendMode { get; set; }
    public WrapMode wrapMode { get; set; }
    public float weight { get; set; }
    public bool enabled { get; set; }
  }
  public class Animation : Behaviour, IEnumerable {
    readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
    public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;
    public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState { clip = clip };
    public IEnumerator GetEnumerator() => states.Values.ToList().GetEnumerator();
  }
}
