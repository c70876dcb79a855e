/*
 * Re-raises the NGUI OnHover and OnTooltip messages as C# events, and skips raising them when
 * nothing is subscribed.
 */
using UnityEngine;

public class UIEventForwarder : MonoBehaviour {
	
	public event System.Action<bool> OnHoverEvent;
	public event System.Action<bool> OnTooltipEvent;
	
	private void OnHover(bool over) {
		if(OnHoverEvent != null) {
			OnHoverEvent(over);
		}
	}
	
	private void OnTooltip(bool show) {
		if(OnTooltipEvent != null) {
			OnTooltipEvent(show);
		}
	}
}
