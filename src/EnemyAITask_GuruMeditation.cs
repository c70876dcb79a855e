/*
 * Flying meditation task whose Process returns false while the entity has a mount;
 * EnemyAITask_GuruMeditationMounted requires a mount instead. Otherwise it calls Meditate each
 * tick the tool is in use, then runs the base step, at altitude 0.65 and plain movement-speed
 * thrust.
 */
using UnityEngine;

public class EnemyAITask_GuruMeditation : GameEntityAITask_UseToolWhileFlying<EnemyAbility_GuruMeditation>
{
	public EnemyAITask_GuruMeditation (EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.guruMeditation;
	}

	public override string GetDescription ()
	{
		return "Meditating";
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.65f);
		thruster.SetPower (toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}

	public override bool Process ()
	{
		if(hoverEntity.mount != null)
			return false;

		if(tool.beingUsed) {
			tool.Meditate ();
		}

		return base.Process ();
	}
}
