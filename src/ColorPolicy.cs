/*
 * Declares a delegate type that takes an int side and a Color.
 */
using UnityEngine;

public class ColorPolicy
{
	public delegate void ApplyPolicy(int side, Color color);
}
