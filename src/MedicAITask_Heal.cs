/*
 * Heals with the nanobot injection. Crew below a health threshold, 0.9 in combat or 0.99
 * otherwise, are searched first, then out of combat the NPCs in the medic's room. Candidates that
 * are walking, have been stationary under 0.5 or are already healed by another are rejected,
 * unless they are the medic's current tool target. The lowest-health acceptable candidate wins. If
 * none is found, the weakest crew member healed elsewhere is returned as a secondary target.
 */
using System.Collections.Generic;

public class MedicAITask_Heal : GameEntityAITask_UseToolOnTarget<NanobotInjection>
{
    private bool potentialTargetIsBeingHealedBySomeoneElse;
    private bool targetIsSecondary;

    /// <summary>
    /// Health must be strictly below the threshold in force for a crew member to be considered.
    /// </summary>
    protected float minHealth = 0.99f;
    protected float minHealthCombat = 0.9f;

    public MedicAITask_Heal(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.heal;
        targetShouldRemainStationary = true;
        discardTargetIfInaccessible = true;
    }

    public override string GetDescription()
    {
        return "Healing" + ((targetEntity != null) ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override bool CanUseToolOn(GameEntity target)
    {
        // The flag is reset on every call, so it reflects only the latest candidate checked.
        potentialTargetIsBeingHealedBySomeoneElse = false;
        if (!tool.CanBeUsedOn(entity, target))
        {
            return false;
        }
        if (target == entity.toolTarget)
        {
            return true;
        }
        if (target.walking || target.hasBeenStationary < 0.5f)
        {
            return false;
        }
        // The secondary fallback chosen by the last GetTarget call skips the other-healer check.
        if (targetIsSecondary)
        {
            return true;
        }
        // Vanguard targets are checked against direct healing, everyone else against healing over
        // time.
        bool isVanguardClass = target.stats.characterClass == CharacterClass.vanguard;
        potentialTargetIsBeingHealedBySomeoneElse = MonoSingleton<LandingPartyHandler>.instance.IsEntityBeingHealed(target, entity, isVanguardClass ? HealingTool.HealType.direct : HealingTool.HealType.overTime);
        return !potentialTargetIsBeingHealedBySomeoneElse;
    }

    protected override GameEntity GetTarget()
    {
        GameEntity result = null;
        GameEntity secondaryTarget = null;
        float healThreshold = entity.inCombat ? minHealthCombat : minHealth;
        float runningCheck = healThreshold;
        targetIsSecondary = false;

        List<Character> crew = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll(x => x.actualStatics.relativeHealth < healThreshold);
        // In ascending health order, the first secondary target stored is the weakest crew member
        // healed elsewhere.
        crew.Sort(delegate (Character c1, Character c2)
        {
            float h1 = c1.actualStatics.relativeHealth;
            float h2 = c2.actualStatics.relativeHealth;
            if (h1 > h2) return 1;
            if (h1 < h2) return -1;
            return 0;
        });
        // Nothing here excludes the medic itself from the crew candidates.
        foreach (Character character in crew)
        {
            if (!IsWithinAcceptableRange(character))
            {
                continue;
            }
            if (!CanUseToolOn(character))
            {
                if (potentialTargetIsBeingHealedBySomeoneElse && secondaryTarget == null && character.actualStatics.relativeHealth < healThreshold)
                {
                    secondaryTarget = character;
                }
            }
            else
            {
                float health = character.actualStatics.relativeHealth;
                if (health < runningCheck)
                {
                    result = character;
                    runningCheck = health;
                }
            }
        }

        if (!entity.inCombat)
        {
            // Nano Heal non-crew NPC's that need it
            foreach (GameEntity character in entity.currentRoom.entities)
            {
                if (!character.isNPC)
                {
                    continue;
                }
                if (!CanUseToolOn(character))
                {
                    continue;
                }
                if (!IsWithinAcceptableRange(character))
                {
                    continue;
                }

                float health = character.actualStatics.relativeHealth;
                if (health < runningCheck)
                {
                    result = character;
                    runningCheck = health;
                }
            }
        }

        if (result != null)
        {
            return result;
        }
        // targetIsSecondary stays set until the next GetTarget call, letting CanUseToolOn accept
        // the fallback.
        targetIsSecondary = true;
        return secondaryTarget;
    }

    protected override void OnStartUsingTool()
    {
        // Spoken only when the target is someone other than the medic and is not incapacitated.
        if (targetEntity != entity && !targetEntity.incapacitated)
        {
            entity.SayLine("healing_ally");
        }
    }
}
