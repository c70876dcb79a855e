/*
 * Mind-control task that turns the entity about z toward its target while the tool is in use or
 * asks to stay stationary, with thruster rotation off. Once the target is gone, it faces the last
 * position it saw. In any other state, rotation goes back to the thruster.
 */
using UnityEngine;

public class EnemyAITask_MindControl : GameEntityAITask_UseToolWhileFlying<EnemyAbility_MindControl>
{
	private Vector3 previousTargetPosition;

	public EnemyAITask_MindControl (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.mindControl;

		turnTowardsTarget = false;
	}
		
	public override string GetDescription ()
	{
		return "Mind controlling";
	}

	protected override GameEntity GetTarget ()
	{
		return hoverEntity.target as GameEntity;
	}

	protected override void SetThrusterParameters ()
	{
		thruster.SetAltitude (0.75f);
		thruster.SetPower (2f * toolUser.actualStatics.ActualMovementSpeed ());
		thruster.TurnTowardsPosition (false);
	}

	public override bool Process ()
	{
		if(tool.beingUsed || tool.ShouldStayStationary()) 
		{
			// Refreshed every tick while a target exists; otherwise the stored value stays, which
			// is the zero vector if none was ever set.
			if(targetEntity != null)
				previousTargetPosition = targetEntity.transform.position;

			Transform trans = hoverEntity.transform;

			// The Vector2 conversion drops z, so only the xy direction decides the angle.
			Vector2 dir = (previousTargetPosition - trans.position);
			dir.Normalize ();
			hoverEntity.TurnTowards (false);

			Vector3 euler = trans.rotation.eulerAngles;
			// e.g. dir (-1,0) gives 180 degrees.
			euler.z = Mathf.Rad2Deg * Mathf.Atan2 (dir.y, dir.x);
			trans.rotation = Quaternion.Euler (euler);

			thruster.ToggleRotation (false);
		}
		else
			thruster.ToggleRotation (true);

		return base.Process ();
	}
}
