/*
 * A button that can be marked inactive or selected, and that shows a hover tooltip through
 * MainScreenHandler's shared Tooltip. While inactive, it swallows click, press and state changes.
 * RefreshButton repaints colours and sprite whenever isActive or isSelected actually changes.
 * Setting tooltipText while hovered redraws the visible tooltip.
 */
using UnityEngine;

public class UIToolTipButton : UIButton
{
	public string tooltipText
	{
		get
		{
			return this.tooltipLabelText;
		}
		set
		{
			this.tooltipLabelText = value;
			Tooltip tooltip = (MainScreenHandler.instance != null) ? MainScreenHandler.instance.tooltip : null;
			// Redraws only when the tooltip is showing and this button is hovered.
			if (tooltip != null && tooltip.gameObject.activeSelf && this.isHovering)
			{
				tooltip.Display(this.tooltipLabelText, true, this.offsetX, this.offsetY, this.toolTipWidth, this.resizeFreely, true);
			}
		}
	}

	private void Awake()
	{
		this.label = base.GetComponentInChildren<UILabel>();
		this.sprite = base.GetComponentInChildren<UISprite>();
	}

	private void Start()
	{
		this.RefreshButton();
	}

	public virtual bool isActive
	{
		get
		{
			return this.buttonIsActive;
		}
		set
		{
			// Unchanged values return early and skip a repaint.
			if (this.buttonIsActive == value)
			{
				return;
			}
			this.buttonIsActive = value;
			this.RefreshButton();
		}
	}

	public virtual bool isSelected
	{
		get
		{
			return this.buttonIsSelected;
		}
		set
		{
			if (this.buttonIsSelected == value)
			{
				return;
			}
			this.buttonIsSelected = value;
			this.RefreshButton();
		}
	}

	protected override void OnClick()
	{
		if (this.buttonIsActive)
		{
			base.OnClick();
			return;
		}
		// An inactive click fires nothing and only resets the colour.
		this.ResetDefaultColor();
	}

	public override void SetState(UIButtonColor.State state, bool instant)
	{
		if (this.buttonIsActive)
		{
			base.SetState(state, instant);
		}
	}

	protected override void OnHover(bool hover)
	{
		// Hover is tracked even while inactive, so the tooltipText setter can still redraw.
		this.isHovering = hover;
		if (this.buttonIsActive)
		{
			base.OnHover(hover);
		}
		Tooltip tooltip = (MainScreenHandler.instance != null) ? MainScreenHandler.instance.tooltip : null;
		if (tooltip == null)
		{
			return;
		}
		// Leaving hides the shared tooltip whoever opened it.
		if (!hover && tooltip.gameObject.activeSelf)
		{
			tooltip.Hide();
		}
		if (this.tooltipLabelText == null)
		{
			return;
		}
		// By default, active buttons show no tooltip; inactive ones always do. Note that this call
		// uses fixed offsets and width, not the fields the tooltipText setter uses.
		if (hover && (!this.isActive || !this.HideTooltipForActiveButtons))
		{
			tooltip.Display(this.tooltipLabelText, false, 0.5f, 0.5f, 200, false, true);
		}
	}

	protected override void OnPress(bool isPressed)
	{
		if (this.buttonIsActive)
		{
			base.OnPress(isPressed);
		}
	}

	protected void RefreshButton()
	{
		this.defaultColor = ((!this.buttonIsActive) ? this.disabledColour : this.activeColour);
		if (this.label != null)
		{
			// Text colour: disabled when inactive, otherwise selected or active.
			this.label.color = ((!this.buttonIsActive) ? this.disabledTextColour : ((!this.buttonIsSelected) ? this.activeTextColour : this.selectedTextColour));
		}
		// The selected sprite is used only when the button is both active and selected and a name
		// is set. Otherwise defaultSpriteName is used if set, else the sprite is left as it is.
		if (this.buttonIsActive && this.buttonIsSelected)
		{
			if (!string.IsNullOrEmpty(this.selectedSpriteName))
			{
				this.normalSprite = this.selectedSpriteName;
			}
		}
		else if (!string.IsNullOrEmpty(this.defaultSpriteName))
		{
			this.normalSprite = this.defaultSpriteName;
		}
		// Toggling enabled runs Unity's OnDisable and OnEnable on this component, so the button's
		// enable-time setup runs again with the new colour and sprite.
		this.enabled = false;
		this.enabled = true;
	}

	public Color activeColour = Color.white;

	public Color disabledColour = new Color(0.5f, 0.5f, 0.5f);

	public Color activeTextColour = Color.white;

	public Color selectedTextColour = Color.white;

	public Color disabledTextColour = new Color(0.5f, 0.5f, 0.5f);

	public float offsetX = 0.6f;

	public float offsetY = 0.5f;

	public int toolTipWidth = 230;

	public string defaultSpriteName;

	public string selectedSpriteName;

	private string tooltipLabelText;

	public bool resizeFreely;

	/// <summary>
	/// Buttons start active.
	/// </summary>
	protected bool buttonIsActive = true;

	protected bool buttonIsSelected;

	public bool HideTooltipForActiveButtons = true;

	private bool isHovering;

	private UILabel label;

	private UISprite sprite;
}
