/*
 * Makes an entity explode. Start caches the child scale tweeners and their durations so
 * SetPulseFactor can change the pulsing speed. Explode creates an explosion at the entity's feet,
 * with level-scaled damage or none, and deactivates the entity after 0.2 seconds.
 */
using UnityEngine;

public class ExplodingEnemy : MonoBehaviour {
	
	public ExplosionType explosion;
	public bool causesDamage = true;
	private TweenScale[] pulsatingTweeners;
	private float[] tweenerSpeeds;
	private GameEntity entity;
	
	void Start () {
		pulsatingTweeners = GetComponentsInChildren<TweenScale> ();
		entity = GetComponent<GameEntity> ();
		if (pulsatingTweeners.Length == 0)
			return;
		tweenerSpeeds = new float[pulsatingTweeners.Length];
		for (int i = 0; i < pulsatingTweeners.Length; i++)
			tweenerSpeeds [i] = pulsatingTweeners [i].duration;
	}
	
	/// <summary>
	/// Scales from the cached durations, so a factor of 0.5 halves each pulse duration and repeated
	/// calls do not compound.
	/// </summary>
	public void SetPulseFactor (float factor) {
		for (int i = 0; i < pulsatingTweeners.Length; i++)
			pulsatingTweeners [i].duration = factor * tweenerSpeeds [i];
	}
	
	private void OnDisabledToggle (bool disabled) {
		if (pulsatingTweeners == null)
			return;
		foreach (var tweenScale in pulsatingTweeners)
			tweenScale.enabled = !disabled;
	}
	
	public void Explode (Entity killer = null) {
		if (killer == null)
			killer = entity;
		
		if (causesDamage) {
			// Level 10 gives ((105 * 100 / (1 + 1)) / 30 + 90 * 10) * 2.5 = (175 + 900) * 2.5 =
			// 2687.5.
			float damage = ((105f * (entity.stats.level * entity.stats.level / (Mathf.Log10 (entity.stats.level) + 1f))) / 30f + 90f * entity.stats.level) * 2.5f;
			MonoSingleton <ExplosionHandler>.instance.CreateExplosion (entity, entity.transform.position, ExplosionDamageSpot.feet, explosion, damage, 0.75f, DamageType.physical, 2, 0.15f, false);
		}else
			MonoSingleton <ExplosionHandler>.instance.CreateExplosion (entity, entity.transform.position, ExplosionDamageSpot.feet, explosion, 0f, 0f, DamageType.physical, 0f, 0f, false);
		
		entity.Deactivate (0.2f, true);
	}
}
