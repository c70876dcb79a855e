// Stand-in for NGUI (UI toolkit): UICamera, the event camera. No raycasts: the host tells what the
// pointer is over (Hover) and clicks on objects (Click), which send NGUI's messages; the arrow keys
// reach the selected object.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour {
	public enum ControlScheme { Mouse, Controller }
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch {
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	static List<UICamera> list = new List<UICamera>();
	static GameObject mSelected;
	static float mHoverTime;
	static bool mTooltip;

	public static MouseOrTouch currentTouch;
	// -1, -2, -3: left, right, middle mouse button; -100 outside an event.
	public static int currentTouchID = -100;
	public static ControlScheme currentScheme = ControlScheme.Mouse;
	public static GameObject fallThrough;
	public static GameObject hoveredObject;
	public static Vector3 lastWorldPosition;
	public static bool isDragging;
	// Set by the game while a screen gives clicks a special meaning (disintegrate, upgrade, market).
	public static bool SpecialClickMode;
	public float tooltipDelay = 1f;

	// The object under the pointer, or the fall-through receiver when there is none.
	public static GameObject hitObject { get { return hoveredObject != null ? hoveredObject : fallThrough; } }

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	public bool IsDragging() { return isDragging; }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	static int mKeyFrame;

	void Update() {
		// The arrow keys go to the selected object as OnKey, once a frame.
		if (mKeyFrame != Time.frameCount) {
			mKeyFrame = Time.frameCount;
			foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow })
				if (Input.GetKeyDown(key)) Notify(mSelected, "OnKey", key);
		}
		if (hoveredObject != null && !mTooltip && Time.unscaledTime - mHoverTime >= tooltipDelay) {
			mTooltip = true;
			Notify(hoveredObject, "OnTooltip", true);
		}
	}

	public static UICamera FindCameraForLayer(int layer) {
		foreach (UICamera cam in list) {
			Camera c = cam.cachedCamera;
			if (c != null && (c.cullingMask & (1 << layer)) != 0) return cam;
		}
		return null;
	}

	public static GameObject selectedObject {
		get { return mSelected; }
		set {
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null) old.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			Notify(value, "OnSelect", true);
		}
	}

	public static void Notify(GameObject go, string funcName, object obj) {
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// The pointer is now over go (null: over nothing).
	public static void Hover(GameObject go) {
		if (hoveredObject == go) return;
		if (mTooltip) Notify(hoveredObject, "OnTooltip", false);
		Notify(hoveredObject, "OnHover", false);
		hoveredObject = go;
		mHoverTime = Time.unscaledTime;
		mTooltip = false;
		if (go == null) return;
		UIWidget w = go.GetComponent<UIWidget>();
		lastWorldPosition = w != null ? w.worldCenter : go.transform.position;
		Notify(go, "OnHover", true);
	}

	// A click of a mouse button (0 left, 1 right, 2 middle) on go, or on the fall-through receiver for null.
	public static void Click(GameObject go, int button) {
		Hover(go);
		GameObject target = hitObject;
		currentTouchID = -1 - button;
		currentTouch = new MouseOrTouch();
		currentTouch.pos = Input.mousePosition;
		Notify(target, "OnPress", true);
		selectedObject = target;
		Notify(target, "OnPress", false);
		if (currentTouch.clickNotification != ClickNotification.None) Notify(target, "OnClick", null);
		currentTouch = null;
		currentTouchID = -100;
	}
}
