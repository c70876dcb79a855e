/*
 * Lobs a mine projectile to a random point just beside the user, on the target's side. When it
 * lands on the floor it becomes a mine trap. Placed mines are tracked in a list: each one is added
 * when created and removed through its OnDestroySelf event. CanBeUsedOn refuses while five are
 * out, and only the non-client side throws and tracks mines.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyAbility_ThrowMine : EnemyAbilityHandler 
{
    const int MaxMines = 5;

    // Stored references to the deployed mines
    List<TrapMine> deployedMines;

    public EnemyAbility_ThrowMine(GameEntity parent) : base(parent)
	{
        range = 1.5f;
        hasTarget = true;
        cooldownTime = 8f;
        executionTime = 0.4f;
        stationaryTime = 1f;
        castBarVisible = false;
        isInterrutable = false;
        usageType = ToolUsage.enemy_throw_mine;

        aiTaskIDs = new int[] { 399 };

        deployedMines = new List<TrapMine>();
	}

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        // The cap is checked before any targeting test, so a full list blocks the ability against
        // every target.
        if (deployedMines.Count >= MaxMines) return false;

        if (!user.threat.IsStillAggroing(target) && !user.IsWithinAggroRange(target)) return false;
        return !target.dead && !target.disabled && target.targetable && !user.IsFriendly(target);
    }

    public override void StartUsing(GameEntity user) {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(2);
        }
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);
        StopUsing(user, true);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) return;

		Vector3 firePosition = user.weaponGripPoint.transform.position;
        firePosition.z += -1f;  // Offset so that it comes out in front of the player

        Vector3 landingPosition = user.transform.position;
        // Lands 0.8 to 1.2 units toward the target's side and within 0.1 on y, e.g. a user at x 5
        // with the target to the left lands between 3.8 and 4.2.
        landingPosition.x += (user.IsToTheLeft(target) ? -1f : 1f) * UnityEngine.Random.Range(0.8f, 1.2f);
        landingPosition.y += UnityEngine.Random.Range(-0.1f, 0.1f);
        user.TurnTowards(landingPosition);

        // Fire a projectile at the target that will create a mine once it lands
        Projectile minePrefab = Projectile.Spawn(user, ProjectileModel.mine, firePosition);
        minePrefab.OnExplode += OnProjectileLand;
        minePrefab.FireProjectile(user, landingPosition, null, 0f);
    }

    void OnProjectileLand(Projectile projectile) {
        Vector3 origin = projectile.transform.position;
        origin.y -= 0.025f;

        Room room = MonoSingleton<IMap>.instance.GetRoom(origin);

        if (room != null) {
            room.FloorBoundaries(origin.x, origin.y, false, out float minY, out float maxY);
            // Landings 0.05 or more above the floor's upper bound create no mine.
            if (origin.y < maxY + 0.05f) {
                origin.y = Mathf.Clamp(origin.y, minY + 0.025f, maxY - 0.1f);
                // Depth comes from the height above the floor's lower bound, so the mine sorts
                // with the floor at its spot.
                origin.z = room.CalculateZFromFloorOffset(origin.x, origin.y - minY);
                TrapMine mine = Trap.Create("trap_mine", parentEntity.stats.level, ItemQuality.common, origin, parentEntity) as TrapMine;
                if (mine != null) {
                    // A mine leaves the list only through this event, which frees a slot under the
                    // five-mine cap.
                    mine.OnDestroySelf += OnTrapDestroyed;
                    deployedMines.Add(mine);
                }
            }
        }
    }

    void OnTrapDestroyed(Trap trap) {
        if (trap is TrapMine mine) {
            // The Contains check makes a second destroy event for the same mine harmless.
            if (deployedMines.Contains(mine)) deployedMines.Remove(mine);
        }
    }
}
