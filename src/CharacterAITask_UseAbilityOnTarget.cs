/*
 * Moves a character into range of a target entity and uses an ability on it on arrival, optionally
 * followed by an idle task that holds the character still. Each tick the task re-aims at the
 * target's current position. A missing or dead target stops movement, turns off formation updates
 * and flags the task for deletion.
 */
using UnityEngine;

public class CharacterAITask_UseAbilityOnTarget : EntityAITask_Move
{
    Character character;
    CharacterAbilityHandler ability;
    GameEntity targetEntity;
    /// <summary>
    /// Duration for the idle task queued after use; 0 means no idle task is queued.
    /// </summary>
    float stayStationary;

    public CharacterAITask_UseAbilityOnTarget(EntityAI ai, CharacterAbilityHandler abil, GameEntity targetEnt, float minRange, float maxRange, float stationaryTime) : base(ai, 0.75f * abil.toolRange, abil.toolRange)
    {
        taskType = CharacterAITask.useAbilityOnTarget;
        targetDistanceMin = minRange;
        targetDistanceMax = maxRange;

        character = ai.entity as Character;
        ability = abil;
        targetEntity = targetEnt;
        stayStationary = stationaryTime;
        character.formation.updating = !character.formation.broken;

        // Unlike the move tasks, there is no incapacitation check here; only a deployed amp field
        // refuses the order.
        if (character.tool != null && character.tool.type == ToolUsage.ampfield && ((AmpField)character.tool).isDeployed)
        {
        	character.SayLine("ampfield_still_deployed");
            flaggedForDeletion = true;
            return;
        }

        SetTargetPosition(targetEnt.transform.position, true);

        if (character.beingHealed) character.healingMedic.ai.CancelActiveAction();
    }

    override public bool active
    {
        get { return character.walking; }
    }
    
    override public bool Process()
    {
        // Zombified, holding position or loss of direction pauses the approach without ending the
        // task.
        if (character.GetState(Entity.State.zombified) || character.HoldingPosition() || character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
        {
            return false;
        }

        if (targetEntity == null || targetEntity.dead)
        {
            if (character.walking) StopMovement();
            flaggedForDeletion = true;
            character.formation.updating = false;
            return false;
        }

        Vector3 targetPos = targetEntity.transform.position;

        // The flag passed with the new target is true only when the target has moved more than 0.1
        // horizontally from the current target. For example, x 5.0 to 5.15 gives true, while a
        // purely vertical move gives false.
        SetTargetPosition(targetPos, Mathf.Abs(targetPos.x - target.x) > 0.1f);

        return base.Process();
    }

    override public void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        character.formation.updating = false;
    }

    override protected EntityAITask ProcessComplete()
    {
        // The ability fires only if the target still exists and is alive. Formation updating is
        // switched off either way.
        if (targetEntity != null && !targetEntity.dead) 
        {
            ability.Use(character, targetEntity);
            if (stayStationary != 0) character.ai.AddTask(new EntityAITask_Idle(character.ai, stayStationary), 100, true);
        }
        character.formation.updating = false;
        return null;
    }
}
