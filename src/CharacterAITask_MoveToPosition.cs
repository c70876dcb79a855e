/*
 * Player-issued move to a fixed point with nothing done on arrival beyond dissolving a stray
 * formation group and marking the character as arrived. Like the other moves, it can wait for the
 * rest of the formation through a second completion triggered from Process. It differs from them
 * in keeping formation updating switched on each tick it advances and turning it off in
 * DoHaltCleanup. It also builds the wait list and sets the target before the refusal checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAITask_MoveToPosition : EntityAITask_Move
{
    Character character;
    List<GameEntity> otherEntities;
    bool reachedPosition;
    bool waitForRestOfFormation;

    public CharacterAITask_MoveToPosition(EntityAI ai, Vector3 position, bool waitForFormation = false, float minDistance = 0f, float maxDistance = 0f) : base(ai, minDistance, maxDistance)
    {
    	taskType = CharacterAITask.moveToPosition;
    	ignoreIdleTimers = true;
        isPlayerTask = true;
        character = ai.entity as Character;
        character.reachedTargetPosition = false;
        // A lone or formation-broken character inside a room keeps its height above the floor at
        // the destination. For example, position y 3 over floor height 1 gives offset 2.
        if ((character.formation.broken || (character.formation.group != null && character.formation.group.members.Count == 1)) && character.currentRoom != null) 
        {
            character.targetFloorOffset = position.y - character.currentRoom.FloorHeight(position.x, position.y, character.onPlatform);
        }
        else if (!character.formation.broken && MonoSingleton<LandingPartyHandler>.instance.GetLandingPartyMembersAlive() != 1) character.targetFloorOffset = character.formation.formationOffset;
            
        waitForRestOfFormation = waitForFormation;
        otherEntities = new List<GameEntity>();
        // Other group members to wait for after arrival. The list stays empty when not waiting or
        // when the character has no group.
        if (waitForFormation && character.formation.group != null)
        {
            character.formation.group.members.ForEach((FormationEntity e) => { if (e.entity != character) otherEntities.Add(e.entity); });
        }
        
        SetTargetPosition(position);

        // Refusal happens after the target is already set; it only speaks a line and flags the
        // task for deletion.
        if (character.incapacitated)
        {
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

        // Moving cancels the active action of any medic healing this character.
        if (character.beingHealed) character.healingMedic.ai.CancelActiveAction(); 
    }

    override public bool active
    {
        get { return character.walking; }
    }

    override public string GetDescription()
    {
        return "Moving to position";
    }

    override public bool Process()
    {
        // Waiting phase: complete again once all others have reached their targets or died.
        if (reachedPosition)
        {
            if (otherEntities.TrueForAll((GameEntity e) => { return e.reachedTargetPosition || e.dead; }))
                Complete();
            return false;
        }

        // Cleared each moving tick so waiting teammates do not treat this character as arrived.
        character.reachedTargetPosition = false;

        // Zombified or holding position is checked before the tool check, and it pauses the move
        // with formation updates off.
        if (character.GetState(Entity.State.zombified) || character.HoldingPosition()) 
        {
            character.formation.updating = false;
            return false;
        }
        // A targeted tool in use stops walking and holds the move.
        if (character.usingTool && character.hasToolTarget) 
        {
            if (character.walking) StopMovement();
            return false;
        }
        // Formation following is re-enabled on every advancing tick unless the formation is
        // broken.
        character.formation.updating = !character.formation.broken;

        return base.Process();
    }

    override public void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        // Halting turns formation updates off, matching the paused branches in Process.
        character.formation.updating = false;
    }

    override protected EntityAITask ProcessComplete()
    {
        // Arrival work runs on the first completion. With waiting on, the second completion only
        // clears waitForFormation.
        if (!reachedPosition || !waitForRestOfFormation)
        {
            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
            // A formation group that is not the landing party's own formation is dissolved on
            // arrival.
            if (party != null && character.formation.group != null && character.formation.group != party.formation) character.formation.group.RemoveAll();

        
            character.formation.updating = false;
            character.reachedTargetPosition = true;
            if (waitForRestOfFormation)
            {
                character.SetState(Entity.State.waitForFormation, true);
                reachedPosition = true;
                // Holds the task open until Process sees that every other member has arrived.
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
        // However the task ends, the character is left marked as arrived and not waiting.
        character.reachedTargetPosition = true;
        character.SetState(Entity.State.waitForFormation, false);
    }

    protected override int GetHeuristic(AStarNode node1, AStarNode node2, Vector2 start, Vector2 end)
    {
        // Floorless rooms with a group not of exactly one make vertical steps cost 1.5x. For
        // example, (1,1) to (4,3) gives (3 + 3)*10 = 60.
        if (pathRoom.floor == null && character.formation.group != null && character.formation.group.members.Count != 1) return (int)((Mathf.Abs(node2.x - node1.x) + 1.5f * Mathf.Abs(node2.y - node1.y)) * 10);
        else return base.GetHeuristic(node1, node2, start, end);
    }
}
