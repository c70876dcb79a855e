/*
 * Flies a character by jetpack onto an elevator platform and holds it there until its formation
 * has arrived. The constructor picks the landing point: the group leader clamps the requested
 * position into the platform rectangle, and other characters keep their spot or take a random one
 * on the platform. Each Process call steers toward that point. Within 0.2 units the character is
 * marked as arrived and enters the waitForFormation state. Once every collected formation member
 * has arrived or died, the character is added to the platform and formationArrived is set, which
 * ProcessComplete reads through isNotReadyToComplete.
 */
using System.Collections.Generic;
using UnityEngine;

public class HackerAITask_FlyToPlatform : EntityAITask_Hover
{
    private Character character;
    private Vector3 platformPosition;
    /// <summary>
    /// Entities of the formation group's members, captured once in the constructor. With no group
    /// it stays empty, so the arrival check in Process passes at once.
    /// </summary>
    private List<GameEntity> otherEntities;
    /// <summary>
    /// Set on reaching the landing point; from then on Process only waits for the formation.
    /// </summary>
    private bool reachedPosition;
    private bool waitForRestOfFormation;
    /// <summary>
    /// Set when all captured members have arrived or died; ProcessComplete keeps
    /// isNotReadyToComplete true until then.
    /// </summary>
    private bool formationArrived;

    private float floorOffset;

    public HackerAITask_FlyToPlatform(EntityAI ai, ElevatorShaft elevator, Vector3 position) : base(ai)
    {
        taskType = HackerAITask.flyToPlatform;
        ignoreIdleTimers = true;
        isPlayerTask = true;

        character = (Character)ai.entity;
        character.formation.updating = !character.formation.broken;

        character.reachedTargetPosition = false;


        Rect platformBoundaries = elevator.GetPlatformBoundaries(true);

        // Only the group leader keeps the requested position, clamped into the platform rectangle.
        // For example, x 12 on a platform spanning 4 to 10 becomes 10.
        if (character.formation.group != null && character == character.formation.group.leader)
        {
            position.x = Mathf.Clamp(position.x, platformBoundaries.x, platformBoundaries.x + platformBoundaries.width);
            position.y = Mathf.Clamp(position.y, platformBoundaries.y, platformBoundaries.y + platformBoundaries.height);
            platformPosition = position;
        }
        else
        {
            // Other characters keep their x and y if already on the platform. Otherwise they take
            // a random point inside the rectangle, which scatters them across it.
            if (elevator.IsOnPlatform(character.transform.position))
            {
                platformPosition = character.transform.position;
            }
            else
            {
                platformPosition.x = Random.Range(platformBoundaries.x, platformBoundaries.x + platformBoundaries.width);
                platformPosition.y = Random.Range(platformBoundaries.y, platformBoundaries.y + platformBoundaries.height);
            }
        }

        // floorOffset is set here, before the debuff check, so it is set in both branches.
        character.floorOffset = elevator.CalculateFloorOffset(platformPosition.x, platformPosition.y, false, false);

        // LOSS OF DIRECTION: Completely throwing off Hackers behavior.
        if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
        {
            // Control tasks are cleared and a flight to a mirrored position is queued instead;
            // this task never steers the thruster.
            character.RemoveAllControlTasks();
            character.ai.AddTask(new HackerAITask_FlyToPosition(ai, Utils.GetMirroredPositionFromEntity(character, position), false), 0, false);
            // Get rid of the INITIAL FlyToPlatform task with mirrored position so Hacker finishes the magical FlyToPosition
            flaggedForDeletion = true;
        }
        else
        {
            ignoreIdleTimers = true;

            // This is set true right here, so reaching the point always leads into the formation
            // wait.
            waitForRestOfFormation = true;
            otherEntities = new List<GameEntity>();

            if (waitForRestOfFormation && character.formation.group != null)
            {
                character.formation.group.members.ForEach(delegate(FormationEntity e)
                {
                    otherEntities.Add(e.entity);
                });
            }

            // The target floor offset is computed with a different last flag from the floorOffset
            // above.
            character.targetFloorOffset = elevator.CalculateFloorOffset(platformPosition.x, platformPosition.y, false, true);

            floorOffset = character.targetFloorOffset;

            thruster.SetTargetPosition(platformPosition);
            character.TurnTowards(thruster.targetPosition);
        }
    }

    public override string GetDescription()
    {
        return "Flying with jetpack";
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetPower(2.5f * character.actualStatics.ActualMovementSpeed());
        thruster.SetAltitude(0.05f);
        thruster.SetWobbleMultiplier(1.0f);
        thruster.TurnTowardsPosition(true);
    }

    public override bool Process()
    {
        base.Process();
        if (reachedPosition)
        {
            // Every captured entity must have reached its target position or be dead. An empty
            // list passes at once.
            if (otherEntities.TrueForAll(delegate(GameEntity e)
            {
                return e.reachedTargetPosition || e.dead;
            }))
            {
                // The character leaves the waiting state and is attached to the platform only if
                // its room is still an elevator. formationArrived is set before Complete, so
                // ProcessComplete no longer holds the task back.
                character.SetState(Entity.State.waitForFormation, false);
                if (character.currentRoom.IsElevator())
                {
                    ((ElevatorShaft)character.currentRoom).elevatorPlatform.AddEntityToPlatform(character);
                }
                formationArrived = true;
                Complete();
            }
            return true;
        }
        Vector3 position = character.transform.position;
        // The Vector3 is converted to Vector2 and z is dropped, so only the x,y gap must be under
        // 0.2.
        if (Vector2.Distance(position, platformPosition) < 0.2f)
        {
            // Formation updates stop and the character is flagged as arrived, which is the flag
            // other members' arrival checks read.
            character.formation.updating = false;
            character.reachedTargetPosition = true;

            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
            // A formation group that is not the landing party's own formation is dissolved on
            // arrival.
            if (party != null && character.formation.group != null && character.formation.group != party.formation)
            {
                character.formation.group.RemoveAll();
            }
            if (waitForRestOfFormation)
            {
                character.SetState(Entity.State.waitForFormation, true);
                reachedPosition = true;
            }

            // Complete is called here while formationArrived is still false, so ProcessComplete
            // marks the task as not ready to complete.
            Complete();
            return true;
        }
        else
        {
            // The target is re-sent each call and the arrived flag cleared, so a character not yet
            // within range never counts as arrived.
            character.thruster.SetTargetPosition(platformPosition);
            character.reachedTargetPosition = false;
            return true;
        }
    }

    protected override EntityAITask ProcessComplete()
    {
        // The waiting state is cleared on every completion attempt, while readiness follows
        // formationArrived.
        character.SetState(Entity.State.waitForFormation, false);
        isNotReadyToComplete = !formationArrived;
        return null;
    }

    public override void Destroy()
    {
        base.Destroy();
        // On destruction the character is marked as arrived, so other members' arrival checks do
        // not wait on it.
        character.reachedTargetPosition = true;
        character.SetState(Entity.State.waitForFormation, false);
    }
}
