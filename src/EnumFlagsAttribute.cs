/*
 * Marker attribute placed on enum fields that hold combined flags, such as animation masks.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute {
	
	public EnumFlagsAttribute () {
	}
}
