/*
 * Tissue-repair variant with its own usage type and AI task, and that can be interrupted.
 */
using UnityEngine;

public class EnemyAbility_MimicHeal : EnemyAbility_TissueRepair
{
	public EnemyAbility_MimicHeal (GameEntity parent) : base(parent) {
		usageType = ToolUsage.enemy_mimic_heal;
		isInterrutable = true;
		aiTaskIDs = new int[] { EnemyAITask.mimicHeal };
	}
}
