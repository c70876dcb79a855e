/*
 * Flies a character to a room control and uses it on arrival, following the base fly-to-position
 * flow. For a door control, the door's open state is recorded at creation. The control is then
 * used only if the door is still in that state, so a door already toggled meanwhile is left alone.
 * A loss-of-direction debuff replaces the task with a plain fly task to the mirrored position.
 */
using UnityEngine;

public class HackerAITask_FlyToControl : HackerAITask_FlyToPosition
{
    private RoomControl control;

    private DoorControl doorControl;

    private bool doorState;

    private bool sayLine;

    public HackerAITask_FlyToControl(EntityAI ai, RoomControl controlPanel, bool waitForFormation = false) : base(ai, controlPanel.position, waitForFormation)
    {
        taskType = HackerAITask.flyToPosition;
        control = controlPanel;

        if (character.incapacitated)
        {
            flaggedForDeletion = true;
            return;
        }

        doorControl = control.GetComponent<DoorControl>();
        if (doorControl != null)
        {
            doorState = doorControl.door.open;
            // The character speaks only in a group of two or more, and only when farther than 0.75
            // from the door control.
            sayLine = character.formation.group != null && character.formation.group.members.Count > 1 && Vector2.Distance(character.transform.position, doorControl.transform.position) > 0.75f;
        }

        if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
        {
            character.RemoveAllControlTasks();
            character.ai.AddTask(new HackerAITask_FlyToPosition(ai, Utils.GetMirroredPositionFromEntity(character, controlPanel.position)), 0);
            flaggedForDeletion = true;
        }
    }

    public override bool Process()
    {
        if (sayLine)
        {
            // The line follows the recorded state: a closed door gives open_door.
            character.SayLine((!doorState) ? "open_door" : "close_door");
            sayLine = false;
        }

        if (reachedPosition)
        {
            if (otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
            {
                Complete();
            }
            return false;
        }
        character.reachedTargetPosition = false;

        if (hoverEntity.usingTool && hoverEntity.hasToolTarget)
        {
            UnableToProceed();
            return false;
        }

        if (character.GetState(Entity.State.zombified) || character.HoldingPosition())
        {
            UnableToProceed();
            return false;
        }

        // Resumes toward the control's spot saved by UnableToProceed.
        if (holdingPosition)
        {
            thruster.SetTargetPosition(targetPosition);
        }

        if (IsInTargetRange())
        {
            Complete();
            return true;
        }

        holdingPosition = false;
        character.formation.updating = !character.formation.broken;
        return ProcessBase();
    }

    protected override void DoStuffonCompletion()
    {
        if (doorControl == null || doorControl.door.open == doorState)
        {
            control.Use(parentAI.entity);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        // Marking arrival lets group members waiting on this character finish.
        character.reachedTargetPosition = true;
        character.SetState(Entity.State.waitForFormation, false);
    }
}
