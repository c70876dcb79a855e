/*
 * Captures one GameEntity's replicated movement, targeting and combat flags at a snapshot index,
 * and serializes them as a delta against an earlier snapshot. The constructor reads live entity
 * state, and HasChanged and Clone compare or copy the captured fields. DeltaCompress writes a
 * packet that DeltaUncompress must read back field for field, in the same order, with the same
 * conditions deciding which branches exist. Several write conditions read the live entity rather
 * than the captured fields, so the writer needs an entity. The reader can run without one, as
 * SyncManager does when it discards data for an unknown ID.
 */
using UnityEngine;

public class GameEntitySnapshot : SyncSnapshot
{
	public const int MaxSize = 30;

	/// <summary>
	/// Built from a null entity, so every field keeps its default and index is 0; SyncManager uses
	/// it as the baseline when skipping data for an entity it cannot find.
	/// </summary>
	public static GameEntitySnapshot Empty = new GameEntitySnapshot(default(GameEntity), 0u);

	public Vector3 position;

	public Vector3 velocity;

	public float floorOffset;

	public float rotationZ;

	public bool isFacingLeft;

	public bool isWalking;

	public bool isInAir;

	public bool isAggroed;

	/// <summary>
	/// Holds ushort.MaxValue when the entity has no target, the same value SyncManager uses as
	/// InvalidNetworkID.
	/// </summary>
	public ushort targetEntityID;

	/// <summary>
	/// True when any of the special-state fields below differs from its usual value; it decides
	/// whether that whole block is sent.
	/// </summary>
	public bool hasSpecialStates;

	public float toolReloadProgress;

	public bool hasOverrideDepth;

	public bool isFiringPrimaryWeapon;

	public bool isFiringSecondaryWeapon;

	public bool isReloadingPrimaryWeapon;

	public bool isReloadingSecondaryWeapon;

	public bool isUsingTool;

	public bool isDashing;

	public bool isInvincible;

	public bool isTargetable;

	public bool isOnPlatform;

	public bool isThrusterActive;

	/// <summary>
	/// Source entity, null for snapshots built as blanks or as decode targets; DeltaUncompress only
	/// corrects the floor height when it is set.
	/// </summary>
	private GameEntity entity;

	public GameEntitySnapshot(GameEntity entity, uint index)
		: base(index)
	{
		// A null entity leaves all fields at their defaults, which is how Empty and throwaway
		// decode targets are made.
		if (entity == null)
		{
			return;
		}
		this.entity = entity;
		Transform transform = entity.transform;
		position = transform.position;
		velocity = entity.rigidbody.velocity;
		floorOffset = entity.floorOffset;
		isFacingLeft = entity.IsFacingLeft();
		isWalking = entity.walking;
		isInAir = entity.inAir;
		// Aggroed means the AI is in any state other than idle.
		isAggroed = entity.ai.state != EntityAI.State.idle;
		targetEntityID = ((entity.target != null) ? entity.target.id : ushort.MaxValue);
		// rotationZ is only captured in the air or for rotating turrets; otherwise it stays 0,
		// matching the condition DeltaCompress uses to send it.
		if (isInAir)
		{
			rotationZ = Utils.WrapAngleDegrees(transform.rotation.eulerAngles.z);
		}
		else if (entity.isRotativeTurret)
		{
			rotationZ = Utils.WrapAngleDegrees(((Turret)entity).targetAngle);
		}
		hasOverrideDepth = entity.overrideDepth;
		isFiringPrimaryWeapon = entity.weapon != null && entity.weapon.firing;
		isFiringSecondaryWeapon = entity.secondaryWeapon != null && entity.secondaryWeapon.firing;
		isReloadingPrimaryWeapon = entity.weapon != null && entity.weapon.reloading;
		isReloadingSecondaryWeapon = entity.secondaryWeapon != null && entity.secondaryWeapon.reloading;
		isUsingTool = entity.usingTool;
		// Dashing only counts for crew members that are not NPCs; the cast to Character is reached
		// only after the crewMember type check passes.
		isDashing = !entity.isNPC && entity.IsType(GameEntityType.crewMember) && ((Character)entity).dashing;
		isInvincible = entity.invincible;
		isTargetable = entity.canbeAttacked;
		isOnPlatform = entity.onPlatform;
		// Only one progress value fits, so the tool in use wins over a primary reload, which wins
		// over a secondary reload.
		toolReloadProgress = 0f;
		if (isUsingTool)
		{
			toolReloadProgress = entity.toolBeingUsed.progress;
		}
		else if (isReloadingPrimaryWeapon)
		{
			toolReloadProgress = entity.weapon.reloadProgress;
		}
		else if (isReloadingSecondaryWeapon)
		{
			toolReloadProgress = entity.secondaryWeapon.reloadProgress;
		}
		// Lists every special state in its non-default form; isTargetable counts when false,
		// because true is the value the reader restores when this flag is off.
		hasSpecialStates = hasOverrideDepth || isFiringPrimaryWeapon || isFiringSecondaryWeapon || isReloadingPrimaryWeapon || isReloadingSecondaryWeapon || isUsingTool || isDashing || isInvincible || !isTargetable || isOnPlatform;
		// Uses the live entity.inAir instead of the isInAir field captured above; both are read
		// during the same constructor call.
		isThrusterActive = entity.inAir && entity.thrusterEnabled;
	}

