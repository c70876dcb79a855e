// Stand-in for the Unity engine (UnityEngine): the engine's inner loop (lifecycle calls by reflection,
// coroutines, destroys, cloning, scene loads) that EngineHost drives; not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // the engine's own rules of which fields it copies

namespace UnityEngine {
  public class YieldInstruction { }
  public sealed class WaitForSeconds : YieldInstruction { internal float s; public WaitForSeconds(float seconds) { s = seconds; } }
  public sealed class WaitForEndOfFrame : YieldInstruction { }
  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public class AsyncOperation : YieldInstruction {
    // The frame that asks for it: the running one, or the next for the host's calls between frames.
    internal int frame = Time.frameCount + (Engine.inFrame ? 0 : 1);
    public bool isDone { get; internal set; }
    /// <summary>
    /// progress is 0 until the operation is done and 1 afterwards in this stub. Unity reports
    /// values in between while a load runs.
    /// </summary>
    public float progress => isDone ? 1 : 0;
  }
  public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }
  public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner; internal IEnumerator routine; internal string method;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object wait; internal int frame; internal float until; internal bool done, stopped;
  }

  internal static class Engine {
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static List<(Object o, float t)> destroys = new List<(Object, float)>();
    internal static List<Coroutine> coroutines = new List<Coroutine>();
    internal static Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
    internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
    internal static bool loadedOnce, quitSent, inFrame;
    internal static int suspend;
    internal static int? pendingLevel;
    internal static AsyncOperation pendingOp;
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

    internal static void Reset() {
      foreach (var g in objects.ToList()) if (g.transform.p == null) DestroyNow(g);
      foreach (var g in prefabs.Values) g.dead = true;
      objects.Clear(); behaviours.Clear(); destroys.Clear(); coroutines.Clear(); scenes.Clear(); prefabs.Clear();
      loadedOnce = quitSent = inFrame = false; suspend = 0; pendingLevel = null; pendingOp = null;
      Time.Reset(); Input.Reset(); Application.Reset(); Physics.Reset();
    }

    static MethodInfo Method(Type t, string name) {
      if (methods.TryGetValue((t, name), out var m)) return m;
      for (var x = t; m == null && x != typeof(MonoBehaviour) && x != null; x = x.BaseType)
        m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .Where(i => i.Name == name && !i.IsGenericMethodDefinition && i.GetParameters().Length <= 1).OrderBy(i => i.GetParameters().Length).FirstOrDefault();
      return methods[(t, name)] = m;
    }

    internal static object Call(MonoBehaviour b, string name, object value = null) {
      var m = Method(b.GetType(), name);
      if (m == null) return null;
      var ps = m.GetParameters();
      try {
        return m.Invoke(b, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
      } catch (TargetInvocationException e) { Debug.Exception(e.InnerException); return null; }
    }

    internal static bool Send(MonoBehaviour b, string name, object value) {
      if (Method(b.GetType(), name) == null) return false;
      Call(b, name, value);
      return true;
    }

    internal static IEnumerable<GameObject> Tree(GameObject g, bool includeInactive) {
      if (includeInactive || g.activeInHierarchy) yield return g;
      foreach (var k in g.transform.kids.ToList()) foreach (var x in Tree(k.go, includeInactive)) yield return x;
    }

    internal static void Walk(GameObject g, Action<MonoBehaviour> f) {
      foreach (var b in g.comps.OfType<MonoBehaviour>().ToList()) f(b);
      foreach (var k in g.transform.kids.ToList()) if (k.go.self) Walk(k.go, f);
    }

    internal static void Activate(GameObject g) { if (suspend == 0 && g.activeInHierarchy) Walk(g, Enable); }

    internal static void Enable(MonoBehaviour b) {
      if (suspend > 0 || b.dead || !b.go.activeInHierarchy) return;
      if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
      if (b.enabled && !b.onEnabled && !b.dead && b.go.activeInHierarchy) { b.onEnabled = true; Call(b, "OnEnable"); }
    }

    internal static void Disable(MonoBehaviour b) { if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); } }

    internal static void Deactivate(MonoBehaviour b) { StopCoroutines(c => c.owner == b); Disable(b); }

    internal static void DestroyNow(Object o) {
      if (!o) return;
      if (o is GameObject g) {
        if (g.activeInHierarchy) Walk(g, Deactivate);
        var tree = Tree(g, true).ToList();
        foreach (var x in tree) foreach (var b in x.comps.OfType<MonoBehaviour>().ToList()) Kill(b);
        g.transform.p?.kids.Remove(g.transform);
        g.transform.p = null;
        foreach (var x in tree) { x.dead = true; foreach (var c in x.comps) c.dead = true; }
      } else if (o is Transform) {
        Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
      } else if (o is Component c) {
        if (c is MonoBehaviour b) { Deactivate(b); Kill(b); }
        c.go.comps.Remove(c);
        c.dead = true;
      } else o.dead = true;
    }

    static void Kill(MonoBehaviour b) {
      StopCoroutines(c => c.owner == b);
      if (b.awoken && !b.dead) { b.awoken = false; Call(b, "OnDestroy"); }
    }

    // Instantiate: the tree is rebuilt, then the fields that the engine would serialize are copied,
    // references to objects inside the tree pointing at their clones.
    internal static Object Clone(Object original, Vector3? pos, Quaternion? rot) {
      if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
      var src = original as GameObject ?? (original as Component)?.go;
      if (src == null) { var copy = original.Copy(); copy.nm = original.nm + "(Clone)"; return copy; }
      var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      GameObject root;
      suspend++;
      try {
        root = CloneTree(src, null, map);
        foreach (var kv in map.ToList()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
      } finally { suspend--; }
      root.nm = src.nm + "(Clone)";
      root.transform.lp = pos ?? src.transform.position;
      root.transform.lr = rot ?? src.transform.rotation;
      Activate(root);
      return (Object)map[original];
    }

    static GameObject CloneTree(GameObject s, Transform parent, Dictionary<object, object> map) {
      var g = new GameObject(s.nm, false) { self = s.self, layer = s.layer, tag = s.tag };
      map[s] = g; map[s.transform] = g.transform;
      g.transform.p = parent; parent?.kids.Add(g.transform);
      foreach (var c in s.comps.Skip(1)) {
        var n = (Component)Activator.CreateInstance(c.GetType(), true);
        n.go = g; g.comps.Add(n); map[c] = n;
        if (n is MonoBehaviour b) behaviours.Add(b);
      }
      foreach (var k in s.transform.kids) CloneTree(k.go, g.transform, map);
      return g;
    }

    static bool Own(Type t) => t.Assembly == typeof(Object).Assembly;

    static bool Serialized(Type t) {
      if (t.IsArray) t = t.GetElementType();
      else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
      return t.IsValueType || t == typeof(string) || Own(t) || typeof(Object).IsAssignableFrom(t) ||
        t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !t.Assembly.GetName().Name.StartsWith("System");
    }

    static FieldInfo[] Fields(Type type) {
      if (fields.TryGetValue(type, out var r)) return r;
      var list = new List<FieldInfo>();
      for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f =>
          !f.IsNotSerialized && !f.IsInitOnly && (Own(t) || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))));
      return fields[type] = list.ToArray();
    }

    static void CopyFields(object from, object to, Dictionary<object, object> map, int depth) {
      foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, Own(f.DeclaringType), depth));
    }

    static object CopyValue(object v, Dictionary<object, object> map, bool shallow, int depth) {
      if (v == null) return null;
      if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
      var t = v.GetType();
      if (v is Array a) {
        var r = (Array)a.Clone();
        if (!shallow && depth < 8) for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, false, depth + 1), i);
        return r;
      }
      if (t.IsValueType || v is string || shallow || depth > 7) return v;
      if (v is IList l && t.IsGenericType) {
        var r = (IList)Activator.CreateInstance(t);
        foreach (var x in l) r.Add(CopyValue(x, map, false, depth + 1));
        return r;
      }
      var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
      CopyFields(v, c, map, depth + 1);
      return c;
    }

    internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string method) {
      if (routine == null) { Debug.LogError($"Coroutine '{method}' couldn't be started!"); return null; }
      if (!b.go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{b.name}' is inactive!"); return null; }
      var c = new Coroutine { owner = b, routine = routine, method = method };
      c.stack.Push(routine);
      coroutines.Add(c);
      Step(c);
      return c;
    }

    internal static void StopCoroutines(Func<Coroutine, bool> which) { foreach (var c in coroutines) if (which(c)) c.stopped = true; }

    static void Step(Coroutine c) {
      while (!c.stopped) {
        if (c.stack.Count == 0) { c.done = true; return; }
        var e = c.stack.Peek();
        try { if (!e.MoveNext()) { c.stack.Pop(); continue; } } catch (Exception x) { Debug.Exception(x); c.stopped = true; return; }
        if (e.Current is IEnumerator n) { c.stack.Push(n); continue; }
        c.wait = e.Current; c.frame = Time.frameCount;
        if (c.wait is WaitForSeconds w) c.until = Time.time + w.s;
        return;
      }
    }

    // phase 0: after Update, 1: after FixedUpdate, 2: end of frame
    static void Resume(int phase) {
      foreach (var c in coroutines.ToList()) {
        if (c.stopped || c.done) continue;
        if (!c.owner || !c.owner.go.activeInHierarchy) { c.stopped = true; continue; }
        object w = c.wait;
        bool ready = phase == 1 ? w is WaitForFixedUpdate : phase == 2 ? w is WaitForEndOfFrame
          : !(w is WaitForFixedUpdate || w is WaitForEndOfFrame) && c.frame < Time.frameCount && (w is WaitForSeconds ? Time.time >= c.until
            : w is Coroutine k ? k.done : w is AsyncOperation a ? a.isDone : w is WWW www ? www.isDone : true);
        if (ready) Step(c);
      }
      coroutines.RemoveAll(c => c.stopped || c.done);
    }

    static void Each(string message) {
      foreach (var b in behaviours.ToList()) if (b.started && b.onEnabled && !b.dead) Call(b, message);
    }

    internal static void LoadNow(int index) {
      if (!scenes.TryGetValue(index, out var s)) { Debug.LogError($"Level '{index}' couldn't be loaded because it has not been added to the build settings."); return; }
      foreach (var g in objects.ToList()) if (!g.dead && g.transform.p == null && !g.keep) DestroyNow(g);
      Application.loadedLevel = index; Application.loadedLevelName = s.name;
      suspend++;
      try { s.build?.Invoke(); } finally { suspend--; }
      foreach (var g in objects.ToList()) if (!g.dead && g.transform.p == null) Activate(g);
      // OnLevelWasLoaded goes to the last made first: the loaded scene's objects, woken as it loaded,
      // then those kept from the last scene, so a kept object's reset on every load (the caution box
      // hides) comes before what the one made before it opens for the new scene (the game manager's box).
      if (loadedOnce) foreach (var b in Enumerable.Reverse(behaviours.ToList())) if (!b.dead && b.go.activeInHierarchy) Send(b, "OnLevelWasLoaded", index);
      loadedOnce = true;
      // What was destroyed while the level loaded goes once it has loaded, before its first Start
      // and Update, as the engine's delayed destroys run after loading.
      foreach (var d in destroys.ToList()) if (d.t <= Time.time) { destroys.Remove(d); DestroyNow(d.o); }
    }

    internal static void Frame() {
      if (Quit()) return;
      inFrame = true;
      Input.NewFrame();
      // A level loaded in the background comes in once the frame that asked for it is over: the
      // old one plays on meanwhile.
      if (pendingLevel is int i && (pendingOp == null || pendingOp.frame <= Time.frameCount)) {
        pendingLevel = null;
        LoadNow(i);
        if (pendingOp != null) pendingOp.isDone = true;
        pendingOp = null;
      }
      Time.Advance();
      for (bool again = true; again;) {
        again = false;
        foreach (var b in behaviours.ToList()) if (!b.started && b.onEnabled && !b.dead) {
          b.started = again = true;
          if (Call(b, "Start") is IEnumerator e) StartCoroutine(b, e, null);
        }
      }
      while (Time.fixedDeltaTime > 0 && Time.ft + Time.fixedDeltaTime <= Time.t) {
        Time.ft += Time.fixedDeltaTime; Time.inFixed = true;
        try { Each("FixedUpdate"); Physics.Step(Time.fixedDeltaTime); Resume(1); } finally { Time.inFixed = false; }
      }
      Each("Update"); Resume(0);
      Each("LateUpdate");
      // OnGUI gets only a key-down event for each pressed key, a mouse-up for each released button
      // and one Repaint per frame here. Unity also sends Layout, key-up, mouse-down and other
      // events, each with its own OnGUI call.
      var events = Input.down.Where(k => k < KeyCode.Mouse0).Select(k => new Event { type = EventType.KeyDown, keyCode = k })
        .Concat(Input.up.Where(k => k >= KeyCode.Mouse0).Select(k => new Event { type = EventType.MouseUp, button = k - KeyCode.Mouse0 }));
      foreach (var e in events.Append(new Event { type = EventType.Repaint }).ToList()) { Event.current = e; Each("OnGUI"); }
      Event.current = null;
      Resume(2);
      foreach (var d in destroys.ToList()) if (d.t <= Time.time) { destroys.Remove(d); DestroyNow(d.o); }
      behaviours.RemoveAll(b => b.dead);
      objects.RemoveAll(g => g.dead);
      Input.EndFrame();
      inFrame = false;
      Quit();
    }

    static bool Quit() {
      if (!Application.quit) return false;
      if (!quitSent) { quitSent = true; foreach (var b in behaviours.ToList()) if (!b.dead && b.go.activeInHierarchy) Send(b, "OnApplicationQuit", null); }
      return true;
    }
  }
}
