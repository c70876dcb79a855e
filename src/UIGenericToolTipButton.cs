/*
 * A button that can be made inactive. While inactive, it ignores hover, press and state changes,
 * and a click only resets the default colour. The setter just stores the flag and does not refresh
 * the visuals.
 */
using UnityEngine;

public class UIGenericToolTipButton : UIButton
{

	protected bool buttonIsActive = true;
	public virtual bool isActive
	{
		get
		{
			return buttonIsActive;
		}
		set
		{
			if (value != buttonIsActive)
			{
				buttonIsActive = value;
			}
		}
	}

	protected override void OnClick()
	{
		if (buttonIsActive)
		{
			base.OnClick();
		}
		else
		{
			ResetDefaultColor();
		}
	}
	 
	public override void SetState(UIButtonColor.State state, bool instant)
	{
		if (buttonIsActive)
		{
			base.SetState(state, instant);
		}
	}

	protected override void OnHover(bool hover)
	{
		if (buttonIsActive)
		{
			base.OnHover(hover);
		}
	}

	protected override void OnPress(bool isPressed)
	{
		if (buttonIsActive)
		{
			base.OnPress(isPressed);
		}
	}
}
