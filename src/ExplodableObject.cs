/*
 * A destroyable object that, on death, spawns a physical explosion at its feet, credited to the
 * attacker, whose damage rises with the object's level.
 */
using UnityEngine;

public class ExplodableObject : DestroyableObject
{
	public ExplosionType type = ExplosionType.explosion4;

	public float baseDamage = 50f;

	public float damageMultiplier = 20f;

	public float radius = 1f;

	public float screenShake = 0.075f;

	public override void OnDeath(GameEntity attacker)
	{
		base.OnDeath(attacker);
		// Damage grows by damageMultiplier per objectLevel. Example: with defaults, level 2 gives 50 + 40 = 90.
		float damage = baseDamage + damageMultiplier * objectLevel;
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(attacker, base.transform.position, ExplosionDamageSpot.feet, type, damage, radius, DamageType.physical, 2f, screenShake);
	}
}
