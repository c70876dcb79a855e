// Stand-in for NGUI (UI toolkit): UIRect, UIWidget and UIPanel keep their geometry, colour, depth and anchors; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
	public class AnchorPoint {
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute) {
			this.relative = relative;
			this.absolute = Mathf.RoundToInt(absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	int mAnchorFrame = -1;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }
	public abstract float alpha { get; set; }
	public abstract Vector3[] worldCorners { get; }

	public void SetAnchor(Transform t) {
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		leftAnchor.Set(0f, 0f);
		rightAnchor.Set(1f, 0f);
		bottomAnchor.Set(0f, 0f);
		topAnchor.Set(1f, 0f);
		ResetAnchors();
	}

	public void ResetAnchors() { UpdateAnchors(true); }

	public void UpdateAnchors() { UpdateAnchors(false); }

	// Without force the anchors are laid out at most once a frame; force lays them out again.
	public void UpdateAnchors(bool force) {
		if (!force && mAnchorFrame == Time.frameCount) return;
		mAnchorFrame = Time.frameCount;
		if (leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null) OnAnchor();
	}

	protected virtual void OnAnchor() { }

	// The anchored side in the parent's space, or current when the side has no target.
	protected float AnchorSide(AnchorPoint a, bool vertical, float current) {
		if (a.target == null) return current;
		UIRect rect = a.target.GetComponent<UIRect>();
		Vector3 min = rect != null ? rect.worldCorners[0] : a.target.position;
		Vector3 max = rect != null ? rect.worldCorners[2] : a.target.position;
		Transform parent = transform.parent;
		if (parent != null) {
			min = parent.InverseTransformPoint(min);
			max = parent.InverseTransformPoint(max);
		}
		return (vertical ? Mathf.Lerp(min.y, max.y, a.relative) : Mathf.Lerp(min.x, max.x, a.relative)) + a.absolute;
	}
}

public class UIWidget : UIRect {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public delegate void OnDimensionsChanged();

