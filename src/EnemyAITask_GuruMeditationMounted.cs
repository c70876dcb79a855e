/*
 * Static-tool counterpart of the flying meditation task that returns false without the base step
 * when the entity has no mount; otherwise it calls Meditate each tick the tool is in use.
 */
using UnityEngine;

public class EnemyAITask_GuruMeditationMounted : GameEntityAITask_UseStaticTool<EnemyAbility_GuruMeditation>
{
	public EnemyAITask_GuruMeditationMounted (EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.guruMeditationMounted;
	}

	public override string GetDescription ()
	{
		return "Meditating";
	}

	public override bool Process ()
	{
		if(entity.mount == null)
			return false;

		if(tool.beingUsed) {
			tool.Meditate ();
		}

		return base.Process ();
	}
}
