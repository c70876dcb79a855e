/*
 * Shows a tooltip after the cursor has hovered for ShowDelay seconds. OnHover sets a flag, and
 * Update counts the delay down and then calls Tooltip.instance.Display on every frame. Leaving
 * resets the delay and hides the tooltip.
 */
using UnityEngine;

public class ShowTooltip : MonoBehaviour
{
	[TextArea(3,10)]
	public string TooltipText;

	public float xOffset = 0.5f;
	public float yOffset = 0.5f;
	public int width = 200;

	public bool RightSide;
	public bool ResizeFreely;
	public bool flipYForLowerScreenHalf = true;
	[Range(0, 3)]
	public float ShowDelay;
	private float r_ShowDelay;

	private bool hovering = false;

	private bool canHover = false;
	void Start()
	{
		r_ShowDelay = ShowDelay;
	}

	virtual protected void Update()
	{
		if (hovering)
		{
			if (r_ShowDelay > 0f)
			{
				r_ShowDelay -= Time.deltaTime;
			}
			else
			{
				Tooltip.instance.Display( TooltipText, RightSide, xOffset, yOffset, width, ResizeFreely, flipYForLowerScreenHalf);
			}
		}
	}

	virtual protected void OnHover(bool isHovering)
	{
		// No tooltip? no point in bothering.
		if (Tooltip.instance == null)
		{
			return;
		}

		if (isHovering)
		{
			hovering = true;
		}
		else
		{
			hovering = false;
			// Resetting here makes each new hover wait the full delay again.
			r_ShowDelay = ShowDelay;
			Tooltip.instance.Hide();
		}
	}
}
