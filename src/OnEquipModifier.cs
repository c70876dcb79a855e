/*
 * Represents one stat change an item applies while equipped: a stat, an operation (addition,
 * reduction, multiply or division) and a float value. ScaleModifier rewrites the stored value for
 * an item level. It picks a per-stat formula from the stat and the operation, and some formulas
 * read the parent item's type or its base fire rate, so parentItem must be set first through
 * SetParentItem or Clone. At use time ApplyOnEquipModifier folds the value into the caller's
 * running additive and multiplicative totals, scaling only the additive operations by item
 * quality. IsNegative decides from the stat and its direction whether the change counts as a
 * drawback.
 */
using System;
using UnityEngine;

public class OnEquipModifier : ItemSubModifier
{
    /// <summary>
    /// The stat decides which scaling formula applies and how IsNegative reads the direction.
    /// </summary>
    public ModifiableStats stat;
    /// <summary>
    /// Addition and reduction are scaled by quality; multiply and division use the raw value as a
    /// factor.
    /// </summary>
    public OnEquipOperation operation;

    /// <summary>
    /// Starts as the constructor's base value and is overwritten by ScaleModifier.
    /// </summary>
    private float value;

    public OnEquipModifier(ModifiableStats modifiedStat, OnEquipOperation equipOperation, float baseValue)
    {
        value = baseValue;
        stat = modifiedStat;
        operation = equipOperation;
        // Sets the inherited flag that marks this sub-modifier as changing stats.
        isStatModifying = true;
    }

    /// <summary>
    /// Needed before ScaleModifier for stats whose formula checks the parent's type or casts it to
    /// a weapon.
    /// </summary>
    public void SetParentItem(InventoryItem item)
    {
        parentItem = item;
    }

    /// <summary>
    /// Multiply and division return the raw factor, matching ApplyOnEquipModifier. Addition and
    /// reduction are multiplied by the quality factor, e.g. value 5 on an epic item gives 5 × 6 =
    /// 30.
    /// </summary>
    public float GetValue(ItemQuality quality)
    {
        if (operation == OnEquipOperation.division || operation == OnEquipOperation.multiply)
        {
            return value;
        }
        return value * QualityScaleFactor(quality);
    }

    /// <summary>
    /// The factor rises with quality from 0.6 for poor to 10.5 for ultimate, and uncommon is the
    /// neutral 1.
    /// </summary>
    public float QualityScaleFactor(ItemQuality quality)
    {
        switch (quality)
        {
            case ItemQuality.poor:
                return 0.6f;
            case ItemQuality.common:
                return 0.7f;
            case ItemQuality.uncommon:
                return 1f;
            case ItemQuality.exceptional:
                return 1.2f;
            case ItemQuality.rare:
                return 2f;
            case ItemQuality.epic:
                return 6f;
            case ItemQuality.artifact:
                return 9f;
            case ItemQuality.legendary:
                return 10f;
            case ItemQuality.ultimate:
                return 10.5f;        
        }
        // Any quality not listed above gets the same factor as poor.
        return 0.6f;
    }

    /// <summary>
    /// threatMult is never negative. Weight, reload time and tool usage multiplier count as
    /// negative unless lowered by reduction or division. Every other stat is the reverse: negative
    /// only for reduction or division.
    /// </summary>
    public override bool IsNegative()
    {
        switch (stat)
        {
            case ModifiableStats.threatMult:
                return false;
            case ModifiableStats.weight:
                if (operation == OnEquipOperation.reduction || operation == OnEquipOperation.division)
                {
                    return false;
                }
                return true;
            case ModifiableStats.reloadTime:
                if (operation == OnEquipOperation.reduction || operation == OnEquipOperation.division)
                {
                    return false;
                }
                return true;
            case ModifiableStats.toolUsageMultiplier:
                if (operation == OnEquipOperation.reduction || operation == OnEquipOperation.division)
                {
                    return false;
                }
                return true;
            default:
                if (operation == OnEquipOperation.reduction || operation == OnEquipOperation.division)
                {
                    return true;
                }
                return false;
        }
    }

