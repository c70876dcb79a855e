/*
 * Player-issued move that walks a character to a room control and uses the control on arrival,
 * optionally waiting until every other formation member has arrived or died. The constructor sets
 * the character's floor offset to the control's height. It refuses the order with a spoken line if
 * the character is incapacitated or has a deployed amp field, and queues a mirrored MoveToPosition
 * instead under loss of direction. ProcessComplete uses the control; if waiting is on, it marks
 * the task not ready, so Process calls Complete again once the group is in place, which clears the
 * waiting state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAITask_MoveToControl : EntityAITask_Move
{
    RoomControl control;
    /// <summary>
    /// Floor offset the character had before this task, restored once the control is reached.
    /// </summary>
    float floorOffset;
    Character character;
    List<GameEntity> otherEntities;
    bool reachedPosition;
    bool waitForRestOfFormation;
    DoorControl doorControl;
    /// <summary>
    /// Door open state captured at construction. It picks the spoken line and decides whether the
    /// control is still used on arrival.
    /// </summary>
    bool doorState;
    bool sayLine;

    public CharacterAITask_MoveToControl(EntityAI ai, RoomControl controlPanel, bool waitForFormation = false, float minDistance = 0f, float maxDistance = 0f) : base(ai, minDistance, maxDistance)
    {
    	taskType = CharacterAITask.moveToControl;
    	ignoreIdleTimers = true;
        isPlayerTask = true;
        control = controlPanel;
        floorOffset = ai.entity.targetFloorOffset;
        // Both target distances are replaced by the control's activation radius, overriding the
        // distances passed in.
        targetDistanceMin = control.activationRadius;
        targetDistanceMax = control.activationRadius;

        character = ai.entity as Character;
        character.formation.updating = !character.formation.broken;
        character.reachedTargetPosition = false;
        // Offset is the control's height above the room floor minus 0.05, clamped to [0.1, floor
        // height]. For example, control y 5, floor y 2 and height 2 give 2.95, which is clamped to
        // 2.
        character.targetFloorOffset    = Mathf.Clamp(controlPanel.position.y - ai.entity.currentRoom.floorBoundaries.y - 0.05f, 0.1f, ai.entity.currentRoom.floorBoundaries.height);
        if (character.incapacitated)
        {
        	// A refused order gives spoken feedback and only flags the task for deletion; no
        	// movement is started.
        	character.SayLine("cant_move_incapacitated");
            flaggedForDeletion = true;
            return;
        }

        if (character.tool != null && character.tool.type == ToolUsage.ampfield && ((AmpField)character.tool).isDeployed)
        {
        	character.SayLine("ampfield_still_deployed");
            flaggedForDeletion = true;
            return;
        }

        SetTargetPosition(controlPanel.position);
        
        doorControl = controlPanel.GetComponent<DoorControl>();
        if (doorControl != null)
        {
            doorState = doorControl.door.open;
            // The open or close line is queued only for a character in a group of more than one
            // that stands over 0.75 units from the door.
            sayLine = character.formation.group != null && character.formation.group.members.Count > 1 && Vector2.Distance(character.transform.position, doorControl.transform.position) > 0.75f;
        }

        // Under loss of direction, all control tasks are removed and a move to the mirrored
        // position is queued. In that case the formation wait list is not built.
        if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection)) 
        {
            character.RemoveAllControlTasks();
            character.ai.AddTask(new CharacterAITask_MoveToPosition(ai, Utils.GetMirroredPositionFromEntity(character, controlPanel.position)), 0, false);
        }
        else
        {
            waitForRestOfFormation = waitForFormation;
            otherEntities = new List<GameEntity>();
            if (waitForFormation && character.formation.group != null)
            {
                // Snapshot of the other group members, checked by Process after this character
                // arrives.
                character.formation.group.members.ForEach((FormationEntity e) => { if (e.entity != character) otherEntities.Add(e.entity); });
            }
        }

        // Starting to move cancels any healing in progress through the medic's active action.
        if (character.beingHealed) character.healingMedic.ai.CancelActiveAction();
    }

    override public bool active
    {
        // Active only while the character is actually walking.
        get { return character.walking; }
    }

    override public bool Process()
    {
        if (sayLine)
        {
            // Spoken once, on the first tick, then cleared.
            character.SayLine(doorState ? "close_door" : "open_door");
            sayLine = false;
        }

        // Waiting phase: complete again only when every other member has reached its target or is
        // dead.
        if (reachedPosition)
        {
            if (otherEntities.TrueForAll((GameEntity e) => { return e.reachedTargetPosition || e.dead; }))
                Complete();
            return false;
        }

        // Cleared each moving tick, so group members waiting on this character do not count it as
        // arrived.
        character.reachedTargetPosition = false;

        // While the tool has a target, movement is halted and the move is not advanced.
        if (character.usingTool && character.hasToolTarget) 
        {
            if (active) StopMovement();
            return false;
        }
        // Zombified or holding position pauses the move and stops formation updates.
        if (character.GetState(Entity.State.zombified) || character.HoldingPosition()) 
        {
            character.formation.updating = false;
            return false;
        }

        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        // Arrival work runs on the first completion, or on every completion when not waiting. With
        // waiting on, the later completion from Process takes the else branch and only clears
        // waitForFormation.
        if (!reachedPosition || !waitForRestOfFormation)
        {
            character.targetFloorOffset = floorOffset;
            character.formation.updating = false;
            character.reachedTargetPosition = true;
            // The control is used unless it is a door whose open state differs from construction
            // time, so a door that someone else already toggled is not toggled back.
            if (doorControl == null || doorControl.door.open == doorState) control.Use(parentAI.entity);

            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
            // A formation group other than the landing party's own formation is dissolved on
            // arrival.
            if (party != null && character.formation.group != null && character.formation.group != party.formation) character.formation.group.RemoveAll();

            if (waitForRestOfFormation)
            {
                character.SetState(Entity.State.waitForFormation, true);
                reachedPosition = true;
                // Keeps the task from finishing until Process sees that the rest of the group has
                // arrived.
                isNotReadyToComplete = true;
            }
        }
        else
        {
            character.SetState(Entity.State.waitForFormation, false);
        }
        
        return null;
    }

    override public void Destroy()
    {
        base.Destroy();
        // Leaves the character marked as arrived and not waiting whenever the task is destroyed,
        // including on cancel.
        character.reachedTargetPosition = true;
        character.SetState(Entity.State.waitForFormation, false);
    }

    protected override int GetHeuristic(AStarNode node1, AStarNode node2, Vector2 start, Vector2 end)
    {
        // In floorless rooms, for a group not of exactly one member, vertical steps cost 1.5 times
        // horizontal ones. From (0,0) to (3,2) this gives (3 + 1.5*2)*10 = 60.
        if (pathRoom.floor == null && character.formation.group != null && character.formation.group.members.Count != 1) return (int)((Mathf.Abs(node2.x - node1.x) + 1.5f * Mathf.Abs(node2.y - node1.y)) * 10);
        else return base.GetHeuristic(node1, node2, start, end);
    }
}
