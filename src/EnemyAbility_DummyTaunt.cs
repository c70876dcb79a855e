/*
 * Area taunt: on use, the user may speak a taunt line. Then each living, non-mechanical entity in
 * range that is hostile to the user and to its owner gets its threat toward the user raised above
 * its current top threat, plus a taunt status effect.
 */
using UnityEngine;

public class EnemyAbility_DummyTaunt : EnemyAbilityHandler
{
	private float previousLine;

	public EnemyAbility_DummyTaunt(GameEntity parent) : base(parent)
	{
		usageType = ToolUsage.enemy_dummy_taunt;
		hasTarget = false;
		range = 1f;
		cooldownTime = 1.5f;
		executionTime = 0f;

		isInterrutable = false;
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, true);
		float currentTime = Time.time;
		// Limits the spoken line to once per 10 seconds, while the taunt itself can fire every 1.5
		// seconds.
		if (currentTime - previousLine > 10f)
		{
			previousLine = currentTime;
			user.SayLine("taunt", false, false, false, null);
		}

		user.currentRoom.ForEachEntity(Taunt);
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return
			!target.dead &&
			!user.IsFriendly(target) &&
			(user.owner == null || (!user.owner.IsFriendly(target))) &&
			!target.IsType (GameEntityType.mechanical);
	}

	private void Taunt(Entity ent)
	{
		GameEntity geTarget = ent as GameEntity;
		if (CanBeUsedOn(parentEntity, geTarget))
		{
			if (Vector2.Distance(ent.transform.position, parentEntity.transform.position) < range)
			{
				float threatInfluence;
				geTarget.threat.GetMostThreateningEntity(out threatInfluence);
				// Threat becomes 5% above the target's highest current threat plus 50, so a top
				// threat of 200 becomes 260.
				geTarget.threat.SetThreat(parentEntity, 1.05f * threatInfluence + 50.0f);
				// With that tech achieved, the taunt lasts 11 seconds instead of 8.
				geTarget.actualStatics.AddNewStatusEffect(new SE_TauntEffect(geTarget, parentEntity, parentEntity.techs.optimiXenoprof.achieved ? 11.0f : 8.0f));
			}
		}
	}
}
