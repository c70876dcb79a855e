// Stand-in for the Unity engine (UnityEngine): not the engine, only what this game's code calls.
// The object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Object {
    [NonSerialized] internal string nm = "";
    [NonSerialized] internal bool dead;
    public string name { get => this is Component c && c.go != null ? c.go.nm : nm; set { if (this is Component c && c.go != null) c.go.nm = value; else nm = value; } }
    public static implicit operator bool(Object o) => !((object)o == null || o.dead);
    public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => $"{name} ({GetType().FullName})";
    internal Object Copy() => (Object)MemberwiseClone();

    public static void Destroy(Object obj) => Destroy(obj, 0);
    public static void Destroy(Object obj, float t) { if (obj) Engine.destroys.Add((obj, Time.time + t)); }
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object obj) { var g = obj as GameObject ?? (obj as Component)?.go; if (g) g.keep = true; }
    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, position, rotation);
    public static Object[] FindObjectsOfType(Type type) =>
      Engine.objects.Where(g => !g.dead && g.activeInHierarchy).SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.comps.Where(type.IsInstanceOfType).ToArray()).ToArray();
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
  }

  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
  /// <summary>
  /// Only Cube and Quad exist here, at Unity's own numbers. Unity also has Sphere, Capsule,
  /// Cylinder and Plane.
  /// </summary>
  public enum PrimitiveType { Cube = 3, Quad = 5 }

  public sealed class GameObject : Object {
    internal readonly List<Component> comps = new List<Component>();
    internal bool self = true, prefab, keep;
    public int layer;
    public string tag = "Untagged";
    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }
    internal GameObject(string name, bool prefab) {
      nm = name; this.prefab = prefab;
      if (!prefab) Engine.objects.Add(this);
      var t = new Transform(); t.go = this; comps.Add(t);
    }
    public Transform transform => (Transform)comps[0];
    public GameObject gameObject => this;
    public bool activeSelf => self;
    public bool activeInHierarchy => self && !prefab && !dead && (transform.parent == null || transform.parent.go.activeInHierarchy);
    public void SetActive(bool value) {
      if (value == self) return;
      bool was = activeInHierarchy;
      self = value;
      if (was && !activeInHierarchy) Engine.Walk(this, Engine.Deactivate);
      else if (!was && activeInHierarchy) Engine.Activate(this);
    }
    public Component AddComponent(Type type) {
      var c = (Component)Activator.CreateInstance(type, true);
      c.go = this; comps.Add(c);
      if (c is MonoBehaviour b && !prefab) Engine.behaviours.Add(b);
      if (activeInHierarchy && c is MonoBehaviour m) Engine.Enable(m);
      return c;
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component[] GetComponents(Type type) => comps.Where(type.IsInstanceOfType).ToArray();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public Component GetComponentInChildren(Type type) => Engine.Tree(this, false).SelectMany(g => g.comps).FirstOrDefault(type.IsInstanceOfType);
    public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.Tree(this, includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();
    public T GetComponentInParent<T>() { for (var t = transform; t != null; t = t.parent) if (t.go.activeInHierarchy && t.go.GetComponent<T>() is T c && c != null) return c; return default; }
    public Collider collider => GetComponent<Collider>();
    public Renderer renderer => GetComponent<Renderer>();
    public Rigidbody rigidbody => GetComponent<Rigidbody>();
    public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
    public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
      bool got = false;
      if (activeInHierarchy) foreach (var b in comps.OfType<MonoBehaviour>().ToList()) got |= Engine.Send(b, methodName, value);
      if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
    }
    public static GameObject Find(string name) {
      if (name.Contains('/')) {
        var parts = name.TrimStart('/').Split('/', 2);
        var root = Engine.objects.FirstOrDefault(g => !g.dead && g.activeInHierarchy && g.transform.parent == null && g.nm == parts[0]);
        var t = root == null ? null : parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
        return t != null && t.go.activeInHierarchy ? t.go : null;
      }
      return Engine.objects.FirstOrDefault(g => !g.dead && g.activeInHierarchy && g.nm == name);
    }
    public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(g => !g.dead && g.activeInHierarchy && g.tag == tag);
    public static GameObject CreatePrimitive(PrimitiveType type) {
      var g = new GameObject(type.ToString());
      // The mesh filter gets a new empty Mesh here, where Unity gives a primitive its built-in
      // cube or quad mesh. The colliders match Unity: a box collider for the cube and a mesh
      // collider for the quad.
      g.AddComponent<MeshFilter>().mesh = new Mesh();
      g.AddComponent<MeshRenderer>();
      if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>(); else g.AddComponent<MeshCollider>();
      return g;
    }
  }

  public class Component : Object {
    [NonSerialized] internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public string tag { get => go.tag; set => go.tag = value; }
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    public Collider collider => go.collider;
    public Renderer renderer => go.renderer;
    public Rigidbody rigidbody => go.rigidbody;
    public Rigidbody2D rigidbody2D => go.rigidbody2D;
    public ParticleSystem particleSystem => go.particleSystem;
    public Camera camera => GetComponent<Camera>();
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
  }

  public class Behaviour : Component {
    bool on = true;
    public bool enabled {
      get => on;
      set {
        if (on == value) return;
        on = value;
        if (this is MonoBehaviour b && go != null && go.activeInHierarchy) { if (value) Engine.Enable(b); else Engine.Disable(b); }
      }
    }
  }

  public class MonoBehaviour : Behaviour {
    [NonSerialized] internal bool awoken, onEnabled, started;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
    public Coroutine StartCoroutine(string methodName) => Engine.StartCoroutine(this, Engine.Call(this, methodName) as IEnumerator, methodName);
    public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.method == methodName);
    public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.owner == this && c.routine == routine);
    public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
    public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);
  }

  public class Transform : Component, IEnumerable {
    [NonSerialized] internal Transform p;
    [NonSerialized] internal readonly List<Transform> kids = new List<Transform>();
    internal Vector3 lp, ls = Vector3.one;
    internal Quaternion lr = Quaternion.identity;
    internal Transform() { }
    public Transform parent { get => p; set => SetParent(value); }
    public void SetParent(Transform parent) => SetParent(parent, true);
    public void SetParent(Transform parent, bool worldPositionStays) {
      if (parent == p) return;
      Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
      bool was = go.activeInHierarchy;
      p?.kids.Remove(this);
      p = parent;
      p?.kids.Add(this);
      if (worldPositionStays) {
        position = pos; rotation = rot;
        Vector3 ps = p == null ? Vector3.one : p.lossyScale;
        ls = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
      }
      if (was && !go.activeInHierarchy) Engine.Walk(go, Engine.Deactivate);
      else if (!was && go.activeInHierarchy) Engine.Activate(go);
    }
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
    public void SetAsFirstSibling() { if (p != null) { p.kids.Remove(this); p.kids.Insert(0, this); } }
    public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.p) if (t == parent) return true; return false; }
    public Transform Find(string name) {
      var t = this;
      foreach (var part in name.Split('/')) if ((t = t?.kids.FirstOrDefault(k => k.go.nm == part)) == null) return null;
      return t;
    }
    public Transform FindChild(string name) => Find(name);
    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
    /// <summary>
    /// Internal here, where Unity makes lossyScale and localToWorldMatrix public.
    /// </summary>
    internal Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
    internal Matrix4x4 localToWorldMatrix => p == null ? Matrix4x4.TRS(lp, lr, ls) : p.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    public Vector3 position { get => p == null ? lp : p.TransformPoint(lp); set => lp = p == null ? value : p.InverseTransformPoint(value); }
    public Quaternion rotation { get => p == null ? lr : p.rotation * lr; set => lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    /// <summary>
    /// Read-only here, where Unity's forward and right can also be set. Transform.up is not
    /// offered.
    /// </summary>
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 TransformPoint(Vector3 v) => localToWorldMatrix.MultiplyPoint3x4(v);
    public Vector3 InverseTransformPoint(Vector3 v) => worldToLocalMatrix.MultiplyPoint3x4(v);
    public Vector3 TransformDirection(Vector3 v) => rotation * v;
    public Vector3 InverseTransformDirection(Vector3 v) => Quaternion.Inverse(rotation) * v;
    public void LookAt(Transform target) => LookAt(target.position);
    public void LookAt(Vector3 worldPosition) { if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position); }
    public void RotateAround(Vector3 point, Vector3 axis, float angle) {
      var q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }
  }
}
