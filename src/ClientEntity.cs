/*
 * Rebuilds a remote entity's motion and state on the client from sync packets. ReadFullSync
 * decodes a flag-driven packet into a SyncData sample, stores it in a ten-slot history with the
 * newest at index 0, and applies discrete state at once through ApplyImmediateStateChanges.
 * Process then places the entity each call by blending the two samples that bracket a time 0.15
 * seconds in the past. ReadMinSync snaps the position instead and turns interpolation off. The
 * inherited flags and previousFlags hold the current and previous packet's flags, so FlagChanged
 * only sees edges if previousFlags is updated after each packet.
 */
using UnityEngine;

public class ClientEntity : NetEntity
{
    /// <summary>
    /// The displayed position lags by this many seconds so that, normally, received samples exist
    /// on both sides of the displayed moment; a larger value hides more jitter but adds latency.
    /// </summary>
    private const float InterpolationWindow = 0.15F;
    /// <summary>
    /// Once ten samples are stored, AddInterpolationData drops the oldest for each new one.
    /// </summary>
    private const int InterpolationBufferSize = 10;

    /// <summary>
    /// While true, Process leaves the transform alone. It is set when riding a living mount, when
    /// depth is overridden, or after a minimal sync placed the entity directly.
    /// </summary>
    private bool skipInterpolation;
    /// <summary>
    /// Newest sample at index 0, older ones at higher indices; only the first dataInBuffer slots
    /// hold data.
    /// </summary>
    private SyncData[] interpolationBuffer;
    private int dataInBuffer;

    public ClientEntity(GameEntity parent)
        : base(parent)
    {
        interpolationBuffer = new SyncData[InterpolationBufferSize];
    }

    public override void Process()
    {
        ProcessInterpolation();
    }
    
