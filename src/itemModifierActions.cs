/*
 * Defines actions tied to item modifiers that fire during combat, plus an abstract base that
 * tracks proc timing and network sync. Proc checks that the item is equipped (matching weapons
 * against the entity's primary and secondary weapon instances) and that this action is registered
 * on the item. It then records the proc time and, on the host, sends a ModifierActionProc message
 * with the slot and action index. Apply is the effect hook each subclass overrides, and most
 * return early on clients. Clone creates a fresh action bound to a new modifier type and parent
 * item.
 */
using System;
using UnityEngine;

public abstract class ItemModifierAction
{
    protected ModifierType actionType;
    /// <summary>
    /// Set by the four-argument Apply just before the effect runs.
    /// </summary>
    protected float previousData;
    /// <summary>
    /// Time of the last proc that passed Proc's checks, or of construction if there has been none.
    /// </summary>
    protected float previousProc;
    protected InventoryItem parentItem;

    public abstract ItemModifierAction Clone(ModifierType type, InventoryItem parentItem);

    public ItemModifierAction()
    {
        previousProc = Time.time;
    }

    public ModifierType type
    {
        get
        {
            return actionType;
        }
    }

    /// <summary>
    /// Seconds since the last validated proc, counted from construction until the first one.
    /// </summary>
    protected float timeSinceLastProc
    {
        get
        {
            return Time.time - previousProc;
        }
    }

    public virtual string GetDescription()
    {
        return null;
    }

    public virtual string GetActionDescription()
    {
        return null;
    }

    /// <summary>
    /// Stores the data point before dispatching, so previousData is already set inside the
    /// overridden Apply.
    /// </summary>
    public void Apply(GameEntity entity, GameEntity target, InventoryItem item, float previousDataPoint)
    {
        previousData = previousDataPoint;
        Apply(entity, target, item);
    }

    public virtual void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
    }

    /// <summary>
    /// Proc does not call Apply. It only validates, records timing and broadcasts from the host;
    /// failing a check logs a warning and leaves previousProc unchanged.
    /// </summary>
    public virtual void Proc(GameEntity entity, GameEntity target, InventoryItem item)
    {
        if (entity == null || item == null)
        {
            //We need an entity and item to perform these actions
            return;
        }
        InventoryItem.EquipSlotType itemSlot = item.equipSlot;
        //You can have a non-equipped weapon in your inventory so this checks if the weapon
        //belongs to an item equip slot by checking if it matches the entities primary/secondary instance
        if (item.type == InventoryItem.Type.weapon)
        {
            // Compared by reference, primary first; if neither weapon matches, the item's stored
            // equipSlot is kept.
            if (item == entity.weapon.actualStats)
            {
                itemSlot = InventoryItem.EquipSlotType.weapon;
            }
            else if (item == entity.secondaryWeapon.actualStats)
            {
                itemSlot = InventoryItem.EquipSlotType.secondaryWeapon;
            }
        }
        if (itemSlot == InventoryItem.EquipSlotType.none)
        {
            Debug.LogWarning("Mod action " + this.GetType() + " procced but item " + item.name + " is not equipped!");
            return;
        }
        // Position of this exact action instance on the item, sent with the slot in the host
        // message.
        int indexInEquipped = item.GetModifierActionIndex(this);
        if (indexInEquipped < 0)
        {
            Debug.LogWarning("Mod action " + this.GetType() + " procced but it has not been added to item " + item.name + "!");
            return;
        }
        previousProc = Time.time;
        // Clients still update previousProc above, but only the host broadcasts.
        if (NetworkManager.instance.isHost)
        {
            HostSend.EntitySync.ModifierActionProc(entity, target, itemSlot, indexInEquipped);
        }
    }
}

public class ModAction_Interrupt : ItemModifierAction
{
    public ModAction_Interrupt() : base() { }

