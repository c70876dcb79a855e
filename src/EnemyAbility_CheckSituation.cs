/*
 * Targetless enemy idle ability: Use ends usage and, if an animator exists, plays one of three
 * special actions at random.
 */
using UnityEngine;

public class EnemyAbility_CheckSituation : EnemyAbilityHandler
{
	public EnemyAbility_CheckSituation(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 5f;
		executionTime = 0f;
		stationaryTime = 1f;
		usageType = ToolUsage.enemy_check_situation;
		aiTaskIDs = new int[1] { EnemyAITask.checkSituation };
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, usedTool: true);
		if (!(user.entityAnimator == null))
		{
			// The roll splits into roughly even thirds: 0.2 plays action 1, 0.5 plays action 2 and
			// 0.8 plays action 3. The roll is not limited to the host.
			float value = Random.Range(0f, 1f);
			if (value < 0.33f)
			{
				user.entityAnimator.TriggerSpecialAction(1);
			}
			else if (value < 0.67f)
			{
				user.entityAnimator.TriggerSpecialAction(2);
			}
			else
			{
				user.entityAnimator.TriggerSpecialAction(3);
			}
		}
	}
}
