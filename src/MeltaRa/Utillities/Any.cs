/*
 * Gizmo helpers for drawing circles and arrows, plus a serializable float range.
 */
using System;
using UnityEngine;

namespace MeltaRa.Utillities {
public static class GizmosExtra {
	
	public static void GizmosDrawCircle(Vector3 position, Vector3 up, float size, int divisions) {
		Vector3 sideways = Quaternion.Euler(90, 0, 0) * (up * size);
		for (int i = 0; i < divisions; i++) {
			// Each step rotates the radius by 360/divisions degrees about up, e.g. 4 divisions
			// draws a square.
			Vector3 p2 = Quaternion.AngleAxis(360/(float)divisions, up) * sideways;
			Gizmos.DrawLine(position + sideways, position + p2);
			sideways = p2;
		}
	}

	public static void GizmosDrawArrow(Vector3 from, Vector3 to, float arrowSize) {
		Gizmos.DrawLine(from, to);
		Vector3 offset = (to - from);
		offset = offset.normalized * arrowSize;

		// The head lines are the shaft direction rotated ±45 degrees about the z axis, so the head
		// opens in the XY plane for arrows that lie in it.
		Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, 45) * offset);
		Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, -45) * offset);
	}
	
}

[Serializable]
public class Range {
	public float Min;
	public float Max;
	
	public bool WithinRange(float value) {
		// Both ends are inclusive.
		return (Min <= value) && (Max >= value);
	}
}

}//namespace
