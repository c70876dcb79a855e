/*
 * Lobs mortar shells. Each Use fires two projectiles, one from each of the boss's second and third
 * fire spawn points. Each shell picks its own landing spot near a random living threat-table
 * entity in the boss's room. With two charges, a round is four shells before the 7 s cooldown. The
 * weapon is created on the first Use, and the enraged stage shortens the execution time.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossAbility_Mortar : BossAbilityHandler
{
    Weapon weapon;
    float actualExecutionTime;

    public BossAbility_Mortar(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.mortar;
        hasTarget = false;
        charges = 2;
        warmupCycle = 0.5f;
        chargeInterval = 0.2f;
        actualExecutionTime = 3f;
        executionTime = actualExecutionTime;
        cooldownTime = 7f;
        // Example: at actualASSLevel 3 or lower this is 6; at level 8 it is 6 - 3 = 3.
        stationaryTime = 6f - 3f * (Mathf.Max(0f, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3f) / 5f); // at maximum ASS sitting still in the late game is extra dangerous
        isInterrutable = false;

        actionDescription = "Firing mortar";
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);
        caster.idleRotationDisabled = true;
    }

    public override void WarmUp(GameEntity user)
    {
        base.WarmUp(user);
        user.entityAnimator.TriggerSpecialAttack();
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        if (weapon == null) InstantiateWeapon(user);

        StopUsing(user);

        Boss boss = (Boss)user;

        FireProjectile(user, boss.fireSpawnPoints[1].transform.position);
        FireProjectile(user, boss.fireSpawnPoints[2].transform.position);

        // The second charge follows 0.2 s later.
        warmupCycleEnds = Time.time + chargeInterval;

        if (++chargesUsed >= charges)
        {
            chargesUsed = 0;
            cooldownEnds = Time.time + cooldownTime;
        }
    }

    void InstantiateWeapon(GameEntity user)
    {
        var item = InventoryManager.instance.CreateRandomFromModel("Boss Mortar", user.stats.level, new QualityTable(ItemQuality.uncommon));

        if (item != null && item.type == InventoryItem.Type.weapon)
        {
            weapon = user.AddWeapon((InventoryWeaponItem)item);
        }
    }

    void FireProjectile(GameEntity user, Vector3 launchPos)
    {
        Boss boss = (Boss)user;
        Vector3 targetPos = GetTargetPosition(boss);

        Projectile p = Projectile.SpawnWeaponProjectile(boss, weapon, launchPos);
        if (p != null)
        {
            p.FireProjectile(boss, targetPos, weapon, 0f);
        }
    }

    /// <summary>
    /// Height is drawn from 0.1 to the floor height minus 0.13. With no eligible target, x is
    /// anywhere across the room; otherwise it is the target's x, shifted by up to 0.4 and clamped
    /// to the room's width.
    /// </summary>
    Vector3 GetTargetPosition(GameEntity user)
    {
        Room room = user.currentRoom;
        float y = Random.Range(0.1f, room.floorBoundaries.height - 0.13f);

        List<Entity> targets = user.threat.GetEntities((Entity e) =>
        {
            return !e.dead && e.currentRoom == room;
        });

        if (targets.Count == 0)
        {
            return new Vector3(Random.Range(room.boundaries.x, room.boundaries.x + room.boundaries.width), y, user.transform.position.z);
        }

        Entity target = targets[Random.Range(0, targets.Count)];
        Vector3 pos = target.transform.position;

        float offset = Random.Range(-0.4f, 0.4f);
        pos.x += offset;
        pos.x = Mathf.Clamp(pos.x, room.boundaries.x, room.boundaries.x + room.boundaries.width);
        pos.y = y;

        return pos;
    }

    public override void OnBossStageChange(Boss boss, BossStage stage)
    {
        // Only a stage named enraged changes the timing, from 3 s to 2 s; any other stage leaves
        // executionTime as it is.
        if (stage.name == "enraged") executionTime = 2f;
    }

}
