/*
 * Lifts a character off an elevator platform with its jetpack, and all of its work happens in the
 * constructor. It picks a hover height above the floor the platform is currently on and hands that
 * target to the thruster. It then detaches the character from the platform, and completes and
 * flags itself for deletion at once. If the character's room is not an elevator shaft, it only
 * flags itself for deletion.
 */
using UnityEngine;

public class HackerAITask_FlyFromPlatform : EntityAITask_Hover
{
    private Character character;
    private Vector3 targetPosition;
    private float targetFloorHeight;

    public HackerAITask_FlyFromPlatform(EntityAI ai) : base(ai)
    {
        taskType = HackerAITask.flyFromPlatform;
        ignoreIdleTimers = true;
        isPlayerTask = false;

        character = (Character)ai.entity;
        character.formation.updating = !character.formation.broken;

        character.reachedTargetPosition = false;

        ElevatorShaft elevator = character.currentRoom as ElevatorShaft;
        if (elevator == null)
        {
            flaggedForDeletion = true;
            return;
        }

        targetFloorHeight = elevator.GetFloorHeight(elevator.elevatorPlatform.level);
        
        // A non-zero formation offset is reused; otherwise the offset is a random 10% to 70% of
        // the floor height. For example, a height of 3 gives an offset from 0.3 to 2.1.
        float offset = character.formation.formationOffset != 0f ? character.formation.formationOffset : Random.Range(0.1f, 0.7f) * elevator.floorBoundaries.height;
        targetPosition = character.transform.position;
        // The current x is kept, and y becomes the floor height plus the offset, less 0.1.
        targetPosition.y = targetFloorHeight + offset - 0.1f;

        character.floorOffset = offset;

        thruster.SetTargetPosition(targetPosition);
        character.TurnTowards(thruster.targetPosition);
        SetThrusterParameters();

        // The character is removed from the platform only after the thruster has its new target.
        elevator.elevatorPlatform.RemoveEntityFromPlatform(character);

        Complete();
        flaggedForDeletion = true;
    }

    public override string GetDescription()
    {
        return "Flying with jetpack";
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetPower(2f * character.actualStatics.ActualMovementSpeed());
        thruster.SetAltitude(0.25f);
        thruster.SetWobbleMultiplier(1f);
        thruster.TurnTowardsPosition(false);
    }
}
