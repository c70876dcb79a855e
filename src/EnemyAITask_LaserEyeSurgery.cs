/*
 * Flying laser task that records the target's position once when the tool starts. While the tool
 * is in use, it rotates the entity about z to face that fixed point, with thruster rotation
 * switched off. When the tool is idle, rotation goes back to the thruster.
 */
using UnityEngine;

public class EnemyAITask_LaserEyeSurgery : GameEntityAITask_UseToolWhileFlying<EnemyAbility_LaserEye>
{
	private Vector3 targetPosition;

	public EnemyAITask_LaserEyeSurgery (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.laserEyeSurgery;

		turnTowardsTarget = false;
	}
		
	public override string GetDescription ()
	{
		return "Burning people alive";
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

	public override void OnStartUsingTool ()	
	{
		base.OnStartUsingTool ();

		// This is a one-time snapshot, so the beam stays aimed where the target was rather than
		// following it.
		targetPosition = targetEntity.transform.position;
	}

	public override bool Process ()
	{
		if(tool.beingUsed)
		{
			Transform trans = hoverEntity.transform;

			// The Vector2 conversion drops z, so only the xy direction is normalized.
			Vector2 dir = (targetPosition - trans.position);
			dir.Normalize ();
			hoverEntity.TurnTowards (false);

			Vector3 euler = trans.rotation.eulerAngles;
			// Atan2 gives the direction's angle in radians; e.g. dir (0,1) gives 90 degrees.
			euler.z = Mathf.Rad2Deg * Mathf.Atan2 (dir.y, dir.x);
			trans.rotation = Quaternion.Euler (euler);

			thruster.ToggleRotation (false);
		}
		else
			thruster.ToggleRotation (true);

		return base.Process ();
	}
}
