/*
 * Spits sludge balloons from up to three named pipe points on the user and turns each landing spot
 * into a short-lived glue puddle. StartUsing plays special action 1. Use skips clients and starts
 * the FireShitFromPipes coroutine. Each projectile's explode event then calls OnProjectileLand,
 * which places the trap. A target qualifies if it is still being aggroed or is within aggro range,
 * and it must also be alive, enabled, targetable and not friendly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyAbility_GreenShit : EnemyAbilityHandler
{
    public EnemyAbility_GreenShit(GameEntity parent) : base(parent)
	{
        range = 0.75f;
        hasTarget = true;
        cooldownTime = 8f;
        executionTime = 0.2f;
        stationaryTime = 1f;
        castBarVisible = false;
        isInterrutable = false;
        usageType = ToolUsage.enemy_green_shit;

        aiTaskIDs = new int[] { EnemyAITask.spitGreenShit };
	}

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        // Either aggro test keeps the target valid, so a target already being aggroed stays usable
        // even outside aggro range.
        if (!user.threat.IsStillAggroing(target) && !user.IsWithinAggroRange(target)) return false;
        return !target.dead && !target.disabled && target.targetable && !user.IsFriendly(target);
    }

    public override void StartUsing(GameEntity user) {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(1);
        }
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);
        StopUsing(user, true);
        // Clients return after the shared base and stop handling, so projectiles are only spawned
        // on the non-client side.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) return;

        user.StartCoroutine(FireShitFromPipes(user));
    }

    IEnumerator FireShitFromPipes(GameEntity entity) {
        var spewSpots = new List<GameObject>();
        spewSpots.Add(Extensions.Extensions.FindChildInChildren(entity.gameObject, "SpewShitLeft"));
        spewSpots.Add(Extensions.Extensions.FindChildInChildren(entity.gameObject, "SpewShitCenter"));
        spewSpots.Add(Extensions.Extensions.FindChildInChildren(entity.gameObject, "SpewShitRight"));

        float baseDamage = 60f * entity.stats.level;

        foreach (GameObject spewSpot in spewSpots) {
            if (spewSpot == null) continue;

            Vector3 firePosition = spewSpot.transform.position;
            // Shifts the spawn point one unit on z so the balloon appears in front of the entity.
            firePosition.z += -1f;

            Vector3 target = entity.transform.position;
            // Count is 3 even when a pipe is missing, because null entries stay in the list, so
            // every balloon aims 2.34 units ahead in the facing direction, e.g. x 10 facing left
            // aims at x 7.66.
            target.x += (entity.IsFacingLeft() ? -1f : 1f) * (spewSpots.Count * 0.78f);

            Projectile shitBalloonInstance = Projectile.Spawn(entity, ProjectileModel.adonisShit, firePosition);
            shitBalloonInstance.startSpeed = 4f;
            shitBalloonInstance.finalSpeed = 6f;
            shitBalloonInstance.OnExplode += OnProjectileLand;

            shitBalloonInstance.FireProjectile(entity, target, null, 0);
            // Shots leave 0.18 s apart, so the last of three fires about 0.36 s after the first.
            yield return new WaitForSeconds(0.18f);
        }

        yield break;
    }

    void OnProjectileLand(Projectile projectile) {
        Vector3 origin = projectile.transform.position;
        origin.y -= 0.05f;

        Room room = MonoSingleton<IMap>.instance.GetRoom(origin);
        if (room != null) {
            room.FloorBoundaries(origin.x, origin.y, false, out float minY, out float maxY);
            // Landings 0.2 or more above the floor's upper bound make no puddle; otherwise y is
            // clamped into the floor band, e.g. minY 1 and maxY 2 turn y 2.15 into 1.9.
            if (origin.y < maxY + 0.2f) {
                origin.y = Mathf.Clamp(origin.y, minY + 0.025f, maxY - 0.1f);
                // Puts the puddle on the room's decal layer instead of the projectile's depth.
                origin.z = room.decalZ;

                // Level and owner come from the ability's parent entity, not from the projectile.
                TrapToxicGlue toxicWaste = Trap.Create("trap_toxicglue", parentEntity.stats.level, ItemQuality.common, origin, parentEntity) as TrapToxicGlue;
                toxicWaste.puddleScale = 0.75f;
                toxicWaste.destroyAfter = 5f;
            }
        }
    }
}
