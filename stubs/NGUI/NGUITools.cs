// Stand-in for NGUI (UI toolkit): the static helpers NGUITools, NGUIMath, NGUIText, RealTime and Localization.
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools {
	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }

	// In compatibility mode an activated object whose children are all inactive gets its children activated too.
	public static void SetActive(GameObject go, bool state, bool compatibilityMode) {
		if (go == null) return;
		go.SetActive(state);
		if (!state || !compatibilityMode) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; i++) SetActive(t.GetChild(i).gameObject, true, true);
	}

	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Unparented first, so grids and tables lay out without it at once.
	public static void Destroy(Object obj) {
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static Camera FindCameraForLayer(int layer) {
		UICamera cam = UICamera.FindCameraForLayer(layer);
		if (cam != null) return cam.cachedCamera;
		Camera main = Camera.main;
		return main != null && (main.cullingMask & (1 << layer)) != 0 ? main : null;
	}

	public static void SetLayer(GameObject go, int layer) {
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i).gameObject, layer);
	}

	public static void MarkParentAsChanged(GameObject go) {
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) w.ParentHasChanged();
	}

	public static GameObject GetRoot(GameObject go) {
		Transform t = go.transform;
		while (t.parent != null) t = t.parent;
		return t.gameObject;
	}

	public static T FindInParents<T>(Transform t) where T : Component {
		for (; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	// The view of the camera at the world's z = 0 plane: bottom-left, top-left, top-right, bottom-right.
	public static Vector3[] GetWorldCorners(Camera cam) {
		float d = Mathf.Abs(cam.transform.position.z);
		return new Vector3[] { cam.ViewportToWorldPoint(new Vector3(0f, 0f, d)), cam.ViewportToWorldPoint(new Vector3(0f, 1f, d)),
			cam.ViewportToWorldPoint(new Vector3(1f, 1f, d)), cam.ViewportToWorldPoint(new Vector3(1f, 0f, d)) };
	}

	// Left, top, right, bottom middles of the same view.
	public static Vector3[] GetSides(Camera cam) {
		float d = Mathf.Abs(cam.transform.position.z);
		return new Vector3[] { cam.ViewportToWorldPoint(new Vector3(0f, 0.5f, d)), cam.ViewportToWorldPoint(new Vector3(0.5f, 1f, d)),
			cam.ViewportToWorldPoint(new Vector3(1f, 0.5f, d)), cam.ViewportToWorldPoint(new Vector3(0.5f, 0f, d)) };
	}
}

public static class NGUIMath {
	// No DPI adjustment on desktop.
	public static int AdjustByDPI(float height) { return Mathf.RoundToInt(height); }

	// Moves each side of the widget by the given amount.
	public static void AdjustWidget(UIWidget w, float left, float bottom, float right, float top) {
		Vector2 po = w.pivotOffset;
		Vector3 pos = w.transform.localPosition;
		w.transform.localPosition = new Vector3(pos.x + Mathf.Lerp(left, right, po.x), pos.y + Mathf.Lerp(bottom, top, po.y), pos.z);
		w.SetDimensions(w.width + Mathf.RoundToInt(right - left), w.height + Mathf.RoundToInt(top - bottom));
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans); }

	// Bounds of the active widgets under content, in the space of relativeTo (the world for null).
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) {
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>()) {
			if (!w.enabled) continue;
			foreach (Vector3 c in w.worldCorners) {
				Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(c) : c;
				if (any) b.Encapsulate(p); else b = new Bounds(p, Vector3.zero);
				any = true;
			}
		}
		return b;
	}

	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(null, trans); }
}

public static class NGUIText {
	public enum Alignment { Center, Right }

	static Regex mSymbols = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[bisuc]|/?sub|/?sup|url=[^\]]*|/url)\]");

	// The text in the colour c, as label markup.
	public static string EncodeColor(string text, Color c) {
		int rgb = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f) << 16 | Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f) << 8 | Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
		return "[" + rgb.ToString("X6") + "]" + text + "[-]";
	}

	public static string EncodeColor2(string text, Color c) { return EncodeColor(text, c); }

	public static string StripSymbols(string text) { return text == null ? null : mSymbols.Replace(text, ""); }
}

public class RealTime : MonoBehaviour {
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

public static class Localization {
	public static string[] knownLanguages;
	public static string language;
}
