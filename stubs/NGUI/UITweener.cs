// Stand-in for NGUI (UI toolkit): tweens run over time in Update and fire onFinished; UIPlayTween plays the tweens of its target.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public enum Style { Once }

	public Style style;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor;
	float mDirection = 1f;

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	void Update() {
		mFactor += (duration > 0f ? Time.unscaledDeltaTime / duration : 1f) * mDirection;
		bool finished = mFactor > 1f || mFactor < 0f;
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor, finished);
		if (!finished) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	void Sample(float factor, bool isFinished) {
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward) {
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	// Back to the start of the current direction: 0 forward, 1 in reverse.
	public void ResetToBeginning() {
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void AddOnFinished(EventDelegate.Callback del) { onFinished.Add(new EventDelegate(del)); }

	public void SetOnFinished(EventDelegate.Callback del) {
		onFinished.Clear();
		AddOnFinished(del);
	}
}

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	public float value {
		get {
			UIRect rect = GetComponent<UIRect>();
			Renderer ren = GetComponent<Renderer>();
			return rect != null ? rect.alpha : ren != null ? ren.material.color.a : 1f;
		}
		set {
			UIRect rect = GetComponent<UIRect>();
			Renderer ren = GetComponent<Renderer>();
			if (rect != null) rect.alpha = value;
			else if (ren != null) { Color c = ren.material.color; c.a = value; ren.material.color = c; }
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor, bool isFinished) {
		Color c = Color.Lerp(from, to, factor);
		UIWidget w = GetComponent<UIWidget>();
		Renderer ren = GetComponent<Renderer>();
		if (w != null) w.color = c;
		else if (ren != null) ren.material.color = c;
	}
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
}

public class TweenRotation : UITweener {
	public Vector3 from;
	public Vector3 to;
	// When the tween is enabled with syncFactor on and neverSyncFactor off, its factor is set from the
	// current rotation, so it goes on from where the object is instead of jumping.
	public bool syncFactor = true;
	public bool neverSyncFactor;

	void OnEnable() {
		if (!syncFactor || neverSyncFactor) return;
		Vector3 d = to - from, e = transform.localEulerAngles;
		float x = Mathf.Abs(d.x), y = Mathf.Abs(d.y), z = Mathf.Abs(d.z);
		if (x >= y && x >= z && x > 0f) tweenFactor = Mathf.DeltaAngle(from.x, e.x) / d.x;
		else if (y >= z && y > 0f) tweenFactor = Mathf.DeltaAngle(from.y, e.y) / d.y;
		else if (z > 0f) tweenFactor = Mathf.DeltaAngle(from.z, e.z) / d.z;
	}

	protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor)); }
}

public class UIPlayTween : MonoBehaviour {
	public GameObject tweenTarget;
	public bool resetIfDisabled;

	public void Play(bool forward) {
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		foreach (UITweener tw in go.GetComponents<UITweener>()) {
			bool reset = resetIfDisabled && !tw.enabled;
			tw.Play(forward);
			if (reset) tw.ResetToBeginning();
		}
	}
}
