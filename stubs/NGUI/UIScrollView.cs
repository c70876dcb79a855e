// Stand-in for NGUI (UI toolkit): scroll views, grids, tables and drag and drop. A scroll view moves
// its transform and offsets its panel's clip region the other way; grids and tables lay out their active children.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour {
	public enum Movement { Horizontal, Vertical, Unrestricted }
	public enum DragEffect { None, MomentumAndSpring }
	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool smoothDragStart = true;
	public bool iOSDragEmulation = true;
	public float momentumAmount = 35f;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public OnDragNotification onDragStarted;
	protected Transform mTrans;
	protected UIPanel mPanel;
	protected Plane mPlane;
	protected Vector3 mLastPos;
	protected Vector3 mMomentum = Vector3.zero;
	protected Bounds mBounds;
	protected bool mCalculatedBounds;
	protected bool mShouldMove;
	protected int mDragID = -10;
	protected Vector2 mDragStartOffset = Vector2.zero;
	protected bool mDragStarted;

	public UIPanel panel { get { if (mPanel == null) Awake(); return mPanel; } }

	public virtual Bounds bounds {
		get {
			if (!mCalculatedBounds) {
				mCalculatedBounds = true;
				mTrans = transform;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally {
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically {
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	// The content only moves when it is larger than the clipped area (or nothing restricts it).
	bool shouldMove {
		get {
			if (!restrictWithinPanel || panel.clipping == UIDrawCall.Clipping.None) return true;
			Bounds b = bounds;
			Vector4 clip = mPanel.finalClipRegion;
			return (canMoveHorizontally && b.size.x > clip.z) || (canMoveVertically && b.size.y > clip.w);
		}
	}

	void Awake() {
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
	}

	public void InvalidateBounds() { mCalculatedBounds = false; }

	public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical) {
		Bounds b = bounds;
		Vector3 c = panel.CalculateConstrainOffset(b.min, b.max);
		if (!horizontal) c.x = 0f;
		if (!vertical) c.y = 0f;
		if (c.sqrMagnitude <= 0.1f) return false;
		MoveRelative(c);
		mMomentum = Vector3.zero;
		return true;
	}

	public void MoveRelative(Vector3 relative) {
		mTrans.localPosition += relative;
		Vector2 co = panel.clipOffset;
		panel.clipOffset = new Vector2(co.x - relative.x, co.y - relative.y);
	}

	public void MoveAbsolute(Vector3 absolute) {
		MoveRelative(mTrans.InverseTransformPoint(absolute) - mTrans.InverseTransformPoint(Vector3.zero));
	}

	// Content back to its start: its left and top edges on those of the clipped area.
	public void ResetPosition() {
		mCalculatedBounds = false;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float x = canMoveHorizontally ? clip.x - clip.z * 0.5f - b.min.x : 0f;
		float y = canMoveVertically ? clip.y + clip.w * 0.5f - b.max.y : 0f;
		MoveRelative(new Vector3(x, y, 0f));
	}

	// No scroll bars are linked to a scroll view here, so there is nothing to bring in line.
	public void UpdatePosition() { }
	public void UpdateScrollbars() { }

	// A wheel step of delta moves the content by that fraction of the clipped area.
	public void Scroll(float delta) {
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		Vector4 clip = panel.finalClipRegion;
		MoveRelative(canMoveVertically ? new Vector3(0f, -delta * clip.w, 0f) : new Vector3(delta * clip.z, 0f, 0f));
		if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
	}

	public virtual void Press(bool pressed) {
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		if (pressed) {
			mMomentum = Vector3.zero;
			mCalculatedBounds = false;
			mShouldMove = shouldMove;
			if (!mShouldMove) return;
			mDragID = UICamera.currentTouchID;
			mDragStarted = false;
			mDragStartOffset = Vector2.zero;
			mLastPos = UICamera.lastWorldPosition;
			mPlane = new Plane(mTrans.rotation * -Vector3.forward, mLastPos);
		} else {
			mDragID = -10;
			if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(dragEffect == DragEffect.None, canMoveHorizontally, canMoveVertically);
		}
	}

	// The touch's movement in screen units, masked to the movable axes, moves the content; a touch
	// that moved it clicks on its release only if it moved less than the click threshold.
	public virtual void Drag() {
		if (!enabled || !NGUITools.GetActive(gameObject) || !mShouldMove || UICamera.currentTouch == null) return;
		if (mDragID == -10) mDragID = UICamera.currentTouchID;
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		if (smoothDragStart && !mDragStarted) {
			mDragStarted = true;
			mDragStartOffset = UICamera.currentTouch.totalDelta;
			if (onDragStarted != null) onDragStarted();
		}
		Vector2 d = UICamera.currentTouch.delta;
		MoveRelative(new Vector3(canMoveHorizontally ? d.x : 0f, canMoveVertically ? d.y : 0f, 0f));
		if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
	}
}

// Its object's press and drag move its scroll view (when none is set, the one it lies in).
public class UIDragScrollView : MonoBehaviour {
	public UIScrollView scrollView;

	void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(transform); }

	void OnPress(bool pressed) { if (scrollView != null) scrollView.Press(pressed); }
	void OnDrag(Vector2 delta) { if (scrollView != null) scrollView.Drag(); }
}

public class UIGrid : UIWidgetContainer {
	public enum Sorting { None, Custom }
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public Sorting sorting;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public Comparison<Transform> onCustomSort;
	bool mReposition;

	public bool repositionNow { get { return mReposition; } set { mReposition = value; if (value) enabled = true; } }

	protected virtual void Start() { Reposition(); }

	void Update() { if (mReposition) Reposition(); }

	public List<Transform> GetChildList() {
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	public void AddChild(Transform trans) {
		trans.parent = transform;
		Reposition();
	}

	// Cells run left to right (or top to bottom) in one line.
	public void Reposition() {
		mReposition = false;
		int x = 0;
		foreach (Transform t in GetChildList()) {
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, 0f, t.localPosition.z) : new Vector3(0f, -cellHeight * x, t.localPosition.z);
			x++;
		}
	}
}

public class UITable : UIWidgetContainer {
	// Children in sibling order, each as large as its widgets, in one row.
	public void Reposition() {
		float x = 0f;
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			t.localPosition = new Vector3(x - b.min.x, -b.max.y, t.localPosition.z);
			x += b.size.x;
		}
	}
}

public class UICenterOnChild : MonoBehaviour {
}

public class UIDragObject : MonoBehaviour {
	public UIRect panelRegion;
	public bool restrictWithinPanel;
}

public class UIDragDropContainer : MonoBehaviour {
	public Transform reparentTarget;
}

// Dragged items follow the drag and are dropped into the UIDragDropContainer under the pointer (its
// reparent target, if it has one), or back into the parent they came from. While dragged, an item's
// collider is off, so that the pointer finds what lies under it.
public class UIDragDropItem : MonoBehaviour {
	protected Transform mTrans;
	protected Transform mParent;
	bool mDragging;

	protected virtual void Awake() { mTrans = transform; }
	protected virtual void Start() { }
	protected virtual void Update() { }
	protected virtual void OnPress(bool isPressed) { }

	protected virtual void OnDragStart() {
		if (!enabled) return;
		mDragging = true;
		OnDragDropStart();
	}

	void OnDrag(Vector2 delta) {
		if (mDragging && enabled) OnDragDropMove(delta);
	}

	// The drag ends over the object under the pointer.
	void OnDragEnd() {
		if (!mDragging || !enabled) return;
		mDragging = false;
		OnDragDropRelease(UICamera.hoveredObject);
	}

	protected virtual void OnDragDropStart() {
		mParent = mTrans.parent;
		if (GetComponent<Collider>() != null) GetComponent<Collider>().enabled = false;
		UICamera.isDragging = true;
	}

	protected virtual void OnDragDropMove(Vector2 delta) { mTrans.localPosition += new Vector3(delta.x, delta.y, 0f); }

	protected virtual void OnDragDropRelease(GameObject surface) {
		UICamera.isDragging = false;
		if (GetComponent<Collider>() != null) GetComponent<Collider>().enabled = true;
		UIDragDropContainer container = surface != null ? NGUITools.FindInParents<UIDragDropContainer>(surface.transform) : null;
		Transform old = mTrans.parent;
		mTrans.parent = container == null ? mParent : container.reparentTarget != null ? container.reparentTarget : container.transform;
		Vector3 pos = mTrans.localPosition;
		mTrans.localPosition = new Vector3(pos.x, pos.y, 0f);
		Reposition(old);
		Reposition(mTrans.parent);
	}

	static void Reposition(Transform t) {
		UIGrid grid = NGUITools.FindInParents<UIGrid>(t);
		if (grid != null) grid.Reposition();
		UITable table = NGUITools.FindInParents<UITable>(t);
		if (table != null) table.Reposition();
	}
}
