// Stand-in for the Bezier curve helpers (Bezier, BezierSpline) that BezierCurve.cs and Floor.cs
// use: cubic curves, and a spline of cubic curves sharing their end points.
using UnityEngine;

public static class Bezier
{
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }

    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
    }
}

// points holds 3n+1 local points: curve i runs over points 3i..3i+3, and t covers all n curves.
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points;

    public Vector3 GetPoint(float t)
    {
        int curves = (points.Length - 1) / 3;
        t = Mathf.Clamp01(t) * curves;
        int i = Mathf.Min((int)t, curves - 1);
        return transform.TransformPoint(Bezier.GetPoint(points[3 * i], points[3 * i + 1], points[3 * i + 2], points[3 * i + 3], t - i));
    }
}