    /// <summary>
    /// Has no client check, so it runs on host and clients alike. Targets without a tool are
    /// skipped.
    /// </summary>
    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (target != null)
        {
            if (target.tool != null)
            {
                target.tool.Interrupt(target);
            }
        }
    }

    /// <summary>
    /// A clone is a new instance with a fresh proc time; only the type and parent item are set.
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_Interrupt action = new ModAction_Interrupt();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_Cripple : ItemModifierAction
{
    public ModAction_Cripple() : base() { }

    /// <summary>
    /// Host-only. A target that already has the crippled debuff gets no second one.
    /// </summary>
    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        if (target != null)
        {
            if (!target.actualStatics.HasDebuffOfType(StatusEffectType.crippled))
            {
                target.actualStatics.AddNewStatusEffect(new SE_Crippled(target, entity));
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_Cripple action = new ModAction_Cripple();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_SetRelativeHealth : ItemModifierAction
{
    public ModAction_SetRelativeHealth() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        if (target != null)
        {
            // Removes 20% of max health, e.g. 100 of 500. This happens only while relative health
            // is above the low-HP warning limit and the target's remaining health stays above
            // zero.
            float hp = target.actualStatics.TotalMaxHealth() * 0.2f;
            //Only reduce health if it doesnt cause low health warning and cant kill player
            if (target.actualStatics.relativeHealth > SettingsManager.instance.LowHPWarningLimit && target.actualStatics.health - hp > 0)
            {
                target.actualStatics.health -= hp;
            }
            // Runs whether or not health was removed. It grants one Hyper Wound Gel at crew level
            // when the inventory holds none, and skips a null result.
            if (InventoryManager.instance.GetNumItems("Hyper Wound Gel") == 0)
            {
                InventoryItem newItem = InventoryManager.instance.CreateRandomFromModel("Hyper Wound Gel", CrewManager.instance.GetCrewLevel());
                if (newItem != null)
                {
                    InventoryManager.instance.AddToInventory(newItem);
                }
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_SetRelativeHealth action = new ModAction_SetRelativeHealth();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_Explosion : ItemModifierAction
{
    public ModAction_Explosion() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        // Centered on the wielder, not the target, with zero damage; the other arguments go to
        // CreateExplosion unchanged.
        ExplosionHandler.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.center, ExplosionType.explosion1, 0f, 1f, DamageType.physical, 2f, 0.075f, false, false, false);
    }

    public override string GetDescription()
    {
        return Language.GetTranslationByOriginal("Causes an explosion");
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_Explosion action = new ModAction_Explosion();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_Sting : ItemModifierAction
{

    public ModAction_Sting() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        if (target != null)
        {
            AudioHandler.instance.PlaySoundFromGO(target.gameObject, CombatSound.melee_impact_piercing);
            // Each proc adds a new bleed with no check for an existing one. The amount is 14 ×
            // item level, e.g. 280 at level 20.
            target.actualStatics.AddNewStatusEffect(new SE_Bleeding(target, entity, 14f * item.itemLevel, 10f));
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_Sting action = new ModAction_Sting();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_CorrosiveDot : ItemModifierAction
{
    public ModAction_CorrosiveDot() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (target != null)
        {
            // The debuff check comes before the client check, so clients add nothing either way.
            // The host applies sludge at 0.5 × item level, e.g. 15 at level 30.
            if (!target.actualStatics.HasDebuffOfType(StatusEffectType.noxiousSludge))
            {
                if (NetworkManager.instance.isClient)
                {
                    return;
                }
                target.actualStatics.AddNewStatusEffect(new SE_NoxiousSludge(target, entity, 0.5f * item.itemLevel, 5f));
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_CorrosiveDot action = new ModAction_CorrosiveDot();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_GroundTremor : ItemModifierAction
{
    public ModAction_GroundTremor() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        //This is applied in the Update loop so using the entities current equipped items/other data could lead to unintended issues when switching a weapon after firing
        //Use the previouslyFiredWeapon to make sure it uses the weapon's data that actually proc'd this action.
        InventoryWeaponItem wpn = entity.previouslyFiredWeapon.actualStats;
        // Damage is a random point between the weapon's total min and max damage. Range is that
        // weapon's total range, and the blast is placed at the wielder's feet.
        float dmg = Mathf.Lerp(entity.actualStatics.TotalMinDmg(wpn), entity.actualStatics.TotalMaxDmg(wpn), UnityEngine.Random.Range(0f, 1f));
        float range = entity.actualStatics.TotalRange(wpn);
        AudioHandler.instance.PlaySoundFromGO(entity.gameObject, CombatSound.airBlastTurretPulse);
        ExplosionHandler.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.feet, ExplosionType.none, dmg, range, DamageType.physical, 5f, 0.075f, false, false, false);
    }

    public override string GetDescription()
    {
        return Language.GetTranslationByOriginal("Causes a knockback");
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_GroundTremor action = new ModAction_GroundTremor();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_SevereBleed : ItemModifierAction
{
    public ModAction_SevereBleed() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        // Scales with the wielder's level, not the item's, e.g. level 12 gives 10 × 12 = 120. It
        // has no existing-bleed check.
        if (target != null)
        {
            ////Bypasses weapons bleed modifiers on purpose
            target.actualStatics.AddNewStatusEffect(new SE_Bleeding(target, entity, 10f * entity.stats.level, 8f));
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_SevereBleed action = new ModAction_SevereBleed();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_Stun : ItemModifierAction
{
    public ModAction_Stun() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        if (target != null)
        {
            // Like Cripple, a target already stunned is skipped.
            if (!target.actualStatics.HasDebuffOfType(StatusEffectType.stunned))
            {
                target.actualStatics.AddNewStatusEffect(new SE_Stunned(target, entity));
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_Stun action = new ModAction_Stun();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }

}

public class ModAction_AoeKnockback : ItemModifierAction
{

    public ModAction_AoeKnockback() : base() { }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // Has no client check, so clients run the damage loop as well.
        base.Apply(entity, target, item);

        //This is applied in the Update loop so using the entities current equipped items/other data could lead to unintended issues when switching a weapon after firing
        //Use the previouslyFiredWeapon to make sure it uses the weapon's data that actually proc'd this action.
        InventoryWeaponItem wpn = entity.previouslyFiredWeapon.actualStats;

        Vector3 origin = entity.transform.position;
        // Damage uses melee min and max, rolled once and shared by every entity hit.
        float dmg = UnityEngine.Random.Range(entity.actualStatics.MeleeMinDmg(wpn), entity.actualStatics.MeleeMaxDmg(wpn));
        float range = entity.actualStatics.TotalRange(wpn);

        // Hits living, non-incapacitated, hostile entities in the wielder's room. Distance is
        // measured in 2D from the position captured before the loop.
        entity.currentRoom.ForEachEntity(e =>
        {
            if (!e.dead && !e.incapacitated && !entity.IsFriendly(e) &&
            Vector2.Distance(origin, e.transform.position) < range)
            {
                e.OnDamage(entity, entity.weapon, dmg, DamageType.physical, false, true);
            }
        });
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_AoeKnockback action = new ModAction_AoeKnockback();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}

public class ModAction_ExoticRash : ItemModifierAction
{
    /// <summary>
    /// Frame number of this instance's last successful application; it starts at 0.
    /// </summary>
    protected int lastFrameApplied;
    public ModAction_ExoticRash() : base() { }

    public override string GetDescription()
    {
        // A fixed string, not passed through Language translation as the explosion and tremor
        // descriptions are.
        return "5% chance to cause skin infection when struck in melee";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    /// <summary>
    /// Here the target argument is the one who struck, and entity is the item's wearer.
    /// </summary>
    public override void Apply(GameEntity entity, GameEntity attacker, InventoryItem item)
    {
        base.Apply(entity, attacker, item);
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        //Make sure to check if its the same frame so we dont do this for multiple ModAction_ExoticRash instances when
        //a main weapon and secondary weapon has the same mod equipped.
        if (Time.frameCount != lastFrameApplied && attacker != null && !attacker.actualStatics.HasDebuffOfType(StatusEffectType.exoticRash))
        {
            // The integer Random.Range excludes its maximum, giving 0 to 99, so values below 5
            // make a 5% roll. The roll is only made when the attacker's main weapon is melee.
            if (attacker.mainWeaponIsMelee && UnityEngine.Random.Range(0,100) < 5)
            {
                // The strength is item level × (quality index + 1) / 5. For level 10 and quality
                // index 2 this is 10 × 3 / 5 = 6.
                attacker.actualStatics.AddNewStatusEffect(new SE_ExoticRash(attacker, entity, (item.itemLevel * ((int)item.quality + 1) / 5), 20));
                lastFrameApplied = Time.frameCount;
            }
        }
    }

    /// <summary>
    /// lastFrameApplied is not copied, so the clone starts at 0.
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        ModAction_ExoticRash action = new ModAction_ExoticRash();
        action.actionType = type;
        action.parentItem = parentItem;

        return action;
    }
}
