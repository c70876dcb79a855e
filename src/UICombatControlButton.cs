/*
 * A combat button that stores a toggled flag and drives a particle and animator effect from it.
 * When the particle object turns on from inactive, the animator starts at the state and normalized
 * time that CombatPanel reports.
 */
using UnityEngine;

public class UICombatControlButton : UIButton {
	
	private string tooltipText;
	private SimpleTooltip tooltip;
	private UIWidget self;

	public ButtonAnimatorContainer animator;

	protected override void OnInit() {
		base.OnInit();
        self = GetComponent<UIWidget>();
		
		animator = GetComponent<ButtonAnimatorContainer>();
		if (animator.buttonParticleSystem != null)
		{
			// Sets the effect to the initial untoggled state when the button initialises.
			animator.buttonParticleSystem.SetActive(isToggled);
		}
	}
	
	private bool isToggled = false;
	public bool toggled { 
		get { return isToggled; } 
		set { 
			// Turning off, or turning on when already active, only sets the particle object active
			// or inactive and does not restart the animation.
			if (animator.buttonParticleSystem != null) {
				if(!(animator.buttonParticleSystem.activeSelf) && value) {

					int animationState;
					float animationTime;
					CombatPanel.instance.GetControlButtonAnimationState(out animationState, out animationTime);

					animator.buttonParticleSystem.SetActive(value);
					animator.buttonAnimator.Play(animationState, 0, animationTime);
				} else {
					animator.buttonParticleSystem.SetActive(value);
				}

			}
			isToggled = value; 
		} 
	}
	
	public void SetTooltipText(string text, SimpleTooltip tooltipObj) {
		tooltipText = text;
		tooltip = tooltipObj;
	}
	
	/// <summary>
	/// SetTooltipText must have been called first, because both the tooltip and its text come from
	/// there.
	/// </summary>
	private void OnTooltip(bool show) {
		if(show) {
			tooltip.Show(self, tooltipText);
        } else {
			tooltip.Hide();
		}
	}
}
