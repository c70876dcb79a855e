/*
 * Area knockback for enemies: starting the cast triggers the special attack animation, and on use
 * the non-client side pushes every living, enabled, non-friendly entity in the caster's room that
 * is within reach, with force falling off linearly with distance.
 */
using UnityEngine;

public class EnemyAbility_AoeKnockback : EnemyAbilityHandler
{
	public EnemyAbility_AoeKnockback (GameEntity parent) : base(parent)
	{
		range = 1.0f;
		hasTarget = false;
		cooldownTime = 10;
		executionTime = 2.75f;

		stationaryTime = 1f;
		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_aoe_knockback;
		aiTaskIDs = new int [] { EnemyAITask.aoeKnockback };
	}

	public override void StartUsing (GameEntity caster)
	{
		base.StartUsing (caster);
		
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
	}

	public override void Use (GameEntity caster)
	{
		base.Use (caster);
		StopUsing (caster, true);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient == false)
		{
			caster.currentRoom.ForEachEntity(ProcessKnockback);
		}

		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_pressureRelease, caster.gameObject);
	}

	private void ProcessKnockback (Entity e)
	{
		GameEntity targetEnt = e as GameEntity;
		float aoeRange = 1.5f * range;
		float maxKnockback = 1.75f;

		if (targetEnt.dead || targetEnt.disabled || parentEntity.IsFriendly (targetEnt)) 
		{ 
			return; 
		}

		float distance = Vector2.Distance (parentEntity.transform.position, targetEnt.transform.position);
		if (distance < aoeRange) 
		{
			// Force drops linearly from 1.75 at zero distance to 0 at the edge; with range 1.0 the
			// edge is 1.5, so a target 0.75 away gets (1 - 0.5) * 1.75 = 0.875.
			float knockback = (1f - (distance / aoeRange)) * maxKnockback;
			targetEnt.OnMeleeKnockback (parentEntity, null, knockback);
		}

	}
}
