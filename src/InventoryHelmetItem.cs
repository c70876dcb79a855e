/*
 * Gives a HelmetItem template inventory behaviour: level scaling, effective stats from one upgrade
 * flag plus the attached modifiers, and pricing. SetItemLevel reloads the unscaled template from
 * LootHandler, ScaleBaseStats swaps in a level-scaled copy, and CalculateActualStats resolves
 * quality before the stat setters and finishes with price. Each overridden setter starts at
 * multiplier 1 and flat bonus 0, lets every modifier adjust both by reference, and stores
 * multiplier times the template value plus the bonus. Only armour gets the lattice multiplier;
 * resistances and weight depend on modifiers alone.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class InventoryHelmetItem : InventoryItem
{
    public static InventoryHelmetItem empty;

    /// <summary>
    /// Current template, read by every setter here through baseStats; ScaleBaseStats,
    /// ResetToBaseStats and SetItemLevel swap it out.
    /// </summary>
    private HelmetItem helmetStats;
    /// <summary>
    /// Once set, nothing in this class clears it; Clone carries it over to the copy.
    /// </summary>
    private bool resilienceOptimizedLattices;
    private float itemActualArmor;

    public InventoryHelmetItem(string name, HelmetItem helmetBase, int level) : base(name, level)
    {
        helmetStats = helmetBase;
        itemType = Type.helmet;
        CloneActions(helmetBase);
    }

    public HelmetItem baseStats
    {
        get
        {
            return helmetStats;
        }
    }

    public override Loot lootTemplate
    {
        get
        {
            return helmetStats;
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
    /// Setting the flag does not recompute anything; call CalculateActualStats afterwards for
    /// actualArmor to reflect it.
    /// </summary>
    public void ActivateResilienceOptimizedLattices()
    {
        resilienceOptimizedLattices = true;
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

        if (resilienceOptimizedLattices)
        {
            // Modifiers start from 1.15 rather than 1, so a helmet with base armour 40 and no
            // modifiers ends at 46.
            multiplier = 1.15f;
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.armor, ref multiplier, ref flatBonus, itemActualQuality);
        }
        // The flat bonus is added after scaling: multiplier 1.15, flat 4 and base 40 give 50.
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

        // The weight template value is not level-scaled by ScaleBaseStats, so only modifiers
        // change it.
        itemActualWeight = multiplier * baseStats.weight + flatBonus;
    }

    public override void CalculateActualStats()
    {
        // This must run before the setters, since each one passes itemActualQuality to the
        // modifiers.
        CalculateActualQuality();
        SetActualArmor();
        SetActualStrength();
        SetActualAgility();
        SetActualSpeed();
        SetActualIntelligence();
        SetActualWillpower();
        SetActualStamina();
        SetAdditionalDodgeBonus();
        SetActualHitRating();
        SetActualReloadTime();
        SetActualFireRate();
        SetActualClipSize();
        SetActualCritRating();
        SetActualCritDmgMult();
        SetActualMovementSpeed();
        SetActualMoral();
        SetActualRange();
        SetActualFireResistance();
        SetActualCorrosionResistance();
        SetActualRadiationResistance();
        SetActualFireDmg();
        SetActualCorrDmg();
        SetActualRadDmg();
        SetActualHealthLeech();
        SetActualBulletLeech();
        SetActualWeight();
        SetActualMaxDmg();
        SetActualMinDmg();
        SetActualToolUsageMultiplier();
        SetActualAbilityCDMultiplier();
        SetActualBulletRicochetChance();
        SetActualFireDmgMult();
        SetActualCorrDmgMult();
        SetActualRadDmgMult();
        SetActualFireDmgTransf();
        SetActualCorrDmgTransf();
        SetActualRadDmgTransf();
        SetActualMeleeDmgBonus();
        SetActualRangedDmgBonus();
        SetActualAntiAirBonus();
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
        // Price stays last because it reads actualPriceMult, which is handled in the step just
        // before.
        SetActualPrice();
    }

    public float ItemLevelScaleFactor()
    {
        float qualityCoeff = 1;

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

        // For rare (4.5) at level 20: log20(20) is 1 and log9(5.5) is about 0.776, so 0.018875 ×
        // 5.5 × (20 × 0.776 × 9) ≈ 14.5. ScaleBaseStats then turns armour 10 into about 155. A
        // level 1 helmet gets factor 0 and keeps its template values.
        return (0.018875f * (qualityCoeff + 1) * Mathf.Log(itemLevel, 20) * (itemLevel * Mathf.Log(qualityCoeff + 1, 9) * 9));
    }

    public override void SetActualPrice()
    {
        // This equals basePrice·(q+1)·(0.3·log2.145(level)·level + 1)·rarity. At level 1 with
        // basePrice 50, q 2 and rarity 1 it gives 150.
        itemActualPrice = ((0.3f * Mathf.Log(itemLevel, 2.145f) * (itemLevel * (baseStats.basePrice) * ((int)itemActualQuality + 1)) + (baseStats.basePrice) * ((int)itemActualQuality + 1)) * GetModifierRarityCoefficient());
        itemActualPrice *= (1f + actualPriceMult);
    }

    public override float ActualBlackMarketPrice()
    {
        // Only basePrice and level matter here. A basePrice of 90 gives (5 × 0.2 + 1) × 8.5 = 17.
        float bmPrice = ((baseStats.basePrice / 18.0f) * 0.2f + 1.0f) * 8.5f;

        // At level 1 the log term is 0, so the result is 17 × 28 = 476.
        return ((0.3f * Mathf.Log(itemLevel, 2.145f) * (itemLevel * (bmPrice) * 28f) + (bmPrice) * 28f));
    }

    public override float GetPrimaryStat()
    {
        return actualArmor;
    }

    public override void ResetToBaseStats()
    {
        base.ResetToBaseStats();

        // The swap happens only when the lookup yields a HelmetItem; otherwise the existing,
        // possibly scaled, template stays.
        HelmetItem newTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(helmetStats.lootName) as HelmetItem;
        if (newTemplate != null)
        {
            helmetStats = newTemplate;
        }
    }

    public override void ScaleBaseStats()
    {
        // The base class step runs first. The new template then holds armour and the three
        // resistances multiplied by (1 + factor), with weight, minimum level and price unchanged.
        // Calling this twice without reloading scales already scaled values.
        base.ScaleBaseStats();
        HelmetItem newBaseStats = new HelmetItem(helmetStats.lootName, helmetStats.iconName,
            helmetStats.model.sheetNumber, helmetStats.model.sheetIndex, helmetStats.armor * ItemLevelScaleFactor() + helmetStats.armor,
            helmetStats.fireResistance * ItemLevelScaleFactor() + helmetStats.fireResistance,
            helmetStats.radiationResistance * ItemLevelScaleFactor() + helmetStats.radiationResistance,
            helmetStats.corrosionResistance * ItemLevelScaleFactor() + helmetStats.corrosionResistance, helmetStats.weight, helmetStats.minILvl, helmetStats.basePrice,
            true, null, null);

        // These read the outgoing template, so they come before helmetStats is overwritten.
        newBaseStats.CopyActions(helmetStats);
        newBaseStats.CopyBaseData(helmetStats);
        helmetStats = newBaseStats;
    }

    public void SetItemLevel(int newILvl)
    {
        itemLevel = newILvl;
        // The unscaled template is restored before scaling so levels do not stack; if LootHandler
        // has no HelmetItem for the name, the current template is scaled again.
        HelmetItem template = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(helmetStats.lootName) as HelmetItem;
        if (template != null)
        {
            helmetStats = template;
        }
        ScaleBaseStats();
        CalculateActualStats();
    }

    public override InventoryItem Clone()
    {
        // The explicit cast throws InvalidCastException if Clone yields anything other than a
        // HelmetItem.
        HelmetItem newHelmetItem = (HelmetItem)(baseStats.Clone());
        InventoryHelmetItem newIH = new InventoryHelmetItem(name, newHelmetItem, itemLevel);

        foreach (ItemModifier modifier in modifiers)
        {
            ItemModifier clonedModifier = modifier.Clone(newIH);
            newIH.modifiers.Add(clonedModifier);
            newIH.actions.AddRange(clonedModifier.actions);
        }
        newIH.SetName(name, baseName);

        newIH.itemQuality = itemQuality;
        // Quality and the flag are set before CalculateActualStats so the copy's stats are
        // computed with them.
        newIH.resilienceOptimizedLattices = resilienceOptimizedLattices;

        newIH.CalculateActualStats();
        newIH.iconName = iconName;

        return newIH;
    }

}
