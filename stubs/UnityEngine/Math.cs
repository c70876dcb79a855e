// Stand-in for the Unity engine (UnityEngine): value types and math, computing real results.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public static Vector2 up => new Vector2(0, 1);
    public float sqrMagnitude => x * x + y * y;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector2 normalized { get { var v = this; v.Normalize(); return v; } }
    public void Normalize() { float m = magnitude; this = m > 1e-5f ? this / m : zero; }
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static float Angle(Vector2 from, Vector2 to) {
      float d = from.magnitude * to.magnitude;
      return d < 1e-15f ? 0 : (float)Math.Acos(Mathf.Clamp((from.x * to.x + from.y * to.y) / d, -1, 1)) * Mathf.Rad2Deg;
    }
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => a * d;
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public override bool Equals(object o) => o is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => $"({x:F1}, {y:F1})";
    public string ToString(string f) => $"({x.ToString(f)}, {y.ToString(f)})";
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) { }
    /// <summary>
    /// Any index other than 0 or 1 reads or writes z in this stub, where Unity throws an
    /// IndexOutOfRangeException for an index outside 0 to 2.
    /// </summary>
    public float this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { var v = this; v.Normalize(); return v; } }
    public void Normalize() { float m = magnitude; this = m > 1e-5f ? this / m : zero; }
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public void Scale(Vector3 scale) => this = Scale(this, scale);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) {
      var r = zero;
      for (int i = 0; i < 3; i++) { float v = currentVelocity[i]; r[i] = Mathf.SmoothDamp(current[i], target[i], ref v, smoothTime); currentVelocity[i] = v; }
      return r;
    }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    public string ToString(string f) => $"({x.ToString(f)}, {y.ToString(f)}, {z.ToString(f)})";
  }

  public struct Vector4 {
    public float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public Vector4(float x, float y, float z) : this(x, y, z, 0) { }
    public static Vector4 zero => new Vector4(0, 0, 0, 0);
    public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
    public static bool operator ==(Vector4 a, Vector4 b) { var d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w < 1e-10f; }
    public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
    public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
    public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    /// <summary>
    /// Equals here goes through the approximate == test, so two vectors whose squared difference is
    /// below 1e-10 count as equal, unlike Unity, whose Equals compares each component exactly.
    /// </summary>
    public override bool Equals(object o) => o is Vector4 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1}, {w:F1})";
  }

  public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      axis.Normalize();
      double h = angle * Mathf.Deg2Rad / 2; float s = (float)Math.Sin(h);
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
    }
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
    public Vector3 eulerAngles {
      get {
        float m12 = 2 * (y * z - w * x);
        double ex, ey, ez;
        if (Math.Abs(m12) > 0.99999f) { ex = -Math.Sign(m12) * Math.PI / 2; ez = 0; ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)); }
        else { ex = Math.Asin(-m12); ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y)); ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z)); }
        return new Vector3(Deg(ex), Deg(ey), Deg(ez));
      }
    }
    static float Deg(double r) { float d = (float)(r * 180 / Math.PI) % 360; return d < 0 ? d + 360 : d; }
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
      Vector3 f = forward.normalized;
      // A zero or near-zero forward vector returns identity here without any message, whereas
      // Unity also logs that the look rotation viewing vector is zero.
      if (f == Vector3.zero) return identity;
      Vector3 r = Vector3.Cross(up, f).normalized;
      if (r == Vector3.zero) r = Vector3.Cross(Vector3.forward, f).normalized;
      Vector3 u = Vector3.Cross(f, r);
      float t = r.x + u.y + f.z;
      if (t > 0) { float s = (float)Math.Sqrt(t + 1) * 2; return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
      if (r.x > u.y && r.x > f.z) { float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2; return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
      if (u.y > f.z) { float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2; return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
      float q = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2; return new Quaternion((f.x + r.z) / q, (f.y + u.z) / q, q / 4, (r.y - u.x) / q);
    }
    static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
      t = Mathf.Clamp01(t);
      float d = Dot(a, b);
      if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
      float wa = 1 - t, wb = t;
      if (d < 0.9995f) { double th = Math.Acos(d), s = Math.Sin(th); wa = (float)(Math.Sin((1 - t) * th) / s); wb = (float)(Math.Sin(t * th) / s); }
      var r = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
      float m = (float)Math.Sqrt(Dot(r, r));
      return new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
    }
    public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
      float angle = (float)Math.Acos(Math.Min(Math.Abs(Dot(from, to)), 1)) * 2 * Mathf.Rad2Deg;
      return angle == 0 ? to : Slerp(from, to, Math.Min(1, maxDegreesDelta / angle));
    }
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v) {
      var u = new Vector3(q.x, q.y, q.z);
      Vector3 t = Vector3.Cross(u, v) * 2;
      return v + t * q.w + Vector3.Cross(u, t);
    }
    public override bool Equals(object o) => o is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    public override string ToString() => $"({x:F1}, {y:F1}, {z:F1}, {w:F1})";
  }

  public struct Matrix4x4 {
    float[] m;
    float[] M => m ??= new float[16];
    internal float this[int row, int col] { get => M[row + col * 4]; set => M[row + col * 4] = value; }
    internal static Matrix4x4 identity { get { var r = new Matrix4x4(); r.m = new float[16]; for (int i = 0; i < 4; i++) r[i, i] = 1; return r; } }
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
      var r = identity;
      for (int c = 0; c < 3; c++) {
        Vector3 col = q * new Vector3(c == 0 ? 1 : 0, c == 1 ? 1 : 0, c == 2 ? 1 : 0) * s[c];
        r[0, c] = col.x; r[1, c] = col.y; r[2, c] = col.z;
      }
      r[0, 3] = pos.x; r[1, 3] = pos.y; r[2, 3] = pos.z;
      return r;
    }
    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
      var r = new Matrix4x4();
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { float s = 0; for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j]; r[i, j] = s; }
      return r;
    }
    public static Vector4 operator *(Matrix4x4 m, Vector4 v) {
      var r = new float[4];
      for (int i = 0; i < 4; i++) r[i] = m[i, 0] * v.x + m[i, 1] * v.y + m[i, 2] * v.z + m[i, 3] * v.w;
      return new Vector4(r[0], r[1], r[2], r[3]);
    }
    public Vector3 MultiplyPoint3x4(Vector3 p) {
      var r = Vector3.zero;
      for (int i = 0; i < 3; i++) r[i] = this[i, 0] * p.x + this[i, 1] * p.y + this[i, 2] * p.z + this[i, 3];
      return r;
    }
    public Matrix4x4 inverse {
      get {
        var a = new double[4, 8];
        for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, i + 4] = 1; }
        for (int c = 0; c < 4; c++) {
          int p = c;
          for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
          if (Math.Abs(a[p, c]) < 1e-12) return new Matrix4x4();
          for (int j = 0; j < 8; j++) (a[c, j], a[p, j]) = (a[p, j], a[c, j]);
          double d = a[c, c];
          for (int j = 0; j < 8; j++) a[c, j] /= d;
          for (int i = 0; i < 4; i++) if (i != c) { double f = a[i, c]; for (int j = 0; j < 8; j++) a[i, j] -= f * a[c, j]; }
        }
        var r = new Matrix4x4();
        for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, j + 4];
        return r;
      }
    }
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1) { }
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color red => new Color(1, 0, 0);
    public static Color green => new Color(0, 1, 0);
    public static Color blue => new Color(0, 0, 1);
    public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
    public static Color cyan => new Color(0, 1, 1);
    public static Color magenta => new Color(1, 0, 1);
    public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    public static Color grey => gray;
    public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
    public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
    public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
    public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
    public static Color operator *(float d, Color a) => a * d;
    public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);
    public static bool operator ==(Color a, Color b) => (Vector4)a == (Vector4)b;
    public static bool operator !=(Color a, Color b) => !(a == b);
    public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
    /// <summary>
    /// Equals uses the approximate == test through Vector4, so nearly equal colors count as equal,
    /// unlike Unity, whose Color.Equals compares each channel exactly.
    /// </summary>
    public override bool Equals(object o) => o is Color c && this == c;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    public string ToString(string f) => $"RGBA({r.ToString(f)}, {g.ToString(f)}, {b.ToString(f)}, {a.ToString(f)})";
  }

  public struct Color32 {
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
    public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }
    public float xMin => x;
    public float yMin { get => y; set { height += y - value; y = value; } }
    public float xMax => x + width;
    public float yMax { get => y + height; set => height = value - y; }
    public Vector2 position => new Vector2(x, y);
    public Vector2 size => new Vector2(width, height);
    public Vector2 center => new Vector2(x + width / 2, y + height / 2);
    public Vector2 min => new Vector2(xMin, yMin);
    public Vector2 max => new Vector2(xMax, yMax);
    public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    public bool Contains(Vector3 p) => Contains((Vector2)p);
    public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
    public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
  }

  public struct Bounds {
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 size => extents * 2;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
    public void Encapsulate(Vector3 p) {
      Vector3 a = min, b = max;
      SetMinMax(new Vector3(Math.Min(a.x, p.x), Math.Min(a.y, p.y), Math.Min(a.z, p.z)), new Vector3(Math.Max(b.x, p.x), Math.Max(b.y, p.y), Math.Max(b.z, p.z)));
    }
    public void Encapsulate(Bounds o) { Encapsulate(o.min); Encapsulate(o.max); }
    public bool Intersects(Bounds o) { Vector3 a = min, b = max, c = o.min, d = o.max; return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z; }
    public float SqrDistance(Vector3 p) {
      Vector3 a = min, b = max, d = Vector3.zero;
      for (int i = 0; i < 3; i++) d[i] = p[i] < a[i] ? a[i] - p[i] : p[i] > b[i] ? p[i] - b[i] : 0;
      return d.sqrMagnitude;
    }
  }

  public struct Ray {
    Vector3 dir;
    public Vector3 origin;
    public Vector3 direction => dir;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
    public Vector3 GetPoint(float d) => origin + dir * d;
  }

  public struct Plane {
    Vector3 normal; float distance;
    public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
    public bool Raycast(Ray ray, out float enter) {
      float a = Vector3.Dot(ray.direction, normal), n = -Vector3.Dot(ray.origin, normal) - distance;
      if (Mathf.Approximately(a, 0)) { enter = 0; return false; }
      enter = n / a;
      return enter > 0;
    }
  }

  public struct RaycastHit {
    public Vector3 point { get; }
    public Collider collider { get; }
    internal float distance { get; }
    internal RaycastHit(Vector3 point, Collider collider, float distance) { this.point = point; this.collider = collider; this.distance = distance; }
  }

  public struct Keyframe {
    public float time { get; set; }
    public float value { get; set; }
    public float inTangent { get; set; }
    public float outTangent { get; set; }
    public Keyframe(float time, float value) : this(time, value, 0, 0) { }
    public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
  }

  public class AnimationCurve {
    /// <summary>
    /// The curve keeps the very array it was given, and this public field returns that same array,
    /// so changing an element changes the curve; in Unity, keys is a property that returns a copy,
    /// and edits only take effect when the array is assigned back.
    /// </summary>
    public Keyframe[] keys;
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      float t = (valueEnd - valueStart) / (timeEnd - timeStart);
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
    }
    public float Evaluate(float time) {
      if (keys == null || keys.Length == 0) return 0;
      if (time <= keys[0].time) return keys[0].value;
      for (int i = 1; i < keys.Length; i++) {
        Keyframe a = keys[i - 1], b = keys[i];
        if (time > b.time) continue;
        float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
      }
      return keys[keys.Length - 1].value;
    }
  }

  public static class Mathf {
    public const float PI = (float)Math.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int i) => Math.Abs(i);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Tan(float f) => (float)Math.Tan(f);
    public static float Asin(float f) => (float)Math.Asin(f);
    public static float Acos(float f) => (float)Math.Acos(f);
    public static float Atan(float f) => (float)Math.Atan(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Exp(float p) => (float)Math.Exp(p);
    public static float Log(float f, float p) => (float)Math.Log(f, p);
    public static float Log10(float f) => (float)Math.Log10(f);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static int Max(params int[] v) { int r = v.Length > 0 ? v[0] : 0; foreach (int i in v) r = Max(r, i); return r; }
    public static float Max(params float[] v) { float r = v.Length > 0 ? v[0] : 0; foreach (float f in v) r = Max(r, f); return r; }
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Min(params float[] v) { float r = v.Length > 0 ? v[0] : 0; foreach (float f in v) r = Min(r, f); return r; }
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Ceil(float f) => (float)Math.Ceiling(f);
    public static float Round(float f) => (float)Math.Round(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float DeltaAngle(float current, float target) { float d = (target - current) % 360; if (d < 0) d += 360; return d > 180 ? d - 360 : d; }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
    public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) {
      float deltaTime = Time.deltaTime;
      smoothTime = Max(0.0001f, smoothTime);
      float omega = 2 / smoothTime, x = omega * deltaTime, e = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
      float change = current - target, to = target;
      target = current - change;
      float temp = (currentVelocity + omega * change) * deltaTime;
      currentVelocity = (currentVelocity - omega * temp) * e;
      float r = target + (change + temp) * e;
      if (to - current > 0 == r > to) { r = to; currentVelocity = deltaTime > 0 ? (r - to) / deltaTime : 0; }
      return r;
    }
  }

  /// <summary>
  /// The generator is seeded from the tick count and uses its own mixing steps, so a given seed
  /// gives a different sequence here than in Unity; tests that record exact random values will not
  /// match the engine.
  /// </summary>
  public static class Random {
    static uint state = (uint)Environment.TickCount;
    public static int seed { get => (int)state; set => state = (uint)value; }
    static uint Next() {
      uint z = state += 0x6D2B79F5;
      z = (z ^ (z >> 15)) * (z | 1);
      z ^= z + (z ^ (z >> 7)) * (z | 61);
      return z ^ (z >> 14);
    }
    public static float value => Next() / (float)uint.MaxValue;
    public static float Range(float min, float max) => min + (max - min) * value;
    public static int Range(int min, int max) => max > min ? min + (int)(Next() % (uint)(max - min)) : max < min ? min - (int)(Next() % (uint)(min - max)) : min;
  }

  public struct LayerMask {
    static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
    // the project's own layers (its settings are not here) are numbered from 8 in the order they are first asked for
    public static int NameToLayer(string name) {
      // Unlike Unity, which returns -1 for any name not defined in the project settings, this stub
      // gives every new non-empty name a layer while fewer than 32 exist, so GetMask also sets a
      // bit for it; only null, empty or overflowing names give -1.
      int i = string.IsNullOrEmpty(name) ? -1 : names.IndexOf(name);
      if (i < 0 && !string.IsNullOrEmpty(name) && names.Count < 32) { names.Add(name); i = names.Count - 1; }
      return i;
    }
    public static int GetMask(params string[] layers) { int m = 0; foreach (var n in layers) { int i = NameToLayer(n); if (i >= 0) m |= 1 << i; } return m; }
  }
}
