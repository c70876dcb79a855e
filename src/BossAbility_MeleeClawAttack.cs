/*
 * Close-range claw attack. Each Use triggers the attack animation. After 0.9 s it shakes the
 * camera and damages every living, grounded, hostile entity in front of the boss within range 1.4.
 * A round has 2 or 3 strikes, 1.5 s apart, and the count is rerolled after each round before the 3
 * s cooldown. CanBeUsed(Boss) also lets this attack act as a fallback when no other random ability
 * is available.
 */
using UnityEngine;
using System;

public class BossAbility_MeleeClawAttack : BossAbilityHandler
{
    public BossAbility_MeleeClawAttack(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.meleeClawAttack;
        hasTarget = true;
        range = 1.4f;
        executionTime = 0f;
        warmupCycle = 0f;
        // Random.Range with int arguments excludes the maximum, so this is 2 or 3.
        charges = UnityEngine.Random.Range(2, 4);
        chargeInterval = 1.5f;
        stationaryTime = 0.5f;
        cooldownTime = 3f;
        isInterrutable = false;
        castBarVisible = false;

        aiTaskID = 705;

        actionDescription = "Attacking";
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !user.IsFriendly(target);
    }

    public override bool CanBeUsed(Boss user)
    {
        // Boss can use melee claw attack only if there is someone in front of him,
        // or as last resort if no other ability can be used.
        return !IsInCooldown() && (IsSomeoneInFront() || AreAllOtherAbilitiesInCooldown());
    }

    /// <summary>
    /// Returns false as soon as another random ability is being used, or is off cooldown, usable
    /// and not blocked by the no-repeat rule.
    /// </summary>
    bool AreAllOtherAbilitiesInCooldown()
    {
        Boss boss = (Boss)parentEntity;

        foreach (BossAbilityHandler other in boss.randomAbilityList)
        {
            if (other == this) continue;

            if ((!other.IsInCooldown() && other.CanBeUsed(boss) && (other != boss.previousAbility || !boss.alwaysNewRandomAbility)) || other.beingUsed) return false;
        }

        return true;
    }

    bool IsSomeoneInFront()
    {
        Vector3 pos = parentEntity.transform.position;

        foreach (Character c in LandingPartyHandler.instance.crew)
        {
            // This check allows hitRadius + 1.25, while the damage itself uses the separate range
            // value.
            if (parentEntity.IsInFront(c) && Vector2.Distance(pos, c.transform.position) < parentEntity.stats.hitRadius + 1.25f) return true;
        }

        return false;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        StopUsing(user);

        user.entityAnimator.ForceIdleState(true);
        user.entityAnimator.TriggerAttack();

        // Entities are checked when the delayed callback fires, not when the strike began.
        Utils.ExecuteAfter(() =>
        {
            LandingPartyCamera.instance.ShakeCamera(0.065f, 0.5f);
            user.currentRoom.ForEachEntity(ProcessClawAndSpikeDamage, false, true);
        }, 0.9f);

        warmupCycleEnds = Time.time + chargeInterval;

        if (++chargesUsed >= charges)
        {
            chargesUsed = 0;
            charges = UnityEngine.Random.Range(2, 4);
            cooldownEnds = Time.time + cooldownTime;
        }
    }

    void ProcessClawAndSpikeDamage(Entity e)
    {
        GameEntity ge = (GameEntity)e;

        if (ge.dead || ge.incapacitated || ge.inAir || ge == parentEntity || parentEntity.IsFriendly(ge)) return;
        if (!parentEntity.IsInFront(ge)) return;

        float dist = Vector2.Distance(ge.transform.position, parentEntity.transform.position);

        if (dist < range)
        {
            // Example: at level 10 this deals 400 physical damage and adds a bleeding effect built
            // from 25 and 10.
            ge.OnDamage(parentEntity, null, 40f * parentEntity.stats.level, DamageType.physical, false, true, null);
            ge.actualStatics.AddNewStatusEffect(new SE_Bleeding(ge, parentEntity, 2.5f * parentEntity.stats.level, 10f), false);
        }
    }

}
