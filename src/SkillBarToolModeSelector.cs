/*
 * Holds a reference to the ability button that owns this selector.
 */
using UnityEngine;

public class SkillBarToolModeSelector : MonoBehaviour 
{
	public SkillBarAbilityButton parentButton;
}
