/*
 * The enemy spits a goo projectile a short way ahead of itself, and a temporary goo trap appears
 * where the projectile lands. StartUsing plays the animation. On non-client instances only, Use
 * spawns the projectile, chooses a landing point, subscribes OnProjectileLand to the projectile's
 * explosion and fires it. OnProjectileLand finds the room at the landing spot and creates a trap
 * owned by this enemy that lasts 7.5 seconds.
 */
using UnityEngine;

public class EnemyAbility_FlyMindSpit : EnemyAbilityHandler
{
    public EnemyAbility_FlyMindSpit(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.cooldownTime = 6.0f;
        this.executionTime = 0.5f;
        this.stationaryTime = 0.5f;
        this.isStaticTool = true;
        this.castBarVisible = false;
        this.usageType = ToolUsage.enemy_fly_mind_spit;
        aiTaskIDs = new int[] { EnemyAITask.flyMindSpit };
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack1);
        }
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        StopUsing(caster, true);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            Room room = caster.currentRoom;
            if (room != null)
            {
                Projectile projectile = Projectile.Spawn(caster, ProjectileModel.flyMindGoo, caster.transform.position);
                if (projectile != null)
                {
                    Vector3 targetPosition = caster.transform.position;
                    float roomMinY, roomMaxY;
                    // FloorBoundaries gives the walkable floor band at this x, and that band is
                    // the range for the random depth chosen below.
                    room.FloorBoundaries(targetPosition.x, targetPosition.y, false, out roomMinY, out roomMaxY);
                    // Example: a caster at x=5 facing right, with a roll of 0.4, aims at x=5.4,
                    // clamped between the room's left edge and that edge plus the room's width.
                    targetPosition.x = Mathf.Clamp(targetPosition.x + (caster.IsFacingLeft() ? -1 : 1) * Random.Range(0.2f, 0.6f), room.boundaries.x, room.boundaries.x + room.boundaries.width);
                    targetPosition.y = Random.Range(roomMinY, roomMaxY);

                    projectile.OnExplode += OnProjectileLand;
                    projectile.FireProjectile(caster, targetPosition, null);
                }
            }
        }
    }

    private void OnProjectileLand(Projectile projectile)
    {
        Vector3 trapPosition = projectile.transform.position;
        // The point is lowered by 0.05 before the room lookup. It is then clamped into the floor
        // band, 0.025 above the bottom and 0.1 below the top.
        trapPosition.y -= 0.05f;
        Room room = MonoSingleton<IMap>.instance.GetRoom(trapPosition);
        if (room != null)
        {
            float roomMinY, roomMaxY;
            room.FloorBoundaries(trapPosition.x, trapPosition.y, false, out roomMinY, out roomMaxY);
            trapPosition.y = Mathf.Clamp(trapPosition.y, roomMinY + 0.025f, roomMaxY - 0.1f);
            // decalZ puts the trap on the room's decal depth rather than at the projectile's
            // depth.
            trapPosition.z = room.decalZ;

            // The trap's level follows the spitting enemy's level.
            TrapFlyMindGoo trap = Trap.Create("trap_flymindgoo", parentEntity.stats.level, ItemQuality.common, trapPosition, parentEntity) as TrapFlyMindGoo;
            trap.destroyAfter = 7.5f;
        }
    }
}
