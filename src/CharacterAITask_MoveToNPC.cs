/*
 * Player-issued move that walks a character to another entity, within 0.35 units by default, and
 * calls that entity's Interact on arrival. It can optionally hold the character until the rest of
 * its formation has arrived or died. Refusal for incapacitation or a deployed amp field,
 * redirection under loss of direction, and the two-stage completion for formation waiting work the
 * same way as in the move-to-control task. There is no door handling.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAITask_MoveToNPC : EntityAITask_Move
{
    GameEntity npc;
    /// <summary>
    /// Original floor offset, restored when the NPC is reached.
    /// </summary>
    float floorOffset;
    Character character;
    List<GameEntity> otherEntities;
    bool reachedPosition;
    bool waitForRestOfFormation;

    public CharacterAITask_MoveToNPC(EntityAI ai, GameEntity targetNPC, bool waitForFormation = false, float minDistance = 0.35f, float maxDistance = 0.35f) : base(ai, minDistance, maxDistance)
    {
    	taskType = CharacterAITask.moveToNPC;
    	ignoreIdleTimers = true;
        isPlayerTask = true;
        npc = targetNPC;
        floorOffset = ai.entity.targetFloorOffset;
        // The NPC position is read only here, so the destination is fixed at construction.
        Vector3 targetPos = targetNPC.transform.position;
        character = ai.entity as Character;
        character.formation.updating = !character.formation.broken;
        character.reachedTargetPosition = false;
        // Offset is the NPC's height above the floor minus 0.05, clamped to [0.1, floor height].
        // For example, NPC y 3.5 with floor y 3 gives 0.45.
        character.targetFloorOffset = Mathf.Clamp(targetPos.y - ai.entity.currentRoom.floorBoundaries.y - 0.05f, 0.1f, ai.entity.currentRoom.floorBoundaries.height);
        // Refusal says a line and flags the task for deletion without moving.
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

        SetTargetPosition(targetPos);
        // Loss of direction replaces this move with a move to the mirrored NPC position. The wait
        // list stays unbuilt in that case.
        if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection)) 
        {
            character.RemoveAllControlTasks();
            character.ai.AddTask(new CharacterAITask_MoveToPosition(ai, Utils.GetMirroredPositionFromEntity(character, targetPos)), 0, false);
        }
        else
        {
            waitForRestOfFormation = waitForFormation;
            otherEntities = new List<GameEntity>();
            if (waitForFormation && character.formation.group != null)
            {
                // Every other group member except this character must arrive before the waiting
                // phase ends.
                character.formation.group.members.ForEach((FormationEntity e) => { if (e.entity != character) otherEntities.Add(e.entity); });
            }
        }

        // Moving cancels the healing medic's active action.
        if (character.beingHealed) character.healingMedic.ai.CancelActiveAction();
    }

    override public bool active
    {
        get { return character.walking; }
    }

    override public bool Process()
    {
        // Waiting phase: this task finishes only after all listed members have arrived or died.
        if (reachedPosition)
        {
            if (otherEntities.TrueForAll((GameEntity e) => { return e.reachedTargetPosition || e.dead; }))
                Complete();
            return false;
        }

        // Marked as not arrived while still travelling, so other members waiting on it keep
        // waiting.
        character.reachedTargetPosition = false;

        // A targeted tool in use halts walking and keeps the move from advancing.
        if (character.usingTool && character.hasToolTarget) 
        {
            if (active) StopMovement();
            return false;
        }
        // Zombified or holding position pauses the move and turns off formation updates.
        if (character.GetState(Entity.State.zombified) || character.HoldingPosition()) 
        {
            character.formation.updating = false;
            return false;
        }

        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        // The first completion does the arrival work. The second, triggered by Process after the
        // group arrives, only clears waitForFormation.
        if (!reachedPosition || !waitForRestOfFormation)
        {   
            character.targetFloorOffset = floorOffset;
            character.formation.updating = false;
            character.reachedTargetPosition = true;
            // Interaction happens once, on arrival, before any formation wait.
            npc.Interact(character);

            LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(character);
            // Dissolves a formation group that is not the landing party's own formation.
            if (party != null && character.formation.group != null && character.formation.group != party.formation) character.formation.group.RemoveAll();

            if (waitForRestOfFormation)
            {
                character.SetState(Entity.State.waitForFormation, true);
                reachedPosition = true;
                // Blocks completion until Process sees the whole group has arrived.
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
        // On any destruction, the character is left marked as arrived and not waiting for
        // formation.
        character.reachedTargetPosition = true;
        character.SetState(Entity.State.waitForFormation, false);
    }

    protected override int GetHeuristic(AStarNode node1, AStarNode node2, Vector2 start, Vector2 end)
    {
        // Floorless rooms with a group not of exactly one weight vertical distance 1.5x. For
        // example, dx 2 and dy 4 give (2 + 6)*10 = 80.
        if (pathRoom.floor == null && character.formation.group != null && character.formation.group.members.Count != 1) return (int)((Mathf.Abs(node2.x - node1.x) + 1.5f * Mathf.Abs(node2.y - node1.y)) * 10);
        else return base.GetHeuristic(node1, node2, start, end);
    }
}
