/*
 * Moves a character to within minRange to maxRange of a fixed point and uses an ability there,
 * optionally followed by an idle task that holds it still. With no entity to track or lose,
 * Process only pauses the move, and ProcessComplete fires the ability without checking anything.
 */
using UnityEngine;

public class CharacterAITask_UseAbilityOnTargetPosition : EntityAITask_Move
{
    Character character;
    CharacterAbilityHandler ability;
    Vector3 targetPosition;
    float stayStationary;

    public CharacterAITask_UseAbilityOnTargetPosition(EntityAI ai, CharacterAbilityHandler abil, Vector3 targetPos, float minRange, float maxRange, float stationaryTime) : base(ai, minRange, maxRange)
    {
        taskType = CharacterAITask.useAbilityOnTargetPosition;

        character = ai.entity as Character;
        ability = abil;
        targetPosition = targetPos;
        stayStationary = stationaryTime;
        // Formation follows the character during the approach unless the formation is broken.
        character.formation.updating = !character.formation.broken;

        // A deployed amp field refuses the order with a spoken line; there is no incapacitation
        // check.
        if (character.tool != null && character.tool.type == ToolUsage.ampfield && ((AmpField)character.tool).isDeployed)
        {
        	character.SayLine("ampfield_still_deployed");
            flaggedForDeletion = true;
            return;
        }

        SetTargetPosition(targetPos, true);

        if (character.beingHealed) character.healingMedic.ai.CancelActiveAction();
    }

    override public bool active
    {
        get { return character.walking; }
    }
    
    override public bool Process()
    {
        // Zombified, holding position or loss of direction pauses the move; unlike the move tasks,
        // loss of direction does not redirect.
        if (character.GetState(Entity.State.zombified) || character.HoldingPosition() || character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
        {
            return false;
        }

        return base.Process();
    }

    override public void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        // Halting switches formation updates off so they are not left running.
        character.formation.updating = false;
    }

    override protected EntityAITask ProcessComplete()
    {
        ability.Use(character);
        // A nonzero stationary time queues an idle task with arguments 100 and true right after
        // use.
        if (stayStationary != 0) character.ai.AddTask(new EntityAITask_Idle(character.ai, stayStationary), 100, true);
        character.formation.updating = false;
        return null;
    }
}
