/*
 * A boss ability that, on the server side, strips heat and cold debuffs from every living crew
 * member and reassigns them from a random pool. The pool is built from the alive member count,
 * half heat and half cold, so the two debuffs stay balanced across the party. Both debuffs carry
 * damage of 8.5 times the boss level, so 85 at level 10.
 */
using System.Collections.Generic;
using Extensions;

// Puts random fear(cold) or tremors(heat) on all crew mebmers. Both status effects
// States alternate per crew members.
public class BossAbility_RandomizeEntropyDebuffs : BossAbilityHandler
{
    public BossAbility_RandomizeEntropyDebuffs(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.randomizeEntropyDebuffs;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 20.0f;
        executionTime = 1.85f;
        stationaryTime = 3.0f;
        actionDescription = "Randomizing debuffs";
        aiTaskID = 700;
    }

    public override bool CanBeUsed(Boss user)
    { 
        return !IsInCooldown();
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(2);
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

        var damage = 8.5f * user.stats.level;

        var numberOfCrew = MonoSingleton<LandingPartyHandler>.instance.aliveMembersCount;
        List<StatusEffectType> effects = new List<StatusEffectType>();
        // Integer halves: 5 alive members give 2 heatVibrations and 2 subzeroChill, and the fifth
        // entry is added below.
        for (int i = 0; i < numberOfCrew / 2; i++)
        {
            effects.Add(StatusEffectType.heatVibrations);
        }
        for (int i = 0; i < numberOfCrew / 2; i++)
        {
            effects.Add(StatusEffectType.subzeroChill);
        }
        if (numberOfCrew % 2 == 1)
        {
            // The extra effect is a random pick between heat and cold.
            effects.Add((Utils.FlipCoin(0.5f)) ? StatusEffectType.heatVibrations : StatusEffectType.subzeroChill);
        }

        foreach (Character crew in MonoSingleton<LandingPartyHandler>.instance.crew) 
        {
            if (crew.dead) { continue; }

            // Both types are removed before the new pick, so each living crew member ends this use
            // with at most one of them.
            crew.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.heatVibrations);
            crew.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.subzeroChill);

            // Once the pool is empty, any remaining crew members are left with neither debuff.
            if (effects.Count == 0)
            {
                continue;
            }

            var effect = effects.GetRandom(true);
            switch (effect)
            {
                case StatusEffectType.heatVibrations:
                    crew.actualStatics.AddNewStatusEffect(new SE_HeatVibrations(crew, user, damage), false);
                    break;
                case StatusEffectType.subzeroChill:
                    crew.actualStatics.AddNewStatusEffect(new SE_SubzeroChill(crew, user, damage), false);
                    break;
            }
            
        }
    }
}
