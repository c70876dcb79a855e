/*
 * Heal task aimed at the room entity with the lowest relative health under 0.8 that CanUseToolOn
 * accepts. Process skips the base step when the tool is idle, not asking to stay stationary, and
 * the current target is known but is not a medic.
 */
using UnityEngine;

public class EnemyAITask_MimicHeal : GameEntityAITask_UseToolOnTarget<EnemyAbility_MimicHeal>
{
	public EnemyAITask_MimicHeal (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.mimicHeal;
	}

	public override string GetDescription ()
	{
		return "Healing";
	}

	protected override GameEntity GetTarget ()
	{
		if(entity.currentRoom == null)
			return null;

		// Only entities below 0.8 relative health qualify; e.g. one at 0.5 is chosen over one at
		// 0.7.
		float lowestHealth = 0.8f;
		GameEntity needsHealing = null;

		entity.currentRoom.ForEachEntity (enemy => {
			GameEntity ge = (GameEntity)enemy;
			if(!CanUseToolOn (ge))
				return;

			float health = ge.actualStatics.relativeHealth;
			if(health < lowestHealth) 
			{
				lowestHealth = health;
				needsHealing = ge;
			}
		});

		return needsHealing;
	}

	public override bool Process ()
	{
		if(!tool.beingUsed && !tool.ShouldStayStationary() && entity.target != null && entity.target.stats.characterClass != CharacterClass.medic)
			return false;

		return base.Process ();
	}
}
