/*
 * On hover, shows the ToolTip string in the shared tooltip with fixed placement, and hides it on
 * exit; a null ToolTip shows nothing.
 */
using UnityEngine;

public class UIToolTipper : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void OnHover(bool hover)
	{
		Tooltip tooltip = (MainScreenHandler.instance != null) ? MainScreenHandler.instance.tooltip : null;
		if (tooltip == null)
		{
			return;
		}
		if (!hover && tooltip.gameObject.activeSelf)
		{
			tooltip.Hide();
		}
		if (this.ToolTip == null)
		{
			return;
		}
		if (hover)
		{
			tooltip.Display(this.ToolTip, false, 0.5f, 0.5f, 200, false, true);
		}
	}

	public string ToolTip = "This is a test";
}
