/*
 * Moves the vanguard straight along x to a precomputed end point during an assault frame charge.
 * On the way it knocks entities back and blows open a door the frame was aimed at. The constructor
 * makes the rigidbody kinematic and computes the end point. When not running as a network client,
 * it also adds the shield-charge effect. Each Process call advances the position, and FinishCharge
 * stops walking, completes the task and starts the tool cooldown. The shield-charge effect is
 * removed on finish, completion, halt and destroy, and Destroy also restores the rigidbody.
 */
using UnityEngine;

public class VanguardAITask_AssaultFrameCharge : EntityAITask
{
    private GameEntity entity;
    private AssaultFrame assaultFrame;

    private Vector3 start;
    private Vector3 target;
    private bool chargingLeft;

    private Door doorToOpen;

    public VanguardAITask_AssaultFrameCharge(EntityAI ai, Vector3 targetPosition) : base(ai)
    {
        taskType = VanguardAITask.assaultFrameCharge;

        entity = ai.entity as GameEntity;
        ignoreIdleTimers = true;

        if (entity.rigidbody != null)
        {
            entity.rigidbody.isKinematic = true;
        }

        assaultFrame = entity.GetToolUsage<AssaultFrame>();
        
        if (assaultFrame == null)
        {
            flaggedForDeletion = true;
            return;
        }
        
        // The charge direction is fixed here and never changes during the charge.
        chargingLeft = entity.IsToTheLeft(targetPosition);
        doorToOpen = assaultFrame.doorToOpen;

        CalculateFinalChargePosition(targetPosition);

        entity.ToggleWalkState(true, chargingLeft);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            entity.actualStatics.AddNewStatusEffect(new SE_ShieldCharge(entity, entity), false);
        }
    }

    private void CalculateFinalChargePosition(Vector3 targetPosition)
    {
        var room = entity.currentRoom;

        start = entity.transform.position;
        target = start;
        float distance;

        if (doorToOpen != null)
        {
            // A door target is overshot by 0.75, and an entity target by 0.15. For example,
            // starting at x 2 toward a target at 6 gives a distance of 4.15, so a rightward charge
            // ends at 6.15.
            distance = Mathf.Abs(doorToOpen.position.x - start.x) + 0.75f;
        }
        else
        {
            distance = Mathf.Abs(targetPosition.x - start.x) + 0.15f;
        }

        target.x += chargingLeft ? -distance : distance;

        // An end point outside the room is pulled back inside using a 0.5 margin. This is skipped
        // when an open door leads into the neighbour or the rammed door connects the two rooms.
        if (!room.IsInRoomAndNotInAWall(target))
        {
            var neighbour = IMap.instance.GetRoom(target);

            if (neighbour == null || neighbour == room || !room.IsDoorBetweenRoomsOpen(neighbour))
            {
                if (doorToOpen == null || !doorToOpen.ConnectsRooms(room, neighbour))
                {
                    target.x = room.GetClosestSafePositionInsideRoom(target, 0.5f).x;
                }
            }
        }

        // A bulkhead in the way moves the end point one bulkhead width back on the approach side.
        // For example, charging right toward a bulkhead at 8 with width 0.3 ends the charge at
        // 7.7.
        var blockingBulkhead = room.GetBulkheadBlockingPath(start, target);

        if (blockingBulkhead != null)
        {
            if (chargingLeft)
            {
                target.x = blockingBulkhead.position.x + blockingBulkhead.width;
            }
            else
            {
                target.x = blockingBulkhead.position.x - blockingBulkhead.width;
            }
        }
    }

    public override void Destroy()
    {
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
        
        if (entity.rigidbody != null)
        {
            entity.rigidbody.isKinematic = false;
        }
    }

    public override string GetDescription() => "Charging";

    public override bool Process()
    {
        var position = entity.transform.position;
        // warmUp runs from 0.2 to 1, so the speed is 8 × warmUp per second. It is low just after
        // the start and again within 1 unit of the end. For example, 0.1 from the start gives
        // min(0.2, far) = 0.2, so warmUp is 0.36 and the speed is 2.88 per second.
        var warmUp = 0.2f + (0.8f * Mathf.Clamp(Mathf.Min(Mathf.Abs(position.x - start.x) / 0.5f, Mathf.Abs(position.x - target.x)), 0f, 1f));
        float distance = Time.deltaTime * 8 * warmUp;
        var room = entity.currentRoom;
        Vector2 oldPosition = position;

        position.x += chargingLeft ? -distance : distance;
        // The position is snapped to the floor height plus the entity's floor offset, so the
        // charge follows the terrain.
        position.y = entity.currentRoom.FloorHeight(position.x, position.y, entity.onPlatform) + entity.floorOffset;

        // A bulkhead between the old and new positions puts the vanguard back at the old position
        // and ends the charge.
        if (room.IsBulkheadBlockingPath(position, oldPosition))
        {
            entity.SetPosition(oldPosition, false);
            FinishCharge();
            return true;
        }

        entity.collisionEntity.ForceUpdate();
        entity.transform.position = position;
        entity.TurnTowards(chargingLeft);

        if (!entity.walking)
        {
            entity.ToggleWalkState(true, chargingLeft);
        }

        assaultFrame.ProcessKnockbacksDuringCharge(entity, chargingLeft);

        if (doorToOpen != null)
        {
            ProcessDoorRam();
        }
        
        // True once the step reaches or passes the end point: x ≥ target for a rightward charge, x
        // < target for a leftward one. The position is then snapped exactly onto the target.
        if (chargingLeft == position.x < target.x)
        {
            position.x = target.x;
            entity.SetPosition(position, false);
            FinishCharge();
        }
        
        return true;
    }

    private void FinishCharge()
    {
        entity.ToggleWalkState(false, chargingLeft);
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
        Complete();
        flaggedForDeletion = true;
        assaultFrame.ActivateCooldown();
    }

    private void ProcessDoorRam()
    {
        var position = entity.transform.position;
        var doorPosition = doorToOpen.position;

        // Triggers once the vanguard is within 0.15 of the door on the approach side, or past it.
        if (chargingLeft && position.x < doorPosition.x + 0.15f || !chargingLeft && position.x > doorPosition.x - 0.15f)
        {
            if (!doorToOpen.open && !doorToOpen.blownUp)
            {
                // Only the host broadcasts the door break, but it is blown up locally either way.
                // Clearing doorToOpen makes the ram happen once.
                if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                {
                    HostSend.WorldSync.BlowUpLockedDoor(entity, doorToOpen, !chargingLeft);
                }
                
                doorToOpen.automatic.BlowUp(!chargingLeft, true);
                doorToOpen = null;
            }
        }
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        
        // Just to make sure. For example for when haltCleanup happens and ProcessComplete hasn't run yet (because it's a frame later)
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
    }

    protected override EntityAITask ProcessComplete()
    {
        entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.shieldCharge);
        return null; // Task complete.
    }
}
