/*
 * Instant drone heal on a living friendly entity that is not of the decoy or shipDude types. Every
 * peer shows the beam, green tint and sound, but only the non-client side changes health. The
 * amount stays zero until SetHealingAmount supplies it.
 */
using UnityEngine;

public class EnemyAbility_DroneHeal : EnemyAbilityHandler
{
	private float droneHealingAmount;

	public EnemyAbility_DroneHeal(GameEntity parent)
		: base(parent)
	{
		usageType = ToolUsage.enemy_drone_heal;
		hasTarget = true;
		range = 0.75f;
		cooldownTime = 10f;

		executionTime = 0.0f;

		isInterrutable = false;
	}

	public float healingAmount
	{
		get { return droneHealingAmount; }
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && user.IsFriendly(target) && !target.IsType(GameEntityType.decoy) && !target.IsType(GameEntityType.shipDude);
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, true);

		BeamAnimator beam = BeamAnimator.CreateBeam(EffectContainer.instance.tissueRepairBeamBeamPrefab, user, target);
		GameObject.Destroy(beam.gameObject, 2.0f);

		target.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.tissureRepairBeam);

		// Clients stop after the visuals so the heal is applied only once.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

		target.OnHeal(user, droneHealingAmount);
	}

	public void SetHealingAmount(float amount)
	{
		droneHealingAmount = amount;
	}
}
