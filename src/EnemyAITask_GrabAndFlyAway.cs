/*
 * Flying task for EnemyAbility_GrabAndFlyAway that drops low toward the target. Once the tool
 * reports a grab, the task calls ProcessChewing each tick and flies at altitude 1 to a random
 * floor position chosen once per grab. While the tool is in use, Process does all the work itself
 * and skips the base step. The fly-away point is cleared only on a tick when the tool is idle.
 */
using UnityEngine;

public class EnemyAITask_GrabAndFlyAway : GameEntityAITask_UseToolWhileFlying<EnemyAbility_GrabAndFlyAway>
{
	private bool flyAwayTargetSet;
	private Vector3 flyAwayTarget;

	public EnemyAITask_GrabAndFlyAway (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.grabAndFlyAway;
	}

	public override string GetDescription ()
	{
		return "Grabbing";
	}

	protected override void SetThrusterParameters ()
	{
		// Altitude is 1 while carrying, 0.75 while the tool asks to stay stationary, and otherwise
		// 0.1 to reach the target.
		if(flyAwayTargetSet)
		{
			thruster.SetTargetPosition (flyAwayTarget);
			thruster.SetAltitude (1f);
		}
		else if(tool.ShouldStayStationary())
			thruster.SetAltitude (0.75f);
		else
			thruster.SetAltitude (0.1f);

		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}

	public override bool Process ()
	{
		if(tool.beingUsed) 
		{
			SetThrusterParameters ();

			if (tool.hasGrabbedTarget) 
			{
				tool.ProcessChewing ();

				// Picked once so the entity does not change destination every tick.
				if (!flyAwayTargetSet) 
				{
					flyAwayTargetSet = true;
					Room room = hoverEntity.currentRoom;
					flyAwayTarget = room.GetRandomPositionOnFloor (false, 0f);
				}
			}

			// When ready, the tool fires at the target if it needs one; the task then drops its
			// target and climbs back to 0.75.
			if (tool.IsReadyToUse ()) 
			{
				if (tool.targetNeeded)
					tool.Use (toolUser, targetEntity);

				targetEntity = null;
				warmingUp = false;
				toolUser.ResetToolTarget ();

				thruster.SetAltitude (0.75f);
			}

			return true;
		}
		else
			flyAwayTargetSet = false;

		return base.Process ();
	}
}