    /// <summary>
    /// Adds to the caller's totals rather than returning a value, so many modifiers can be folded
    /// in sequence. For example, reduction with value 4 on a rare item subtracts 4 × 2 = 8 from
    /// addition, and division with value 2 halves multiplier. An operation outside the four cases
    /// leaves both totals unchanged.
    /// </summary>
    public void ApplyOnEquipModifier(ref float multiplier, ref float addition, ItemQuality quality)
    {
        switch (operation)
        {
            case OnEquipOperation.addition:
                addition += value * QualityScaleFactor(quality);
                return;
            case OnEquipOperation.reduction:
                addition -= value * QualityScaleFactor(quality);
                return;
            case OnEquipOperation.multiply:
                multiplier *= value;
                return;
            case OnEquipOperation.division:
                multiplier /= value;
                return;
        }
    }

    public override void ScaleModifier(int level)
    {
        // Every formula reads the current value, so a second call scales an already scaled number
        // again.
        value = GetScaledModifier(level);
    }
    /// <summary>
    /// Stats are checked in a fixed order and the first match returns. Many stats scale only for
    /// addition and reduction (elemental damage, base attributes, min/max damage, armor,
    /// resistances, crit), and weight and clip size only for multiply and division. Other
    /// operations on those stats match no later check and get value back unchanged.
    /// </summary>
    public override float GetScaledModifier(int level)
    {
        if (stat == ModifiableStats.fireDmg)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleElementalDmg(level);
            }
        }
        if (stat == ModifiableStats.corrDmg)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleElementalDmg(level);
            }
        }
        if (stat == ModifiableStats.radDmg)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleElementalDmg(level);
            }
        }
        if (stat == ModifiableStats.agility ||
            stat == ModifiableStats.intelligence ||
            stat == ModifiableStats.speed ||
            stat == ModifiableStats.stamina ||
            stat == ModifiableStats.strength ||
            stat == ModifiableStats.willpower)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleBaseStat(level);
            }
        }
        if (stat == ModifiableStats.minDmg ||
            stat == ModifiableStats.maxDmg)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleMinMaxDmg(level);
            }
        }
        if (stat == ModifiableStats.armor)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleArmor(level);
            }
        }
        if (stat == ModifiableStats.radiationResistance ||
            stat == ModifiableStats.corrosionResistance ||
            stat == ModifiableStats.fireResistance)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleElementalResistance(level);
            }
        }
        if (stat == ModifiableStats.critRating)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleCritRating(level);
            }
        }
        if (stat == ModifiableStats.critDmgMult)
        {
            if (operation == OnEquipOperation.addition || operation == OnEquipOperation.reduction)
            {
                return ScaleCritDmgMult(level);
            }
        }
        // From here on, most stats are scaled whatever the operation; weight and clip size are the
        // exceptions.
        if (stat == ModifiableStats.fireRate)
        {
            return ScaleFireRate(level);
        }
        if (stat == ModifiableStats.reloadTime)
        {
            return ScaleReloadTime(level);
        }
        if (stat == ModifiableStats.range)
        {
            return ScaleRange(level);
        }
        if (stat == ModifiableStats.dodge)
        {
            return ScaleDodge(level);
        }
        if (stat == ModifiableStats.walkSpeed)
        {
            return ScaleWalkSpeed(level);
        }
        if (stat == ModifiableStats.hitRating)
        {
            return ScaleHitRating(level);
        }
        if (stat == ModifiableStats.moral)
        {
            return ScaleMorale(level);
        }
        if (stat == ModifiableStats.toolUsageMultiplier)
        {
            return ScaleUsageMultiplier(level);
        }
        if (stat == ModifiableStats.weight)
        {
            if (operation == OnEquipOperation.multiply || operation == OnEquipOperation.division)
            {
                return ScaleWeight(level);
            }
        }
        if (stat == ModifiableStats.clipSize)
        {
            if (operation == OnEquipOperation.multiply || operation == OnEquipOperation.division)
            {
                return ScaleClipSize(level);
            }
        }
        if (stat == ModifiableStats.bulletRicochetChance)
        {
            return ScaleBulletRicochetChance(level);
        }
        if (stat == ModifiableStats.fireDmgMult)
        {
            return ScaleFireDmgMult(level);
        }
        if (stat == ModifiableStats.corrDmgMult)
        {
            return ScaleCorrDmgMult(level);
        }
        if (stat == ModifiableStats.radDmgMult)
        {
            return ScaleRadDmgMult(level);
        }
        if (stat == ModifiableStats.meleeDmgBonus)
        {
            return ScaleMeleeDmgBonus(level);
        }
        if (stat == ModifiableStats.rangedDmgBonus)
        {
            return ScaleRangedDmgBonus(level);
        }
        if (stat == ModifiableStats.antiAirBonus)
        {
            return ScaleAntiAirBonus(level);
        }
        if (stat == ModifiableStats.carryCapacity)
        {
            return ScaleCarryCapacity(level);
        }
        if (stat == ModifiableStats.damageMult)
        {
            return ScaleDamageMult(level);
        }
        if (stat == ModifiableStats.dmgReductionBonus)
        {
            return ScaleDmgReductionBonus(level);
        }
        if (stat == ModifiableStats.healingBonus)
        {
            return ScaleHealingBonus(level);
        }
        if (stat == ModifiableStats.droneDmg)
        {
            return ScaleDroneDmg(level);
        }
        if (stat == ModifiableStats.turretDmgMult)
        {
            return ScaleTurretDmgMult(level);
        }
        if (stat == ModifiableStats.toolProcIncrease)
        {
            return ScaleToolProcIncrease(level);
        }
        if (stat == ModifiableStats.twoHandedWpnDmgMult)
        {
            return ScaleTwoHandedWpnDmgMult(level);
        }
        if (stat == ModifiableStats.antiBioMult)
        {
            return ScaleAntiBioMult(level);
        }
        // explosionDmgReduction also appears in the categorical list below, but this earlier check
        // returns first; both formulas are the same.
        if (stat == ModifiableStats.explosionDmgReduction)
        {
            return ScaleExplosionDmgReduction(level);
        }
        if (stat == ModifiableStats.replicationChanceMult)
        {
            return ScaleReplicationChanceMult(level);
        }
        if (stat == ModifiableStats.energyRicochetChance)
        {
            return ScaleEnergyRicochetChance(level);
        }
        if (stat == ModifiableStats.healthLeech)
        {
            return ScaleHealthLeech(level);
        }
        if (stat == ModifiableStats.knockbackReduction)
        {
            return ScaleKnockbackReduction(level);
        }
        if (stat == ModifiableStats.auraEffectMult)
        {
            return ScaleAuraEffectMult(level);
        }
        if (stat == ModifiableStats.threatMult)
        {
            return ScaleThreatMult(level);
        }
        if (stat == ModifiableStats.lastBulletMult)
        {
            return ScaleLastBulletMult(level);
        }
        if (stat == ModifiableStats.resurrectionCostMult)
        {
            return ScaleResurrectionCostMult(level);
        }
        if (stat == ModifiableStats.lootDropChanceMult)
        {
            return ScaleLootDropChanceMult(level);
        }
        if (stat == ModifiableStats.antiMetalMult)
        {
            return ScaleAntiMetalMult(level);
        }
        if (stat == ModifiableStats.droneHealth)
        {
            return ScaleDroneHealth(level);
        }
        if (stat == ModifiableStats.turretHealth)
        {
            return ScaleTurretHealth(level);
        }
        if (stat == ModifiableStats.health)
        {
            return ScaleHealth(level);
        }
        if (stat == ModifiableStats.blockChance)
        {
            return ScaleBlockChance(level);
        }
        if (stat == ModifiableStats.blockAmount)
        {
            return ScaleBlockAmount(level);
        }
        if(stat == ModifiableStats.abilityCDMultiplier)
        {
            return ScaleAbilityCDMultiplier(level);
        }
        // All categorical damage reductions share the formula used by dodge and block chance.
        if(stat == ModifiableStats.areaWeaponDmgReduction ||
           stat == ModifiableStats.energyWeaponDmgReduction ||
           stat == ModifiableStats.bulletDmgReduction ||
           stat == ModifiableStats.critDmgReduction ||
           stat == ModifiableStats.explosionDmgReduction ||
           stat == ModifiableStats.hammerDmgReduction ||
           stat == ModifiableStats.swordDmgReduction ||
           stat == ModifiableStats.axeDmgReduction ||
           stat == ModifiableStats.meleeWeaponDmgReduction ||
           stat == ModifiableStats.rangedWeaponDmgReduction ||
           stat == ModifiableStats.radiationDamageDmgReduction ||
           stat == ModifiableStats.fireDamageDmgReduction ||
           stat == ModifiableStats.physicalDamageDmgReduction ||
           stat == ModifiableStats.corrosiveDamageDmgReduction)
        {
            return ScaleCategoricalDmgReduction(level);
        }
        // Unmatched stats, and operations excluded above, fall back to the unscaled value, so
        // ScaleModifier leaves them as they are.
        return value;
    }

    //Value check and scaling methods
    private float ScaleElementalDmg(int iLvl)
    {
        // The result is log base 100 of the level × (level × value × 3) + value. For value 2 at
        // level 100 this is 1 × 600 + 2 = 602. At level 1 the log is 0, so the base value is
        // returned.
        if(parentItem == null)
        {
            Debug.LogError("No parentItem found!");
        }
        // Non-weapons keep the full figure; weapons divide it by baseStats.fireRate, so a higher
        // fire rate gives a smaller value.
        if(parentItem.type != InventoryItem.Type.weapon)
        {
            return (Mathf.Log(iLvl, 100) * (iLvl * value * 3f) + value);
        }
        else
        {
            return (Mathf.Log(iLvl, 100) * (iLvl * value * 3f) + value) / ((InventoryWeaponItem)parentItem).baseStats.fireRate;
        }
    }
    /// <summary>
    /// The result is value / 5 × log base 1000 of the level × level / 20 + value. For value 10 at
    /// level 1000 this is 2 × 1 × 50 + 10 = 110.
    /// </summary>
    private float ScaleBaseStat(int iLvl)
    {
        return (value / 5f * Mathf.Log(iLvl, 1000) * (iLvl / 20f)) + value;
    }
    /// <summary>
    /// The result is value × log10(level) × level + value. For value 3 at level 10 this is 3 × 1 ×
    /// 10 + 3 = 33. A weapon parent divides it by its base fire rate.
    /// </summary>
    private float ScaleMinMaxDmg(int itemLevel)
    {
        if (parentItem == null)
        {
            Debug.LogError("No parentItem found!");
        }
        if(parentItem.type != InventoryItem.Type.weapon)
        {
            return value * Mathf.Log10(itemLevel) * itemLevel + value;
        }
        else
        {
            return (value * Mathf.Log10(itemLevel) * itemLevel + value) / ((InventoryWeaponItem)parentItem).baseStats.fireRate;
        }
    }
    /// <summary>
    /// The result is value × log10(level) × level / 3.5 + value. For value 7 at level 10 this is 70
    /// / 3.5 + 7 = 27.
    /// </summary>
    private float ScaleElementalResistance(int itemLevel)
    {
        return (value * Mathf.Log10(itemLevel) * itemLevel) / 3.5f + value;
    }
    /// <summary>
    /// Uses the elemental resistance formula in full for armour items, and 10% of it for other
    /// items. Value 7 at level 10 gives 27 on armour and 2.7 elsewhere.
    /// </summary>
    private float ScaleArmor(int itemLevel)
    {
        if (parentItem == null)
        {
            Debug.LogError("No parentItem found!");
        }
        if (parentItem.type == InventoryItem.Type.armour)
        {
            return (value * Mathf.Log10(itemLevel) * itemLevel) / 3.5f + value;
        }
        else
        {
            return (((value * Mathf.Log10(itemLevel) * itemLevel) / 3.5f) + value) * 0.1f;
        }
    }
    /// <summary>
    /// With x = level × value, the result is (−0.02x) × log base 12 of (1 / 100x) + 0.0053. The log
    /// is negative once x exceeds 0.01, so the result is positive. For x = 1: −0.02 × −1.853 +
    /// 0.0053 ≈ 0.0424. If x is 0, the log argument is infinite and the product is NaN.
    /// </summary>
    private float ScaleCritRating(int itemLevel)
    {
        return (itemLevel * value * -0.02f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f;
    }
    private float ScaleCritDmgMult(int itemLevel)
    {
        // The result is (value × level × 0.5 + value) / 100. For value 4 at level 10 this is 24 /
        // 100 = 0.24.
        return ((value * itemLevel) * 0.5f + value) / 100;
    }
    private float ScaleFireRate(int itemLevel)
    {
        // The result is (value × level × 0.05 + value) / 2.5 + 0.01. For value 1 at level 20 this
        // is 2 / 2.5 + 0.01 = 0.81.
        return (value * itemLevel * 0.05f + value) / 2.5f + 0.01f;
    }
    private float ScaleReloadTime(int itemLevel)
    {
        // Same shape as ScaleCritRating with coefficient −0.01, which halves the growing term.
        return ((itemLevel * value * -0.01f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f);
    }
    private float ScaleUsageMultiplier(int itemLevel)
    {
        // Same shape as ScaleCritRating with coefficient −0.012; ScaleAbilityCDMultiplier below is
        // identical.
        return ((itemLevel * value * -0.012f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f);
    }
    private float ScaleAbilityCDMultiplier(int itemLevel)
    {
        return ((itemLevel * value * -0.012f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f);
    }
    private float ScaleRange(int itemLevel)
    {
        // Identical to ScaleCritRating.
        return (itemLevel * value * -0.02f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f;
    }
    private float ScaleDodge(int itemLevel)
    {
        // Same log shape with coefficient −0.006 and offset 0.011. Explosion, categorical,
        // resurrection and block chance scaling use the same formula.
        return (itemLevel * value * -0.006f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.011f;
    }
    private float ScaleWalkSpeed(int itemLevel)
    {
        // Same as ScaleReloadTime.
        return (itemLevel * value * -0.01f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f;
    }
    private float ScaleHitRating(int itemLevel)
    {
        // The result is value × log10(level) × level × 0.045 + value. For value 10 at level 10
        // this is 4.5 + 10 = 14.5.
        return value * Mathf.Log(itemLevel, 10) * itemLevel * 0.045f + value;
    }
    private float ScaleMorale(int itemLevel)
    {
        // Same as hit rating with factor 0.1; value 10 at level 10 gives 20.
        return value * Mathf.Log(itemLevel, 10) * itemLevel * 0.1f + value;
    }
    private float ScaleWeight(int itemLevel)
    {
        // The result grows only with the log of the level: level 100 gives value × 1.2, and level
        // 1 gives value unchanged.
        return value * (1f + 0.1f * Mathf.Log(itemLevel, 10));
    }
    private float ScaleClipSize(int itemLevel)
    {
        return value * (1f + 0.1f * Mathf.Log(itemLevel, 10));
    }
    /// <summary>
    /// Returns value unchanged and ignores itemLevel, as every other single-line scaler below does.
    /// </summary>
    private float ScaleBulletRicochetChance(int itemLevel)
    {
        return value;
    }
    private float ScaleFireDmgMult(int itemLevel)
    {
        return value;
    }
    private float ScaleCorrDmgMult(int itemLevel)
    {
        return value;
    }
    private float ScaleRadDmgMult(int itemLevel)
    {
        return value;
    }
    private float ScaleFireDmgTransf(int itemLevel)
    {
        return value;
    }
    private float ScaleCorrDmgTransf(int itemLevel)
    {
        return value;
    }
    private float ScaleRadDmgTransf(int itemLevel)
    {
        return value;
    }
    private float ScaleMeleeDmgBonus(int itemLevel)
    {
        return value;
    }
    private float ScaleRangedDmgBonus(int itemLevel)
    {
        return value;
    }
    private float ScaleAntiAirBonus(int itemLevel)
    {
        return value;
    }
    private float ScaleCarryCapacity(int itemLevel)
    {
        return value;
    }
    private float ScaleDamageMult(int itemLevel)
    {
        return value;
    }
    /// <summary>
    /// Same log shape as ScaleUsageMultiplier, with coefficient −0.012.
    /// </summary>
    private float ScaleDmgReductionBonus(int itemLevel)
    {
        return (itemLevel * value * -0.012f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.0053f;
    }
    private float ScaleHealingBonus(int itemLevel)
    {
        return value;
    }
    private float ScaleDroneDmg(int itemLevel)
    {
        return value;
    }
    private float ScaleTurretDmgMult(int itemLevel)
    {
        return value;
    }
    private float ScaleToolProcIncrease(int itemLevel)
    {
        return value;
    }
    private float ScaleTwoHandedWpnDmgMult(int itemLevel)
    {
        return value;
    }
    private float ScaleAntiBioMult(int itemLevel)
    {
        return value;
    }
    private float ScaleExplosionDmgReduction(int itemLevel)
    {
        return (itemLevel * value * -0.006f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.011f;
    }
    private float ScaleCategoricalDmgReduction(int itemLevel)
    {
        return (itemLevel * value * -0.006f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.011f;
    }
    private float ScaleReplicationChanceMult(int itemLevel)
    {
        return value;
    }
    private float ScaleEnergyRicochetChance(int itemLevel)
    {
        return value;
    }
    /// <summary>
    /// Casts parentItem to InventoryWeaponItem without a type check. A non-weapon parent throws
    /// InvalidCastException, and a null parent throws NullReferenceException.
    /// </summary>
    private float ScaleHealthLeech(int itemLevel)
    {
        return value / ((InventoryWeaponItem)parentItem).baseStats.fireRate;
    }
    private float ScaleKnockbackReduction(int itemLevel)
    {
        return value;
    }
    private float ScaleAuraEffectMult(int itemLevel)
    {
        return value;
    }
    private float ScaleThreatMult(int itemLevel)
    {
        return value;
    }
    private float ScaleLastBulletMult(int itemLevel)
    {
        return value;
    }
    private float ScaleResurrectionCostMult(int itemLevel)
    {
        return (itemLevel * value * -0.006f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.011f;
    }
    private float ScaleLootDropChanceMult(int itemLevel)
    {
        return value;
    }
    private float ScaleAntiMetalMult(int itemLevel)
    {
        return value;
    }
    private float ScaleDroneHealth(int itemLevel)
    {
        return value;
    }
    private float ScaleTurretHealth(int itemLevel)
    {
        return value;
    }
    private float ScaleHealth(int itemLevel)
    {
        return value;
    }
    private float ScaleBlockChance(int itemLevel)
    {
        return (itemLevel * value * -0.006f) * Mathf.Log(((1f / (itemLevel * value * 100f))), 12) + 0.011f;
    }
    private float ScaleBlockAmount(int itemLevel)
    {
        return value;
    }

    /// <summary>
    /// Copies the current value, so cloning a scaled modifier yields a scaled copy; the copy is
    /// bound to the given parent item.
    /// </summary>
    public override ItemSubModifier Clone(ModifierType type, InventoryItem parentItem)
    {
        OnEquipModifier mod = new OnEquipModifier(this.stat, this.operation, this.value);
        mod.modifierType = type;
        mod.parentItem = parentItem;
        mod.CloneActions(this);
        return mod;
    }

}
