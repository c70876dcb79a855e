/*
 * Fires volleys of four cannon shots from the boss's first fire spawn point at crew standing 0.5
 * to 2.5 units away. StartUsing fixes all four target positions at once, choosing whichever side,
 * front or behind, holds more live crew, and ordering them nearest first. Each Use then fires at
 * the next stored position. The weapon is created on the first shot. After the fourth shot the
 * counter resets and the cooldown starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BossAbility_Cannon : BossAbilityHandler
{
    const float MinDistance = 0.5f;
    const float MaxDistance = 2.5f;
    Weapon weapon;
    List<Vector3> targets;

    public BossAbility_Cannon(GameEntity parent) : base (parent)
    {
        bossAbility = BossAbility.cannon;
        aiTaskID = 731;
        hasTarget = false;
        charges = 4;
        warmupCycle = 3.03f;
        executionTime = 0f;
        chargeInterval = 0.16f;
        cooldownTime = 5f;
        // Example: at actualASSLevel 3 or lower this is 5; at level 8 it is 5 - 3 * 5 / 5 = 2.
        stationaryTime = cooldownTime - 3f * (Mathf.Max(0f, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3f) / 5f);
        isInterrutable = false;
        castBarVisible = false;

        actionDescription = "Firing cannon";
    }

    /// <summary>
    /// This overload, used by the sequence, checks range only and does not look at the cooldown
    /// itself.
    /// </summary>
    public override bool CanBeUsed()
    {
        return IsSomeoneInCannonRange();
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        // The targets must be computed first because the turn below reads targets[0].
        CalculateTargetPositions();

        caster.idleRotationDisabled = true;
        caster.TurnTowards(targets[0]);
    }

    public override void WarmUp(GameEntity user)
    {
        base.WarmUp(user);

        user.entityAnimator.ForceIdleState(true);
        user.entityAnimator.TriggerAttack();
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        if (weapon == null) InstantiateWeapon(user);

        // StopUsing runs on every shot, so the CanProceedToNextAbility gate restarts from each
        // shot's time.
        StopUsing(user);

        // chargesUsed, from 0 to 3, selects which precomputed target this shot uses.
        FireCannon(user, chargesUsed);

        // The next shot follows 0.16 s later.
        warmupCycleEnds = Time.time + chargeInterval;

        if (++chargesUsed >= charges)
        {
            chargesUsed = 0;
            cooldownEnds = Time.time + cooldownTime;
        }
    }

    void InstantiateWeapon(GameEntity user)
    {
        var item = InventoryManager.instance.CreateRandomFromModel("Boss Cannon", user.stats.level, new QualityTable(ItemQuality.uncommon));

        if (item != null && item.type == InventoryItem.Type.weapon)
        {
            weapon = user.AddWeapon((InventoryWeaponItem)item);
        }
    }

    void FireCannon(GameEntity user, int shot)
    {
        Boss boss = (Boss)user;
        Vector3 targetPos = targets[shot];

        Projectile p = Projectile.SpawnWeaponProjectile(boss, weapon, boss.fireSpawnPoints[0].transform.position);
        if (p != null)
        {
            p.FireProjectile(boss, targetPos, weapon, 0f);
        }
    }

    bool IsSomeoneInCannonRange()
    {
        Vector3 pos = parentEntity.transform.position;

        foreach (Character c in LandingPartyHandler.instance.crew)
        {
            if (c.dead || c.incapacitated) continue;

            float d = Vector2.Distance(pos, c.transform.position);

            // Distance is measured in the x-y plane, and both bounds are inclusive.
            if (d >= MinDistance && d <= MaxDistance) return true;
        }

        return false;
    }

    void GetCharactersInCannonRange(List<Character> dudesInFront, List<Character> dudesBehind)
    {
        Vector3 pos = parentEntity.transform.position;

        foreach (Character c in LandingPartyHandler.instance.crew)
        {
            if (c.dead || c.incapacitated) continue;

            float d = Vector2.Distance(pos, c.transform.position);

            if (d >= MinDistance && d <= MaxDistance)
            {
                if (parentEntity.IsInFront(c))
                {
                    dudesInFront.Add(c);
                }
                else
                {
                    dudesBehind.Add(c);
                }
            }
        }
    }

    void CalculateTargetPositions()
    {
        List<Character> dudesInFront = new List<Character>();
        List<Character> dudesBehind = new List<Character>();

        Vector3 sourcePos = parentEntity.transform.position;

        GetCharactersInCannonRange(dudesInFront, dudesBehind);

        // On a tie, the front group is chosen.
        List<Character> charactersinRange = (dudesBehind.Count > dudesInFront.Count) ? dudesBehind : dudesInFront;
        targets = new List<Vector3>();

        // With nobody in range, the shots step away along the facing direction with cumulative
        // offsets. Facing right gives x + 1.5, + 3.25, + 5.25 and + 7.5, each at a random height
        // inside the floor band.
        if (charactersinRange.Count == 0)
        {
            float[] offsets = { 1.5f, 1.75f, 2f, 2.25f };

            bool isFacingLeft = parentEntity.IsFacingLeft();
            Vector3 pos = parentEntity.transform.position;
            Room room = parentEntity.currentRoom;

            for (int i = 0; i < charges; i++)
            {
                pos.x += isFacingLeft ? -offsets[i] : offsets[i];
                pos.y = UnityEngine.Random.Range(0.1f, room.floorBoundaries.height - 0.13f);

                targets.Add(pos);
            }

            return;
        }

        // Sorting uses horizontal distance only, nearest first.
        charactersinRange.Sort((Character e1, Character e2) =>
        {
            Vector3 p1 = e1.transform.position;
            float d1 = Mathf.Abs(p1.x - sourcePos.x);

            return d1.CompareTo(Mathf.Abs(e2.transform.position.x - sourcePos.x));
        });

        // If fewer characters than charges are in range, the remaining shots repeat the farthest
        // one. For example, two characters A and B give targets A, B, B, B.
        for (int i = 0; i < charges; ++i)
        {
            if (i >= charactersinRange.Count)
            {
                targets.Add(charactersinRange[charactersinRange.Count - 1].transform.position);
            }
            else
            {
                targets.Add(charactersinRange[i].transform.position);
            }
        }
    }
}
