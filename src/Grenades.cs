/*
 * Throws damaging grenades at hostile targets or at breakable locked doors. Damage comes from
 * level and quality and rises by 30% with the marine_XIV tech, which also makes explosions apply
 * intense tinnitus to nearby hostiles on non-client peers. Opening a door takes steps.
 * ActivateForUseOnSpecialTarget validates the hovered door and stores it through
 * ActivateGrenadeDoorOpen. On non-clients that queues an AI task, while clients forward the
 * request and clear the field. UseOnSpecialTarget then throws a grenadeNoExplosion projectile at
 * the stored door, and its explosion handler blows the door up, syncs it when hosting and clears
 * targetDoor.
 */
using UnityEngine;

public class Grenades : ToolUsageHandler
{
    private float damage;

    private Door targetDoor;

    private bool intenseTinnitus;

    public override bool specialTargetSet => targetDoor != null;

    public Grenades(InventoryToolItem tool, GameEntity parent)
        : base(parent)
    {
        hasTarget = true;
        hasSpecialTarget = true;
        cooldownTime = 10f;
        executionTime = 0.5f;
        range = 2f;
        stationaryTime = 1.5f;
        parentTool = tool;
        GetGrenadeStats();
        skillBarIconSprite = "Grenades";
        usageType = ToolUsage.grenades;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A valid target is alive and either unfriendly or a critter, within aggro range and in
        // clear line of sight.
        if (!target.dead && (!user.IsFriendly(target) || target.isCritter))
        {
            if (user.IsWithinAggroRange(target))
            {
                return user.HasClearLineOfSightTo(target);
            }
            return false;
        }
        return false;
    }

    private void GetGrenadeStats()
    {
        if (!(parentTool == null))
        {
            int itemLevel = parentTool.itemLevel;
            int qualityIndex = (int)parentTool.quality;
            // At level 9 with quality index 1, log10(10) = 1 and 9 + 9*2 = 27, so damage = 15*(1 +
            // 27) = 420.
            damage = 15f * (1f + Mathf.Log10(itemLevel + 1) * (float)(itemLevel + itemLevel * (qualityIndex + 1)));
            // Techs come from the parent entity when one is set, and from TechTree.local
            // otherwise.
            TechTree techs = ((!(parentEntity != null)) ? TechTree.local : parentEntity.techs);
            if (techs != null && techs.marine_XIV != null && techs.marine_XIV.achieved)
            {
                damage *= 1.3f;
                intenseTinnitus = true;
            }
            else
            {
                intenseTinnitus = false;
            }
        }
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("DAMAGE:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        return damage.ToString("N0");
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        StopUsing(caster);
        // The grenade starts at the caster's position raised by its entity height.
        Projectile projectile = Projectile.Spawn(caster, ProjectileModel.grenade, caster.transform.position + new Vector3(0f, caster.entityHeight));
        if (projectile != null)
        {
            projectile.FireProjectile(caster, target, null, damage);
            // The tinnitus handler is attached only with the tech and only on non-client peers, so
            // status effects are applied once.
            if (intenseTinnitus && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                projectile.OnExplode += OnGrenadeExplodeNearEnemy;
            }
        }
        caster.SayLine("throw_grenade");
    }

    public override bool OnHoverObject(GameObject obj)
    {
        if (MonoSingleton<CombatUI>.instance.hoveredEntity != null && CanBeUsedOn(parentEntity, MonoSingleton<CombatUI>.instance.hoveredEntity))
        {
            return true;
        }
        if (IsHoveredSpecialTargetValid())
        {
            return true;
        }
        return false;
    }

    public override bool IsHoveredSpecialTargetValid()
    {
        // A door qualifies only when it is hovered, closed, not blown up, not linked to an
        // elevator and breakable.
        if (MonoSingleton<CombatUI>.instance.hoveredDoor != null && !MonoSingleton<CombatUI>.instance.hoveredDoor.open && !MonoSingleton<CombatUI>.instance.hoveredDoor.blownUp && !MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.IsConnectedToAnElevator() && MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.isBreakable)
        {
            return true;
        }
        return false;
    }

    public override void ActivateForUseOnSpecialTarget(GameEntity caster, out Vector3 clickPos)
    {
        DoorOpenAutomatic hoveredDoor = MonoSingleton<CombatUI>.instance.hoveredDoor;
        clickPos = Vector3.zero;
        // On this early return clickPos stays Vector3.zero and no door is stored.
        if (hoveredDoor.open || hoveredDoor.blownUp || hoveredDoor.doorData.IsConnectedToAnElevator())
        {
            return;
        }
        clickPos = hoveredDoor.transform.position;
        // Aims at half the door's open height rather than its base.
        clickPos.y += hoveredDoor.openHeight / 2f;
        ActivateGrenadeDoorOpen(caster, hoveredDoor.doorData);
    }

    public void ActivateGrenadeDoorOpen(GameEntity caster, Door door)
    {
        targetDoor = door;
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // On non-clients the door stays stored for UseOnSpecialTarget, and the caster's AI
            // gets a task to carry the throw out.
            caster.ai.AddTask(new MarineAITask_UseGrenadeToOpenDoor(caster.ai, targetDoor), 10, false);
            return;
        }
        ClientSend.EntitySync.ActivateGrenadeDoorOpen(caster, targetDoor);
        targetDoor = null;
    }

    public override void UseOnSpecialTarget(GameEntity caster)
    {
        // Nothing is thrown unless a door was stored earlier.
        if (targetDoor == null)
        {
            return;
        }
        StopUsing(caster);
        Projectile projectile = Projectile.Spawn(caster, ProjectileModel.grenadeNoExplosion, caster.transform.position + new Vector3(0f, caster.entityHeight));
        if (projectile != null)
        {
            Vector3 position = targetDoor.position;
            projectile.FireProjectile(caster, position, null);
            projectile.OnExplode += OnGrenadeExplode;
        }
        caster.SayLine("throw_grenade");
    }

    private void OnGrenadeExplode(Projectile grenade)
    {
        parentEntity.SayLine("grenade_door_open");
        if (targetDoor != null)
        {
            // The blast side is chosen from whether the parent stands to the left of the door.
            bool explodeFromLeft = !parentEntity.IsToTheLeft(targetDoor.position);
            targetDoor.automatic.BlowUp(explodeFromLeft);
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.WorldSync.BlowUpLockedDoor(parentEntity, targetDoor, explodeFromLeft);
            }
            // Clearing the field makes later explosions of this handler leave doors alone.
            targetDoor = null;
        }
    }

    private void OnGrenadeExplodeNearEnemy(Projectile grenade)
    {
        Vector3 pos = grenade.transform.position;
        Room room = MonoSingleton<IMap>.instance.GetRoom(pos);
        if (!(room == null))
        {
            room.ForEachEntity(delegate (Entity e)
            {
                // Distance is measured in 2D. Every matching entity is cast to GameEntity before
                // the effect is added.
                if (!e.dead && !e.disabled && !parentEntity.IsFriendly(e) && Vector2.Distance(pos, e.transform.position) < grenade.explosionRange)
                {
                    GameEntity gameEntity = (GameEntity)e;
                    SE_IntenseTinnitus instance = new SE_IntenseTinnitus(gameEntity, parentEntity);
                    gameEntity.actualStatics.AddNewStatusEffect(instance);
                }
            });
        }
    }

    public override void SetParent(GameEntity parent)
    {
        base.SetParent(parent);
        // Stats are recomputed because the tech lookup depends on which parent is set.
        GetGrenadeStats();
    }
}
