/*
 * Gives the wearer a haste aura and, when used, clears movement-impairing effects from nearby
 * friendly entities in the user's room. hasteAmount is derived once from level and quality. Equip
 * adds an aura when none exists, or adds another that carries the existing aura's haste when that
 * is higher. Use plays an effect and passes every entity in the room to RemoveMovementDebuffs,
 * which checks eligibility and range.
 */
using System;
using UnityEngine;

public class HasteField : ToolUsageHandler
{
    private float hasteAmount = 0.045f;

    public HasteField(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        hasTarget = false;
        isStaticTool = true;
        useAutomagically = false;
        cooldownTime = 20f;
        executionTime = 1.5f;
        usageType = ToolUsage.hastefield;
        parentTool = tool;
        range = 1f;
        skillBarIconSprite = "Haste Field";
        GetHasteStats();
    }

    private void GetHasteStats()
    {
        // Same curve as a base-0.045 seed plus 0.1. At level 10 with quality 2: 0.45*0.01*1.532 +
        // 0.0053 ≈ 0.0122, times 2 plus 0.1 ≈ 0.1244, shown as "+12.4%".
        hasteAmount = 0.1f + ((float)parentTool.itemLevel * hasteAmount * -0.01f * Mathf.Log(1f / ((float)parentTool.itemLevel * hasteAmount * 100f), 12f) + 0.0053f) * (float)parentTool.quality;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("FIRE RATE:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        return "+" + (hasteAmount * 100f).ToString("N1") + "%";
    }

    public override void Equip(GameEntity user)
    {
        if (!user.actualStatics.HasDebuffOfType(StatusEffectType.hasteAura))
        {
            SE_HasteFieldAura instance = new SE_HasteFieldAura(user, user, range, hasteAmount);
            user.actualStatics.AddNewStatusEffect(instance);
            return;
        }
        // Reads the haste of the first hasteAura entry in the type-sorted status effect lists.
        float haste = ((SE_HasteFieldAura)user.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.hasteAura][0]).haste;
        // When the existing aura's haste is equal or lower, nothing is added.
        if (haste > hasteAmount)
        {
            SE_HasteFieldAura instance = new SE_HasteFieldAura(user, user, range, haste);
            user.actualStatics.AddNewStatusEffect(instance);
        }
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        if (!target.dead && !target.incapacitated && user.IsFriendly(target))
        {
            // Only living, friendly, non-incapacitated entities that currently have a
            // movement-impairing effect qualify.
            return target.actualStatics.HasMovementImpairingStatusEffects();
        }
        return false;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user);
        UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.hasteActivatePrefab, user.transform.position + new Vector3(0f, user.entityHeight / 2f, 0f), Quaternion.identity);
        user.currentRoom.ForEachEntity(RemoveMovementDebuffs);
    }

    private void RemoveMovementDebuffs(Entity e)
    {
        // Every room entity is cast to GameEntity before the checks.
        GameEntity gameEntity = (GameEntity)e;
        if (CanBeUsedOn(parentEntity, gameEntity))
        {
            // Uses 2D distance against range, which is 1.
            if (Vector2.Distance(parentEntity.transform.position, gameEntity.transform.position) < range)
            {
                EntityEffect.Create(gameEntity, MonoSingleton<EffectContainer>.instance.hasteTargetPrefab);
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    // The visual plays on every peer, but only non-clients remove the effect
                    // groups picked by this flag container.
                    StatusEffectGroupContainer effectsContainer = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, true, true, false, false, false, false, false);
                    gameEntity.actualStatics.RemoveStatusEffectLooseGroupMatch(effectsContainer);
                }
            }
        }
    }
}
