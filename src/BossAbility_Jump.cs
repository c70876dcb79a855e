/*
 * Makes the boss leap toward a target. WarmUp plays the jump animation. Use then queues a
 * high-priority movement task that plays a named curve to the target point, spawns rocket effects
 * and keeps the boss invincible during the flight. A long jump also places a landing marker, which
 * is removed half a second before touchdown as the fall animation starts. OnJumpComplete runs when
 * the task finishes: it deals explosion damage from a lazily created weapon, pushes nearby physics
 * bodies away and ends the invincibility. Subclasses change the jump through the protected fields
 * and GetTargetPosition.
 */
using UnityEngine;
using System;

public class BossAbility_Jump : BossAbilityHandler
{
    protected Weapon weapon;

    protected string movementName;
    protected float movementTime;
    protected bool isShortJump;

    GameObject rocketStartEffect;
    GameObject rocketEffect;
    GameObject jumpMarkerEffect;

    public BossAbility_Jump(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.jump;
        warmupCycle = 0.5f;
        executionTime = 0f;
        cooldownTime = 5f;

        isInterrutable = false;
        castBarVisible = false;
        
        actionDescription = "Jumping";

        movementName = "jump";
        movementTime = 3.7f;
        // Example: at actualASSLevel 3 or lower this is 3.7 + 3 = 6.7, so with the base gate the
        // next ability waits 7.7 s after Use.
        stationaryTime = movementTime + 3f - 3f * (Mathf.Max(0f, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3f) / 5f); // at maximum ASS sitting still in the late game is extra dangerous
    }

    public override void WarmUp(GameEntity user)
    {
        base.WarmUp(user);
        user.entityAnimator.TriggerSpecialAction((int)Colossus.SpecialAction.jumpAfterTarget);
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        // StopUsing runs before take-off, so the next-ability gate counts from here;
        // stationaryTime already includes movementTime to cover the flight.
        StopUsing(user, true);

        // The weapon must exist before landing, because OnJumpComplete reads its damage range.
        if (weapon == null) InstantiateWeapon(user);

        Vector3 targetPos = GetTargetPosition(user);

        EntityAITask task = new GameEntityAITask_PlaybackMovement(user.ai, user.entityAnimator.GetMovementCurve(movementName), movementTime, targetPos);
        // The landing damage, knockback and end of invincibility all happen in this completion
        // handler.
        task.OnComplete += OnJumpComplete;

        user.idleRotationDisabled = true;
        user.TurnTowards(targetPos);
        user.ai.AddTask(task, 10); // priority 10 => overwrite this task

        if (!isShortJump)
        {
            Vector3 markerPos = targetPos;
            // If the map has no room at the target point, the boss's current room is used instead.
            Room room = MonoSingleton<IMap>.instance.GetRoom(targetPos) ?? user.currentRoom;
            float fY1, fY2;             
            room.FloorBoundaries(markerPos.x, markerPos.y, false, out fY1, out fY2);
            // The marker sits halfway between the floor's y bounds at the target x, at z -1.
            markerPos.y = fY1 + 0.5f * (fY2 - fY1);
            markerPos.z = -1f;
            jumpMarkerEffect = (GameObject)GameObject.Instantiate(MonoSingleton<EffectContainer>.instance.colossusLandingMarkerPrefab, markerPos, Quaternion.identity);

            // This runs 0.5 s before landing; with movementTime 3.7 that is 3.2 s after Use.
            Utils.ExecuteAfter(() =>
            {
                // start fall down sequence
                user.entityAnimator.TriggerSpecialAction((int)Colossus.SpecialAction.jumpDown);
                jumpMarkerEffect.GetComponent<Animator>().SetTrigger("death");
                GameObject.Destroy(jumpMarkerEffect, 1.0f);
                jumpMarkerEffect = null;
            }, movementTime - 0.5f);
        }

        user.SetInvincible(true);

        rocketStartEffect = EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.colossusRocketStartPrefab);
        rocketEffect = EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.colossusRocketPrefab);

        // Short jumps tear down the rocket effects sooner: the start effect after 0.25 s instead
        // of 0.5 s, and the trail after 0.5 s instead of 2 s.
        Utils.ExecuteAfter(() =>
        {
            EntityEffect.DestroyEffect(rocketStartEffect, 1.0f);
        }, isShortJump ? 0.25f : 0.5f);

        Utils.ExecuteAfter(() =>
        {
            EntityEffect.DestroyEffect(rocketEffect, 1.0f);
        }, isShortJump ? 0.5f : 2.0f);
    }

    void InstantiateWeapon(GameEntity user)
    {
        var item = InventoryManager.instance.CreateRandomFromModel("Boss Stomp", user.stats.level, new QualityTable(ItemQuality.uncommon));

        if (item != null && item.type == InventoryItem.Type.weapon)
        {
            weapon = user.AddWeapon((InventoryWeaponItem)item);
        }
    }

    protected virtual Vector3 GetTargetPosition(GameEntity user)
    {
        Entity target = user.target;

        if (target == null)
        {
            // What the hell, jump right at this place.
            return user.transform.position;
        }

        float x = target.transform.position.x + (user.IsToTheLeft(target) ? 0.2f : -0.2f); // let it land just a little bit to the right / left

        // The landing y is 75% up the room boundaries minus the target's entityHeight, not the
        // target's own y.
        float y = user.currentRoom.boundaries.y + 0.75f * user.currentRoom.boundaries.height - target.entityHeight;

        return new Vector3(x, y, 0f);
    }

    void OnJumpComplete(EntityAITask jumpTask, EntityAITask nextTask)
    {
        Entity boss = jumpTask.ai.entity;
        Vector3 pos = boss.transform.position;

        // Damage is a random value between the weapon's actual minimum and maximum.
        MonoSingleton<ExplosionHandler>.instance.CreateExplosion(
                boss, pos,
                ExplosionDamageSpot.feet,
                ExplosionType.colossusLanding,
                UnityEngine.Random.Range(weapon.actualStats.actualMinDmg, weapon.actualStats.actualMaxDmg),
                0.75f,
                DamageType.physical,
                4f,
                0.1f,
                false,
                false,
                false
        );

        // Make dudes flush up a bit
        boss.currentRoom.ForEachEntity((Entity e) =>
        {
            Rigidbody rbody = e.rigidbody;

            if (rbody == null || rbody.isKinematic || e == boss) return;

            GameEntity ge = (GameEntity)e;
            Vector3 posEntity = ge.transform.position;
            float distance = Vector2.Distance(pos, posEntity);
            const float radius = 0.6f;

            if (distance < radius)
            {
                // The push falls off linearly within radius 0.6. At distance 0.3, x = 2 * 0.3 /
                // 0.6 = 1, giving a velocity of (±1, 0.6); at the centre x is 2. The sign comes
                // from IsToTheLeft.
                float x = 2f * (radius - distance) / radius;
                Vector3 force = new Vector3(x * (boss.IsToTheLeft(ge) ? -1f : 1f), 0.6f);

                ge.SetVelocity(force);
            }
        }, true, true);        

        ((GameEntity)boss).SetInvincible(false);
    }
}
