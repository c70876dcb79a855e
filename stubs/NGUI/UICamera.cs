// Stand-in for NGUI (UI toolkit): UICamera, the event camera. The first event camera follows the
// host's pointer (Input.mousePosition) and mouse buttons: a ray from each event camera through the
// pointer finds the collider under it (the highest widget depth, then the nearest), or the
// fall-through receiver when it hits none, which gets OnHover; a button's press and release send
// OnPress, OnSelect, OnDragStart/OnDrag/OnDragEnd, OnClick and OnDoubleClick as NGUI does. The host
// can also click an object directly (Click), as if the pointer were over it. The arrow keys reach
// the selected object (OnKey).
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
		internal GameObject pressed;
		internal bool dragStarted;
		internal float clickTime = -1f;
	}

	// A click of the mouse that moved this far while pressed is a drag (NGUI's mouse thresholds).
	const float mouseDragThreshold = 4f, mouseClickThreshold = 10f, doubleClickTime = 0.35f;

	static List<UICamera> list = new List<UICamera>();
	static GameObject mSelected;
	static float mHoverTime;
	static bool mTooltip;
	static MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static Vector2 mLastPos;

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

	void Update() {
		if (list[0] != this) return;
		ProcessMouse();
		// The arrow keys go to the selected object as OnKey.
		foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow })
			if (Input.GetKeyDown(key)) Notify(mSelected, "OnKey", key);
		if (hoveredObject != null && !mTooltip && Time.unscaledTime - mHoverTime >= tooltipDelay) {
			mTooltip = true;
			Notify(hoveredObject, "OnTooltip", true);
		}
	}

	// The pointer's events of this frame: the hover when the pointer moved or a button changed
	// (kept on the pressed object while a button is held), then each button's press, drag and release.
	static void ProcessMouse() {
		Vector2 pos = Input.mousePosition;
		bool moved = pos != mLastPos, held = false, changed = false;
		mLastPos = pos;
		for (int b = 0; b < 3; b++) {
			held |= Input.GetMouseButton(b) && !Input.GetMouseButtonDown(b);
			changed |= Input.GetMouseButtonDown(b) || Input.GetMouseButtonUp(b);
		}
		if ((moved || changed) && !held) SetHover(Raycast(pos) ?? fallThrough);
		for (int b = 0; b < 3; b++) {
			MouseOrTouch touch = currentTouch = mMouse[b];
			currentTouchID = -1 - b;
			touch.delta = pos - touch.pos;
			touch.pos = pos;
			if (Input.GetMouseButtonDown(b)) {
				touch.pressed = hoveredObject;
				touch.totalDelta = Vector2.zero;
				touch.dragStarted = false;
				touch.clickNotification = ClickNotification.Always;
				Notify(touch.pressed, "OnPress", true);
				selectedObject = touch.pressed;
			} else if (Input.GetMouseButton(b) && touch.pressed != null && touch.delta != Vector2.zero) {
				touch.totalDelta += touch.delta;
				if (!touch.dragStarted && touch.totalDelta.magnitude > mouseDragThreshold) {
					touch.dragStarted = isDragging = true;
					Notify(touch.pressed, "OnDragStart", null);
				}
				if (touch.dragStarted) Notify(touch.pressed, "OnDrag", touch.delta);
			}
			if (Input.GetMouseButtonUp(b) && touch.pressed != null) {
				GameObject pressed = touch.pressed;
				if (touch.dragStarted) Notify(pressed, "OnDragEnd", null);
				Notify(pressed, "OnPress", false);
				bool click = touch.clickNotification == ClickNotification.Always ||
					(touch.clickNotification == ClickNotification.BasedOnDelta && touch.totalDelta.magnitude < mouseClickThreshold);
				if (click && hoveredObject == pressed) {
					Notify(pressed, "OnClick", null);
					if (touch.clickTime + doubleClickTime > Time.unscaledTime) Notify(pressed, "OnDoubleClick", null);
					touch.clickTime = Time.unscaledTime;
				}
				touch.pressed = null;
				isDragging = false;
			}
		}
		currentTouch = null;
		currentTouchID = -100;
	}

	// The object whose collider is under the screen position, through the event cameras in turn:
	// of the colliders on the camera's layers that its ray meets (but a disabled widget's), the one
	// with the highest widget depth, then the nearest. Null when none is hit.
	static GameObject Raycast(Vector2 pos) {
		foreach (UICamera cam in list) {
			Camera c = cam.cachedCamera;
			if (c == null || !c.enabled) continue;
			Vector3 v = new Vector3(pos.x / Screen.width, pos.y / Screen.height);
			if (!c.rect.Contains(v)) continue;
			Ray ray = c.ScreenPointToRay(pos);
			RaycastHit best = default;
			int bestDepth = int.MinValue;
			foreach (RaycastHit hit in Physics.RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, c.cullingMask)) {
				UIWidget w = hit.collider.GetComponent<UIWidget>();
				if (w != null && !w.enabled) continue;
				int depth = RaycastDepth(hit.collider.gameObject);
				if (depth > bestDepth) { best = hit; bestDepth = depth; }
			}
			if (best.collider == null) continue;
			lastWorldPosition = best.point;
			return best.collider.gameObject;
		}
		return null;
	}

	// The depth of the object's own widget, or of the highest widget below it.
	static int RaycastDepth(GameObject go) {
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.depth;
		int depth = int.MinValue + 1;
		foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, child.depth);
		return depth;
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

	// The pointer is now over go (null: over nothing), at its widget's center.
	public static void Hover(GameObject go) {
		if (go != null && hoveredObject != go) {
			UIWidget w = go.GetComponent<UIWidget>();
			lastWorldPosition = w != null ? w.worldCenter : go.transform.position;
		}
		SetHover(go);
	}

	static void SetHover(GameObject go) {
		if (hoveredObject == go) return;
		if (mTooltip) Notify(hoveredObject, "OnTooltip", false);
		Notify(hoveredObject, "OnHover", false);
		hoveredObject = go;
		mHoverTime = Time.unscaledTime;
		mTooltip = false;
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
