/*
 * Turns an ArmorItem template into an inventory piece whose effective stats come from the
 * template, two upgrade flags and the attached modifiers. SetItemLevel reloads the unscaled
 * template from LootHandler, ScaleBaseStats swaps in a level-scaled copy, and CalculateActualStats
 * works out quality before running the stat setters, ending with price. The overridden setters
 * start from multiplier 1 and flat bonus 0, let each modifier adjust both by reference, and store
 * multiplier times the template value plus the bonus. Light armour also derives a secondary stat
 * from level, quality and its armour relative to a level target.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class InventoryArmorItem : InventoryItem
{
	public static InventoryArmorItem empty;

	/// <summary>
	/// Current template, read by every setter in this class through baseStats; ScaleBaseStats,
	/// ResetToBaseStats and SetItemLevel replace it.
	/// </summary>
	private ArmorItem armorStats;
    /// <summary>
    /// Only ever set to true in this class, apart from Clone copying it; it changes stats only at
    /// the next CalculateActualStats.
    /// </summary>
    private bool resilienceOptimizedLattices;
    private bool reflectiteAlloys;
	private float itemActualArmor;
    
    public InventoryArmorItem(string name, ArmorItem armorBase, int level) : base (name, level)
	{
		armorStats = armorBase;
		itemType = Type.armour;
        CloneActions(armorBase);
    }

    public ArmorItem baseStats
    {
        get
        {
            return armorStats;
        }
    }

    public override Loot lootTemplate
    {
        get
        {
            return armorStats;
        }
    }

    public bool resilienceOptimizedLatticesActive
    {
        get
        {
            return resilienceOptimizedLattices;
        }
    }

    /// <summary>
    /// Only flips the flag, so actualArmor stays at its old value until CalculateActualStats runs
    /// again.
    /// </summary>
    public void ActivateResilienceOptimizedLattices()
    {
        resilienceOptimizedLattices = true;
    }


    public bool reflectiteAlloysActive
    {
        get
        {
            return reflectiteAlloys;
        }
    }

    /// <summary>
    /// No recalculation here either; radiation resistance picks up the bonus on the next
    /// CalculateActualStats.
    /// </summary>
    public void ActivateReflectiteAlloys()
    {
        reflectiteAlloys = true;
    }

    public float actualArmor
    {
        get
        {
            return itemActualArmor;
        }
    }

    private void SetActualArmor()
    {
        float multiplier = 1;
        float flatBonus = 0;

        // Modifiers receive 1.15 instead of 1 as the starting multiplier, so base armour 100 with
        // no modifiers gives 115.
        if (resilienceOptimizedLattices)
        {
            multiplier = 1.15f;
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.armor, ref multiplier, ref flatBonus, itemActualQuality);
        }
        // The multiplier scales only the template value and the flat bonus is added afterwards:
        // multiplier 1.15, flat 20 and base 100 give 135.
        itemActualArmor = multiplier * baseStats.armor + flatBonus;
    }

    protected override void SetActualFireResistance()
    {
        float multiplier = 1;
        float flatBonus = 0;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireResistance, ref multiplier, ref flatBonus, itemActualQuality);
        }

        itemActualFireResistance = multiplier * baseStats.fireResistance + flatBonus;
    }

    protected override void SetActualCorrosionResistance()
    {
        float multiplier = 1;
        float flatBonus = 0;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.corrosionResistance, ref multiplier, ref flatBonus, itemActualQuality);
        }
    
        itemActualCorrosionResistance = multiplier * baseStats.corrosionResistance + flatBonus;
    }

    protected override void SetActualRadiationResistance()
    {
        float multiplier = 1;
        float flatBonus = 0;
        // The 10 points seed the flat bonus, so the multiplier never scales them: base 20 with no
        // modifiers gives 30.
        if (reflectiteAlloys)
        {
            flatBonus = 10;
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.radiationResistance, ref multiplier, ref flatBonus, itemActualQuality);
        }
    
        itemActualRadiationResistance = multiplier * baseStats.radiationResistance + flatBonus;
    }

    protected override void SetActualWeight()
    {
        float multiplier = 1;
        float flatBonus = 0;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.weight, ref multiplier, ref flatBonus, itemActualQuality);
        }
    
        // Weight uses the template value, which ScaleBaseStats passes through without level
        // scaling.
        itemActualWeight = multiplier * baseStats.weight + flatBonus;
    }

    public override void CalculateActualStats()
	{
        // Quality is resolved first because each setter hands itemActualQuality to the modifiers;
        // moving it later would feed them the previous quality.
        CalculateActualQuality();
        SetActualArmor();
        SetActualStrength ();
		SetActualAgility ();
		SetActualSpeed ();
		SetActualIntelligence ();
		SetActualWillpower ();
		SetActualStamina ();
		SetAdditionalDodgeBonus ();
		SetActualHitRating ();
		SetActualReloadTime ();
		SetActualFireRate ();
		SetActualClipSize ();
		SetActualCritRating ();
		SetActualCritDmgMult ();
		SetActualMovementSpeed ();
		SetActualMoral ();
		SetActualRange ();
		SetActualFireResistance ();
		SetActualCorrosionResistance();
		SetActualRadiationResistance();
		SetActualFireDmg ();
		SetActualCorrDmg ();
		SetActualRadDmg ();
		SetActualHealthLeech ();
		SetActualBulletLeech ();
		SetActualWeight ();
		SetActualMaxDmg ();
		SetActualMinDmg ();
		SetActualToolUsageMultiplier ();
		SetActualAbilityCDMultiplier ();
		SetActualBulletRicochetChance ();
		SetActualFireDmgMult ();
		SetActualCorrDmgMult ();
		SetActualRadDmgMult ();
		SetActualFireDmgTransf ();
		SetActualCorrDmgTransf ();
		SetActualRadDmgTransf ();
		SetActualMeleeDmgBonus ();
		SetActualRangedDmgBonus ();
		SetActualAntiAirBonus ();
        SetActualCarryCapacity();
        SetActualDamageBonus();
        SetActualDmgReductionBonus();
        SetActualHealingBonus();
        SetActualDroneDmgBonus();
        SetActualTurretDmgMult();
        SetActualTwoHandedWpnDmgMult();
        SetActualAntiBioMult();
        SetActualDmgReductionsBySource();
        SetActualReplicationChanceMult();
        SetActualEnergyRicochetChance();
        SetActualKnockbackReduction();
        SetActualAuraEffectMult();
        SetActualThreatMult();
        SetActualLastBulletMult();
        SetActualResurrectionCostMult();
        SetActualLootDropChanceMult();
        SetActualAntiMetalMult();
        SetActualDroneHealth();
        SetActualTurretHealth();
        SetActualHealth();
        SetActualBlockAmount();
        SetActualBlockChance();
        SetActualReplicationCostMult();
        SetActualPriceMult();
        // Price comes last and reads actualPriceMult, so it has to stay after SetActualPriceMult.
        SetActualPrice();
    }

    public float ItemLevelScaleFactor()
    {
        float qualityCoeff = 1;

        // Qualities with no case keep the coefficient at 1, the same as poor; this reads
        // itemQuality, not itemActualQuality.
        switch (itemQuality)
        {
            case ItemQuality.poor: qualityCoeff = 1; break;
            case ItemQuality.common: qualityCoeff = 1.5f; break;
            case ItemQuality.uncommon: qualityCoeff = 2.5f; break;
            case ItemQuality.exceptional: qualityCoeff = 3.5f; break;
            case ItemQuality.rare: qualityCoeff = 4.5f; break;
            case ItemQuality.epic: qualityCoeff = 6f; break;
            case ItemQuality.artifact: qualityCoeff = 7.6f; break;
            case ItemQuality.legendary: qualityCoeff = 9.4f; break;
            case ItemQuality.ultimate: qualityCoeff = 12f; break;
        }

        // The result is 0.018875·(c+1)·log20(level)·level·9·log9(c+1). For poor at level 20: log20
        // is 1 and 9·log9(2) is about 2.84, so 0.03775 × 56.8 ≈ 2.14. At level 1 the log is 0, so
        // the factor is 0; at level 0 the log is negative infinity.
        return (0.018875f * (qualityCoeff + 1) * Mathf.Log(itemLevel, 20) * (itemLevel * Mathf.Log(qualityCoeff + 1, 9) * 9));
    }

    public float GetSecondaryStatAmount()
    {
        if (baseStats.armorType != ArmorType.light)
        {
            return 0f;
        }

        // The target is 100 at factor 0 and about 314 at factor 2.14; armour at or above the
        // target makes coeff zero or negative.
        float targetArmor = (100 * ItemLevelScaleFactor() + 100);

        // For example, armour 157 against a target of 314 gives (1 − 0.5) × 0.09 = 0.045.
        float coeff = ((1 - (baseStats.armor / targetArmor)) * 0.09f);

        switch (baseStats.secondaryStat)
        {
            case ModifiableStats.dodge:  return coeff + PercentageScalePart();
            case ModifiableStats.toolUsageMultiplier: return coeff + PercentageScalePart();
            // Healing ignores coeff and grows with level alone: uncommon (1) at level 20 gives 8 ×
            // 1 × 20 = 160.
            case ModifiableStats.healingBonus: return 8f * SecondaryStatQualityScaleFactor() * itemLevel;
            case ModifiableStats.reloadTime: return coeff + PercentageScalePart();
            default:return 0f;
        }
    }
    
    protected float PercentageScalePart()
    {
        // This reads quality rather than itemQuality. With (int)quality 0 at level 20 it gives 0.1
        // + 0.3 × (0 + 0.1) = 0.13, and adding a coeff of 0.045 makes a dodge amount of 0.175.
        return (0.1f + 0.3f * (0.5f * ((int)quality / 8f) + 0.5f * itemLevel / 100f));
    }
    
    public float SecondaryStatQualityScaleFactor()
    {
        switch (quality)
        {
            // Unmatched values share poor's 0.6, so the switch always returns a value.
            case ItemQuality.poor: default:    return 0.6f;
            case ItemQuality.common:           return 0.7f;
            case ItemQuality.uncommon:         return 1f;
            case ItemQuality.exceptional:      return 1.2f;
            case ItemQuality.rare:             return 2f;
            case ItemQuality.epic:             return 6f;
            case ItemQuality.artifact:         return 9f;
            case ItemQuality.legendary:        return 10f;
            case ItemQuality.ultimate:         return 10.5f;
                
        }
    }

    public string GetSecondaryStatString()
    {
        switch (baseStats.secondaryStat)
        {
            case ModifiableStats.dodge: return "DODGE BONUS (%)";
            case ModifiableStats.toolUsageMultiplier: return "FASTER TOOLS (%)";
            case ModifiableStats.healingBonus: return "HEALING POWER";
            case ModifiableStats.reloadTime: return "FASTER RELOAD (%)";
            default: return "STAT ERROR";
        }
    }

    public string GetSecondaryStatAmountString()
    {
        switch (baseStats.secondaryStat)
        {
            case ModifiableStats.reloadTime:
            case ModifiableStats.dodge:
            case ModifiableStats.toolUsageMultiplier:
                // The fractions are shown as percentages with one decimal in current-culture
                // format, so 0.175 becomes "17.5"; armour that is not light shows "0.0".
                return (GetSecondaryStatAmount() * 100).ToString("N1");
            case ModifiableStats.healingBonus:
                return GetSecondaryStatAmount().ToString("N1");
            default: return "0.0";
        }
    }

    public override void SetActualPrice()
    {
        // This works out to basePrice·(q+1)·(0.3·log2.145(level)·level + 1)·rarity, with q the
        // integer value of itemActualQuality. At level 1 the log term vanishes, so basePrice 40, q
        // 1 and rarity 1 give 80.
        itemActualPrice = ((0.3f * Mathf.Log(itemLevel, 2.145f) * (itemLevel * (baseStats.basePrice) * ((int)itemActualQuality + 1)) + (baseStats.basePrice) * ((int)itemActualQuality + 1)) * GetModifierRarityCoefficient());
        // actualPriceMult is a fraction added to 1: a value of 0.25 turns 80 into 100.
        itemActualPrice *= (1f + actualPriceMult);
    }

    public override float ActualBlackMarketPrice()
    {
        // The black-market price ignores quality and modifiers. A basePrice of 18 gives (1 × 0.2 +
        // 1) × 8.5 = 10.2.
        float bmPrice = ((baseStats.basePrice / 18.0f) * 0.2f + 1.0f) * 8.5f;

        // This uses the same level curve as SetActualPrice, with 28 standing where quality would
        // be, so level 1 gives 10.2 × 28 = 285.6.
        return ((0.3f * Mathf.Log(itemLevel, 2.145f) * (itemLevel * (bmPrice) * 28f) + (bmPrice) * 28f));
    }

    public override float GetPrimaryStat()
    {
        return actualArmor;
    }

    public override void ResetToBaseStats()
    {
        base.ResetToBaseStats();

        // The template is replaced only when LootHandler returns an ArmorItem for lootName; a null
        // result or any other type keeps the current one.
        ArmorItem newTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(armorStats.lootName) as ArmorItem;
        if (newTemplate != null)
        {
            armorStats = newTemplate;
        }
    }

    public override void ScaleBaseStats()
    {
        // Armour and the three resistances become value × (1 + factor), while weight, price,
        // minimum level and unscaledArmor pass through. It scales whatever armorStats holds, so
        // two calls in a row compound the scaling.
        ArmorItem newBaseStats = new ArmorItem(armorStats.lootName, armorStats.iconName, armorStats.armorType, 
            armorStats.model.sheetNumber, armorStats.model.sheetIndex, armorStats.armor * ItemLevelScaleFactor() + armorStats.armor, armorStats.unscaledArmor,
                armorStats.fireResistance * ItemLevelScaleFactor() + armorStats.fireResistance,
                armorStats.radiationResistance * ItemLevelScaleFactor() + armorStats.radiationResistance,
                armorStats.corrosionResistance * ItemLevelScaleFactor() + armorStats.corrosionResistance, armorStats.weight, armorStats.minILvl, armorStats.basePrice,
                armorStats.secondaryStat,
                true, null, null);

        // Both calls read the old template, so they must run before armorStats is reassigned.
        newBaseStats.CopyActions(armorStats);
        newBaseStats.CopyBaseData(armorStats);
        armorStats = newBaseStats;
    }

    public void SetItemLevel(int newILvl)
    {
        itemLevel = newILvl;
        // Reloading the unscaled template before scaling keeps the level factor from stacking on
        // an already scaled copy. If the lookup fails, the current template is scaled again.
        ArmorItem template = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(armorStats.lootName) as ArmorItem;
        if (template != null)
        {
            armorStats = template;
        }
        ScaleBaseStats();
        CalculateActualStats();
    }


    /// <summary>
    /// Each modifier is cloned against the new item, and its actions are added to that item's list.
    /// Quality and the upgrade flags are copied before CalculateActualStats so the recalculation
    /// uses them.
    /// </summary>
    public override InventoryItem Clone()
    {
        
        // The explicit cast throws InvalidCastException if Clone returns something other than an
        // ArmorItem.
        ArmorItem newArmorItem = (ArmorItem) (baseStats.Clone());

        InventoryArmorItem newIA = new InventoryArmorItem(name, newArmorItem, itemLevel);

        foreach (ItemModifier modifier in modifiers)
        {
            ItemModifier clonedModifier = modifier.Clone(newIA);
            newIA.modifiers.Add(clonedModifier);
            newIA.actions.AddRange(clonedModifier.actions);
        }
        newIA.SetName(name, baseName);

        newIA.itemQuality = itemQuality;
        newIA.resilienceOptimizedLattices = resilienceOptimizedLattices;
        newIA.reflectiteAlloys = reflectiteAlloys;

        newIA.CalculateActualStats();
        newIA.iconName = iconName;
        return newIA;
    }

}
