/*
 * Sends the entity to take apart the nearest hostile turret within 3 units, or failing that the
 * nearest hostile-owned trap within 3 units. CanUseTool finds and caches a target and its
 * position, SetOverrideTargetPosition keeps the entity within 90–100% of tool range of that spot,
 * OnStartUsingTool hands the target to EnemyAbility_Dismantle, and OnToolUsed or DoHaltCleanup
 * clear the cache so the next check searches again.
 */
using UnityEngine;

public class EnemyAITask_Dismantle : GameEntityAITask_UseGenericTool
{
	/// <summary>
	/// Stored by GetTool and used later in OnStartUsingTool to pass along the chosen target.
	/// </summary>
	private EnemyAbility_Dismantle dismantleAbility;
	private Trap trapToBeDismantled;
	private GameEntity turretToBeDismantled;
	private Vector3 dismantleTargetPosition;

	public EnemyAITask_Dismantle (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.dismantle;
	}

	protected override ToolUsageHandler GetTool ()
	{
		dismantleAbility = entity.GetToolUsage<EnemyAbility_Dismantle> ();
		return dismantleAbility;
	}

	public override string GetDescription () 
	{ 
		return "Dismantling";
	}

	protected override bool CanUseTool ()
	{
		// True when a target was cached by an earlier check; then SetTargetPosition receives false
		// instead of true.
		bool overrideExisting = (trapToBeDismantled != null || turretToBeDismantled != null);

		if(trapToBeDismantled == null && turretToBeDismantled == null)
		{
			// Turrets are searched first; traps are searched only when no turret is found.
			turretToBeDismantled = FindTurretToBeDismantled ();
			if(turretToBeDismantled == null)
				trapToBeDismantled = FindTrapToBeDismantled ();
		}

		// Nothing hostile within range, so the tool is not used.
		if(trapToBeDismantled == null && turretToBeDismantled == null)
			return false;
		
		if(trapToBeDismantled != null)
			dismantleTargetPosition = trapToBeDismantled.transform.position;
		if(turretToBeDismantled != null)
			dismantleTargetPosition = turretToBeDismantled.transform.position;

		SetTargetPosition (dismantleTargetPosition, !overrideExisting);
		return true;
	}

	protected override bool SetOverrideTargetPosition ()
	{
		SetTargetPosition (dismantleTargetPosition, false);

		// The entity aims for a band just inside tool range; e.g. a range of 2 gives 1.8 to 2.
		targetDistanceMax = tool.toolRange;
		targetDistanceMin = tool.toolRange * 0.9f;
		return true;
	}

	protected override void OnStartUsingTool()
	{
		// Turret checked first, matching the search order in CanUseTool.
		if(turretToBeDismantled != null)
			dismantleAbility.SetDismantledTurret (turretToBeDismantled);
		else if(trapToBeDismantled != null)
			dismantleAbility.SetDismantledTrap (trapToBeDismantled);
	}

	protected override void OnToolUsed()
	{
		// Clearing both makes the next CanUseTool run a fresh search.
		trapToBeDismantled = null;
		turretToBeDismantled = null;
	}

	public override void DoHaltCleanup ()
	{
		base.DoHaltCleanup ();
		trapToBeDismantled = null;
		turretToBeDismantled = null;
	}

	private Trap FindTrapToBeDismantled ()
	{
		Trap closest = null;
		float distance = 3f;

		Vector3 entityPosition = entity.transform.position;

		entity.currentRoom.ForEachTrap (t => {
			// Traps with no owner are skipped, as are those whose owner is friendly.
			if(t.owner != null && !entity.IsFriendly (t.owner))
			{
				float length = Vector2.Distance (entityPosition, t.transform.position);
				if(length < distance) {
					closest = t;
					distance = length;
				}
			}
		});

		return closest;
	}

	private GameEntity FindTurretToBeDismantled ()
	{
		GameEntity closest = null;
		float distance = 3f;

		Vector3 entityPosition = entity.transform.position;
		entity.currentRoom.ForEachEntity (e => {
			GameEntity ge = (GameEntity)e;

			// Dead, disabled, non-turret or friendly entities are skipped.
			if(!ge.dead && !ge.disabled && ge.IsType (GameEntityType.turret) && !entity.IsFriendly (ge))
			{
				float length = Vector2.Distance (entityPosition, ge.transform.position);
				if(length < distance) {
					closest = ge;
					distance = length;
				}
			}
		});

		return closest;
	}
}
