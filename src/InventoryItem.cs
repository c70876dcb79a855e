/*
 * Models one inventory item: its names, nominal and actual quality, flag bits, stack, container
 * and equip state, plus a large set of cached stat values derived from its modifier list.
 * Protected Set methods fill those caches by folding each ItemModifier's on-equip contribution for
 * one stat into an adder and a multiplier, scaled by the actual quality. Template modifiers and
 * actions enter through CloneInherentOnEquipModifiers, CloneActions and ScaleModifiers. The Apply
 * methods later replay those actions and modifiers against game entities on equip, fire, hit, kill
 * and similar events. Pricing, weight, loot template, Clone and CalculateActualStats are virtual
 * and empty or fixed here, so derived item classes give them their behaviour.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Several members test type == misc and then cast this to InventoryMiscItem, or type == armour and
/// cast to InventoryArmorItem, so an item's itemType must match its concrete subclass for those
/// casts to succeed.
/// </summary>
public class InventoryItem
{
    /// <summary>
    /// The display name and the base name start as the same string. Every list is created empty so
    /// later Add calls and foreach loops never meet null, and the slot index starts at -1 before
    /// any slot is assigned. Quality, type, flags and stats keep their field defaults until a
    /// subclass or caller sets them.
    /// </summary>
    public InventoryItem(string name, int level)
    {
        itemName = name;
        itemBaseName = name;
        itemLevel = level;
        modifiers = new List<ItemModifier>();
        ongoingResearch = null;
        inventorySlotIndex = -1;
        onEquipActions = new List<ItemModifierAction>();
        onToolUseActions = new List<ItemModifierAction>();
        onWeaponFireActions = new List<ItemModifierAction>();
        onWeaponReloadActions = new List<ItemModifierAction>();
        onWeaponHitActions = new List<ItemModifierAction>();
        onWeaponCritActions = new List<ItemModifierAction>();
        onDeathActions = new List<ItemModifierAction>();
        onKillActions = new List<ItemModifierAction>();
        onHealthChangeActions = new List<ItemModifierAction>();
        onEquipperBeingHitActions = new List<ItemModifierAction>();
        immunityList = new List<StatusEffectType>();
        actionList = new List<ItemModifierAction>();
        inherentActionList = new List<ItemModifierAction>();
    }

    /// <summary>
    /// Returns null in this class. IsReplicable, IsQDTExcluded, IsTradeable, IsDestroyable and
    /// IsSellable all read members of this template, so they depend on a derived class overriding
    /// this getter with a real Loot instance.
    /// </summary>
    public virtual Loot lootTemplate
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Uses cumulative thresholds on one uniform roll, so each tier gets the band between the
    /// previous threshold and its own: poor 20%, common 40%, uncommon 20%, exceptional 10%, rare
    /// 5%, epic 2.5%, artifact 1.5%, legendary 0.8%, ultimate 0.2%.
    /// </summary>
    public static ItemQuality GetRandomQuality()
    {
        // Unity's float Random.Range includes both ends, so roll can be exactly 1.0. That value
        // fails every test below and reaches the final return, which also gives ultimate.
        float roll = UnityEngine.Random.Range(0f, 1f);
        // Example: a roll of 0.93 fails the first four tests and returns rare because it is under
        // 0.95. A roll of 0.2 is not under 0.2, so it returns common.
        if (roll < 0.2f)
        {
            return ItemQuality.poor;
        }
        else if (roll < 0.6f)
        {
            return ItemQuality.common;
        }
        else if (roll < 0.8f)
        {
            return ItemQuality.uncommon;
        }
        else if (roll < 0.9f)
        {
            return ItemQuality.exceptional;
        }
        else if (roll < 0.95f)
        {
            return ItemQuality.rare;
        }
        else if (roll < 0.975f)
        {
            return ItemQuality.epic;
        }
        else if (roll < 0.99f)
        {
            return ItemQuality.artifact;
        }
        else if (roll < 0.998f)
        {
            return ItemQuality.legendary;
        }
        else if (roll < 1.0f)
        {
            return ItemQuality.ultimate;
        }
        return ItemQuality.ultimate;
    }

    /// <summary>
    /// Setting quality also overwrites itemActualQuality with the same value, which discards any
    /// downgrade CalculateActualQuality applied earlier. Call CalculateActualQuality again after
    /// changing quality if modifier penalties should still count.
    /// </summary>
    public ItemQuality quality
    {
        get
        {
            return itemQuality;
        }
        set
        {
            itemQuality = value;
            itemActualQuality = itemQuality;
        }
    }

    /// <summary>
    /// Refuses replication for artifact actual quality until the general_IV tech is achieved, for
    /// legendary and ultimate actual quality at all times, and for misc items of misc type
    /// shipConsumable or abyssGem. Every other item defers to the loot template's replicable flag.
    /// Because &amp;&amp; binds tighter than ||, the tech check qualifies only the artifact test.
    /// Actual quality is used, so a modifier-downgraded item is judged at its lowered tier.
    /// </summary>
    public bool IsReplicable
    {
        get
        {
            // The misc tests rely on && short-circuiting, so the cast to InventoryMiscItem runs
            // only once type is known to be misc.
            if (!TechTree.local.general_IV.achieved && itemActualQuality == ItemQuality.artifact ||
                itemActualQuality == ItemQuality.legendary ||
                itemActualQuality == ItemQuality.ultimate ||
                (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.shipConsumable) || 
                (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.abyssGem))
            {
                return false;
            }
            if (!lootTemplate.replicable)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// True only when the loot template's QDTExclude flag is set.
    /// </summary>
    public bool IsQDTExcluded
    {
        get
        {
            if(!lootTemplate.QDTExclude)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Read-only view over immunityList, which ScaleModifiers fills. Callers see later additions
    /// through it but cannot add or remove entries.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<StatusEffectType> immunities
    {
        get
        {
            return immunityList.AsReadOnly();
        }
    }

    /// <summary>
    /// Read-only view over the template actions that CloneActions cloned for this item.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<ItemModifierAction> inherentActions
    {
        get
        {
            return inherentActionList.AsReadOnly();
        }
    }

    /// <summary>
    /// Returns the live list, not a wrapper, so callers can change it. It holds template clones
    /// from CloneActions plus modifier actions gathered by ScaleModifiers, and
    /// GetModifierActionIndex reports positions in this same list.
    /// </summary>
    public List<ItemModifierAction> actions
    {
        get
        {
            return actionList;
        }
    }

    /// <summary>
    /// Display name, which SetNameWithModifiers and ApplyFakeness rebuild. baseName keeps the
    /// unmodified name that both of them place in the middle of the rebuilt name.
    /// </summary>
    public string name
    {
        get
        {
            return itemName;
        }
    }

    public string baseName
    {
        get
        {
            return itemBaseName;
        }
    }

    /// <summary>
    /// Virtual, so derived types can show another label while the item is unidentified. Here it
    /// returns the base name.
    /// </summary>
    public virtual string unidentifiedName
    {
        get
        {
            return itemBaseName;
        }
    }

    /// <summary>
    /// Sets both names at once. SetNameWithModifiers passes the current baseName back in, so only
    /// the display name changes there.
    /// </summary>
    public void SetName(string newName, string baseName)
    {
        itemName = newName;
        itemBaseName = baseName;
    }

    /// <summary>
    /// Plain get and set over itemIsQualityRevealedInBM, with no side effects.
    /// </summary>
    public bool isQualityRevealedInBM
    {
        get
        {
            return itemIsQualityRevealedInBM;
        }
        set
        {
            itemIsQualityRevealedInBM = value;
        }
    }

    /// <summary>
    /// Effective tier after modifier penalties or fakeness. IsReplicable, ApplyFakeness and every
    /// stat setter read this value rather than the nominal quality.
    /// </summary>
    public ItemQuality actualQuality
    {
        get
        {
            return itemActualQuality;
        }
    }

    /// <summary>
    /// Misc items keep their nominal quality. For other items, every on-equip sub-modifier across
    /// all modifiers is counted as negative or positive, and any negative count lowers the tier.
    /// </summary>
    public void CalculateActualQuality()
    {
        if (type == InventoryItem.Type.misc)
        {
            itemActualQuality = quality;
            return;
        }

        int positiveModifierCount = 0;
        int negativeModifierCount = 0;
        foreach (ItemModifier modifier in modifiers)
        {
            foreach (ItemSubModifier subModifier in modifier.onEquipModifiers)
            {
                if (subModifier.IsNegative())
                {
                    ++negativeModifierCount;
                }
                else
                {
                    ++positiveModifierCount;
                }
            }
        }

        // With no negative sub-modifiers, positives never raise the tier, and actual quality
        // equals quality.
        if (negativeModifierCount > 0)
        {
            // The drop is negatives minus positives plus 2, clamped to 0..10. Example: 3 negatives
            // and 1 positive give 3 - 1 + 2 = 4, so numeric quality 6 becomes 2. 1 negative
            // against 4 positives gives -1, which clamps to 0, so the tier stays. A single
            // negative with no positives costs 3 steps.
            int difference = Mathf.Clamp(negativeModifierCount - positiveModifierCount + 2, 0, 10);
            // The result is clamped to 0..10 as well, so quality 1 with a drop of 4 yields 0
            // rather than a negative enum value.
            itemActualQuality = (ItemQuality)Mathf.Clamp((int)quality - difference, 0, 10);
        }
        else
        {
            itemActualQuality = quality;
        }
    }

    /// <summary>
    /// Acts only when the fake flag is set. It relabels the item with a localized fake or replica
    /// name built from the original quality name and the base name. It clears the modifiers down to
    /// two empty placeholders and lowers quality to a tier picked by a 0..99 roll. Items whose
    /// actual quality is numerically below 5 get one of two outcomes. Higher ones get one of five,
    /// and the best of those also gains one random prefix or suffix.
    /// </summary>
    public void ApplyFakeness()
    {
        if (fake)
        {
            // This is the int overload of Random.Range, so roll is a whole number from 0 to 99
            // stored as a float. Thresholds such as 33.3 therefore split between integers.
            float roll = UnityEngine.Random.Range(0, 100);
            // Low tiers: rolls 0..49 (50%) become a Fake item of poor quality, and rolls 50..99
            // (50%) become a Cheap Replica of common quality.
            if ((int)actualQuality < 5)
            {
                if (roll < 50f)
                {
                    // The label is formatted before quality is reassigned, so it shows the item's
                    // original quality name, not the new one.
                    itemName = String.Format("{0} {1} {2}", Language.GetTranslationByOriginal("Fake"), ItemQualityNames.GetName(quality), baseName);
                    modifiers.Clear();
                    // Two empty entries are put back because SetNameWithModifiers reads indexes 0
                    // and 1 whenever the list is non-empty.
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.poor;
                    itemActualQuality = quality;
                }
                else
                {
                    // Cheap and Replica are translated separately and placed around the quality
                    // and base names, giving the form Cheap, quality, base, Replica.
                    itemName = String.Format("{0} {1} {2} {3}", Language.GetTranslationByOriginal("Cheap"), ItemQualityNames.GetName(quality), baseName, Language.GetTranslationByOriginal("Replica"));
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.common;
                    itemActualQuality = quality;
                }
            }
            else
            {
                // Higher tiers, with integer rolls: 0..33 (34%) give Fake poor, 34..66 (33%) Cheap
                // Replica common, 67..83 (17%) Common Replica common, 84..93 (10%) Finely Crafted
                // Replica exceptional, and 94..99 (6%) Quality Replica rare.
                if (roll < 33.3f)
                {
                    itemName = String.Format("{0} {1} {2}", Language.GetTranslationByOriginal("Fake"), ItemQualityNames.GetName(quality), baseName);
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.poor;
                    itemActualQuality = quality;
                }
                else if (roll < 66.6f)
                {
                    itemName = String.Format("{0} {1} {2} {3}", Language.GetTranslationByOriginal("Cheap"), ItemQualityNames.GetName(quality), baseName, Language.GetTranslationByOriginal("Replica"));
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.common;
                    itemActualQuality = quality;
                }
                else if (roll < 83.3f)
                {
                    itemName = String.Format("{0} {1} {2} {3}", Language.GetTranslationByOriginal("Common"), ItemQualityNames.GetName(quality), baseName, Language.GetTranslationByOriginal("Replica"));
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.common;
                    itemActualQuality = quality;
                }
                else if (roll < 93.3f)
                {
                    itemName = String.Format("{0} {1} {2} {3}", Language.GetTranslationByOriginal("Finely Crafted"), ItemQualityNames.GetName(quality), baseName, Language.GetTranslationByOriginal("Replica"));
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    quality = ItemQuality.exceptional;
                    itemActualQuality = quality;
                }
                else
                {
                    itemName = String.Format("{0} {1} {2} {3}", Language.GetTranslationByOriginal("Quality"), ItemQualityNames.GetName(quality), baseName, Language.GetTranslationByOriginal("Replica"));
                    modifiers.Clear();
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    modifiers.Add(ModifierHandler.instance.emptyModifier);
                    // Coin flip between a random prefix and a random suffix from ModifierHandler
                    // at the item's level. The new modifier is appended after the two empty
                    // entries, so it sits at index 2.
                    if (UnityEngine.Random.Range(0, 10) < 5)
                        modifiers.Add(ModifierHandler.instance.RandomPrefixModifier(this, itemLevel, true));
                    else
                        modifiers.Add(ModifierHandler.instance.RandomSuffixModifier(this, itemLevel, true));
                    // Rare is assigned only after the modifier is drawn, so the prefix or suffix
                    // call receives this item while it still carries its original quality.
                    quality = ItemQuality.rare;
                    itemActualQuality = quality;
                }
            }
        }
    }

	/// <summary>
	/// Starts at 1 and adds a score for each non-empty modifier that grows as the modifier gets
	/// rarer. rarity is inverted and divided by 10000, a base-5000 logarithm is taken, and the
	/// result is floored at 0 and scaled by 0.8. Any modifier with rarity of 0.0001 or more yields
	/// a value of at most 1, whose log is not positive, so it adds nothing.
	/// </summary>
	public float GetModifierRarityCoefficient ()
	{
		float baseQuality = 1f;
		
		foreach (ItemModifier modifier in modifiers)
		{
			// Placeholders such as those ApplyFakeness inserts are matched by reference against
			// the shared emptyModifier and skipped.
			if (modifier == ModifierHandler.instance.emptyModifier)
			{
				continue;
			}
			
			// Example: rarity 0.00001 gives 1 / 0.00001 / 10000 = 10. Log base 5000 of 10 is about
			// 0.27, and times 0.8 that is about 0.22, so one such modifier makes the coefficient
			// about 1.22. Rarity 0.0000002 gives 500, a log of about 0.73 and a score of about
			// 0.58.
			float modifierRarity = 1f / modifier.rarity / 10000f;
			float score = Mathf.Max(0f, Mathf.Log(modifierRarity, 5000f)) * 0.8f;
			baseQuality += score;
		}
		
		return baseQuality;
	}

    /// <summary>
    /// Non-misc items at nominal artifact, legendary or ultimate quality get a generated name from
    /// ModifierHandler. Every other item, including misc items at any quality, gets prefix, base
    /// name and suffix from the first two modifiers. The test uses nominal quality, not actual
    /// quality.
    /// </summary>
    public void SetNameWithModifiers()
    {
        string newName = String.Empty;
        if ((quality != ItemQuality.artifact && quality != ItemQuality.legendary && quality != ItemQuality.ultimate) || type == InventoryItem.Type.misc)
        {
            // Whenever the list is non-empty both index 0 and index 1 are read, so a non-empty
            // list needs at least two entries. ApplyFakeness always leaves two.
            if (modifiers.Count > 0)
            {
                if (modifiers[0].name.Length != 0)
                {
                    // An empty modifier name is left out together with its space. Example: prefix
                    // Heavy, base Rifle and an empty suffix give Heavy Rifle. With both names
                    // empty, the result is just the base name.
                    newName += modifiers[0].name + " ";
                }

                newName += baseName;

                if (modifiers[1].name.Length != 0)
                {
                    newName += " " + modifiers[1].name;
                }
            }
            else
            {
                newName = baseName;
            }
        }
        else
        {
            switch (quality)
            {
                case ItemQuality.ultimate:
                    newName = ModifierHandler.instance.GetUltimateName();
                    break;
                case ItemQuality.legendary:
                    newName = ModifierHandler.instance.GetLegendaryName();
                    break;
                case ItemQuality.artifact:
                    // Artifact names are generated per item type, while the legendary and ultimate
                    // generators take no argument.
                    newName = ModifierHandler.instance.GetArtifactName(type);
                    break;
                default:
                    newName = String.Empty;
                    break;
            }
        }

        // baseName is passed back unchanged, so only the display name moves.
        SetName(newName, baseName);
    }

    public string icon
    {
        get
        {
            return iconName;
        }
        set
        {
            iconName = value;
        }
    }

    /// <summary>
    /// Read-only. itemType is protected and nothing in this class assigns it, so derived classes
    /// set it.
    /// </summary>
    public InventoryItem.Type type
    {
        get
        {
            return itemType;
        }
    }

    /// <summary>
    /// True only for misc items of misc type alienItem. This is separate from the artifact value of
    /// ItemQuality that IsReplicable and SetNameWithModifiers test.
    /// </summary>
    public bool artifact
    {
        get
        {
            return (itemType == InventoryItem.Type.misc) && (((InventoryMiscItem)this).stats.miscType == MiscItemType.alienItem);
        }
    }

    /// <summary>
    /// Checks type first, so the cast to InventoryMiscItem runs only for misc items.
    /// </summary>
    public bool IsQuestItem
    {
        get
        {
            return itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.questItem;
        }
    }

    /// <summary>
    /// True for misc items whose misc type is questItem, fuelPacket, matterPacket, alienItem or
    /// consumable. Each branch checks type before casting. These are the same five misc types that
    /// GetSpecialItemIconSpriteName maps to sprites.
    /// </summary>
    public bool IsSpecialItem
    {
        get
        {
            if (itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.questItem)
            {
                return true;
            }
            else if (itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.fuelPacket)
            {
                return true;
            }
            else if (itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.matterPacket)
            {
                return true;
            }
            else if (itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.alienItem)
            {
                return true;
            }
            else if (itemType == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.consumable)
            {
                return true;
            }
            return false;
        }
    }
	
	/// <summary>
	/// Maps the five special misc types to sprite names. It returns an empty string for every other
	/// misc type and for all non-misc items, so an empty result means no special icon applies.
	/// </summary>
	public string GetSpecialItemIconSpriteName()
	{
		if (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.questItem)
		{
			return "QuestItem";
		}
		else if (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.alienItem)
		{
			return "Research";
		}
		else if (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.matterPacket)
		{
			return "Matter";
		}
		else if (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.fuelPacket)
		{
			return "Fuel";
		}
        else if (type == InventoryItem.Type.misc && ((InventoryMiscItem)this).stats.miscType == MiscItemType.consumable)
        {
            return "Consumable";
        }
		else 
		{
			return String.Empty;
		}
	}

    /// <summary>
    /// Reads the template's flag directly and has no item-level override.
    /// </summary>
    public bool IsTradeable
    {
        get
        {
            return lootTemplate.tradeable;
        }
    }

    /// <summary>
    /// If the item can be destroyed in discard
    /// </summary>
    public bool IsDestroyable
    {
        get
        {
            return lootTemplate.destroyable;
        }
    }

    /// <summary>
    /// If the item can be sold
    /// </summary>
    public bool IsSellable
    {
        get
        {
            return lootTemplate.sellable;
        }
    }

    /// <summary>
    /// Raw bit set behind unidentified, inInventory, favourite, fake, stackable and replicated.
    /// Each of those properties tests or toggles one bit here.
    /// </summary>
    public InventoryItem.Flags flags
    {
        get
        {
            return itemFlags;
        }
    }

    public bool unidentified
    {
        get
        {
            // A bit counts as set when ANDing with its mask leaves anything other than none.
            // Example: flags 10 (inInventory 2 | fake 8) & unidentified 1 is 0, so the item reads
            // as identified.
            return (itemFlags & InventoryItem.Flags.unidentified) != InventoryItem.Flags.none;
        }
        set
        {
            // OR sets the bit and AND with the complement clears it, leaving every other flag
            // unchanged. Setting a bit that is already set changes nothing.
            if (value)
            {
                itemFlags |= InventoryItem.Flags.unidentified;
            }
            else
            {
                itemFlags &= ~InventoryItem.Flags.unidentified;
            }
        }
    }

    public bool replicated
    {
        get
        {
            return (itemFlags & InventoryItem.Flags.replicated) != InventoryItem.Flags.none;
        }
        set
        {
            if (value)
            {
                itemFlags |= InventoryItem.Flags.replicated;
            }
            else
            {
                itemFlags &= ~InventoryItem.Flags.replicated;
            }
        }
    }

    public bool inInventory
    {
        get
        {
            return (itemFlags & InventoryItem.Flags.inInventory) != InventoryItem.Flags.none;
        }
        set
        {
            if (value)
            {
                itemFlags |= InventoryItem.Flags.inInventory;
            }
            else
            {
                itemFlags &= ~InventoryItem.Flags.inInventory;
            }
        }
    }

    public bool favourite
    {
        get
        {
            return (itemFlags & InventoryItem.Flags.favourite) != InventoryItem.Flags.none;
        }
        set
        {
            if (value)
            {
                itemFlags |= InventoryItem.Flags.favourite;
            }
            else
            {
                itemFlags &= ~InventoryItem.Flags.favourite;
            }
        }
    }

    public bool fake
    {
        get
        {
            return (itemFlags & InventoryItem.Flags.fake) != InventoryItem.Flags.none;
        }
        set
        {
            if (value)
            {
                itemFlags |= InventoryItem.Flags.fake;
            }
            else
            {
                itemFlags &= ~InventoryItem.Flags.fake;
            }
        }
    }

    /// <summary>
    /// Getter only. The bit changes only through a direct write to the protected itemFlags.
    /// </summary>
    public bool stackable
    {
        get
        {
            return (itemFlags & InventoryItem.Flags.stackable) != InventoryItem.Flags.none;
        }
    }

    /// <summary>
    /// Stored as a byte, so a stack runs from 0 to 255. The setter accepts any byte without
    /// comparing it to maxStack.
    /// </summary>
    public byte stack
    {
        get
        {
            return itemStack;
        }
        set
        {
            itemStack = value;
        }
    }

    public byte maxStack
    {
        get
        {
            return itemMaxStack;
        }
    }

    /// <summary>
    /// Written through SetRandomPropertySeed, which is virtual.
    /// </summary>
    public int randomSeed
    {
        get
        {
            return randomPropertySeed;
        }
    }

    /// <summary>
    /// null when no research is attached. IsUpgradeable refuses while this is non-null and not
    /// completed.
    /// </summary>
    public ItemResearch research
    {
        get
        {
            return ongoingResearch;
        }
        set
        {
            ongoingResearch = value;
        }
    }
    
    /// <summary>
    /// Starts at -1 from the constructor until a slot is assigned. RemoveFromContainer copies it
    /// into previousContainerSlotIndex.
    /// </summary>
    public int inventorySlot
    {
        get
        {
            return inventorySlotIndex;
        }
        set
        {
            inventorySlotIndex = value;
        }
    }

    /// <summary>
    /// Membership is judged only by the public container field. This class reads that field but
    /// never assigns it.
    /// </summary>
    public bool IsInAContainer
    {
        get
        {
            if (container != null)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns at once if the item is already in that container. Otherwise the item first leaves
    /// its current container, which records that container as previousContainer, and then the
    /// target container is asked to add it.
    /// </summary>
    public void AddToContainer(InventoryItemContainer container)
    {
        if (this.container == container)
        {
            return;
        }
        else if (IsInAContainer)
        {
            // Leaving first means previousContainer and previousContainerSlotIndex describe the
            // container being left, not the new one.
            RemoveFromContainer();
        }
        container.AddInventoryItem(this);
    }

    /// <summary>
    /// No-op when the item is not in a container. The container and slot are copied before
    /// RemoveInventoryItem runs, so they record where the item sat before removal.
    /// </summary>
    public void RemoveFromContainer()
    {
        if (container != null)
        {
            previousContainer = container;
			previousContainerSlotIndex = inventorySlot;
            container.RemoveInventoryItem(this);
        }
    }
	
	/// <summary>
	/// Starts at byte.MaxValue, the same value as InvalidMarketIndex.
	/// </summary>
	public byte marketIndex
	{
		get { return marketItemIndex; }
		set { marketItemIndex = value; }
	}

    /// <summary>
    /// The crew member recorded by Equip, or null when the item is not equipped.
    /// </summary>
    public CrewMember crewMember
    {
        get
        {
            return character;
        }
    }

    public InventoryItem.EquipSlotType equipSlot
    {
        get
        {
            return itemEquipSlot;
        }
    }

    /// <summary>
    /// True only while the replicator singleton exists, is processing, and holds this exact
    /// instance, compared by reference. The null check on instance runs first, so when there is no
    /// manager the result is false.
    /// </summary>
    public bool IsBeingReplicated
    {
        get
        {
            if (ReplicatorManager.instance != null && ReplicatorManager.instance.IsProcessing && ReplicatorManager.instance.ItemBeingReplicated == this && this != null)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Equipped state depends only on character being non-null. The slot is not consulted.
    /// </summary>
    public bool IsEquipped()
    {
        return character != null;
    }

    /// <summary>
    /// Records the wearer and the slot only. It does not call ApplyOnEquipModifiers or any stat
    /// setter.
    /// </summary>
    public void Equip(CrewMember someDude, InventoryItem.EquipSlotType slot)
    {
        character = someDude;
        itemEquipSlot = slot;
    }

    /// <summary>
    /// Clears both fields, so IsEquipped becomes false and equipSlot returns none.
    /// </summary>
    public void Unequip()
    {
        character = null;
        itemEquipSlot = InventoryItem.EquipSlotType.none;
    }
    
    public float actualStrength
    {
        get
        {
            return itemActualStrength;
        }
    }
    /// <summary>
    /// Every stat setter below follows this pattern. modifierAdder starts at 1 and modifierMult at
    /// 0, each modifier may change either of them by reference for the named stat, and the cached
    /// value is their product. With no modifiers the result is 1 * 0 = 0. If the modifiers leave
    /// the adder at 1.5 and the multiplier at 4, the stat becomes 6.
    /// </summary>
    protected void SetActualStrength()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            // itemActualQuality is passed in, so CalculateActualQuality has to run before the stat
            // setters for quality penalties to show in these values.
            modifier.ApplyOnEquipModifiers(ModifiableStats.strength, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualStrength = modifierAdder * modifierMult;
    }

    public float actualAgility
    {
        get
        {
            return itemActualAgility;
        }
    }
    protected void SetActualAgility()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.agility, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAgility = modifierAdder * modifierMult;
    }

    public float actualSpeed
    {
        get
        {
            return itemActualSpeed;
        }
    }
    protected void SetActualSpeed()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.speed, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualSpeed = modifierAdder * modifierMult;
    }

    public float actualIntelligence
    {
        get
        {
            return itemActualIntelligence;
        }
    }
    protected void SetActualIntelligence()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.intelligence, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualIntelligence = modifierAdder * modifierMult;
    }

    public float actualWillpower
    {
        get
        {
            return itemActualWillpower;
        }
    }
    protected void SetActualWillpower()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.willpower, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualWillpower = modifierAdder * modifierMult;
    }

    public float actualStamina
    {
        get
        {
            return itemActualStamina;
        }
    }
    protected void SetActualStamina()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.stamina, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualStamina = modifierAdder * modifierMult;
    }

    public float actualToolUsageMultiplier
    {
        get
        {
            return itemActualToolUsageMultiplier;
        }
    }
    /// <summary>
    /// Besides the usual fold, this setter also adds to the dodge cache for light armour whose
    /// secondary stat is toolUsageMultiplier.
    /// </summary>
    protected virtual void SetActualToolUsageMultiplier()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.toolUsageMultiplier, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualToolUsageMultiplier = modifierAdder * modifierMult;

        // This adds to itemAdditionalDodgeBonus rather than assigning it. SetAdditionalDodgeBonus
        // assigns that field outright, so it must run before this setter or it overwrites this
        // contribution. The casts run only after type is confirmed as armour.
        if (type == InventoryItem.Type.armour && ((InventoryArmorItem)this).baseStats.armorType == ArmorType.light && ((InventoryArmorItem)this).baseStats.secondaryStat == ModifiableStats.toolUsageMultiplier)
        {
            itemAdditionalDodgeBonus += ((InventoryArmorItem)this).GetSecondaryStatAmount();
        }
    }

    public float actualAbilityCDMultiplier
    {
        get
        {
            return itemActualAbilityCDMultiplier;
        }
    }
    protected virtual void SetActualAbilityCDMultiplier()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.abilityCDMultiplier, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAbilityCDMultiplier = modifierAdder * modifierMult;
    }

    public float actualBulletRicochetChance
    {
        get
        {
            return itemActualBulletRicochetChance;
        }
    }
    protected virtual void SetActualBulletRicochetChance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.bulletRicochetChance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualBulletRicochetChance = modifierAdder * modifierMult;
    }

    public float actualEnergyRicochetChance
    {
        get
        {
            return itemActualEnergyRicochetChance;
        }
    }
    protected virtual void SetActualEnergyRicochetChance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.energyRicochetChance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualEnergyRicochetChance = modifierAdder * modifierMult;
    }

    public float actualFireDmgMult
    {
        get
        {
            return itemActualFireDmgMult;
        }
    }
    protected virtual void SetActualFireDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualFireDmgMult = modifierAdder * modifierMult;
    }

    public float actualCorrDmgMult
    {
        get
        {
            return itemActualCorrDmgMult;
        }
    }
    protected virtual void SetActualCorrDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.corrDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCorrDmgMult = modifierAdder * modifierMult;
    }

    public float actualRadDmgMult
    {
        get
        {
            return itemActualRadDmgMult;
        }
    }
    protected virtual void SetActualRadDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.radDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRadDmgMult = modifierAdder * modifierMult;
    }

    public float actualFireDmgTransf
    {
        get
        {
            return itemActualFireDmgTransf;
        }
    }
    protected virtual void SetActualFireDmgTransf()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireDmgTransf, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualFireDmgTransf = modifierAdder * modifierMult;
    }

    public float actualCorrDmgTransf
    {
        get
        {
            return itemActualCorrDmgTransf;
        }
    }
    protected virtual void SetActualCorrDmgTransf()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.corrDmgTransf, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCorrDmgTransf = modifierAdder * modifierMult;
    }

    public float actualRadDmgTransf
    {
        get
        {
            return itemActualRadDmgTransf;
        }
    }
    protected virtual void SetActualRadDmgTransf()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.radDmgTransf, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRadDmgTransf = modifierAdder * modifierMult;
    }

    public float actualMeleeDmgBonus
    {
        get
        {
            return itemActualMeleeDmgBonus;
        }
    }
    protected virtual void SetActualMeleeDmgBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.meleeDmgBonus, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualMeleeDmgBonus = modifierAdder * modifierMult;
    }

    public float actualRangedDmgBonus
    {
        get
        {
            return itemActualRangedDmgBonus;
        }
    }
    protected virtual void SetActualRangedDmgBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.rangedDmgBonus, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRangedDmgBonus = modifierAdder * modifierMult;
    }

    public float actualAntiAirBonus
    {
        get
        {
            return itemActualAntiAirBonus;
        }
    }
    protected virtual void SetActualAntiAirBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.antiAirBonus, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAntiAirBonus = modifierAdder * modifierMult;
    }

    public float actualCarryCapacity
    {
        get
        {
            return itemActualCarryCapacity;
        }
    }
    protected virtual void SetActualCarryCapacity()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.carryCapacity, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCarryCapacity = modifierAdder * modifierMult;
    }

    public float actualDamageBonus
    {
        get
        {
            return itemActualDamageBonus;
        }
    }
    /// <summary>
    /// Folds the damageMult stat into the damage-bonus cache.
    /// </summary>
    protected virtual void SetActualDamageBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.damageMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualDamageBonus = modifierAdder * modifierMult;
    }

    public float actualDmgReductionBonus
    {
        get
        {
            return itemActualDmgReductionBonus;
        }
    }
    protected virtual void SetActualDmgReductionBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.dmgReductionBonus, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualDmgReductionBonus = modifierAdder * modifierMult;
    }

    public float actualHealingBonus
    {
        get
        {
            return itemActualHealingBonus;
        }
    }
    protected virtual void SetActualHealingBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.healingBonus, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualHealingBonus = modifierAdder * modifierMult;

        // Same dodge side effect as the tool-usage setter, keyed on healingBonus as the secondary
        // stat. It also depends on SetAdditionalDodgeBonus having run first.
        if (type == InventoryItem.Type.armour && ((InventoryArmorItem)this).baseStats.armorType == ArmorType.light && ((InventoryArmorItem)this).baseStats.secondaryStat == ModifiableStats.healingBonus)
        {
            itemAdditionalDodgeBonus += ((InventoryArmorItem)this).GetSecondaryStatAmount();
        }
    }

    public float actualDroneDmgBonus
    {
        get
        {
            return itemActualDroneDmgBonus;
        }
    }
    /// <summary>
    /// Folds the droneDmg stat into the drone damage cache.
    /// </summary>
    protected virtual void SetActualDroneDmgBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.droneDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualDroneDmgBonus = modifierAdder * modifierMult;
    }

    public float actualTurretDmgMult
    {
        get
        {
            return itemActualTurretDmgMult;
        }
    }
    protected virtual void SetActualTurretDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.turretDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualTurretDmgMult = modifierAdder * modifierMult;
    }

    public float actualToolProcIncrease
    {
        get
        {
            return itemActualToolProcIncrease;
        }
    }
    protected virtual void SetActualToolProcIncrease()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.toolProcIncrease, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualToolProcIncrease = modifierAdder * modifierMult;
    }

    public float actualTwoHandedWpnDmgMult
    {
        get
        {
            return itemActualTwoHandedWpnDmgMult;
        }
    }
    protected virtual void SetActualTwoHandedWpnDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.twoHandedWpnDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualTwoHandedWpnDmgMult = modifierAdder * modifierMult;
    }

    public float actualAntiBioMult
    {
        get
        {
            return itemActualAntiBioMult;
        }
    }
    protected virtual void SetActualAntiBioMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.antiBioMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAntiBioMult = modifierAdder * modifierMult;
    }

    public float actualAntiMetalMult
    {
        get
        {
            return itemActualAntiMetalMult;
        }
    }
    protected virtual void SetActualAntiMetalMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.antiMetalMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAntiMetalMult = modifierAdder * modifierMult;
    }

    public float actualDroneHealth
    {
        get
        {
            return itemActualDroneHealth;
        }
    }
    protected virtual void SetActualDroneHealth()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.droneHealth, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualDroneHealth = modifierAdder * modifierMult;
    }

    public float actualTurretHealth
    {
        get
        {
            return itemActualTurretHealth;
        }
    }
    protected virtual void SetActualTurretHealth()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.turretHealth, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualTurretHealth = modifierAdder * modifierMult;
    }

    public float actualHealth
    {
        get
        {
            return itemActualHealth;
        }
    }
    protected virtual void SetActualHealth()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.health, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualHealth = modifierAdder * modifierMult;
    }

    public float actualBlockChance
    {
        get
        {
            return itemActualBlockChance;
        }
    }
    protected virtual void SetActualBlockChance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.blockChance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualBlockChance = modifierAdder * modifierMult;
    }

    public float actualBlockAmount
    {
        get
        {
            return itemActualBlockAmount;
        }
    }
    protected virtual void SetActualBlockAmount()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.blockAmount, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualBlockAmount = modifierAdder * modifierMult;
    }

    public float actualReplicationChanceMult
    {
        get
        {
            return itemActualReplicationChanceMult;
        }
    }
    protected virtual void SetActualReplicationChanceMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.replicationChanceMult, ref modifierAdder, ref modifierMult, itemActualQuality);
            // Each modifier's replicationFailureMultiplier is taken off the multiplier after its
            // stat contribution. Example: two modifiers with failure 0.1 each and no replication
            // stat leave the adder at 1 and the multiplier at -0.2, so the stored value is -0.2.
            modifierMult -= modifier.replicationFailureMultiplier;
        }
        itemActualReplicationChanceMult = modifierAdder * modifierMult;
    }

    public float actualReplicationCostMult
    {
        get
        {
            return itemActualReplicationCostMult;
        }
    }
    /// <summary>
    /// This is not an adder and multiplier fold. It starts at 1 and adds each modifier's
    /// replicationCostMultiplier, empty placeholders included. Example: two modifiers at 0.25 give
    /// 1.5. MatterToReplicate multiplies by 1 plus this value.
    /// </summary>
    protected virtual void SetActualReplicationCostMult()
    {
        float modifierMult = 1f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifierMult += modifier.replicationCostMultiplier;
        }
        itemActualReplicationCostMult = modifierMult;
    }

    public float actualPriceMult
    {
        get
        {
            return itemActualPriceMult;
        }
    }
    /// <summary>
    /// Uses the same summing scheme as the replication cost: 1 plus each modifier's
    /// priceMultiplier. Modifiers of 0.2 and -0.1 give 1.1.
    /// </summary>
    protected virtual void SetActualPriceMult()
    {
        float modifierMult = 1f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifierMult += modifier.priceMultiplier;
        }
        itemActualPriceMult = modifierMult;
    }

    public float actualLootDropChanceMult
    {
        get
        {
            return itemActualLootDropChanceMult;
        }
    }
    protected virtual void SetActualLootDropChanceMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.lootDropChanceMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualLootDropChanceMult = modifierAdder * modifierMult;
    }

    /// <summary>
    /// Returns the cached array itself, so callers share it and can write into it.
    /// </summary>
    public float[] actualActualDmgReductionBySource
    {
        get
        {
            return itemActualDmgReductionBySource;
        }
    }
    /// <summary>
    /// Fills itemActualDmgReductionBySource with one folded value per damage source, in enum order.
    /// </summary>
    protected virtual void SetActualDmgReductionsBySource()
    {
        float modifierAdder;
        float modifierMult;
        // This walks 14 consecutive ModifiableStats values beginning at areaWeaponDmgReduction. Both
        // the enum ordering and the 14-element array must stay in step with this count.
        for (int i = 0; i < 14; ++i)
        {
            // The adder and multiplier are reset for each index, so one source's contributions
            // never carry into the next.
            modifierAdder = 1f;
            modifierMult = 0f;

            foreach (ItemModifier modifier in modifiers)
            {
                // Example: i = 3 asks the modifiers about the enum value three past
                // areaWeaponDmgReduction and stores the product in element 3.
                modifier.ApplyOnEquipModifiers((ModifiableStats)((int)ModifiableStats.areaWeaponDmgReduction + i), ref modifierAdder, ref modifierMult, itemActualQuality);
            }
            itemActualDmgReductionBySource[i] = modifierAdder * modifierMult;
        }
    }

    public float actualReloadTime
    {
        get
        {
            return itemActualReloadTime;
        }
    }
    protected virtual void SetActualReloadTime()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.reloadTime, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualReloadTime = modifierAdder * modifierMult;

        // Here the secondary amount is subtracted from dodge instead of added. Example: a dodge
        // cache of 5 and a secondary amount of 2 leave 3.
        if (type == InventoryItem.Type.armour && ((InventoryArmorItem)this).baseStats.armorType == ArmorType.light && ((InventoryArmorItem)this).baseStats.secondaryStat == ModifiableStats.reloadTime)
        {
            itemAdditionalDodgeBonus -= ((InventoryArmorItem)this).GetSecondaryStatAmount();
        }
    }

    public float actualClipSize
    {
        get
        {
            return itemActualClipSize;
        }
    }
    protected virtual void SetActualClipSize()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.clipSize, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualClipSize = modifierAdder * modifierMult;
    }

    public float actualFireRate
    {
        get
        {
            return itemActualFireRate;
        }
    }
    protected virtual void SetActualFireRate()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireRate, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualFireRate = modifierAdder * modifierMult;
    }

    public float actualCritRating
    {
        get
        {
            return itemActualCritRating;
        }
    }
    protected virtual void SetActualCritRating()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.critRating, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCritRating = modifierAdder * modifierMult;
    }

    public float actualMovementSpeed
    {
        get
        {
            return itemActualMovementSpeed;
        }
    }
    /// <summary>
    /// Reads the walkSpeed stat into the movement-speed cache.
    /// </summary>
    protected virtual void SetActualMovementSpeed()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.walkSpeed, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualMovementSpeed = modifierAdder * modifierMult;
    }

    public float actualCritDmgMult
    {
        get
        {
            return itemActualCritDmgMult;
        }
    }
    protected virtual void SetActualCritDmgMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.critDmgMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCritDmgMult = modifierAdder * modifierMult;
    }

    public float additionalDodgeBonus
    {
        get
        {
            return itemAdditionalDodgeBonus;
        }
    }
    /// <summary>
    /// Assigns the dodge cache from the dodge stat, plus the secondary amount for light armour
    /// whose secondary stat is dodge. Because it assigns rather than adds, it replaces whatever the
    /// tool-usage, healing-bonus and reload-time setters added or subtracted before it ran.
    /// </summary>
    protected void SetAdditionalDodgeBonus()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.dodge, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemAdditionalDodgeBonus = modifierAdder * modifierMult;

        // type == armour is checked first, so the InventoryArmorItem casts run only for armour
        // items.
        if (type == InventoryItem.Type.armour && ((InventoryArmorItem)this).baseStats.armorType == ArmorType.light && ((InventoryArmorItem)this).baseStats.secondaryStat == ModifiableStats.dodge)
        {
            itemAdditionalDodgeBonus += ((InventoryArmorItem)this).GetSecondaryStatAmount();
        }
    }

    public float actualHitRating
    {
        get
        {
            return itemActualHitRating;
        }
    }
    protected void SetActualHitRating()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.hitRating, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualHitRating = modifierAdder * modifierMult;
    }

    public float actualRange
    {
        get
        {
            return itemActualRange;
        }
    }
    protected virtual void SetActualRange()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.range, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRange = modifierAdder * modifierMult;
    }

    public float actualMoral
    {
        get
        {
            return itemActualMoral;
        }
    }
    protected void SetActualMoral()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.moral, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualMoral = modifierAdder * modifierMult;
    }

    public float actualFireResistance
    {
        get
        {
            return itemActualFireResistance;
        }
    }
    protected virtual void SetActualFireResistance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireResistance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualFireResistance = modifierAdder * modifierMult;
    }

    public float actualCorrosionResistance
    {
        get
        {
            return itemActualCorrosionResistance;
        }
    }
    protected virtual void SetActualCorrosionResistance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.corrosionResistance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCorrosionResistance = modifierAdder * modifierMult;
    }

    public float actualRadiationResistance
    {
        get
        {
            return itemActualRadiationResistance;
        }
    }
    protected virtual void SetActualRadiationResistance()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.radiationResistance, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRadiationResistance = modifierAdder * modifierMult;
    }

    public float actualFireDmg
    {
        get
        {
            return itemActualFireDmg;
        }
    }
    protected virtual void SetActualFireDmg()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.fireDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualFireDmg = modifierAdder * modifierMult;
    }

    public float actualCorrDmg
    {
        get
        {
            return itemActualCorrDmg;
        }
    }
    protected virtual void SetActualCorrDmg()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.corrDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualCorrDmg = modifierAdder * modifierMult;
    }

    public float actualRadDmg
    {
        get
        {
            return itemActualRadDmg;
        }
    }
    protected virtual void SetActualRadDmg()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.radDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualRadDmg = modifierAdder * modifierMult;
    }

    public float actualHealthLeech
    {
        get
        {
            return itemActualHealthLeech;
        }
    }
    protected virtual void SetActualHealthLeech()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.healthLeech, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualHealthLeech = modifierAdder * modifierMult;
    }

    public float actualKnockbackReduction
    {
        get
        {
            return itemActualKnockbackReduction;
        }
    }
    protected virtual void SetActualKnockbackReduction()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.knockbackReduction, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualKnockbackReduction = modifierAdder * modifierMult;
    }

    public float actualAuraEffectMult
    {
        get
        {
            return itemActualAuraEffectMult;
        }
    }
    protected virtual void SetActualAuraEffectMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.auraEffectMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualAuraEffectMult = modifierAdder * modifierMult;
    }

    public float actualThreatMult
    {
        get
        {
            return itemActualThreatMult;
        }
    }
    protected virtual void SetActualThreatMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.threatMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualThreatMult = modifierAdder * modifierMult;
    }

    public float actualLastBulletMult
    {
        get
        {
            return itemActualLastBulletMult;
        }
    }
    protected virtual void SetActualLastBulletMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.lastBulletMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualLastBulletMult = modifierAdder * modifierMult;
    }

    public float actualResurrectionCostMult
    {
        get
        {
            return itemActualResurrectionCostMult;
        }
    }
    protected virtual void SetActualResurrectionCostMult()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.resurrectionCostMult, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualResurrectionCostMult = modifierAdder * modifierMult;
    }

    public float actualBulletLeech
    {
        get
        {
            return itemActualBulletLeech;
        }
    }
    protected virtual void SetActualBulletLeech()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.bulletLeech, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualBulletLeech = modifierAdder * modifierMult;
    }

    public float actualMinDmg
    {
        get
        {
            return itemActualMinDmg;
        }
    }
    protected virtual void SetActualMinDmg()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.minDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualMinDmg = modifierAdder * modifierMult;
    }

    public float actualMaxDmg
    {
        get
        {
            return itemActualMaxDmg;
        }
    }
    protected virtual void SetActualMaxDmg()
    {
        float modifierAdder = 1f;
        float modifierMult = 0f;
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(ModifiableStats.maxDmg, ref modifierAdder, ref modifierMult, itemActualQuality);
        }
        itemActualMaxDmg = modifierAdder * modifierMult;
    }

    /// <summary>
    /// Returns the cached price field. SetActualPrice has an empty body here, so on a plain
    /// InventoryItem the field keeps its initial value.
    /// </summary>
    public virtual float ActualPrice()
    {
        return itemActualPrice;
    }

    /// <summary>
    /// Virtual with an empty body, so calling it on a plain InventoryItem changes nothing.
    /// </summary>
    public virtual void SetActualPrice()
    {

    }

    /// <summary>
    /// How much money will be received by selling an unidentified item
    /// </summary>
    /// <returns></returns>
    public virtual float UnidentifiedPrice()
    {
        // Example: an actual price of 250 sells unidentified for 150. The price comes through the
        // virtual ActualPrice, so a subclass override flows into this figure.
        return 0.6f * ActualPrice();
    }

    /// <summary>
    /// Returns the same cached price as ActualPrice in this class. It is virtual, so black-market
    /// pricing can be overridden separately.
    /// </summary>
    public virtual float ActualBlackMarketPrice()
    {
        return itemActualPrice;
    }

    /// <summary>
    /// Starts from the actual weight and adds 20% when the wasteMatterCond tech is achieved, except
    /// for fuel and matter packets. It then multiplies by the stack size for stackable items and
    /// halves the result for unidentified ones. Example: weight 10, tech achieved, a stack of 3 and
    /// unidentified give 10 * 1.2 * 3 * 0.5 = 18.
    /// </summary>
    public virtual float MatterReceivedFromDisintegration()
    {
        float matter = actualWeight;
        bool isFuelOrMatterItem = (this is InventoryMatterPacketMiscItem || this is InventoryFuelPacketMiscItem);
        if (TechTree.local.wasteMatterCond.achieved && !isFuelOrMatterItem)
        {
            matter *= (1.0f + 0.2f);
        }
        // A non-stackable item counts as one, whatever its stack byte holds.
        matter *= stackable ? stack : 1;
        if (unidentified)
        {
            matter *= (1.0f - 0.5f);
        }
        return matter;
    }

    /// <summary>
    /// Fuel and matter packets cost only their weight. Anything else costs weight times the quality
    /// scale, plus half the item level, all multiplied by 1 plus the replication cost multiplier.
    /// That multiplier starts at 1, so the factor is 2 when modifiers add nothing. Example: weight
    /// 4, numeric quality 3 (scale 2) and level 10 give (8 + 5) * 2 = 26.
    /// </summary>
    public virtual float MatterToReplicate(bool isFuelOrMatterItem)
    {
        if (isFuelOrMatterItem)
        {
            return actualWeight;
        }

        return (actualWeight * QualityScaleFactor() + itemLevel * 0.5f) * (1f + actualReplicationCostMult);
    }

    /// <summary>
    /// Base value is -1. ComparePrimaryStat orders by this value within a type, so an item without
    /// an override sorts after items of the same type whose primary stat is higher.
    /// </summary>
    public virtual float GetPrimaryStat()
    {
        return -1f;
    }

    /// <summary>
    /// Maps the numeric value n of the nominal quality to (n + 1) / 2: 0 gives 0.5, 1 gives 1, and
    /// 5 gives 3. Uses quality, not actual quality.
    /// </summary>
    protected float QualityScaleFactor()
    {
        return ((int)quality + 1) / 2.0f;
    }

    public float actualWeight
    {
        get
        {
            return itemActualWeight;
        }
    }
    /// <summary>
    /// Empty here, so on a plain InventoryItem actualWeight stays at its default of 0.
    /// </summary>
    protected virtual void SetActualWeight()
    {

    }

    /// <summary>
    /// Rebuilds the modifier list by asking ModifierHandler for a fresh modifier under each current
    /// modifier's name and re-parenting it to this item. Names for which GetModifier returns null
    /// are dropped, so the list can shrink. The new list is built separately and swapped in because
    /// the loop is still enumerating the old one.
    /// </summary>
    public virtual void ResetToBaseStats()
    {
        List<ItemModifier> newModifiers = new List<ItemModifier>();
        foreach (ItemModifier modifier in modifiers)
        {
            ItemModifier resetModifier = ModifierHandler.instance.GetModifier(modifier.name, this);
            if (resetModifier != null)
            {
                resetModifier.SetParentItem(this);
                newModifiers.Add(resetModifier);
            }
        }
        modifiers = newModifiers;
    }

    /// <summary>
    /// Virtual hook with an empty body.
    /// </summary>
    public virtual void ScaleBaseStats()
    {

    }

    /// <summary>
    /// Virtual hook with an empty body. A plain InventoryItem does not call any of the stat setters
    /// from here.
    /// </summary>
    public virtual void CalculateActualStats()
    {

    }

    /// <summary>
    /// Appends a clone of each on-equip modifier from the template, each with this item as parent,
    /// without clearing the list first. Calling it twice adds the template modifiers twice.
    /// </summary>
    public void CloneInherentOnEquipModifiers(Loot template)
    {
        foreach (ItemModifier modifier in template.onEquipModifiers)
        {
            ItemModifier clone = modifier.Clone(this);
            modifiers.Add(clone);
        }
    }

    /// <summary>
    /// For each trigger category, clones every template action with that category's ModifierType
    /// and this item as owner. Each clone is filed in three places: the per-trigger list that the
    /// matching Apply method walks, actionList and inherentActionList. Entries from one call reach
    /// actionList in this trigger order: equip, tool use, fire, reload, hit, crit, death, kill,
    /// health change, being hit. Nothing is cleared first.
    /// </summary>
    public void CloneActions(Loot template)
    {
        foreach (ItemModifierAction action in template.onEquipActions)
        {
            // The same clone object goes into all three lists, so a change to it is visible
            // through each of them.
            ItemModifierAction clone = action.Clone(ModifierType.equip, this);
            onEquipActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onToolUseActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.toolUse, this);
            onToolUseActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onWeaponFireActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.weaponFire, this);
            onWeaponFireActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onWeaponReloadActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.weaponReload, this);
            onWeaponReloadActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onWeaponHitActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.weaponHit, this);
            onWeaponHitActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onWeaponCritActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.weaponCrit, this);
            onWeaponCritActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onDeathActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.death, this);
            onDeathActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onKillActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.kill, this);
            onKillActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onHealthChangeActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.healthChange, this);
            onHealthChangeActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
        foreach (ItemModifierAction action in template.onEquipperBeingHitActions)
        {
            ItemModifierAction clone = action.Clone(ModifierType.equipperBeingHit, this);
            onEquipperBeingHitActions.Add(clone);
            actionList.Add(clone);
            inherentActionList.Add(clone);
        }
    }

    /// <summary>
    /// For each non-empty modifier, scales every on-equip sub-modifier to itemLevel and merges any
    /// immunities it grants into immunityList. Then, for every modifier including empty
    /// placeholders, it appends the actions of all sub-modifiers in all ten trigger categories to
    /// actionList. actionList is not cleared first, so each call appends those actions again.
    /// </summary>
    public void ScaleModifiers()
    {
        foreach (ItemModifier modifier in modifiers)
        {
            if (modifier != ModifierHandler.instance.emptyModifier)
            {
                foreach (ItemSubModifier subModifier in modifier.onEquipModifiers)
                {
                    subModifier.ScaleModifier(itemLevel);
                    // A sub-modifier reporting providesImmunities is cast straight to
                    // ImmunityModifier, so that flag must only be true on that type.
                    if (subModifier.providesImmunities)
                    {
                        ImmunityModifier immunityModifier = (ImmunityModifier)subModifier;
                        foreach (StatusEffectType effectType in immunityModifier.immunities)
                        {
                            // Contains keeps each status effect once, even when several modifiers
                            // grant it.
                            if (!immunityList.Contains(effectType))
                            {
                                immunityList.Add(effectType);
                            }
                        }
                    }
                }
            }
            // These actions go only into the flat actionList, not into the per-trigger lists. The
            // Apply methods below therefore do not run them from onEquipActions and its siblings;
            // they call the matching ItemModifier method for each modifier instead.
            modifier.onEquipModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onToolUseModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onWeaponFireModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onWeaponReloadModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onWeaponHitModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onWeaponCritModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onDeathModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onKillModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onHealthChangeModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
            modifier.onEquipperBeingHitModifiers.ForEach(mod => mod.actionList.ForEach(a => actionList.Add(a)));
        }
    }

    /// <summary>
    /// Returns a blank item with an empty name and level 0 and copies nothing from this one. It is
    /// virtual, so a subclass can return a real copy.
    /// </summary>
    public virtual InventoryItem Clone()
    {
        return new InventoryItem(string.Empty, 0);
    }

    /// <summary>
    /// Comparison suitable for List.Sort. Orders by type ascending, then by base name using
    /// string.Compare, which is culture-sensitive. Display names, prefixes and suffixes play no
    /// part.
    /// </summary>
    public static int CompareName(InventoryItem item1, InventoryItem item2)
    {
        if (item1.type < item2.type)
        {
            return -1;
        }
        else if (item1.type > item2.type)
        {
            return 1;
        }
        return string.Compare(item1.baseName, item2.baseName);
    }

    /// <summary>
    /// Higher nominal quality comes first, with ties broken by type ascending. Items equal in both
    /// return 0, and names are not compared.
    /// </summary>
    public static int CompareQuality(InventoryItem item1, InventoryItem item2)
    {
        if (item1.quality > item2.quality)
        {
            return -1;
        }
        else if (item1.quality < item2.quality)
        {
            return 1;
        }
        else if (item1.type < item2.type)
        {
            return -1;
        }
        else if (item1.type > item2.type)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Higher itemLevel comes first, with ties broken by type ascending.
    /// </summary>
    public static int CompareLevel(InventoryItem item1, InventoryItem item2)
    {
        if (item1.itemLevel > item2.itemLevel)
        {
            return -1;
        }
        else if (item1.itemLevel < item2.itemLevel)
        {
            return 1;
        }
        else if (item1.type < item2.type)
        {
            return -1;
        }
        else if (item1.type > item2.type)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Highest ActualPrice comes first, with ties broken by type ascending. The virtual ActualPrice
    /// can be called up to four times per comparison.
    /// </summary>
    public static int ComparePrice(InventoryItem item1, InventoryItem item2)
    {
        if (item1.ActualPrice() > item2.ActualPrice())
        {
            return -1;
        }
        else if (item1.ActualPrice() < item2.ActualPrice())
        {
            return 1;
        }
        else if (item1.type < item2.type)
        {
            return -1;
        }
        else if (item1.type > item2.type)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Unlike the other comparers, type is the primary key here. Items are grouped by type
    /// ascending, and within a type a higher primary stat comes first.
    /// </summary>
    public static int ComparePrimaryStat(InventoryItem item1, InventoryItem item2)
    {
        if (item1.type < item2.type)
        {
            return -1;
        }
        else if (item1.type > item2.type)
        {
            return 1;
        }

        if (item1.GetPrimaryStat() > item2.GetPrimaryStat())
        {
            return -1;
        }
        else if (item1.GetPrimaryStat() < item2.GetPrimaryStat())
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// A djb2-style hash of the display name: start at 5381, then for each character compute hash *
    /// 33 + c, where the shift by 5 plus hash supplies the times 33. Item level and the numeric
    /// quality are added afterwards, and int overflow wraps in the default unchecked context.
    /// Example: the name A (65) gives 5381 * 33 + 65 = 177638, and level 2 with quality 1 make
    /// 177641. It uses itemName, so renaming changes the hash.
    /// </summary>
    public int CalculateLolHash()
    {
        int hash = 5381;
        char c;
        foreach (char c2 in itemName)
        {
            c = c2;
            hash = (hash << 5) + hash + c;
        }
        hash += itemLevel;
        hash += (int)itemQuality;
        return hash;
    }

    /// <summary>
    /// Virtual, so derived items can react to a new seed. Here it only stores the value.
    /// </summary>
    public virtual void SetRandomPropertySeed(int seed)
    {
        randomPropertySeed = seed;
    }

    /// <summary>
    /// Misc items never qualify. Any other item must be identified, be in the inventory, not be
    /// worn by someone outside the crew, and have no unfinished research attached. Example: an
    /// identified item in the inventory, equipped by a crew member whose partOfCrew is false,
    /// returns false.
    /// </summary>
    public virtual bool IsUpgradeable()
    {
        if (itemType == InventoryItem.Type.misc)
        {
            return false;
        }

        // crewMember is read only after IsEquipped confirms character is non-null, because &&
        // short-circuits.
        if (unidentified || !inInventory || (IsEquipped() && !crewMember.partOfCrew))
        {
            return false;
        }
        if (ongoingResearch != null && !ongoingResearch.completed)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Position of the action in actionList, or -1 when it is absent, as List.IndexOf returns.
    /// </summary>
    public int GetModifierActionIndex(ItemModifierAction action)
    {
        return actionList.IndexOf(action);
    }

    /// <summary>
    /// Runs the item's cloned on-equip actions first with no target, then lets each modifier apply
    /// its own on-equip effects. Every Apply method below uses the same order for its trigger:
    /// cloned actions first, then modifiers.
    /// </summary>
    public void ApplyOnEquipModifiers(GameEntity entity)
    {
        foreach (ItemModifierAction action in onEquipActions)
        {
            action.Apply(entity, null, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipModifiers(entity, this);
        }
    }

    /// <summary>
    /// The tool-use target is passed to both the cloned actions and the modifiers.
    /// </summary>
    public void ApplyOnToolUseModifiers(GameEntity entity, GameEntity target)
    {
        foreach (ItemModifierAction action in onToolUseActions)
        {
            action.Apply(entity, target, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnToolUseModifiers(entity, target, this);
        }
    }

    public void ApplyOnWeaponFireModifiers(GameEntity entity, GameEntity target)
    {
        foreach (ItemModifierAction action in onWeaponFireActions)
        {
            action.Apply(entity, target, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnWeaponFireModifiers(entity, target, this);
        }
    }

    /// <summary>
    /// Reload has no target, so actions receive null as the second entity.
    /// </summary>
    public void ApplyOnWeaponReloadModifiers(GameEntity entity)
    {
        foreach (ItemModifierAction action in onWeaponReloadActions)
        {
            action.Apply(entity, null, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnWeaponReloadModifiers(entity, this);
        }
    }

    public void ApplyOnWeaponHitModifiers(GameEntity entity, GameEntity target)
    {
        foreach (ItemModifierAction action in onWeaponHitActions)
        {
            action.Apply(entity, target, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnWeaponHitModifiers(entity, target, this);
        }
    }

    public void ApplyOnWeaponCritModifiers(GameEntity entity, GameEntity target)
    {
        foreach (ItemModifierAction action in onWeaponCritActions)
        {
            action.Apply(entity, target, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnWeaponCritModifiers(entity, target, this);
        }
    }

    /// <summary>
    /// On death, the killer fills the target slot, so actions see the killer as the other entity.
    /// </summary>
    public void ApplyOnDeathModifiers(GameEntity entity, GameEntity killer)
    {
        foreach (ItemModifierAction action in onDeathActions)
        {
            action.Apply(entity, killer, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnDeathModifiers(entity, killer, this);
        }
    }

    /// <summary>
    /// On kill, the victim fills the target slot.
    /// </summary>
    public void ApplyOnKillModifiers(GameEntity entity, GameEntity victim)
    {
        foreach (ItemModifierAction action in onKillActions)
        {
            action.Apply(entity, victim, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnKillModifiers(entity, victim, this);
        }
    }

    /// <summary>
    /// Passes the health value from before the change to both the actions and the modifiers, with
    /// null as the target.
    /// </summary>
    public void ApplyOnHealthChangeModifiers(GameEntity entity, float previousHealth)
    {
        foreach (ItemModifierAction action in onHealthChangeActions)
        {
            action.Apply(entity, null, this, previousHealth);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnHealthChangeModifiers(entity, null, this, previousHealth);
        }
    }

    /// <summary>
    /// The attacker is passed as the other entity to both the actions and the modifiers.
    /// </summary>
    public void ApplyEquipperBeingHitModifiers(GameEntity entity, GameEntity attacker)
    {
        foreach (ItemModifierAction action in onEquipperBeingHitActions)
        {
            action.Apply(entity, attacker, this);
        }
        foreach (ItemModifier modifier in modifiers)
        {
            modifier.ApplyOnEquipperBeingHitModifiers(entity, attacker, this);
        }
    }

    /// <summary>
    /// numTypes takes the next implicit value, 5, and invalid and any are also set to 5, so all
    /// three compare equal. The comparers order weapon, armour, tool, helmet and misc by these
    /// values.
    /// </summary>
    public enum Type
    {
        weapon,
        armour,
        tool,
        helmet,
        misc,
        numTypes,
        invalid = 5,
        any = 5
    }

    /// <summary>
    /// none is 0, the default value, and Unequip restores it.
    /// </summary>
    public enum EquipSlotType
    {
        none,
        weapon,
        armour,
        tool,
        helmet,
        secondaryWeapon
    }

    /// <summary>
    /// Each flag is a distinct power of two, so flags combine with | in itemFlags. Example: a
    /// favourite stackable item holds 4 | 16 = 20.
    /// </summary>
    public enum Flags
    {
        none = 0,
        unidentified = 1,
        inInventory = 2,
        favourite = 4,
        fake = 8,
        stackable = 16,
        replicated = 32
    }

    /// <summary>
    /// Nominal tier. Set it through the quality property so that itemActualQuality stays in step.
    /// </summary>
    protected ItemQuality itemQuality;

    /// <summary>
    /// Public field that ResetToBaseStats replaces with a new list, so a reference taken before a
    /// reset still points at the old list.
    /// </summary>
    public List<ItemModifier> modifiers;
    /// <summary>
    /// The per-trigger lists here and below are filled only by CloneActions, and each is walked by
    /// the matching Apply method.
    /// </summary>
    private List<ItemModifierAction> onEquipActions;
    private List<ItemModifierAction> onToolUseActions;
    private List<ItemModifierAction> onWeaponFireActions;
    private List<ItemModifierAction> onWeaponReloadActions;
    private List<ItemModifierAction> onWeaponHitActions;
    private List<ItemModifierAction> onWeaponCritActions;
    private List<ItemModifierAction> onDeathActions;
    private List<ItemModifierAction> onKillActions;
    private List<ItemModifierAction> onHealthChangeActions;
    private List<ItemModifierAction> onEquipperBeingHitActions;
    /// <summary>
    /// Filled by ScaleModifiers, which skips duplicate entries.
    /// </summary>
    private List<StatusEffectType> immunityList;
    /// <summary>
    /// Holds template actions only, as cloned by CloneActions.
    /// </summary>
    private List<ItemModifierAction> inherentActionList;
    /// <summary>
    /// Holds template clones plus modifier actions appended by ScaleModifiers. Indexes from
    /// GetModifierActionIndex refer to this list.
    /// </summary>
    private List<ItemModifierAction> actionList;

    protected string itemName;
    protected string itemBaseName;

    public bool viewedInInventory;
    /// <summary>
    /// Public level used to scale modifiers and to draw fake-replica modifiers. It also feeds the
    /// matter cost, the hash and the level comparer.
    /// </summary>
    public int itemLevel;

    protected bool itemIsQualityRevealedInBM;
    /// <summary>
    /// Set through the quality setter, then lowered by CalculateActualQuality or replaced by
    /// ApplyFakeness.
    /// </summary>
    protected ItemQuality itemActualQuality;

    protected string iconName;

    protected InventoryItem.Type itemType;
    protected InventoryItem.Flags itemFlags;

    /// <summary>
    /// Stored as a byte, so stack counts top out at 255.
    /// </summary>
    protected byte itemStack;
    protected byte itemMaxStack;

    private int randomPropertySeed;

    protected ItemResearch ongoingResearch;

    private int inventorySlotIndex;
    /// <summary>
    /// Starts at -1 and is set when RemoveFromContainer records the slot the item left.
    /// </summary>
    public int previousContainerSlotIndex = -1;

    /// <summary>
    /// Set by RemoveFromContainer to the container the item last left.
    /// </summary>
    public InventoryItemContainer previousContainer;
    /// <summary>
    /// Public and assigned outside this class. IsInAContainer and AddToContainer treat a non-null
    /// value as membership.
    /// </summary>
    public InventoryItemContainer container;

    /// <summary>
    /// Non-null exactly while the item is equipped, between Equip and Unequip.
    /// </summary>
    protected CrewMember character;
    private InventoryItem.EquipSlotType itemEquipSlot;

    /// <summary>
    /// These caches are written by the Set methods above and read through the matching getters.
    /// Each stays 0 until its setter runs.
    /// </summary>
    protected float itemActualStrength;
    protected float itemActualAgility;
    protected float itemActualSpeed;
    protected float itemActualIntelligence;
    protected float itemActualWillpower;
    protected float itemActualStamina;
    protected float itemActualToolUsageMultiplier;
    protected float itemActualAbilityCDMultiplier;
    protected float itemActualBulletRicochetChance;
    protected float itemActualEnergyRicochetChance;
    protected float itemActualFireDmgMult;
    protected float itemActualCorrDmgMult;
    protected float itemActualRadDmgMult;
    protected float itemActualFireDmgTransf;
    protected float itemActualCorrDmgTransf;
    protected float itemActualRadDmgTransf;
    protected float itemActualMeleeDmgBonus;
    protected float itemActualRangedDmgBonus;
    protected float itemActualAntiAirBonus;
    protected float itemActualCarryCapacity;
    protected float itemActualDamageBonus;
    protected float itemActualDmgReductionBonus;
    protected float itemActualHealingBonus;
    protected float itemActualDroneDmgBonus;
    protected float itemActualTurretDmgMult;
    protected float itemActualToolProcIncrease;
    protected float itemActualTwoHandedWpnDmgMult;
    protected float itemActualAntiBioMult;
    protected float itemActualAntiMetalMult;
    protected float itemActualDroneHealth;
    protected float itemActualTurretHealth;
    protected float itemActualHealth;
    protected float itemActualBlockChance;
    protected float itemActualBlockAmount;
    protected float itemActualReplicationChanceMult;
    protected float itemActualReplicationCostMult;
    protected float itemActualPriceMult;
    protected float itemActualLootDropChanceMult;
    /// <summary>
    /// Allocated once per item and overwritten in place by SetActualDmgReductionsBySource.
    /// </summary>
    protected float[] itemActualDmgReductionBySource = new float[14];
    protected float itemActualReloadTime;
    protected float itemActualClipSize;
    protected float itemActualFireRate;
    protected float itemActualCritRating;
    protected float itemActualMovementSpeed;
    protected float itemActualCritDmgMult;
    /// <summary>
    /// Unlike the other caches, this one is also adjusted by the tool-usage, healing-bonus and
    /// reload-time setters, so its value depends on the order the setters run in.
    /// </summary>
    protected float itemAdditionalDodgeBonus;
    protected float itemActualHitRating;
    protected float itemActualRange;
    protected float itemActualMoral;
    protected float itemActualFireResistance;
    protected float itemActualCorrosionResistance;
    protected float itemActualRadiationResistance;
    protected float itemActualFireDmg;
    protected float itemActualCorrDmg;
    protected float itemActualRadDmg;
    protected float itemActualHealthLeech;
    protected float itemActualKnockbackReduction;
    protected float itemActualAuraEffectMult;
    protected float itemActualThreatMult;
    protected float itemActualLastBulletMult;
    protected float itemActualResurrectionCostMult;
    protected float itemActualBulletLeech;
    protected float itemActualMinDmg;
    protected float itemActualMaxDmg;
    /// <summary>
    /// Stays 0 unless an override of SetActualWeight writes it.
    /// </summary>
    protected float itemActualWeight;
    /// <summary>
    /// This is the value ActualPrice and ActualBlackMarketPrice return until an override of
    /// SetActualPrice writes the field.
    /// </summary>
    protected float itemActualPrice = 666f;

    /// <summary>
    /// The starting value of marketIndex. Compare against it to tell whether a market index has
    /// been assigned.
    /// </summary>
    public const byte InvalidMarketIndex = byte.MaxValue;
    private byte marketItemIndex = byte.MaxValue;
}
