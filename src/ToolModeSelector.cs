/*
 * Shows a pop-up list of the current tool's modes, opened from a toggle button whose arrow sprite
 * flips vertically while the list is open. Opening runs RefreshWindow, which rebuilds one button
 * per mode and resizes the scroll panel's clip region to fit them. Clicking a button passes that
 * mode to toolButton and closes the list. A left click over the game area or releasing Escape also
 * closes it.
 */
using UnityEngine;
using System.Collections;

public class ToolModeSelector : MonoBehaviour {

	float panelOriginalHeight;
	
	public UIButton toggleButton;
	public GameObject selectorWindow;
	public GameObject toolModeButtonPrefab;
	public UIGrid grid;
	public UIPanel scrollViewPanel;
	public ToolUsageHandler currentTool;
	public SkillBarAbilityButton toolButton;

	// Use this for initialization
	public void Start () {
		HideWindow();
		HideToggleArrow();
		// Read once here as the full height that later clip regions are sized against.
		panelOriginalHeight = scrollViewPanel.baseClipRegion.w;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0) && LandingPartyControlUI.instance.IsMouseOverGameArea)
		{
			HideWindow();
		}
		
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			HideWindow();
		}
	}

	public void ShowWindow()
	{
		// hide all others
		SkillBar.instance.MinimizeAllSelectors();
		selectorWindow.SetActive(true);
		StartCoroutine(RefreshWindow());
		RefreshToggleArrow();
	}
	
	IEnumerator RefreshWindow()
	{
		foreach (Transform child in grid.transform)
		{
			Destroy(child.gameObject);
		}
		
		// delay one frame to let old mode buttons be destroyed
		yield return null;
		
		if (currentTool != null && currentTool.CanChangeMode())
		{
			float buttonHeight = 36;
			// Each button's name carries its mode as a number, which OnClickToolModeButton parses
			// back, so the name must stay the plain mode value.
			foreach (byte mode in currentTool.modeList)
			{
				GameObject button = NGUITools.AddChild(grid.gameObject, toolModeButtonPrefab);
				button.name = mode.ToString();
				// The handler is bound by method name, and its first parameter is set to the
				// button. Renaming OnClickToolModeButton or changing its parameter breaks the
				// click.
				EventDelegate lolDelegate = new EventDelegate(this, "OnClickToolModeButton");
				lolDelegate.parameters[0].value = button;
				button.GetComponentInChildren<UIButton>().onClick.Add(lolDelegate);
				string tooltipText = string.Format("{0}", currentTool.GetModeDescription(mode));
				button.GetComponentInChildren<ShowTooltip>().TooltipText = tooltipText;
				button.GetComponentInChildren<UISprite>().spriteName = currentTool.GetModeSkillBarIcon(mode);
			}
			// Adds up the height of all buttons plus a quarter of a button. With 3 modes that is 3
			// × 36 + 9 = 117, and with panelOriginalHeight 200, calc is 83, which centres the clip
			// region at y −37.5.
			float buttonCombinedHeight = (currentTool.modeList.Count * buttonHeight + buttonHeight/4);
			float calc = panelOriginalHeight - buttonCombinedHeight;
			scrollViewPanel.baseClipRegion = new Vector4(0,(-calc / 2) + 4, 42, buttonCombinedHeight);
			scrollViewPanel.clipOffset += Vector2.one;
			scrollViewPanel.clipOffset -= Vector2.one;
			scrollViewPanel.GetComponent<UIScrollView>().ResetPosition();
		}
		
		// Runs even when there is no tool or the tool cannot change mode, leaving an empty grid.
		grid.Reposition();
	}

	public void OnClickToolModeButton(GameObject button)
	{
		if (currentTool != null)
		{
			toolButton.OnSelectToolMode(byte.Parse(button.name));
			HideWindow();
		}
	}

	public void HideWindow()
	{
		selectorWindow.SetActive(false);
		RefreshToggleArrow();
	}
	
	public void ShowToggleArrow()
	{
		toggleButton.gameObject.SetActive(true);
		RefreshToggleArrow();
	}
	
	public void HideToggleArrow()
	{
		// The list is closed first so it is never left open without its toggle.
		if (selectorWindow.activeInHierarchy)
			HideWindow();
		toggleButton.gameObject.SetActive(false);
	}
	
	public void ToggleWindow()
	{
		if (!selectorWindow.activeInHierarchy)
			ShowWindow();
		else
			HideWindow();
	}
	
	public void RefreshToggleArrow()
	{
		// activeInHierarchy is false while any parent is inactive, which also counts as closed
		// here.
		if (!selectorWindow.activeInHierarchy)
		{
			toggleButton.tweenTarget.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Nothing;
		}
		else
		{
			toggleButton.tweenTarget.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Vertically;
		}
	}
}
