/*
 * Keeps the host's networked state for one game entity and writes it into sync packets.
 * CompileEntitySyncState turns the entity's current condition into a set of SyncFlags.
 * WriteFullSync and WriteMinSync then write those flags first, followed by only the fields the
 * flags call for, so the reader must follow the same flag checks in the same order. Process judges
 * whether the entity is busy or idle and records the time against the full or the minimum sync
 * rate. SetSyncVelocity queues a velocity to go out with the next full sync.
 */
using UnityEngine;
using Steamworks;

public class HostEntity : NetEntity
{
	/// <summary>
	/// Set by SetSyncVelocity and cleared only after WriteFullSync has written syncVelocity, so the
	/// velocity flag stays raised until a full sync has carried the value.
	/// </summary>
	bool hasVelocityBeenChanged = false;
	Vector3 syncVelocity;

	public HostEntity(GameEntity parent) : base(parent) {}

	public override void Process()
	{
		Room currentRoom = entity.currentRoom;
		if (currentRoom == null)
			return;

		// An entity counts as idle when it is dead or attached to a position. It also counts as
		// idle when it is not walking, is static, grounded or incapacitated, does not override
		// depth, has unchanged flags, and is not attacking, reloading, using a tool or riding a
		// small elevator platform. Because && short-circuits, CompileEntitySyncState only runs,
		// and the flags tested after it are only refreshed, when every earlier condition in that
		// group holds.
		bool lowFrequency = (entity.dead || entity.attachedToPosition ||
							!entity.walking && (entity.isStatic || !entity.inAir || entity.incapacitated) &&
							!entity.overrideDepth && !CompileEntitySyncState() &&
							!GetState(SyncFlags.attackingPrimary | SyncFlags.attackingSecondary) &&
							!GetState(SyncFlags.reloadingPrimary | SyncFlags.reloadingSecondary) &&
							!GetState(SyncFlags.usingTool) &&
							!(entity.onPlatform && currentRoom.IsElevator() && !((ElevatorShaft)currentRoom).fullSizePlatform));

		float fixedTime = NetTime.localFixedTime;
		float delta = fixedTime - previousUpdate;
		// The gap is the inverse of a rate, so at a minSyncRate of 2 an idle entity is stamped
		// after 0.5 s and a busy one after 1/fullSyncRate.
		if (lowFrequency && delta >= 1f / NetworkManager.instance.minSyncRate)
			previousUpdate = fixedTime;
		else if (!lowFrequency && delta >= 1f / NetworkManager.instance.fullSyncRate)
			previousUpdate = fixedTime;
	}

	/// <summary>
	/// Rebuilds flags from scratch on each call and reports whether they differ from previousFlags.
	/// Only the two Write methods update previousFlags.
	/// </summary>
	bool CompileEntitySyncState()
	{
		flags = 0;
		if (entity.walking) flags |= SyncFlags.walking;
		if (entity.IsFacingLeft()) flags |= SyncFlags.facingLeft;
		if (entity.ai.state == EntityAI.State.aggro) flags |= SyncFlags.aggroed;
		if (entity.overrideDepth) flags |= SyncFlags.overrideDepth;
		if (entity.invincible) flags |= SyncFlags.invincible;
		if (entity.canbeAttacked) flags |= SyncFlags.canBeAttacked;
		if (entity.target != null) flags |= SyncFlags.hasTarget;
		if (entity.onPlatform) flags |= SyncFlags.onPlatform;

		// While incapacitated, the motion, tool, dash and weapon flags are all left clear, so none
		// of their payloads are written.
		if (!entity.incapacitated)
		{
			if (entity.inAir && entity.rigidbody != null)
				flags |= SyncFlags.inAir;

			if (hasVelocityBeenChanged)
				flags |= SyncFlags.velocity;

			if (entity.usingTool)
				flags |= SyncFlags.usingTool;

			if (!entity.isNPC && entity.IsType(GameEntityType.crewMember))
			{
				Character character = (Character)entity;
				if (character.dashing)
					flags |= SyncFlags.dashing;
			}

			if (entity.weapon != null)
			{
				// A firing weapon only counts as attacking when there is a target or a targeted
				// object.
				if (entity.weapon.firing && (entity.target != null || entity.targetedObject != null))
					flags |= SyncFlags.attackingPrimary;

				if (entity.weapon.reloading)
					flags |= SyncFlags.reloadingPrimary;
			}

			if (entity.secondaryWeapon != null)
			{
				if (entity.secondaryWeapon.firing && (entity.target != null || entity.targetedObject != null))
					flags |= SyncFlags.attackingSecondary;

				if (entity.secondaryWeapon.reloading)
					flags |= SyncFlags.reloadingSecondary;
			}
		}

		return flags != previousFlags;
	}

