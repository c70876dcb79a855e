/*
 * Holds one float, zero by default, and converts implicitly to float wherever one is expected.
 */
using UnityEngine;

public class StatusModifyEffect
{
	public float value;
	
	public StatusModifyEffect()
	{
		value = 0.0f;
	}
	
	public StatusModifyEffect(float val)
	{
		value = val;
	}
	
	public static implicit operator float(StatusModifyEffect e)
	{
		return e.value;
	}
}
