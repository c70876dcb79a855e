/*
 * Evaluates a cubic Bezier curve from four local-space control points and returns world-space
 * points, velocities and unit directions; points needs at least four entries.
 */
using UnityEngine;
using MeltaRa.Utillities;

public class BezierCurve : MonoBehaviour {
    
    public Vector3[] points;

    public Vector3 GetPoint(float t) {
        return transform.TransformPoint(Bezier.GetPoint(points[0], points[1], points[2],points[3],t));
    }

    public Vector3 GetVelocity(float t) {
        // Transforming the derivative as a point adds the translation, so subtracting the position
        // leaves only rotation and scale applied to it.
        return transform.TransformPoint(Bezier.GetFirstDerivative(points[0], points[1], points[2], points[3], t)) - transform.position;
    }

    public Vector3 GetDirection(float t) {
        return GetVelocity(t).normalized;
    }

    public void Reset() {
        points = new[] {
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
            new Vector3(4f, 0f, 0f)
        };
    }
}
