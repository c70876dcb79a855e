/*
 * Takes an entity out of the hatch it occupies, with all planning done in the constructor. A
 * walker standing more than 0.15 above the floor top jumps down through a playback task that
 * replaces this one. A drone flies to the exit by thruster, and the task completes on its first
 * Process. Any other entity is walked there by the base move task. On completion the entity turns
 * toward the landing party leader.
 */
using UnityEngine;

public class GameEntityAITask_WalkOutOfHatch : EntityAITask_Move
{
	private GameEntity entity;
	private RoomHatch hatch;
	private bool isFlyingEntity;
	private Thruster thruster;

	private bool thrusterIsDisabled;

	public GameEntityAITask_WalkOutOfHatch(EntityAI ai)
		: base(ai)
	{
		taskType = GameEntityAITask.walkOutOfHatch;
		entity = (GameEntity)ai.entity;
		isFlyingEntity = entity.IsType(GameEntityType.drone);
		thrusterIsDisabled = true;
		if (isFlyingEntity)
		{
			thruster = Thruster.Attach(entity);
		}
		hatch = entity.occupiedHatch;
		entity.ai.RemoveAllTasks(227);
		if (hatch == null)
		{
			flaggedForDeletion = true;
			return;
		}
		Vector3 exitPosition = hatch.enemySpawnPoint.transform.position;
		Vector3 position = entity.transform.position;
		Room currentRoom = entity.currentRoom;
		float floorMinY;
		float floorMaxY;
		currentRoom.FloorBoundaries(exitPosition.x, exitPosition.y, isOnPlatform: false, out floorMinY, out floorMaxY);
		if (MonoSingleton<LandingPartyHandler>.instance.leader != null)
		{
			// The exit is nudged 0.25 to 0.5 toward the entity's side of the leader, for example
			// rightward when the entity is right of the leader.
			exitPosition.x += ((!(entity.transform.position.x > MonoSingleton<LandingPartyHandler>.instance.leader.transform.position.x)) ? UnityEngine.Random.Range(-0.5f, -0.25f) : UnityEngine.Random.Range(0.25f, 0.5f));
		}
		if (position.y > floorMaxY + 0.15f && !isFlyingEntity)
		{
			float floorOffset = currentRoom.CalculateRandomFloorOffset(exitPosition);
			exitPosition.y = floorMinY + floorOffset;
			float drop = position.y - exitPosition.y;
			// Jump time grows with the drop and stops growing at a drop of 1: a drop of 0.5 gives
			// 0.12 + 0.5 × 0.43 ≈ 0.335, plus or minus 0.025 of jitter.
			float jumpDuration = Mathf.Lerp(0.12f, 0.55f, Mathf.Clamp01(drop / 1f)) + UnityEngine.Random.Range(-0.025f, 0.025f);
			position.z = -5f;
			entity.SetPosition(position);
			entity.rigidbody.isKinematic = true;
			entity.floorOffset = floorOffset;
			GameEntityAITask_PlaybackMovement jumpTask = new GameEntityAITask_PlaybackMovement(ai, MonoSingletonMultiScene<AnimationCurveContainer>.instance.hatchJumpCurve, jumpDuration, exitPosition);
			ai.AddTask(jumpTask, 100, ignoreState: true);
			jumpTask.OnPlaybackComplete += delegate
			{
				// Physics and normal depth return only when the jump playback finishes.
				entity.rigidbody.isKinematic = false;
				entity.overrideDepth = false;
			};
			// The jump task replaces this one, so the occupant is removed from the hatch here.
			hatch.RemoveOccupant(entity);
			flaggedForDeletion = true;
			return;
		}
		if (hatch.collidableHatch && !isFlyingEntity)
		{
			// Collidable hatches use 10 to 25% of the floor depth range and override depth; other
			// hatches use 10 to 50%.
			entity.targetFloorOffset = UnityEngine.Random.Range(0.1f, 0.25f) * (floorMaxY - floorMinY);
			entity.overrideDepth = true;
		}
		else
		{
			entity.targetFloorOffset = UnityEngine.Random.Range(0.1f, 0.5f) * (floorMaxY - floorMinY);
			entity.overrideDepth = false;
		}
		if (isFlyingEntity)
		{
			entity.floorOffset = entity.targetFloorOffset;
			thruster.SetTargetPosition(exitPosition);
			thruster.SetAltitude(0.5f);
		}
		else
		{
			SetTargetPosition(exitPosition);
		}
		hatch.RemoveOccupant(entity);
	}

	public override string GetDescription()
	{
		return "Walking out of a hatch";
	}

	public override bool Process()
	{
		if (isFlyingEntity)
		{
			Complete();
			return true;
		}
		// Once the walker drops below the hatch's own y, the depth override is released.
		if (hatch.collidableHatch && entity.transform.position.y < hatch.transform.position.y)
		{
			entity.overrideDepth = false;
		}
		return base.Process();
	}

	protected override EntityAITask ProcessComplete()
	{
		Character leader = MonoSingleton<LandingPartyHandler>.instance.leader;
		if (leader != null)
		{
			entity.TurnTowards(leader.transform.position);
		}
		entity.overrideDepth = false;
		return null;
	}
}
