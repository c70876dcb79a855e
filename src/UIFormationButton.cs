/*
 * A toggle whose setter also sets the default colour: white when on, and black at alpha 0.004 when
 * off.
 */
using UnityEngine;

public class UIFormationButton : UIButton {
	
	private bool isToggled = false;
	public bool toggled { 
		get { return isToggled; } 
		set { 
			isToggled = value; 
			defaultColor = value?Color.white:(new Color(0, 0, 0, 0.004f));
		} 
	}
}
