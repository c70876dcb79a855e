/*
 * Adds an on/off state to a UIButton. Setting toggled swaps the default colour and either a 2D
 * Sprite or an atlas sprite name, depending on useThisTrick.
 */
using UnityEngine;

public class UIToggleableButton : UIButton
{
	public bool toggled
	{
		get
		{
			return this.isToggled;
		}
		set
		{
			this.isToggled = value;
			this.defaultColor = ((!value) ? this.disabledButtonColor : this.enabledButtonColor);
			// When useThisTrick is set, the Sprite assets are used; otherwise the sprite names
			// are.
			if (this.useThisTrick)
			{
				this.normalSprite2D = ((!value) ? this.toggleOffSprite : this.toggleOnSprite);
			}
			else
			{
				this.normalSprite = ((!value) ? this.disabledToggleableSprite : this.enabledToggleableSprite);
			}
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Atlas sprite names used for the on and off states.
	/// </summary>
	public string enabledToggleableSprite = "Sort_button selected";

	public string disabledToggleableSprite = "Sort_button";

	public Color enabledButtonColor = Color.white;

	public Color disabledButtonColor = Color.white;

	public bool useThisTrick;

	public Sprite toggleOnSprite;

	public Sprite toggleOffSprite;

	private bool isToggled;
}
