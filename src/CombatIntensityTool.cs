/*
 * Tool window that each frame either pushes its two slider values into CombatIntensityAnalyzator
 * as overrides, or, when the toggle is off, copies live values back onto the sliders. Start sets
 * the static instance and hides the window, so it stays hidden until Show is called.
 */
using UnityEngine;

public class CombatIntensityTool : MonoBehaviour 
{
	public static CombatIntensityTool instance;

	public UISlider CombatIntensitySlider;
	public UISlider HealthIntensitySlider;
	public UIToggle OverrideLiveValuesToggle;
	
	void Start () 
	{
		instance = this;
		gameObject.SetActive(false);
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
	}
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Update()
	{
		if(OverrideLiveValuesToggle.value)
		{
			// don't update audio handler with Analytics own intensity values
			CombatIntensityAnalyzator.instance.OverrideFromToolWindow = true;
			
			CombatIntensityAnalyzator.instance.combatIntensityOverride = CombatIntensitySlider.value;
			CombatIntensityAnalyzator.instance.healthIntensityOverride = HealthIntensitySlider.value;
		}
		else
		{
			CombatIntensityAnalyzator.instance.OverrideFromToolWindow = false;
			// show the live values on the UI sliders
			CombatIntensitySlider.value = AudioHandler.instance.currentAtmoVolume;
			HealthIntensitySlider.value = CombatIntensityAnalyzator.instance.healthIntensityOverride;
		}
	}
}
