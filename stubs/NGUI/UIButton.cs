// Stand-in for NGUI (UI toolkit): buttons, toggles, popup lists, inputs, progress bars and text lists keep their state and run their EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour {
}

public class UIButtonColor : UIWidgetContainer {
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	protected Color mDefaultColor;
	protected bool mInitDone;
	protected State mState;
	protected UIWidget mWidget;

	public Color defaultColor {
		get { if (!mInitDone) OnInit(); return mDefaultColor; }
		set { if (!mInitDone) OnInit(); mDefaultColor = value; }
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void OnInit() {
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	// Enabling applies the current look again (default colour, normal sprite).
	protected virtual void OnEnable() {
		if (!mInitDone) OnInit();
		mState = !isEnabled ? State.Disabled : UICamera.hoveredObject == gameObject ? State.Hover : State.Normal;
		UpdateColor(true);
	}

	protected virtual void OnDisable() {
		if (mInitDone && tweenTarget != null) SetState(State.Normal, true);
	}

	protected virtual void OnHover(bool isOver) {
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed) {
		if (isEnabled) SetState(isPressed ? State.Pressed : UICamera.hoveredObject == gameObject ? State.Hover : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant) {
		if (!mInitDone) OnInit();
		if (mState == state) return;
		mState = state;
		UpdateColor(instant);
	}

	public void ResetDefaultColor() { mState = State.Normal; UpdateColor(true); }

	public void UpdateColor(bool instant) {
		if (!mInitDone) OnInit();
		if (mWidget == null) return;
		mWidget.color = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : mDefaultColor;
	}
}

public class UIButton : UIButtonColor {
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string hoverSprite;
	protected UISprite mSprite;
	protected UI2DSprite mSprite2D;
	protected string mNormalSprite;
	protected Sprite mNormalSprite2D;

	// A disabled button has its collider (or, without one, the component) switched off.
	public override bool isEnabled {
		get {
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set {
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value; else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	public string normalSprite {
		get { if (!mInitDone) OnInit(); return mNormalSprite; }
		set { if (!mInitDone) OnInit(); mNormalSprite = value; if (mState == State.Normal) SetSprite(); }
	}

	public Sprite normalSprite2D {
		get { if (!mInitDone) OnInit(); return mNormalSprite2D; }
		set { if (!mInitDone) OnInit(); mNormalSprite2D = value; if (mState == State.Normal) SetSprite(); }
	}

	protected override void OnInit() {
		base.OnInit();
		mSprite = mWidget as UISprite;
		mSprite2D = mWidget as UI2DSprite;
		if (mSprite != null) mNormalSprite = mSprite.spriteName;
		if (mSprite2D != null) mNormalSprite2D = mSprite2D.sprite2D;
	}

	protected override void OnEnable() {
		base.OnEnable();
		SetSprite();
	}

	public override void SetState(State state, bool instant) {
		base.SetState(state, instant);
		SetSprite();
	}

	void SetSprite() {
		if (mSprite != null) mSprite.spriteName = mState == State.Hover && !string.IsNullOrEmpty(hoverSprite) ? hoverSprite : mNormalSprite;
		if (mSprite2D != null && mNormalSprite2D != null) mSprite2D.sprite2D = mNormalSprite2D;
	}

	protected virtual void OnClick() {
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIButtonScale : MonoBehaviour {
}

public class UIToggle : UIWidgetContainer {
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mIsActive;

	public bool value { get { return mIsActive; } set { Set(value); } }

	public void Set(bool state) {
		if (mIsActive == state) return;
		mIsActive = state;
		EventDelegate.Execute(onChange);
	}

	void OnClick() { if (enabled) value = !value; }
}

public class UIPopupList : UIWidgetContainer {
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	public string value {
		get { return mSelectedItem; }
		set {
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			UIPopupList old = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = old;
		}
	}

	public void AddItem(string text) { AddItem(text, null); }
	public void AddItem(string text, object data) { items.Add(text); itemData.Add(data); }
	public void Clear() { items.Clear(); itemData.Clear(); }

	GameObject mChild;

	// A click opens the drop-down list under the popup: a label for each item, named after it, which a
	// click picks; a click on the popup again closes it.
	void OnClick() {
		if (mChild != null) { Close(); return; }
		if (!enabled || items.Count == 0) return;
		mChild = new GameObject("Drop-down List");
		mChild.transform.SetParent(transform, false);
		foreach (string item in items) {
			GameObject go = new GameObject(item);
			go.transform.SetParent(mChild.transform, false);
			go.AddComponent<UILabel>().text = item;
			go.AddComponent<Item>().list = this;
		}
	}

	void Close() { Destroy(mChild); mChild = null; }

	void OnDisable() { if (mChild != null) Close(); }

	class Item : MonoBehaviour {
		internal UIPopupList list;
		void OnClick() { list.Close(); list.value = name; }
	}
}

// The selected input takes the frame's typed text (Input.inputString); Backspace deletes, Return runs onSubmit.
public class UIInput : MonoBehaviour {
	public static UIInput selection;
	public string defaultText;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";
	// Focus selects the whole text, which the first typed text or Backspace replaces.
	bool mAllSelected;
	// Keys reach the input from the frame after the one that selected it.
	int mSelectFrame = -1;

	// A changed value runs onChange.
	public string value {
		get { return mValue; }
		set {
			if (mValue == (value ?? "")) return;
			mValue = value ?? "";
			EventDelegate.Execute(onChange);
		}
	}

	public bool isSelected {
		get { return selection == this; }
		set {
			// Focus given again selects the whole text again; an input that loses focus (also an
			// inactive one, which OnSelect no longer reaches) is no longer the selection.
			if (value) { if (selection == this) mAllSelected = true; else UICamera.selectedObject = gameObject; }
			else if (selection == this) { selection = null; UICamera.selectedObject = null; }
		}
	}

	public void RemoveFocus() { isSelected = false; }

	void OnSelect(bool isSelected) {
		if (isSelected) { selection = this; mAllSelected = true; mSelectFrame = Time.frameCount; } else if (selection == this) selection = null;
	}

	void OnDisable() { RemoveFocus(); }

	void Update() {
		if (selection != this || mSelectFrame == Time.frameCount) return;
		string typed = mValue;
		if (mAllSelected && (Input.GetKeyDown(KeyCode.Backspace) || Input.inputString.Length > 0)) { mAllSelected = false; typed = ""; }
		else if (Input.GetKeyDown(KeyCode.Backspace) && typed.Length > 0) typed = typed.Substring(0, typed.Length - 1);
		foreach (char c in Input.inputString) if (c >= ' ') typed += c;
		value = typed;
	}

	// Return submits, read as NGUI reads it from the frame's key events (OnGUI), after every Update.
	void OnGUI() {
		Event e = Event.current;
		if (selection != this || mSelectFrame == Time.frameCount || e.type != EventType.KeyDown) return;
		if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter) EventDelegate.Execute(onSubmit);
	}
}

public class UIProgressBar : UIWidgetContainer {
	public static UIProgressBar current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIProgressBar old = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = old;
		}
	}
}

// A selected slider steps with the arrow keys (numberOfSteps, or eighths).
public class UISlider : UIProgressBar {
	public int numberOfSteps;

	void OnKey(KeyCode key) {
		if (!enabled) return;
		float step = numberOfSteps > 1 ? 1f / (numberOfSteps - 1) : 0.125f;
		if (key == KeyCode.LeftArrow || key == KeyCode.DownArrow) value -= step;
		else if (key == KeyCode.RightArrow || key == KeyCode.UpArrow) value += step;
	}
}

public class UIScrollBar : UISlider {
}

public class UITextList : MonoBehaviour {
	public int paragraphHistory = 100;
	List<string> mParagraphs = new List<string>();

	public void Add(string text) {
		mParagraphs.Add(text);
		if (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveRange(0, mParagraphs.Count - paragraphHistory);
		UILabel label = GetComponent<UILabel>();
		if (label != null) label.text = string.Join("\n", mParagraphs);
	}
}
