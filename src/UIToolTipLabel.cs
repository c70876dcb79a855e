/*
 * A label that shows its own hover tooltip in the shared Tooltip, using its offsets, width and
 * resize flag. Setting tooltipText while hovered redraws the tooltip.
 */
using UnityEngine;

public class UIToolTipLabel : UILabel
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
			// Redraws only when the tooltip is showing and this label is hovered.
			if (tooltip != null && tooltip.gameObject.activeSelf && this.isHovering)
			{
				tooltip.Display(this.tooltipLabelText, true, this.offsetX, this.offsetY, this.toolTipWidth, this.resizeTooltipFreely, true);
			}
		}
	}

	protected void OnHover(bool hover)
	{
		this.isHovering = hover;
		Tooltip tooltip = (MainScreenHandler.instance != null) ? MainScreenHandler.instance.tooltip : null;
		if (tooltip == null)
		{
			return;
		}
		// Leaving hides the shared tooltip; a null text then shows nothing new.
		if (!hover && tooltip.gameObject.activeSelf)
		{
			tooltip.Hide();
		}
		if (this.tooltipLabelText == null)
		{
			return;
		}
		if (hover)
		{
			tooltip.Display(this.tooltipLabelText, true, this.offsetX, this.offsetY, this.toolTipWidth, this.resizeTooltipFreely, true);
		}
	}

	public float offsetX = 0.6f;

	public float offsetY = 0.5f;

	public int toolTipWidth = 230;

	private string tooltipLabelText;

	public bool resizeTooltipFreely;

	private bool isHovering;
}