	/// <summary>
	/// Position and velocity go through the Vector2 overload, so only their x and y take part, and
	/// floats use approximate equality.
	/// </summary>
	public override bool HasChanged(SyncSnapshot p)
	{
		GameEntitySnapshot gameEntitySnapshot = (GameEntitySnapshot)p;
		if (HasValueChanged(position, gameEntitySnapshot.position) || HasValueChanged(velocity, gameEntitySnapshot.velocity) || HasValueChanged(floorOffset, gameEntitySnapshot.floorOffset) || HasValueChanged(rotationZ, gameEntitySnapshot.rotationZ) || HasValueChanged(isFacingLeft, gameEntitySnapshot.isFacingLeft) || HasValueChanged(isWalking, gameEntitySnapshot.isWalking) || HasValueChanged(isInAir, gameEntitySnapshot.isInAir) || HasValueChanged(isAggroed, gameEntitySnapshot.isAggroed) || HasValueChanged(targetEntityID, gameEntitySnapshot.targetEntityID) || HasValueChanged(hasSpecialStates, gameEntitySnapshot.hasSpecialStates) || HasValueChanged(toolReloadProgress, gameEntitySnapshot.toolReloadProgress) || HasValueChanged(hasOverrideDepth, gameEntitySnapshot.hasOverrideDepth) || HasValueChanged(isFiringPrimaryWeapon, gameEntitySnapshot.isFiringPrimaryWeapon) || HasValueChanged(isFiringSecondaryWeapon, gameEntitySnapshot.isFiringSecondaryWeapon) || HasValueChanged(isReloadingPrimaryWeapon, gameEntitySnapshot.isReloadingPrimaryWeapon) || HasValueChanged(isReloadingSecondaryWeapon, gameEntitySnapshot.isReloadingSecondaryWeapon) || HasValueChanged(isUsingTool, gameEntitySnapshot.isUsingTool) || HasValueChanged(isDashing, gameEntitySnapshot.isDashing) || HasValueChanged(isInvincible, gameEntitySnapshot.isInvincible) || HasValueChanged(isTargetable, gameEntitySnapshot.isTargetable) || HasValueChanged(isOnPlatform, gameEntitySnapshot.isOnPlatform) || HasValueChanged(isThrusterActive, gameEntitySnapshot.isThrusterActive))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Copies every captured field, but not index, time or the entity reference.
	/// </summary>
	public override void Clone(SyncSnapshot p)
	{
		GameEntitySnapshot gameEntitySnapshot = (GameEntitySnapshot)p;
		position = gameEntitySnapshot.position;
		velocity = gameEntitySnapshot.velocity;
		floorOffset = gameEntitySnapshot.floorOffset;
		rotationZ = gameEntitySnapshot.rotationZ;
		isFacingLeft = gameEntitySnapshot.isFacingLeft;
		isWalking = gameEntitySnapshot.isWalking;
		isInAir = gameEntitySnapshot.isInAir;
		isAggroed = gameEntitySnapshot.isAggroed;
		targetEntityID = gameEntitySnapshot.targetEntityID;
		hasSpecialStates = gameEntitySnapshot.hasSpecialStates;
		toolReloadProgress = gameEntitySnapshot.toolReloadProgress;
		hasOverrideDepth = gameEntitySnapshot.hasOverrideDepth;
		isFiringPrimaryWeapon = gameEntitySnapshot.isFiringPrimaryWeapon;
		isFiringSecondaryWeapon = gameEntitySnapshot.isFiringSecondaryWeapon;
		isReloadingPrimaryWeapon = gameEntitySnapshot.isReloadingPrimaryWeapon;
		isReloadingSecondaryWeapon = gameEntitySnapshot.isReloadingSecondaryWeapon;
		isUsingTool = gameEntitySnapshot.isUsingTool;
		isDashing = gameEntitySnapshot.isDashing;
		isInvincible = gameEntitySnapshot.isInvincible;
		isTargetable = gameEntitySnapshot.isTargetable;
		isOnPlatform = gameEntitySnapshot.isOnPlatform;
		isThrusterActive = gameEntitySnapshot.isThrusterActive;
	}

	/// <summary>
	/// Writes fields in a fixed order that DeltaUncompress mirrors; adding or reordering a field on
	/// one side only shifts every later read. Booleans are written in full each time, and numbers
	/// as a change flag plus a value. A false numeric write condition forces "unchanged", so the
	/// reader keeps the previous value.
	/// </summary>
	public override void DeltaCompress(NetPacket p, SyncSnapshot prev)
	{
		GameEntitySnapshot gameEntitySnapshot = (GameEntitySnapshot)prev;
		DeltaCompress(p, isFacingLeft, gameEntitySnapshot.isFacingLeft);
		DeltaCompress(p, isWalking, gameEntitySnapshot.isWalking);
		DeltaCompress(p, isInAir, gameEntitySnapshot.isInAir);
		DeltaCompress(p, isAggroed, gameEntitySnapshot.isAggroed);
		// Grounded, non-aggroed entities send x and y as raw floats, while airborne or aggroed
		// ones use the ushort Position compressor. The reader picks the same branch from the flags
		// it has just decoded.
		if (!isInAir && !isAggroed)
		{
			DeltaCompress(p, position.x, gameEntitySnapshot.position.x, null);
			DeltaCompress(p, position.y, gameEntitySnapshot.position.y, null);
		}
		else
		{
			DeltaCompressPosition(p, position.x, gameEntitySnapshot.position.x, null, NetCompression.Position);
			DeltaCompressPosition(p, position.y, gameEntitySnapshot.position.y, null, NetCompression.Position);
		}
		// Depth is only sent while the entity has an override depth.
		DeltaCompress(p, position.z, gameEntitySnapshot.position.z, hasOverrideDepth, NetCompression.Depth);
		// These conditions read the live entity, so this method needs a snapshot built from a real
		// entity.
		DeltaCompress(p, velocity.x, gameEntitySnapshot.velocity.x, entity.inAir, NetCompression.Velocity);
		DeltaCompress(p, velocity.y, gameEntitySnapshot.velocity.y, entity.inAir, NetCompression.Velocity);
		// Floor offset is skipped while flying with thrusters on.
		DeltaCompress(p, floorOffset, gameEntitySnapshot.floorOffset, !entity.inAir || !entity.thrusterEnabled, NetCompression.FloorOffset);
		DeltaCompress(p, rotationZ, gameEntitySnapshot.rotationZ, entity.inAir || entity.isRotativeTurret, NetCompression.Angle);
		DeltaCompressUshort(p, targetEntityID, gameEntitySnapshot.targetEntityID);
		// Written as a plain bool, not a delta, because the reader branches on it before it reads
		// the special-state block.
		p.Write(hasSpecialStates);
		if (hasSpecialStates)
		{
			DeltaCompress(p, toolReloadProgress, gameEntitySnapshot.toolReloadProgress, isReloadingPrimaryWeapon || isReloadingSecondaryWeapon || isUsingTool, NetCompression.Progress);
			DeltaCompress(p, hasOverrideDepth, gameEntitySnapshot.hasOverrideDepth);
			DeltaCompress(p, isFiringPrimaryWeapon, gameEntitySnapshot.isFiringPrimaryWeapon);
			DeltaCompress(p, isFiringSecondaryWeapon, gameEntitySnapshot.isFiringSecondaryWeapon);
			DeltaCompress(p, isReloadingPrimaryWeapon, gameEntitySnapshot.isReloadingPrimaryWeapon);
			DeltaCompress(p, isReloadingSecondaryWeapon, gameEntitySnapshot.isReloadingSecondaryWeapon);
			DeltaCompress(p, isUsingTool, gameEntitySnapshot.isUsingTool);
			DeltaCompress(p, isDashing, gameEntitySnapshot.isDashing);
			DeltaCompress(p, isInvincible, gameEntitySnapshot.isInvincible);
			DeltaCompress(p, isTargetable, gameEntitySnapshot.isTargetable);
			DeltaCompress(p, isOnPlatform, gameEntitySnapshot.isOnPlatform);
		}
		// The thruster flag exists in the stream only while in the air; the reader checks its own
		// decoded isInAir to match.
		if (isInAir)
		{
			DeltaCompress(p, isThrusterActive, gameEntitySnapshot.isThrusterActive);
		}
	}

	/// <summary>
	/// Reads exactly what DeltaCompress wrote, using the previous snapshot's value for every field
	/// whose change flag is false.
	/// </summary>
	public override void DeltaUncompress(NetPacket p, SyncSnapshot prev)
	{
		GameEntitySnapshot gameEntitySnapshot = (GameEntitySnapshot)prev;
		isFacingLeft = DeltaUncompress(p, gameEntitySnapshot.isFacingLeft);
		isWalking = DeltaUncompress(p, gameEntitySnapshot.isWalking);
		isInAir = DeltaUncompress(p, gameEntitySnapshot.isInAir);
		isAggroed = DeltaUncompress(p, gameEntitySnapshot.isAggroed);
		if (!isInAir && !isAggroed)
		{
			position.x = DeltaUncompress(p, gameEntitySnapshot.position.x, null);
			position.y = DeltaUncompress(p, gameEntitySnapshot.position.y, null);
		}
		else
		{
			position.x = DeltaUncompressPosition(p, gameEntitySnapshot.position.x, NetCompression.Position);
			position.y = DeltaUncompressPosition(p, gameEntitySnapshot.position.y, NetCompression.Position);
		}
		position.z = DeltaUncompress(p, gameEntitySnapshot.position.z, NetCompression.Depth);
		velocity.x = DeltaUncompress(p, gameEntitySnapshot.velocity.x, NetCompression.Velocity);
		velocity.y = DeltaUncompress(p, gameEntitySnapshot.velocity.y, NetCompression.Velocity);
		floorOffset = DeltaUncompress(p, gameEntitySnapshot.floorOffset, NetCompression.FloorOffset);
		rotationZ = DeltaUncompress(p, gameEntitySnapshot.rotationZ, NetCompression.Angle);
		targetEntityID = DeltaUncompressUshort(p, gameEntitySnapshot.targetEntityID);
		if (p.ReadBool())
		{
			toolReloadProgress = DeltaUncompress(p, gameEntitySnapshot.toolReloadProgress, NetCompression.Progress);
			hasOverrideDepth = DeltaUncompress(p, gameEntitySnapshot.hasOverrideDepth);
			isFiringPrimaryWeapon = DeltaUncompress(p, gameEntitySnapshot.isFiringPrimaryWeapon);
			isFiringSecondaryWeapon = DeltaUncompress(p, gameEntitySnapshot.isFiringSecondaryWeapon);
			isReloadingPrimaryWeapon = DeltaUncompress(p, gameEntitySnapshot.isReloadingPrimaryWeapon);
			isReloadingSecondaryWeapon = DeltaUncompress(p, gameEntitySnapshot.isReloadingSecondaryWeapon);
			isUsingTool = DeltaUncompress(p, gameEntitySnapshot.isUsingTool);
			isDashing = DeltaUncompress(p, gameEntitySnapshot.isDashing);
			isInvincible = DeltaUncompress(p, gameEntitySnapshot.isInvincible);
			isTargetable = DeltaUncompress(p, gameEntitySnapshot.isTargetable);
			isOnPlatform = DeltaUncompress(p, gameEntitySnapshot.isOnPlatform);
		}
		else
		{
			// With no special-state block, every flag returns to its normal value; isTargetable
			// goes back to true, because a false value would have set hasSpecialStates on the
			// sender.
			hasSpecialStates = false;
			toolReloadProgress = 0f;
			hasOverrideDepth = false;
			isFiringPrimaryWeapon = false;
			isFiringSecondaryWeapon = false;
			isReloadingPrimaryWeapon = false;
			isReloadingSecondaryWeapon = false;
			isUsingTool = false;
			isDashing = false;
			isInvincible = false;
			isTargetable = true;
			isOnPlatform = false;
		}
		if (isInAir)
		{
			isThrusterActive = DeltaUncompress(p, gameEntitySnapshot.isThrusterActive);
		}
		else
		{
			isThrusterActive = false;
		}
		// For a grounded entity in a room, the decoded y is replaced by the room's floor height at
		// x plus floorOffset plus the network manager's entityMagicConstant. The y sent on the
		// wire therefore does not decide where the entity stands. Elevator shafts with a full-size
		// platform keep the decoded y.
		if (entity != null)
		{
			Room room = entity.currentRoom;
			if (!isInAir && room != null && (!room.IsElevator() || !((ElevatorShaft)room).fullSizePlatform))
			{
				position.y = room.FloorHeight(position.x, position.y, isOnPlatform) + floorOffset + MonoSingletonMultiScene<NetworkManager>.instance.entityMagicConstant;
			}
		}
	}
}
