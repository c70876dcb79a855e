/*
 * Repairs tissue on the weakest crew member below 0.8 health in combat or 0.99 otherwise, and out
 * of combat also considers NPCs in the medic's room. Candidates are filtered by CanUseToolOn: the
 * current tool target always passes, while targets that are walking, stationary under 0.5 or
 * healed by someone else fail. If nothing passes, the weakest crew member healed elsewhere is
 * returned, and targetIsSecondary lets CanUseToolOn accept it without the other-healer check.
 */
using System.Collections.Generic;

public class MedicAITask_TissueRepair : GameEntityAITask_UseToolOnTarget<TissueRepair>
{
    private bool potentialTargetIsBeingHealedBySomeoneElse;
    private bool targetIsSecondary;

    public MedicAITask_TissueRepair(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.tissueRepair;
        targetShouldRemainStationary = true;
        discardTargetIfInaccessible = true;
    }

    public override string GetDescription()
    {
        return "Healing" + ((targetEntity != null) ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override bool CanUseToolOn(GameEntity target)
    {
        // The flag is reset first so GetTarget never reads a value left from an earlier candidate.
        potentialTargetIsBeingHealedBySomeoneElse = false;
        if (!tool.CanBeUsedOn(entity, target))
        {
            return false;
        }
        // The current tool target passes even while walking, so an ongoing repair is not dropped.
        if (target == entity.toolTarget)
        {
            return true;
        }
        if (target.walking || target.hasBeenStationary < 0.5f)
        {
            return false;
        }
        if (targetIsSecondary)
        {
            return true;
        }
        // Vanguard targets are checked against direct healing, others against healing over time.
        bool isVanguardClass = target.stats.characterClass == CharacterClass.vanguard;
        potentialTargetIsBeingHealedBySomeoneElse = MonoSingleton<LandingPartyHandler>.instance.IsEntityBeingHealed(target, entity, isVanguardClass ? HealingTool.HealType.direct : HealingTool.HealType.overTime);
        return !potentialTargetIsBeingHealedBySomeoneElse;
    }

    protected override GameEntity GetTarget()
    {
        GameEntity result = null;
        GameEntity secondaryTarget = null;
        float healThreshold = entity.inCombat ? 0.8f : 0.99f;
        float runningCheck = healThreshold;
        targetIsSecondary = false;

        List<Character> crew = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll(x => x.actualStatics.relativeHealth < healThreshold);
        // Ascending health order makes the first secondary target found the weakest one.
        crew.Sort(delegate (Character c1, Character c2)
        {
            float h1 = c1.actualStatics.relativeHealth;
            float h2 = c2.actualStatics.relativeHealth;
            if (h1 > h2) return 1;
            if (h1 < h2) return -1;
            return 0;
        });
        foreach (Character character in crew)
        {
            if (!IsWithinAcceptableRange(character))
            {
                continue;
            }
            if (!CanUseToolOn(character))
            {
                // Only a crew member rejected because another is healing it becomes the secondary
                // target.
                if (potentialTargetIsBeingHealedBySomeoneElse && secondaryTarget == null && character.actualStatics.relativeHealth < healThreshold)
                {
                    secondaryTarget = character;
                }
                continue;
            }
            // runningCheck starts at the threshold, so with crew at 0.7 and 0.5 outside combat the
            // 0.5 member wins.
            if (character.actualStatics.relativeHealth < runningCheck)
            {
                result = character;
                runningCheck = character.actualStatics.relativeHealth;
            }
        }

        if (!entity.inCombat)
        {
            // Repair non-crew NPC's that need it
            foreach (GameEntity character in entity.currentRoom.entities)
            {
                // An NPC must beat the best crew health found so far. Out of combat with no crew
                // pick, that bar is 0.99.
                if (character.isNPC && CanUseToolOn(character) && character.actualStatics.relativeHealth < runningCheck && IsWithinAcceptableRange(character))
                {
                    result = character;
                    runningCheck = character.actualStatics.relativeHealth;
                }
            }
        }

        if (result != null)
        {
            return result;
        }
        // The fallback flag stays set until GetTarget runs again.
        targetIsSecondary = true;
        return secondaryTarget;
    }

    protected override void OnStartUsingTool()
    {
        if (targetEntity != entity && !targetEntity.incapacitated)
        {
            entity.SayLine("healing_ally");
        }
    }
}
