/*
 * Rolls the random parts of an item: display names for ultimate, legendary and artifact items, and
 * the list of prefix and suffix modifiers, whose count and layout depend on item quality.
 * GetModifiers replaces item.modifiers with a new list and fills it in order, so any roll made
 * during GetModifiers runs with the item holding only the entries added before it.
 * ValidateModifier puts a candidate modifier through an ordered series of rejection checks against
 * the item and the modifiers already on it, and returns false at the first failure. Its duplicate
 * checks use ItemHasStatModifyEffect, and VerifyModifierActions, which descends through
 * IsActionOnItem into IsActionOnSubmodifierList. CreateLog writes every prefix and suffix template
 * at two scales to a text file.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

public partial class ModifierHandler : MonoBehaviour 
{
    public string GetUltimateName()
    {
        // Integer Random.Range excludes its upper bound, so the index runs from 0 to Length - 1
        // and every entry can be picked; the array must not be empty.
        return "The " + ultimateNames[UnityEngine.Random.Range(0, ultimateNames.Length)];
    }

    public string GetLegendaryName()
    {
        // NameGenerator.instance is dereferenced directly, so it must exist before a legendary
        // name is rolled.
        return NameGenerator.instance.GetFirstName() + "'s " + legendaryBaseNames[UnityEngine.Random.Range(0, legendaryBaseNames.Length)];
    }

    public string GetArtifactName(InventoryItem.Type type)
    {
        // The prefix and the base name are drawn independently, so any prefix can pair with any
        // base of the item's type. Types other than the four listed get the fixed error text
        // instead of a name.
        switch(type)
        {
            case InventoryItem.Type.weapon:
                return artifactPrefixes[UnityEngine.Random.Range(0, artifactPrefixes.Length)] + " " + artifactWeaponBaseNames[UnityEngine.Random.Range(0, artifactWeaponBaseNames.Length)];
            case InventoryItem.Type.armour:
                return artifactPrefixes[UnityEngine.Random.Range(0, artifactPrefixes.Length)] + " " + artifactArmorBaseNames[UnityEngine.Random.Range(0, artifactArmorBaseNames.Length)];
            case InventoryItem.Type.helmet:
                return artifactPrefixes[UnityEngine.Random.Range(0, artifactPrefixes.Length)] + " " + artifactHelmetBaseNames[UnityEngine.Random.Range(0, artifactHelmetBaseNames.Length)];
            case InventoryItem.Type.tool:
                return artifactPrefixes[UnityEngine.Random.Range(0, artifactPrefixes.Length)] + " " + artifactToolBaseNames[UnityEngine.Random.Range(0, artifactToolBaseNames.Length)];
                default:
                return "Naming bug!";
        }
    }

    /// <summary>
    /// Slot layout by quality: poor and common get two emptyModifier placeholders, uncommon at most
    /// one real modifier, exceptional and rare at most two, epic exactly two, artifact three,
    /// legendary four alternating prefix and suffix, and ultimate five. A quality with no case
    /// leaves the list empty. allowNegativeModifiers is forwarded unchanged to every prefix and
    /// suffix roll.
    /// </summary>
    public void GetModifiers(InventoryItem item, int level, bool allowNegativeModifiers=true)
    {
        // The list is replaced rather than cleared, so any other holder of the old list keeps the
        // previous modifiers.
        item.modifiers = new List<ItemModifier>();

        switch (item.quality)
        {
            case ItemQuality.poor:
            case ItemQuality.common:
                {
                    item.modifiers.Add(emptyModifier);
                    item.modifiers.Add(emptyModifier);
                }
                break;
            case ItemQuality.uncommon:
                {
                    // Range(0, 100) yields 0 to 99, so "< 50" is a 50% chance and "< 90" a 90%
                    // chance. An uncommon item always holds two entries: the coin flip picks
                    // whether index 0 (prefix) or index 1 (suffix) may be real, and that slot is
                    // real 90% of the time, so 10% of uncommon items hold only placeholders.
                    if(UnityEngine.Random.Range(0, 100) < 50)
                    {
                        if (UnityEngine.Random.Range(0, 100) < 90)
                            item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                        else
                            item.modifiers.Add(emptyModifier);
                        item.modifiers.Add(emptyModifier);
                    }
                    else
                    {
                        item.modifiers.Add(emptyModifier);
                        if (UnityEngine.Random.Range(0, 100) < 90)
                            item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                        else
                            item.modifiers.Add(emptyModifier);
                    }
                }
                break;
            case ItemQuality.exceptional:
                {
                    // Each slot rolls independently at 90%, so both are real 81% of the time,
                    // exactly one 18%, and neither 1%.
                    if (UnityEngine.Random.Range(0, 100) < 90)
                        item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    else
                        item.modifiers.Add(emptyModifier);
                    if (UnityEngine.Random.Range(0, 100) < 90)
                        item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    else
                        item.modifiers.Add(emptyModifier);
                }
                break;
            case ItemQuality.rare:
                {
                    // One slot is guaranteed a real modifier and the coin flip decides which; the
                    // other slot is real 90% of the time. Either way the prefix stays at index 0
                    // and the suffix at index 1.
                    if (UnityEngine.Random.Range(0, 100) < 50)
                    {
                        item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                        if (UnityEngine.Random.Range(0, 100) < 90)
                            item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                        else
                            item.modifiers.Add(emptyModifier);
                    }
                    else
                    {
                        if (UnityEngine.Random.Range(0, 100) < 90)
                            item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                        else
                            item.modifiers.Add(emptyModifier);
                        item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    }
                }
                break;
            case ItemQuality.epic:
                {
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                }
                break;
            case ItemQuality.artifact:
                {
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    // The third modifier is a prefix or a suffix with equal chance, so an artifact
                    // carries either two prefixes and one suffix or one prefix and two suffixes.
                    if (UnityEngine.Random.Range(0, 100) < 50)
                        item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    else
                        item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                }
                break;
            case ItemQuality.legendary:
                {
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                }
                break;
            case ItemQuality.ultimate:
                {
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                    // The fifth modifier uses the same coin flip, giving three of one kind and two
                    // of the other.
                    if (UnityEngine.Random.Range(0, 100) < 50)
                        item.modifiers.Add(RandomPrefixModifier(item, level, allowNegativeModifiers));
                    else
                        item.modifiers.Add(RandomSuffixModifier(item, level, allowNegativeModifiers));
                }
                break;
        }
    }

    /// <summary>
    /// Leaves the item with no entries at all, unlike poor and common rolls, which hold two
    /// emptyModifier placeholders.
    /// </summary>
    public void GetEmptyModifiers(InventoryItem item, int level)
    {
        item.modifiers = new List<ItemModifier>();
    }

    /// <summary>
    /// Makes two clones of each template in the first prefix list and the first suffix list,
    /// scaling the first clone at 1 and the second at 100, so 3 prefixes and 4 suffixes produce 14
    /// lines. Placeholders are matched by reference to emptyModifier and left unscaled.
    /// </summary>
    private void CreateLog()
    {
        List<string> modNames = new List<string>();
        List<ItemModifier> mods = new List<ItemModifier>();
        foreach(ItemModifier mod in prefixTemplateList[0])
        {
            mods.Add(mod.Clone(null));
            if (mod != instance.emptyModifier)
            {
                foreach (ItemSubModifier subMod in mods[mods.Count - 1].onEquipModifiers)
                    subMod.ScaleModifier(1);
            }
            mods.Add(mod.Clone(null));
            if (mod != instance.emptyModifier)
            {
                foreach (ItemSubModifier subMod in mods[mods.Count - 1].onEquipModifiers)
                    subMod.ScaleModifier(100);
            }
        }
        foreach (ItemModifier mod in suffixTemplateList[0])
        {
            mods.Add(mod.Clone(null));
            if (mod != instance.emptyModifier)
            {
                foreach (ItemSubModifier subMod in mods[mods.Count - 1].onEquipModifiers)
                    subMod.ScaleModifier(1);
            }
            mods.Add(mod.Clone(null));
            if (mod != instance.emptyModifier)
            {
                foreach (ItemSubModifier subMod in mods[mods.Count - 1].onEquipModifiers)
                    subMod.ScaleModifier(100);
            }
        }
        foreach (ItemModifier mod in mods)
        {
            // Each line is the modifier name followed by each on-equip stat and its value at
            // uncommon quality; every on-equip entry is cast to OnEquipModifier here.
            string desc = mod.name + ": ";
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                OnEquipModifier oe = (OnEquipModifier)subMod;
                desc += " " + oe.stat + ": " + oe.GetValue(ItemQuality.uncommon).ToString();
            }
            modNames.Add(desc);
        }
        // The file at the fixed path is deleted and then rewritten, so each run replaces the
        // previous output.
        File.Delete("d:\\modifiers.txt");
        File.WriteAllLines("d:\\modifiers.txt", modNames.ToArray());
    }

    /// <summary>
    /// True means the candidate passed every rule below against the item's current item.modifiers,
    /// which must not be null.
    /// </summary>
    private bool ValidateModifier(InventoryItem item, ItemModifier mod, bool allowNegativeModifiers=true)
    {
        if (mod.itemFilter(item) == false)
            return false;

        // Each stat entry of the candidate gets this item as its parent through SetParentItem. The
        // candidate is refused if any stat it changes is already changed by a modifier on the
        // item.
        foreach (ItemSubModifier subMod in mod.onEquipModifiers)
        {
            if (!subMod.statModifying)
                continue;

            OnEquipModifier onEquip = (OnEquipModifier)subMod;
            onEquip.SetParentItem(item);
            if (ItemHasStatModifyEffect(onEquip.stat, item))
                return false;
        }

        // Below minLevel the candidate survives with probability t squared. An item of level 5
        // against minLevel 10 gives t = 0.5, so it passes about 25% of the time; at level 0 it
        // almost never passes.
        if (item.itemLevel < mod.minLevel)
        {
            float t = (float)item.itemLevel / (float)mod.minLevel;

            if (UnityEngine.Random.Range(0f, 1f) > t * t)
                return false;
        }

        // Caps armor modifiers relative to the item's base armor by level band: more than 2x base
        // is refused below level 10, more than 3x below 20, more than 4x below 30, and from level
        // 30 on there is no cap. With base armor 5, a value of 12 is refused below level 10 but
        // allowed from level 10 on. The base is read by casting to InventoryArmorItem or
        // InventoryHelmetItem according to type.
        if (item.type == InventoryItem.Type.armour || item.type == InventoryItem.Type.helmet)
        {
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                if (!subMod.statModifying) continue;
                OnEquipModifier onEquip = (OnEquipModifier)subMod;
                if (onEquip.stat == ModifiableStats.armor)
                {
                    float v = Mathf.Abs(onEquip.GetValue(item.quality));
                    float baseArmor = item.type == InventoryItem.Type.armour ? ((InventoryArmorItem)item).baseStats.armor : ((InventoryHelmetItem)item).baseStats.armor;
                    if (v > baseArmor * 2f && item.itemLevel < 10)
                        return false;
                    if (v > baseArmor * 3f && item.itemLevel < 20)
                        return false;
                    if (v > baseArmor * 4f && item.itemLevel < 30)
                        return false;
                }
            }
        }

        foreach (ItemSubModifier subMod in mod.onEquipModifiers)
        {
            if (!subMod.statModifying)
                continue;

            OnEquipModifier onEquip = (OnEquipModifier)subMod;

            if (!allowNegativeModifiers && subMod.IsNegative())
                return false;

            // Minimum scaled sizes at the item's level. In the first group the signed value must
            // be at least 1, so a negative scaled value of those stats is refused here even when
            // negatives are allowed. The second group and fireRate compare absolute values, so
            // negative values pass if they are large enough. Stats not listed skip this check.
            switch (onEquip.stat)
            {
                // Scaled value below 1 is too low
                case ModifiableStats.strength:
                case ModifiableStats.agility:
                case ModifiableStats.speed:
                case ModifiableStats.intelligence:
                case ModifiableStats.willpower:
                case ModifiableStats.stamina:
                case ModifiableStats.minDmg:
                case ModifiableStats.maxDmg:
                case ModifiableStats.armor:
                case ModifiableStats.fireResistance:
                case ModifiableStats.corrosionResistance:
                case ModifiableStats.radiationResistance:
                case ModifiableStats.hitRating:
                case ModifiableStats.critRating:
                case ModifiableStats.moral:
                case ModifiableStats.fireDmg:
                case ModifiableStats.corrDmg:
                case ModifiableStats.radDmg:
                case ModifiableStats.healthLeech:
                case ModifiableStats.bulletLeech:
                case ModifiableStats.blockAmount:
                    {
                        float value = onEquip.GetScaledModifier(item.itemLevel);
                        if (value < 1f) 
                            return false;
                    }
                    break;

                // These have a minimum value after scaling, that is too low
                case ModifiableStats.clipSize:
                case ModifiableStats.weight:
                case ModifiableStats.reloadTime:
                case ModifiableStats.range:
                case ModifiableStats.dodge:
                case ModifiableStats.walkSpeed:
                case ModifiableStats.critDmgMult:
                case ModifiableStats.blockChance:
                case ModifiableStats.toolUsageMultiplier:
                    {
                        float scaledValue = Mathf.Abs(onEquip.GetScaledModifier(item.itemLevel));
                        if (scaledValue < 0.01f) 
                            return false;
                    }
                    break;
                case ModifiableStats.fireRate:
                    {
                        float scaledValue = Mathf.Abs(onEquip.GetScaledModifier(item.itemLevel));
                        if (scaledValue < 0.0001f)
                            return false;
                    }
                    break;
            }
        }

        // Make sure no modifier action is already present on the item
        if (!VerifyModifierActions(mod.onDeathModifiers, item))
            return false;
        // All ten trigger lists are checked, and an action type found in any list of any existing
        // modifier blocks the candidate, whichever trigger it sits on.
        if (!VerifyModifierActions(mod.onEquipModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onEquipperBeingHitModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onHealthChangeModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onKillModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onToolUseModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onWeaponCritModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onWeaponFireModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onWeaponHitModifiers, item))
            return false;
        if (!VerifyModifierActions(mod.onWeaponReloadModifiers, item))
            return false;

        foreach (ItemSubModifier subMod in mod.onEquipModifiers)
        {
            if (subMod is ImmunityModifier) // Don't allow the same status effects in different modifiers
            {
                // This runs for every on-equip entry, before the statModifying filter below, and
                // refuses the candidate if any immunity it grants equals one granted by an
                // immunity entry already on the item.
                for (int i = 0; i < item.modifiers.Count; ++i)
                {
                    foreach (ItemSubModifier sm in item.modifiers[i].onEquipModifiers)
                    {
                        if (sm is ImmunityModifier)
                        {
                            foreach (var im1 in ((ImmunityModifier)sm).immunities)
                            {
                                foreach (var im2 in ((ImmunityModifier)subMod).immunities)
                                {
                                    if (im1 == im2)
                                        return false;
                                }
                            }
                        }
                    }
                }
            }

            if (subMod.statModifying == false)
                continue;

            OnEquipModifier onEquip = (OnEquipModifier)subMod;

            // Don't allow prefix/suffix that would push min damage to or above max damage
            if (item.type == InventoryItem.Type.weapon && onEquip.stat == ModifiableStats.minDmg)
            {
                if (ItemHasStatModifyEffect(ModifiableStats.minDmg, item))
                    return false;
                // Example: base min 4, base max 6 and a scaled bonus of 2 give 6 >= 6, so the
                // modifier is refused; the bonus must leave min strictly below max.
                float minDmgBonus = onEquip.GetScaledModifier(item.itemLevel);
                if (((InventoryWeaponItem)item).baseStats.minDmg + minDmgBonus >= ((InventoryWeaponItem)item).baseStats.maxDmg)
                {
                    Debug.Log("Min DMG > Max DMG (" + ((InventoryWeaponItem)item).baseStats.minDmg + " + " + minDmgBonus + " > " +  ((InventoryWeaponItem)item).baseStats.maxDmg + ")");
                    return false;
                }
            }
            // Don't allow multiple Hit Rating modifiers on a single item
            if (onEquip.stat == ModifiableStats.hitRating && ItemHasStatModifyEffect(ModifiableStats.hitRating, item))
                return false;
            // Don't allow multiple ability cooldown modifiers on a single item
            if (onEquip.stat == ModifiableStats.abilityCDMultiplier && ItemHasStatModifyEffect(ModifiableStats.abilityCDMultiplier, item))
                return false;

            // Don't allow multiple damage reduction modifiers on a single item
            if (onEquip.stat == ModifiableStats.dmgReductionBonus && ItemHasStatModifyEffect(ModifiableStats.dmgReductionBonus, item))
                return false;
        }

        // No range or clip size on melee weapons
        if (item.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)item).baseStats.isMelee)
        {
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                if (!subMod.statModifying)
                    continue;
                OnEquipModifier osub = (OnEquipModifier)subMod;
                if (osub.stat == ModifiableStats.range || osub.stat == ModifiableStats.clipSize)
                    return false;
            }
        }

        // No drone or turret stat mods on items other than appropriate tools
        if (item.type == InventoryItem.Type.tool)
        {
            // Drone stats are allowed only on drone_launch tools and turret stats only on
            // multiturret tools; items that are not tools skip this block.
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                if (!subMod.statModifying)
                    continue;
                OnEquipModifier osub = (OnEquipModifier)subMod;
                if (osub.stat == ModifiableStats.droneDmg || osub.stat == ModifiableStats.droneHealth)
                {
                    if (((InventoryToolItem)item).baseStats.usage != ToolUsage.drone_launch)
                        return false;
                }
                if (osub.stat == ModifiableStats.turretDmgMult || osub.stat == ModifiableStats.turretHealth)
                {
                    if (((InventoryToolItem)item).baseStats.usage != ToolUsage.multiturret)
                        return false;
                }
            }
        }

        // Adds the tool usage bonus already on the item to the candidate's bonus, both taken from
        // clones made with Clone(item) and scaled to the item level. The candidate is refused when
        // the total falls below -0.9; for example, existing -0.5 plus candidate -0.5 gives -1.0
        // and is refused. Only the second ref argument of ApplyOnEquipModifier is compared, and
        // cMult is reset to 1 between the passes.
        if (mod.Modifies(ModifiableStats.toolUsageMultiplier))
        {
            ItemModifier cInstance = mod.Clone(item);
            ItemModifier mInstance;
            float existingBonusDmg = 0f;
            float cMult = 1f;

            foreach (ItemModifier existing in item.modifiers)
            {
                mInstance = existing.Clone(item);
                foreach (ItemSubModifier m in mInstance.onEquipModifiers)
                {
                    if (!m.statModifying)
                        continue;

                    OnEquipModifier omEquip = (OnEquipModifier)m;
                    if (omEquip.stat == ModifiableStats.toolUsageMultiplier)
                    {
                        omEquip.ScaleModifier(item.itemLevel);
                        omEquip.ApplyOnEquipModifier(ref cMult, ref existingBonusDmg, item.quality);
                    }
                }
            }

            float bonusDmg = 0f;
            cMult = 1f;
            foreach (ItemSubModifier cSubMod in cInstance.onEquipModifiers)
            {
                if (!cSubMod.statModifying)
                    continue;

                OnEquipModifier ocEquip = (OnEquipModifier)cSubMod;
                if (ocEquip.stat == ModifiableStats.toolUsageMultiplier)
                {
                    ocEquip.ScaleModifier(item.itemLevel);
                    ocEquip.ApplyOnEquipModifier(ref cMult, ref bonusDmg, item.quality);
                }
            }

            if (existingBonusDmg + bonusDmg < -0.9f)
                return false;
        }

        // Don't allow negative or replication modifiers on Artifact, Legendary, Ultimate items
        if (item.quality == ItemQuality.artifact ||
            item.quality == ItemQuality.legendary ||
            item.quality == ItemQuality.ultimate)
        {
            // For these qualities, any negative stat entry refuses the candidate. Once a stat
            // entry passes that test, any replicationChanceMult entry refuses it too. A candidate
            // with no stat-modifying entries skips both tests. The inner loop treats every
            // on-equip entry as an OnEquipModifier.
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                if (!subMod.statModifying)
                    continue;
                if (subMod.IsNegative())
                    return false;

                foreach (OnEquipModifier subMod2 in mod.onEquipModifiers)
                {
                    if (subMod2.stat == ModifiableStats.replicationChanceMult)
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false when any action in the action entries of subMods has the same runtime type as
    /// an action anywhere on the item. Entries that are not action modifiers are skipped, and an
    /// empty list returns true.
    /// </summary>
    private bool VerifyModifierActions(List<ItemSubModifier> subMods, InventoryItem item)
    {
        foreach (ItemSubModifier subMod in subMods)
        {
            if (!subMod.isActionModifier)
                continue;
            foreach (ItemModifierAction itemAction in subMod.actionList)
            {
                if (IsActionOnItem(itemAction, item))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Scans all ten trigger lists of every existing modifier, so an action counts as present
    /// whichever trigger carries it; an item with no modifiers returns false.
    /// </summary>
    private bool IsActionOnItem(ItemModifierAction action, InventoryItem item)
    {
        foreach (ItemModifier mod in item.modifiers)
        {
            if (IsActionOnSubmodifierList(action, mod.onDeathModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onEquipModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onEquipperBeingHitModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onHealthChangeModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onKillModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onToolUseModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onWeaponCritModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onWeaponFireModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onWeaponHitModifiers))
                return true;
            if (IsActionOnSubmodifierList(action, mod.onWeaponReloadModifiers))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Actions match by exact runtime type only, so two actions of one class with different
    /// settings count as duplicates, while a subclass and its base class do not.
    /// </summary>
    private bool IsActionOnSubmodifierList(ItemModifierAction action, List<ItemSubModifier> subMods)
    {
        foreach (ItemSubModifier subMod in subMods)
        {
            if (!subMod.isActionModifier)
                continue;
            foreach (ItemModifierAction itemAction in subMod.actionList)
            {
                if (action.GetType() == itemAction.GetType())
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any existing modifier has a stat-modifying on-equip entry for this stat. Positive
    /// and negative entries both count, and an empty modifier list returns false.
    /// </summary>
    private bool ItemHasStatModifyEffect(ModifiableStats stat, InventoryItem item)
    {
        foreach (ItemModifier mod in item.modifiers)
        {
            foreach (ItemSubModifier subMod in mod.onEquipModifiers)
            {
                if (subMod.statModifying)
                {
                    OnEquipModifier onEquip = (OnEquipModifier)subMod;
                    if (onEquip.stat == stat)
                        return true;
                }
            }
        }
        return false;
    }
}
