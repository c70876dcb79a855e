using UnityEngine;

/// <summary>
/// Tweens the alpha of the "_TintColor" of this object's renderer material, the tint that glowing
/// additive sprites are drawn with.
/// </summary>
public class TweenAlphaGlow : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		Material material = GetComponent<Renderer>().material;
		Color color = material.GetColor("_TintColor");
		color.a = Mathf.Lerp(from, to, factor);
		material.SetColor("_TintColor", color);
	}
}
