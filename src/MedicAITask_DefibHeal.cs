/*
 * Heals wounded crew with the nanobot injection, choosing the lowest-health ally below 0.75 other
 * than the medic itself. CanUseToolOn accepts the medic's current tool target outright. It rejects
 * targets that are walking or have been stationary under 0.5, and targets another healer is
 * already treating. When no ally qualifies, GetTarget falls back to the weakest ally healed
 * elsewhere. While that fallback is active, CanUseToolOn skips the other-healer check.
 */
using System.Collections.Generic;

public class MedicAITask_DefibHeal : GameEntityAITask_UseToolOnTarget<NanobotInjection>
{
    private bool potentialTargetIsBeingHealedBySomeoneElse;
    private bool targetIsSecondary;

    public MedicAITask_DefibHeal(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.defibHeal;
        targetShouldRemainStationary = true;
        discardTargetIfInaccessible = true;
    }

    public override string GetDescription()
    {
        return "Healing" + ((targetEntity != null) ? " " + targetEntity.stats.entityName : string.Empty);
    }

    protected override bool CanUseToolOn(GameEntity target)
    {
        // The flag is reset on each call, so GetTarget reads only this call's result. It is set
        // only if the other-healer check is reached.
        potentialTargetIsBeingHealedBySomeoneElse = false;
        if (!tool.CanBeUsedOn(entity, target))
        {
            return false;
        }
        // The current tool target is kept even if it has started walking or is healed by another.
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
        // Vanguard targets are checked against direct healing, all others against healing over
        // time.
        bool isVanguardClass = target.stats.characterClass == CharacterClass.vanguard;
        potentialTargetIsBeingHealedBySomeoneElse = MonoSingleton<LandingPartyHandler>.instance.IsEntityBeingHealed(target, entity, isVanguardClass ? HealingTool.HealType.direct : HealingTool.HealType.overTime);
        return !potentialTargetIsBeingHealedBySomeoneElse;
    }

    protected override GameEntity GetTarget()
    {
        Character result = null;
        GameEntity secondaryTarget = null;
        float healThreshold = 0.75f;
        float runningCheck = healThreshold;
        targetIsSecondary = false;

        List<Character> crew = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll(x => x.actualStatics.relativeHealth < healThreshold);
        // Sorting by ascending health means the first secondary target stored is the weakest ally
        // already healed elsewhere.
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
            // The medic never picks itself here.
            if (character == entity)
            {
                continue;
            }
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
                continue;
            }
            // Allies at 0.3 (healed elsewhere) and 0.6 (free) give a result of 0.6. The 0.3 ally
            // is returned only when no free ally qualifies.
            float health = character.actualStatics.relativeHealth;
            if (health < runningCheck)
            {
                result = character;
                runningCheck = health;
            }
        }
        if (result != null)
        {
            return result;
        }
        // targetIsSecondary stays true until the next GetTarget call, so CanUseToolOn accepts the
        // fallback without the other-healer check.
        targetIsSecondary = true;
        return secondaryTarget;
    }

    protected override void OnStartUsingTool()
    {
        // The line is spoken only for a conscious target other than the medic.
        if (targetEntity != entity && !targetEntity.incapacitated)
        {
            entity.SayLine("healing_ally");
        }
    }
}