	public OnDimensionsChanged onChange;
	public UIDrawCall drawCall;
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	protected Texture mTexture;
	protected Material mMat;
	UIPanel mPanel;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { SetDimensions(value, mHeight); } }
	public int height { get { return mHeight; } set { SetDimensions(mWidth, value); } }
	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }
	public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public virtual Material material { get { return mMat; } set { mMat = value; } }

	public UIPanel panel {
		get { if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(transform); return mPanel; }
		set { mPanel = value; }
	}

	internal Vector2 pivotOffset {
		get {
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	// Bottom-left, top-left, top-right, bottom-right, in the widget's own space.
	internal Vector3[] localCorners {
		get {
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public override Vector3[] worldCorners {
		get {
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	public Vector3 worldCenter {
		get { Vector3[] c = localCorners; return transform.TransformPoint((c[0] + c[2]) * 0.5f); }
	}

	public void SetDimensions(int w, int h) {
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		if (onChange != null) onChange();
	}

	public Bounds CalculateBounds() {
		Vector3[] c = localCorners;
		Bounds b = new Bounds(c[0], Vector3.zero);
		b.Encapsulate(c[2]);
		return b;
	}

	public void ResizeCollider() {
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Bounds b = CalculateBounds();
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, box.size.z);
	}

	public virtual void MakePixelPerfect() {
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}

	public void ParentHasChanged() { mPanel = null; }

	// Nothing is drawn, so there is no geometry to rebuild.
	public void MarkAsChanged() { }
	public void SetDirty() { }

	public void LateUpdate() { UpdateAnchors(); }

	protected override void OnAnchor() {
		Vector3 pos = transform.localPosition;
		Vector2 po = pivotOffset;
		float l = pos.x - po.x * mWidth, b = pos.y - po.y * mHeight;
		float r = AnchorSide(rightAnchor, false, l + mWidth), t = AnchorSide(topAnchor, true, b + mHeight);
		l = AnchorSide(leftAnchor, false, l);
		b = AnchorSide(bottomAnchor, true, b);
		transform.localPosition = new Vector3(Mathf.Lerp(l, r, po.x), Mathf.Lerp(b, t, po.y), pos.z);
		SetDimensions(Mathf.RoundToInt(r - l), Mathf.RoundToInt(t - b));
	}
}

public class UIPanel : UIRect {
	static List<UIPanel> list = new List<UIPanel>();

	public UIDrawCall.Clipping clipping;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;
	public int startingRenderQueue = 3000;
	[SerializeField] int mDepth;
	float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; ForceSortPanels(); } }
	public float width { get { return finalClipRegion.z; } }
	public float height { get { return finalClipRegion.w; } }

	// Without clipping the panel covers the screen.
	public Vector4 finalClipRegion {
		get {
			if (clipping == UIDrawCall.Clipping.None) {
				Vector2 s = NGUITools.screenSize;
				return new Vector4(0f, 0f, s.x, s.y);
			}
			return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
		}
	}

	public override Vector3[] worldCorners {
		get {
			Vector4 c = finalClipRegion;
			float x0 = c.x - c.z * 0.5f, y0 = c.y - c.w * 0.5f, x1 = x0 + c.z, y1 = y0 + c.w;
			return new Vector3[] { transform.TransformPoint(new Vector3(x0, y0, 0f)), transform.TransformPoint(new Vector3(x0, y1, 0f)),
				transform.TransformPoint(new Vector3(x1, y1, 0f)), transform.TransformPoint(new Vector3(x1, y0, 0f)) };
		}
	}

	void OnEnable() { list.Add(this); ForceSortPanels(); }
	void OnDisable() { list.Remove(this); }

	public void SetDepthWithoutSorting(int d) { mDepth = d; }

	// Panels are ordered by depth and given consecutive render queues from 3000.
	public static void ForceSortPanels() {
		list.Sort((a, b) => a.mDepth.CompareTo(b.mDepth));
		for (int i = 0; i < list.Count; i++) list[i].startingRenderQueue = 3000 + i;
	}

	public static UIPanel Find(Transform trans, bool createIfMissing, int layer) {
		UIPanel p = NGUITools.FindInParents<UIPanel>(trans);
		if (p != null || !createIfMissing) return p;
		GameObject root = NGUITools.GetRoot(trans.gameObject);
		p = root.AddComponent<UIPanel>();
		if (layer >= 0) root.layer = layer;
		return p;
	}

	// The offset that moves the rectangle min..max (panel space) inside the clip region.
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max) {
		Vector4 c = finalClipRegion;
		return new Vector3(Constrain(min.x, max.x, c.x - c.z * 0.5f, c.x + c.z * 0.5f), Constrain(min.y, max.y, c.y - c.w * 0.5f, c.y + c.w * 0.5f), 0f);
	}

	static float Constrain(float min, float max, float areaMin, float areaMax) {
		if (max - min <= areaMax - areaMin) return min < areaMin ? areaMin - min : (max > areaMax ? areaMax - max : 0f);
		return min > areaMin ? areaMin - min : (max < areaMax ? areaMax - max : 0f);
	}

	public bool IsVisible(UIWidget w) {
		if (clipping == UIDrawCall.Clipping.None) return true;
		Vector3[] a = worldCorners, b = w.worldCorners;
		return b[2].x >= a[0].x && b[0].x <= a[2].x && b[2].y >= a[0].y && b[0].y <= a[2].y;
	}

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void Refresh() { }
	public void SetDirty() { }
}

public class UIDrawCall : MonoBehaviour {
	// SoftClip: the panel shows only its clip region, which stays put on the screen while a scroll
	// view moves the panel's content (NGUI's values).
	public enum Clipping { None = 0, SoftClip = 3 }

	public Material dynamicMaterial;
	public int renderQueue;
}

public class UIRoot : MonoBehaviour {
}
