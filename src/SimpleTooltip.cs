/*
 * Shows a text tooltip anchored to a given widget. Start hides it and saves the designed left and
 * right anchor offsets. Each Show restores those offsets before shifting, so shifts don't add up
 * across calls. It anchors the tooltip below the widget or to its bottom, and then settles the
 * layout.
 */
using UnityEngine;

public class SimpleTooltip : MonoBehaviour
{
	public UILabel tooltipLabel;

	public UIWidget self;

	public UICamera uiCamera;

	private int originalLeftAnchor;

	private int originalRightAnchor;

	public bool visible
	{
		get
		{
			return base.gameObject.activeSelf;
		}
	}

	private void Start()
	{
		NGUITools.SetActive(base.gameObject, false);
		NGUITools.FindCameraForLayer(LayerMask.NameToLayer("UICombat"));
		this.originalLeftAnchor = this.self.leftAnchor.absolute;
		this.originalRightAnchor = this.self.rightAnchor.absolute;
	}

	public void Show(UIWidget widget, string message, bool showBelow = false)
	{
		if (!base.gameObject.activeSelf)
		{
			NGUITools.SetActive(base.gameObject, true);
		}
		this.tooltipLabel.text = message;
		this.self.leftAnchor.target = widget.transform;
		this.self.rightAnchor.target = widget.transform;
		this.self.leftAnchor.absolute = this.originalLeftAnchor;
		this.self.rightAnchor.absolute = this.originalRightAnchor;
		// If the right edge would pass half the screen width, both anchors shift left. For
		// example, x 500, right offset 200 and width 1280 gives 700 > 640, so the shift is 700 −
		// 640 + 5 = 65.
		if (widget.transform.localPosition.x + (float)this.self.rightAnchor.absolute > (float)Screen.width / 2f)
		{
			int overflow = (int)(widget.transform.localPosition.x + (float)this.self.rightAnchor.absolute - (float)Screen.width / 2f + 5f);
			this.self.leftAnchor.absolute -= overflow;
			this.self.rightAnchor.absolute -= overflow;
		}
		if (showBelow)
		{
			this.self.topAnchor.target = widget.transform;
			this.self.topAnchor.absolute = 0;
			this.self.bottomAnchor.target = this.tooltipLabel.transform;
			this.self.bottomAnchor.Set(0f, -15f);
		}
		else
		{
			// Only the bottom anchor's target changes here, and its offsets and the top anchor
			// keep their set values.
			this.self.bottomAnchor.target = widget.transform;
		}
		this.self.ResetAnchors();
		// Frame and label anchors are updated in turn several times, so values that depend on each
		// other settle within this call. One such value is the frame bottom tied to the label when
		// showBelow is set.
		this.self.UpdateAnchors(true);
		this.tooltipLabel.UpdateAnchors(true);
		this.self.UpdateAnchors(true);
		this.tooltipLabel.UpdateAnchors(true);
		this.self.UpdateAnchors(true);
		this.tooltipLabel.UpdateAnchors(true);
		this.self.UpdateAnchors(true);
		this.tooltipLabel.UpdateAnchors(true);
		this.self.UpdateAnchors(true);
		this.tooltipLabel.UpdateAnchors(true);
	}

	public void Hide()
	{
		if (base.gameObject.activeSelf)
		{
			NGUITools.SetActive(base.gameObject, false);
		}
	}
}
