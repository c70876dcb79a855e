/*
 * Singleton holding curves set in the Unity inspector, whose GetCurveByName finds a field by exact
 * name through reflection and reads it from the current instance.
 */
using System;
using System.Reflection;
using UnityEngine;

public class AnimationCurveContainer : MonoSingletonMultiScene<AnimationCurveContainer>
{
	public AnimationCurve TestCurve;

	public EntityMovementCurve characterJumpCurve;

	public EntityMovementCurve hatchJumpCurve;

	public static AnimationCurve GetCurveByName(string name)
	{
		Type containerType = typeof(AnimationCurveContainer);
		FieldInfo[] fields = containerType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		foreach (FieldInfo fieldInfo in fields)
		{
			// The exact type test means EntityMovementCurve fields are never returned; unknown
			// names give null.
			if (fieldInfo.Name == name && fieldInfo.FieldType == typeof(AnimationCurve))
			{
				return fieldInfo.GetValue(MonoSingletonMultiScene<AnimationCurveContainer>.instance) as AnimationCurve;
			}
		}
		return null;
	}
}