	public void WriteFullSync(NetPacket p)
	{
		// previousFlags is overwritten right away, so the next CompileEntitySyncState compares
		// against what this packet carried.
		CompileEntitySyncState();
		previousFlags = flags;
		p.Write((ushort)flags);

		Vector3 position = syncTransform.position;
		p.Write(position.x);
		p.Write(position.y);

		p.Write(NetUtils.CompressFloorOffset(entity.floorOffset, entity.currentRoom));

		// The velocity and rotation are only written when the inAir flag is set, which itself
		// requires a rigidbody, so entity.rigidbody is non-null here.
		if (GetState(SyncFlags.inAir))
		{
			NetUtils.CompressVector2(p, entity.rigidbody.velocity, 2f);
			p.Write(NetUtils.CompressFloatToByte(Utils.WrapAngleDegrees(entity.transform.rotation.eulerAngles.z), 0, 360));
		}

		if (GetState(SyncFlags.overrideDepth | SyncFlags.aggroed))
			p.Write(NetUtils.CompressFloatToByte(position.z, -5, 0));

		if (GetState(SyncFlags.walking))
		{
			if (entity.tweenRotation != null)
				p.Write(NetUtils.CompressFloatToByte(entity.tweenRotation.tweenFactor, 0f, 1f));
		}

		// Only one of target, reload progress or tool progress is written. A target takes
		// precedence, and primary reload progress is chosen over secondary when both are
		// reloading.
		if (GetState(SyncFlags.hasTarget | SyncFlags.attackingPrimary | SyncFlags.attackingSecondary))
			p.Write((ISyncObject)entity.target);
		else if (GetState(SyncFlags.reloadingPrimary | SyncFlags.reloadingSecondary))
		{
			if (GetState(SyncFlags.reloadingPrimary))
				p.Write(NetUtils.CompressFloatToByte(entity.weapon.reloadProgress, 0f, 1f));
			else
				p.Write(NetUtils.CompressFloatToByte(entity.secondaryWeapon.reloadProgress, 0f, 1f));
		}
		else if (GetState(SyncFlags.usingTool))
		{
			// With no tool object present, the progress is sent as 1, which reads as complete.
			float progress = entity.toolBeingUsed != null ? entity.toolBeingUsed.progress : 1f;
			p.Write(NetUtils.CompressFloatToByte(progress, 0f, 1f));
		}

		if (GetState(SyncFlags.velocity))
		{
			p.Write((Vector2)syncVelocity);
			hasVelocityBeenChanged = false;
		}

		if (entity.IsType(GameEntityType.turret))
		{
			Turret turret = entity as Turret;
			if (turret != null && turret.rotative)
				p.Write(turret.targetAngle);
		}
	}

	/// <summary>
	/// A smaller variant of WriteFullSync: the same header, position, floor offset, depth and
	/// target, with no air motion, tween, progress or velocity data.
	/// </summary>
	public void WriteMinSync(NetPacket p)
	{
		CompileEntitySyncState();
		previousFlags = flags;
		p.Write((ushort)flags);

		p.Write(syncTransform.position.x);
		p.Write(syncTransform.position.y);

		p.Write(NetUtils.CompressFloorOffset(entity.floorOffset, entity.currentRoom));

		if (GetState(SyncFlags.overrideDepth | SyncFlags.aggroed))
			p.Write(NetUtils.CompressFloatToByte(syncTransform.position.z, -5, 0));

		if (GetState(SyncFlags.hasTarget | SyncFlags.attackingPrimary | SyncFlags.attackingSecondary))
			p.Write((ISyncObject)entity.target);

		if (entity.IsType(GameEntityType.turret))
		{
			Turret turret = entity as Turret;
			if (turret != null && turret.rotative)
				p.Write(turret.targetAngle);
		}
	}

	public void SetSyncVelocity(Vector3 velocity)
	{
		hasVelocityBeenChanged = true;
		syncVelocity = velocity;
	}
}