    /// <summary>
    /// Walks from newest to oldest and stops at the first sample at or before time, or else at the
    /// oldest sample; that sample is previous and the next-newer one is current. Example: times
    /// 1.00, 0.93, 0.87 and time 0.95 give previous 0.93 and current 1.00. If even the newest
    /// sample is older than time, both outputs are index 0, so callers see a zero time gap and hold
    /// the latest values. Returns false only when the buffer is empty.
    /// </summary>
    private bool GetInterpolationFrames(float time, out SyncData previous, out SyncData current)
    {
        previous = null;
        current = null;
        for (int i = 0; i < dataInBuffer; i++)
        {
            if (interpolationBuffer[i].time <= time || i == dataInBuffer - 1)
            {
                // Index 0 has no newer neighbour, so Mathf.Max pairs it with itself.
                current = interpolationBuffer[Mathf.Max(0, i - 1)];
                previous = interpolationBuffer[i];
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Mathf.Lerp clamps t to 0..1, so a negative factor from the oldest-sample fallback gives val1
    /// instead of extrapolating.
    /// </summary>
    private float Interpolate(float val1, float val2, float t)
    {
        return Mathf.Lerp(val1, val2, t);
    }
    
    private void ProcessInterpolation()
    {
        // Dead entities, entities pinned with attachedToPosition and those marked by
        // skipInterpolation are positioned elsewhere and must not be overwritten here.
        if (skipInterpolation || entity.dead || entity.attachedToPosition)
        {
            return;
        }

        float currentTime = NetTime.fixedTime;
        float interpolationTime = currentTime - InterpolationWindow;

        if (dataInBuffer == 0)
        {
            return;
        }

        SyncData syncA;
        SyncData syncB;
        if (GetInterpolationFrames(interpolationTime, out syncA, out syncB))
        {
            // Continuing the 0.93/1.00 example with interpolationTime 0.95, factor = 0.02 / 0.07 ≈
            // 0.29. A zero gap keeps factor at 0 and avoids a division by zero.
            float timeDif = syncB.time - syncA.time;
            float factor = 0f;

            if (timeDif > 0f)
            {
                factor = (interpolationTime - syncA.time) / timeDif;
            }

            Room room = entity.currentRoom;

            float newX = Interpolate(syncA.position.x, syncB.position.x, factor);
            float newY = Interpolate(syncA.position.y, syncB.position.y, factor);
            // Depth used only when the entity has no current room; otherwise it is recomputed
            // below.
            float newZ = -1.01f;
            float newOffset = Mathf.Lerp(syncA.floorOffset, syncB.floorOffset, factor);

            if (room != null)
            {
                // On an elevator with onPlatform set, y stays at the transform's current value
                // instead of being interpolated.
                newY = room.IsElevator() && GetState(SyncFlags.onPlatform) ? syncTransform.position.y : newY;
                // Depth is blended from the synced override values when that flag is set,
                // otherwise derived from the room's floor offset at the new x.
                newZ = GetState(SyncFlags.overrideDepth) ? Interpolate(syncA.overrideDepth, syncB.overrideDepth, factor) : room.CalculateZFromFloorOffset(newX, newOffset, GetState(SyncFlags.onPlatform));
            }

            syncTransform.position = new Vector3(newX, newY, newZ);
            entity.floorOffset = newOffset;

            // Velocity and z rotation are only blended while the older sample was airborne and the
            // rigidbody is physics-driven; turrets and incapacitated entities keep their rotation.
            if (GetState(syncA, SyncFlags.inAir) && entity.rigidbody != null && !entity.rigidbody.isKinematic)
            {
                Vector2 newVel = Vector2.Lerp(syncA.velocity, syncB.velocity, factor);
                entity.rigidbody.velocity = newVel;
                if (!entity.incapacitated && !entity.IsType(GameEntityType.turret))
                {
                    Vector3 angles = entity.transform.rotation.eulerAngles;
                    angles.z = Mathf.LerpAngle(syncA.zRotation, syncB.zRotation, factor);
                    entity.transform.rotation = Quaternion.Euler(angles);
                }
            }
        }
    }

    private void AddInterpolationData(SyncData data)
    {
        // Shifts every slot one step older, dropping the last, which frees index 0 for the new
        // sample.
        for (int i = InterpolationBufferSize - 1; i >= 1; i--)
        {
            interpolationBuffer[i] = interpolationBuffer[i - 1];
        }
        interpolationBuffer[0] = data;
        // Counts up to the buffer size and then stays there.
        dataInBuffer = Mathf.Min(dataInBuffer + 1, InterpolationBufferSize);
    }

    /// <summary>
    /// Fields must be read in exactly the order, and under the same flag conditions, that the
    /// sender wrote them; the packet has no field tags, so one mismatch shifts every later read.
    /// The sample is stamped with the local NetTime.fixedTime at receipt, the same clock Process
    /// interpolates against.
    /// </summary>
    public void ReadFullSync(NetPacket p, byte packetIndex, float time)
    {
        float localServerTime = NetTime.fixedTime;
        SyncData data = new SyncData(packetIndex, localServerTime);

        // Falls back to a lookup by the entity's current position when currentRoom is not set;
        // room can still be null.
        Room room = entity.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(entity.transform.position);
        flags = (SyncFlags)p.ReadUShort();
        data.flags = flags;
        data.position.x = p.ReadFloat();
        data.position.y = p.ReadFloat();
        data.floorOffset = NetUtils.DecompressFloorOffset(p.ReadByte(), room);

        // Grounded entities get y rebuilt from the room's floor height plus the decoded offset;
        // airborne entities and full-size elevator platforms keep the sent y.
        if (!GetState(SyncFlags.inAir) && room != null)
        {
            if (!room.IsElevator() || !((ElevatorShaft)room).fullSizePlatform)
            {
                data.position.y = room.FloorHeight(data.position.x, data.position.y, false) + data.floorOffset + MonoSingletonMultiScene<NetworkManager>.instance.entityMagicConstant;
            }
        }

		if (GetState(SyncFlags.inAir))
		{
			data.velocity = NetUtils.DecompressVector2(p);
			data.zRotation = NetUtils.DecompressFloatFromByte(p.ReadByte(), 0f, 360f);
		}
		// A combined mask is true when any of its bits is set, so the depth byte is present when
		// either overrideDepth or onPlatform is set.
		if (GetState(SyncFlags.overrideDepth | SyncFlags.onPlatform))
		{
			data.overrideDepth = NetUtils.DecompressFloatFromByte(p.ReadByte(), -5f, 0f);
		}
		// This byte is only read when the entity has tweenRotation, so sender and receiver must
		// agree on that or the stream goes out of step.
		if (GetState(SyncFlags.walking) && entity.tweenRotation != null)
		{
			data.walkAnimState = NetUtils.DecompressFloatFromByte(p.ReadByte(), 0f, 1f);
		}
		if (GetState(SyncFlags.hasTarget | SyncFlags.attackingSecondary | SyncFlags.attackingPrimary))
		{
			GameEntity gameEntity = p.ReadEntity();
			// A missing entity is stored as ushort.MaxValue, the same value SyncData starts with.
			data.targetID = ((!(gameEntity != null)) ? ushort.MaxValue : gameEntity.id);
		}
        else if (GetState(SyncFlags.reloadingPrimary | SyncFlags.reloadingSecondary))
        {
            data.taskProgress = NetUtils.DecompressFloatFromByte(p.ReadByte(), 0f, 1f);
        }
        else if (GetState(SyncFlags.usingTool))
        {
            data.taskProgress = NetUtils.DecompressFloatFromByte(p.ReadByte(), 0f, 1f);
        }
        
        // This velocity goes to the entity at once instead of into the buffer.
        if (GetState(SyncFlags.velocity))
        {
            Vector2 vel = p.ReadVector2();
            entity.ForceVelocity(vel);
        }

        Turret turret = entity as Turret;
        // Rotating turrets carry one extra float with the target angle.
        if (entity.IsType(GameEntityType.turret) && turret != null && turret.rotative)
        {
            float rot = p.ReadFloat();
            turret.SetTargetRotation(rot);
        }

        // A sample older than the newest buffered one is logged and not stored, which keeps the
        // buffer ordered newest first; its flags are still applied below.
        if (!IsPacketOutOfOrder(data))
        {
            AddInterpolationData(data);
        }
        else
        {
            Logger.Write("Out of order sync packet received for entity " + entity);
        }
        
        ApplyImmediateStateChanges(data);
        skipInterpolation = (entity.mount != null && !entity.mount.entity.dead) || GetState(SyncFlags.overrideDepth);
        // Updated only after ApplyImmediateStateChanges, so FlagChanged inside it compares against
        // the previous packet.
        previousFlags = flags;
    }

    /// <summary>
    /// Clearing every flag and applying the result turns each set flag into a falling edge, which
    /// stops walking, attacks, reloads, aggro and similar states. Passing null is allowed because
    /// with all flags zero no branch that reads data is reached.
    /// </summary>
    public void ResetFlags()
    {
        previousFlags = flags;
        flags = 0;
        ApplyImmediateStateChanges(null);
    }

    /// <summary>
    /// Most branches act only on edges reported by FlagChanged against previousFlags, while dashing
    /// and onPlatform are pushed on every call. data may be null only when no attack, reload, tool
    /// or overrideDepth flag is set.
    /// </summary>
    private void ApplyImmediateStateChanges(SyncData data)
    {
        bool walking = GetState(SyncFlags.walking);
        bool facingLeft = GetState(SyncFlags.facingLeft);
        bool overrideDepth = GetState(SyncFlags.overrideDepth);
        bool attackPrim = GetState(SyncFlags.attackingPrimary);
        bool attackSec = GetState(SyncFlags.attackingSecondary);
        bool reloadPrim = GetState(SyncFlags.reloadingPrimary);
        bool reloadSec = GetState(SyncFlags.reloadingSecondary);
        bool usingTool = GetState(SyncFlags.usingTool);
        bool dashing = GetState(SyncFlags.dashing);
        bool invinc = GetState(SyncFlags.invincible);
        bool canBeAttacked = GetState(SyncFlags.canBeAttacked);
        bool onPlatform = GetState(SyncFlags.onPlatform);

        if (FlagChanged(SyncFlags.walking) || (FlagChanged(SyncFlags.facingLeft) && walking))
        {
            entity.ToggleWalkState(walking, facingLeft);
            // When the walk state switches, the walk animation's tween factor is resynced from the
            // buffered walkAnimState values at the same delayed time Process uses.
            if (entity.tweenRotation != null && entity.movementStateChanged > 0.5f)
            {
                SyncData snapshotA;
                SyncData snapshotB;
                float interpolationTime = NetTime.fixedTime - InterpolationWindow;
                if (GetInterpolationFrames(interpolationTime, out snapshotA, out snapshotB))
                {
                    float timeDif = snapshotB.time - snapshotA.time;
                    float factor = 0f;

                    if (timeDif > 0f)
                    {
                        factor = (interpolationTime - snapshotA.time) / timeDif;
                    }

                    entity.tweenRotation.tweenFactor = Mathf.Lerp(snapshotA.walkAnimState, snapshotB.walkAnimState, factor);
                }
            }
        }
        else
        {
            // Only the facing changed while standing: turn without toggling the walk state.
            if (!walking && entity.IsFacingLeft() != facingLeft)
            {
                entity.TurnTowards(facingLeft);
            }
        }

        // Enters while depth is overridden, or on the packet where the override was just cleared.
        if (overrideDepth || (FlagChanged(SyncFlags.overrideDepth) && !overrideDepth))
        {
            if (overrideDepth)
            {
                if (data != null)
                {
                    // Places the entity directly at the synced depth.
                    entity.SetPosition(new Vector3(data.position.x, data.position.y, data.overrideDepth), true);
                }
            }
            else
            {
                entity.overrideDepth = false;
            }
        }

        if (attackPrim || attackSec)
        {
            // Attacking needs data, because the target id comes from it.
            GameEntity target = SyncManager.instance.FindSyncObject(data.targetID) as GameEntity;
            if (target != null)
            {
                if (target != entity.target)
                {
                    entity.ForceTargetEntity(target);
                }
                if (attackPrim)
                {
                    entity.weapon.OverrideAttack();
                    // Weapons not handled as state get autoFire switched off while their attack is
                    // overridden; state-synced weapons keep their current autoFire.
                    if (!ShouldWeaponSyncBeHandledAsState(entity.weapon))
                    {
                        entity.weapon.autoFire = false;
                    }
                }
                if (attackSec)
                {
                    entity.secondaryWeapon.OverrideAttack();
                    if (!ShouldWeaponSyncBeHandledAsState(entity.secondaryWeapon))
                    {
                        entity.secondaryWeapon.autoFire = false;
                    }
                }
            }
            else if(entity.targetedObject != null)
            {
                if (attackPrim)
                {
                    entity.weapon.OverrideAttack();
                    if (!ShouldWeaponSyncBeHandledAsState(entity.weapon))
                    {
                        entity.weapon.autoFire = false;
                    }
                    else
                    {
                        entity.weapon.autoFire = true;
                    }
                }
                if (attackSec)
                {
                    entity.secondaryWeapon.OverrideAttack();
                    if (!ShouldWeaponSyncBeHandledAsState(entity.secondaryWeapon))
                    {
                        entity.secondaryWeapon.autoFire = false;
                    }
                    else
                    {
                        entity.secondaryWeapon.autoFire = true;
                    }
                }
            }
        }

        if (!attackPrim && entity.weapon != null)
        {
            // Releases the override and restores autoFire when the attack flag has just turned
            // off.
            if (FlagChanged(SyncFlags.attackingPrimary) || (GetState(SyncFlags.walking) && GetState(SyncFlags.attackingPrimary)))
            {
                entity.weapon.StopOverrideAttack();
                entity.weapon.autoFire = true;
            }
        }
        if (!attackSec && entity.secondaryWeapon != null)
        {
            if (FlagChanged(SyncFlags.attackingSecondary) || (GetState(SyncFlags.walking) && GetState(SyncFlags.attackingSecondary)))
            {
                entity.secondaryWeapon.StopOverrideAttack();
                entity.secondaryWeapon.autoFire = true;
            }
        }

        if (reloadPrim)
        {
            if (entity.weapon != null)
            {
                entity.weapon.SetOverrideReload(data.taskProgress);
            }
        }
        else if (FlagChanged(SyncFlags.reloadingPrimary))
        {
            if (entity.weapon != null)
            {
                entity.weapon.StopOverrideReload();
                entity.weapon.StopOverrideAttack();
                entity.weapon.autoFire = true;
            }
        }
        if (reloadSec)
        {
            // Both reloads share one taskProgress value, so the secondary weapon only takes it
            // when the primary is not reloading.
            if (entity.secondaryWeapon != null && !reloadPrim)
            {
                entity.secondaryWeapon.SetOverrideReload(data.taskProgress);
            }
        }
        else if (FlagChanged(SyncFlags.reloadingSecondary))
        {
            if (entity.secondaryWeapon != null)
            {
                entity.secondaryWeapon.StopOverrideReload();
                entity.secondaryWeapon.StopOverrideAttack();
                entity.secondaryWeapon.autoFire = true;
            }
        }

        // Tool progress is only pushed when the entity is already using a tool locally.
        if (usingTool && entity.usingTool && entity.toolBeingUsed != null)
        {
            entity.toolBeingUsed.SetOverrideProgress(data.taskProgress);
        }
        if (FlagChanged(SyncFlags.aggroed))
        {
            entity.ai.SetState(GetState(SyncFlags.aggroed) ? EntityAI.State.aggro : EntityAI.State.idle);
        }
        // Only non-NPC crew members are cast to Character to receive the dashing state.
        if (!entity.isNPC && entity.IsType(GameEntityType.crewMember))
        {
            ((Character)entity).dashing = dashing;
        }
        if (FlagChanged(SyncFlags.invincible))
        {
            entity.SetInvincible(invinc);
        }
        if (FlagChanged(SyncFlags.canBeAttacked))
        {
            entity.canbeAttacked = canBeAttacked;
        }
        entity.SetOnPlatformSynced(onPlatform);
    }
    
    /// <summary>
    /// Reads flags, x, y and a floor offset byte, then an optional depth byte, an optional target
    /// and a turret angle. The position is applied directly instead of buffered, and
    /// skipInterpolation is set, so Process stops moving the entity until a later full sync
    /// recomputes that field.
    /// </summary>
    public void ReadMinSync(NetPacket p)
    {
        Room room = entity.currentRoom;

        flags = (SyncFlags)p.ReadUShort();
        float posX = p.ReadFloat();
        float posY = p.ReadFloat();
        float posZ = 0f;
        byte offsetByte = p.ReadByte();
        if (GetState(SyncFlags.overrideDepth | SyncFlags.onPlatform))
        {
            posZ = NetUtils.DecompressFloatFromByte(p.ReadByte(), -5f, 0f);
        }

        Entity target = null;
        if (GetState(SyncFlags.attackingPrimary | SyncFlags.attackingSecondary | SyncFlags.hasTarget))
        {
            target = p.ReadEntity();
        }
        // The target is forced on every packet, including to null when no target flags are set.
        if (entity.target != target)
        {
            entity.ForceTargetEntity(target);
        }

        Turret turret = entity as Turret;
        if (entity.IsType(GameEntityType.turret) && turret != null && turret.rotative)
        {
            float angle = p.ReadFloat();
            turret.SetTargetRotation(angle);
        }
        
        float newOffset = NetUtils.DecompressFloorOffset(offsetByte, room);
        // Unlike the full sync, y is rebuilt from the floor height unless onPlatform is set;
        // full-size elevator platforms keep the sent y.
        if (!GetState(SyncFlags.onPlatform) && room != null)
        {
            if (!room.IsElevator() || !((ElevatorShaft)room).fullSizePlatform)
            {
                posY = room.FloorHeight(posX, room.boundaries.y + newOffset, false) + newOffset + MonoSingletonMultiScene<NetworkManager>.instance.entityMagicConstant;
            }
        }
        // Without an override the room supplies depth; with it, the optional byte read above is
        // kept.
        if (!GetState(SyncFlags.overrideDepth) && room != null)
        {
            posZ = room.CalculateZFromFloorOffset(posX, newOffset, GetState(SyncFlags.onPlatform));
        }

        Vector3 newPosition = new Vector3(posX, posY,  posZ);

        // Only a horizontal move of more than 0.025 units updates the transform, so small x
        // jitter, and y or z changes at the same x, leave the entity in place. Example: current x
        // 3.000 and received x 3.020 is ignored; 3.030 is applied.
        if (Mathf.Abs(newPosition.x - syncTransform.position.x) > 0.025f && !entity.attachedToPosition)
        {
            syncTransform.position = newPosition;
        }
        entity.floorOffset = newOffset;

		if (FlagChanged(SyncFlags.aggroed))
		{
			entity.ai.SetState(GetState(SyncFlags.aggroed) ? EntityAI.State.aggro : EntityAI.State.idle);
		}

        // This sample has no time or packet index and is never buffered; it only carries state
        // into ApplyImmediateStateChanges.
        SyncData data = new SyncData(0, 0f);
        data.flags = flags;
        data.position = newPosition;
        data.overrideDepth = posZ;
        ApplyImmediateStateChanges(data);
        previousFlags = flags;
        skipInterpolation = true;
    }

    /// <summary>
    /// Compares against the newest buffered sample at index 0; an empty buffer accepts anything.
    /// </summary>
    private bool IsPacketOutOfOrder(SyncData data)
    {
        if (dataInBuffer == 0)
        {
            return false;
        }
        return data.time < interpolationBuffer[0].time;
    }
    
    /// <summary>
    /// Tests a flag on a stored sample instead of the latest packet's flags.
    /// </summary>
    private bool GetState(SyncData data, SyncFlags state)
    {
        return (data.flags & state) != 0;
    }

    /// <summary>
    /// True when the masked bits are set in one sample and not in the other.
    /// </summary>
    private bool FlagChanged(SyncData d1, SyncData d2, SyncFlags state)
    {
        return ((d1.flags & state) != 0) != ((d2.flags & state) != 0);
    }

    /// <summary>
    /// One decoded sample; the constructor gives defaults for fields a packet may leave out, such
    /// as walkAnimState -1 and targetID ushort.MaxValue.
    /// </summary>
    private class SyncData
    {
        public byte packetIndex;
        public float time;
        public SyncFlags flags;
    
        public Vector2 position;
        public Vector2 velocity;
        public float floorOffset;
        public float walkAnimState;
        public float overrideDepth;
        public float zRotation;
        public ushort targetID;
        public float taskProgress;

        public SyncData(byte index, float timeStamp)
        {
            packetIndex = index;
            time = timeStamp;

            position = Vector2.zero;
            velocity = Vector2.zero;
            floorOffset = 0f;
            walkAnimState = -1f;
            overrideDepth = 0f;
            zRotation = 0f;
            targetID = ushort.MaxValue;
            taskProgress = 0f;
        }
    }
}
