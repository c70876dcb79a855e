/*
 * A permanent task that deploys a sniper's amp field when a tool target is set and then keeps the
 * sniper beside the deployed field. Process is a priority chain: an ongoing side-switch move, then
 * a wind-up in progress, then starting a new use, then positioning around a deployed field. During
 * wind-up the sniper is snared and ignores knockbacks. ProcessStayBehindAmpField decides whether
 * to step to a point 0.2 units off the field's centre. ProcessComplete ends that move and
 * re-applies the snare.
 */
using UnityEngine;

public class SniperAITask_StayBehindAmpField : EntityAITask_Move
{
    private GameEntity entity;
    private Entity previousTarget;
    private AmpField ampField;

    private bool usingTool;
    private bool movingToOtherSide;

    private Vector3 fieldPos;
    
    public SniperAITask_StayBehindAmpField(EntityAI ai) : base(ai, 0f, 0f)
    {
        taskType = SniperAITask.stayBehindAmpField;

        permanentTask = true;
        ignoreIdleTimers = true;
        
        entity = (GameEntity) ai.entity;
        ampField = entity.GetToolUsage<AmpField>();
        
        // Without an amp field the task marks itself for deletion and leaves the rest of its state
        // unset.
        if (ampField == null)
        {
            flaggedForDeletion = true;
            return;
        }
    }

    public override string GetDescription() => "Holding position";

    public override bool Process()
    {
        // Once a side-switch move starts, only the base movement runs until ProcessComplete clears
        // this flag.
        if (movingToOtherSide)
        {
            SetTargetPosition(fieldPos, true); 
            base.Process();
            return true;
        }
        
        if (usingTool)
        {
            if (ampField.IsReadyToUse())
            {
                ampField.Use(entity);
                
                entity.ResetToolTarget();
                entity.RemoveAllControlTasks();
                usingTool = false;

                // If the use left the field undeployed, the snare and knockback immunity are
                // lifted. Otherwise the snare stays on for holding position.
                if (!ampField.isDeployed)
                {
                    entity.SetState(Entity.State.snare, false);
                    entity.ignoreKnockbacks = false;
                }
            }

            return true;
        }
        
        if (entity.hasToolTarget && !ampField.IsInCooldown())
        {
            // Before deploying, an unsafe spot cancels the attempt: a line is spoken and the tool
            // target is dropped.
            if (!ampField.isDeployed && !ampField.IsSafePosition(entity.transform.position))
            {
                entity.SayLine("ampfield_unsafe_position", false);
                entity.ResetToolTarget();
                return false;
            }
            
            entity.SetState(Entity.State.snare, true);
            entity.ignoreKnockbacks = true;
            ampField.StartUsing(entity);
            usingTool = true;

            return true;
        }

        if (ampField.isDeployed)
        {
            return ProcessStayBehindAmpField();
        }

        return false;
    }

    private bool ProcessStayBehindAmpField()
    {
        entity.SetState(Entity.State.snare, true);
        entity.idleRotationDisabled = true;
        
        fieldPos = ampField.field.transform.position;

        entity.TurnTowards(fieldPos);

        if (entity.target != null)
        {
            // The same IsToTheLeft test is applied to both the sniper and its target. Equal
            // results mean both are on the same side of the field.
            var right = entity.IsToTheLeft(fieldPos);

            if (right == entity.target.IsToTheLeft(fieldPos))
            {
                // A melee target on the same side triggers a move only when it is a new target; a
                // ranged target triggers one on every call.
                if (!entity.target.weapon.actualStats.baseStats.isMelee || entity.target != previousTarget)
                {
                    // The goal is set 0.2 units from the field centre. When right is true it is
                    // field x minus 0.2; for example, a field at 5 gives 4.8.
                    fieldPos.x += right ? -0.2f : 0.2f;

                    var canMoveToOtherSide = entity.currentRoom.IsInRoom(fieldPos);

                    if (!canMoveToOtherSide)
                    {
                        var room = IMap.instance.GetRoom(fieldPos);

                        // If the goal is outside the current room, the move is allowed only into a
                        // neighbouring room with an open door between the two.
                        canMoveToOtherSide = room != null
                                             && entity.currentRoom.IsNeighbourRoom(room)
                                             && entity.currentRoom.IsDoorBetweenRoomsOpen(room);
                    }
                        
                    if (canMoveToOtherSide)
                    {
                        entity.SetState(Entity.State.snare, false);
                        movingToOtherSide = true;
                        SetTargetPosition(fieldPos, true);
                    }
                }
            }
        }

        if (!movingToOtherSide)
        {
            var distanceToField = Mathf.Abs(ampField.field.transform.position.x - entity.transform.position.x);

            // If the sniper has drifted 0.4 or more from the field on x, it walks back to a point
            // 0.2 from the centre. That offset has the opposite sign to the side-switch offset
            // above.
            if (distanceToField >= 0.4f)
            {
                var right = entity.IsToTheLeft(fieldPos);

                entity.SetState(Entity.State.snare, false);
                movingToOtherSide = true;
                fieldPos.x += right ? 0.2f : -0.2f;
                SetTargetPosition(fieldPos, true);
            }
        }

        // Remembered so the melee exception above triggers only when the target changes.
        previousTarget = entity.target;

        return false;
    }

    protected override EntityAITask ProcessComplete()
    {
        // Keeps this permanent task alive, clears the move flag so the next Process returns to the
        // decision chain, and re-snares the sniper after walking.
        isNotReadyToComplete = true;
        movingToOtherSide = false;
        entity.SetState(Entity.State.snare, true);
        return null;
    }
}
