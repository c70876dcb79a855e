/*
 * Makes an entity permanently follow its owner. It trails at a random per-entity distance when
 * both share a room and the entity is safely inside it; otherwise it closes to within 0.05. The
 * constructor randomizes a floor offset within the room's floor band, with holographic entities
 * using their own offset, and picks the min and max distances. Each Process call re-reads a
 * missing owner and retargets only when the owner has moved at least 0.05 in x from the current
 * target. It faces the owner while standing still, then lets the move base walk.
 */
using UnityEngine;
using System;

public class GameEntityAITask_FollowParent : EntityAITask_Move
{
	private const float MinDistance = 0.3f;

	private const float MaxDistance = 0.6f;

	private GameEntity entity;

	private GameEntity owner;

	private float randomFloorOffset;

	private float actualMinDistance;

	private float actualMaxDistance;

	public GameEntityAITask_FollowParent(EntityAI ai) : base(ai, 0f, 0f)
	{
		this.taskType = GameEntityAITask.followParent;
		this.entity = (GameEntity)ai.entity;
		this.owner = this.entity.owner;
		this.permanentTask = true;
		this.ignoreIdleTimers = true;
		this.randomFloorOffset = 0.2f;
		Vector3 position = ai.entity.transform.position;
		Room room = MonoSingleton<IMap>.instance.GetRoom(position);
		if (ai.entity is HolographicEntity)
		{
			this.randomFloorOffset = (ai.entity as HolographicEntity).parentFollowrFloorOffset;
		}
		else if (room != null)
		{
			float floorMin;
			float floorMax;
			room.FloorBoundaries(position.x, position.y, ai.entity.onPlatform, out floorMin, out floorMax);
			// For example, a floor band 0.4 high gives an offset between 0.02 and 0.38.
			this.randomFloorOffset = UnityEngine.Random.Range(0.05f, 0.95f) * (floorMax - floorMin);
		}
		// The minimum ranges from 0.15 to 0.375 and the maximum from 0.36 to 0.6. The maximum is
		// raised to the minimum when it falls below it, so a min of 0.37 and a max of 0.36 give
		// 0.37 for both.
		this.actualMinDistance = UnityEngine.Random.Range(0.5f, 1.25f) * 0.3f;
		this.actualMaxDistance = Mathf.Max(UnityEngine.Random.Range(0.6f, 1f) * 0.6f, this.actualMinDistance);
		this.entity.idleRotationDisabled = true;
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		// Walking is stopped on halt, so the entity does not keep moving while the task is
		// suspended.
		if (this.entity.walking)
		{
			this.StopMovement();
		}
	}

	public override string GetDescription()
	{
		return "Following owner";
	}

	public override bool Process()
	{
		if (this.owner == null)
		{
			this.owner = this.entity.owner;
		}
		if (this.owner == null)
		{
			return false;
		}
		Vector3 position = this.entity.transform.position;
		Vector3 ownerPosition = this.owner.transform.position;
		Room currentRoom = this.entity.currentRoom;
		Room ownerRoom = this.owner.currentRoom;
		bool inOwnerRoom = currentRoom == ownerRoom && currentRoom.IsSafelyInsideRoom(position);
		this.targetDistanceMin = ((!inOwnerRoom) ? 0f : this.actualMinDistance);
		this.targetDistanceMax = ((!inOwnerRoom) ? 0.05f : this.actualMaxDistance);
		bool ownerMoved = Mathf.Abs(this.target.x - ownerPosition.x) >= 0.05f;
		if (ownerMoved)
		{
			this.entity.targetFloorOffset = this.randomFloorOffset;
			this.SetTargetPosition(ownerPosition, true);
		}
		if (!this.entity.walking)
		{
			this.entity.TurnTowards(this.entity.IsToTheLeft(this.owner));
		}
		return base.Process();
	}
}
