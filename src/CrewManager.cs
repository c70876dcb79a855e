/*
 * Keeps the player's crew in a list, in join order unless SortCrew reorders it, and in a
 * byte-keyed table for lookup by ID. Both collections are built only when the constructed object
 * is the singleton instance. Create and AddMemberToCrew add a member, give it the lowest free ID
 * and raise OnAddCrewMember. RemoveMemberFromCrew drops the member and raises OnRemoveCrewMember.
 * CreateRandom builds a member outside the crew, fits gear that depends on the class of its rolled
 * tool, and only then joins it to the crew. Capacity comes from the number of living-quarters
 * modules on the player ship.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class CrewManager : Singleton<CrewManager>
{
    public enum CrewMemberTypes
    {
        Random,
        TutorialVanguard,
        TutorialMedic,
        TutorialMarine
    }

    /// <summary>
    /// Slots added to the base capacity of 5 for each living-quarters module.
    /// </summary>
    public const int CrewCapacityIncreasePerLivingQuarters = 3;

    public delegate void OnCrewChangeCB(CrewMember member);

    /// <summary>
    /// Subscribers get the affected member. Each event is checked for null before it is raised, so
    /// having no subscribers is allowed.
    /// </summary>
    public event OnCrewChangeCB OnAddCrewMember;
    public event OnCrewChangeCB OnRemoveCrewMember;
    public event OnCrewChangeCB OnCrewMemberUpdate;

    /// <summary>
    /// List order decides GetCrewMemberIndex, and which 10 members GetCrewLevel averages.
    /// </summary>
    List<CrewMember> crewMembers;
    /// <summary>
    /// Maps each member's id to that member. Ids come from FindFreeID, so a key can be reused after
    /// its member is removed.
    /// </summary>
    Dictionary<byte, CrewMember> crewMemberTable;

    public int teleportRoomID = -1;
    public bool hasTeleported = false;

    /// <summary>
    /// If this object is not the singleton instance, the constructor returns early and both
    /// collections stay null.
    /// </summary>
    public CrewManager()
    {
        if (!isInstance)
        {
            return;
        }

        crewMembers = new List<CrewMember>();
        crewMemberTable = new Dictionary<byte, CrewMember>();
    }

    public List<CrewMember> crew
    {
        get { return crewMembers; }
    }

    /// <summary>
    /// Returns true as soon as one member is dead. An empty crew gives false.
    /// </summary>
    public bool CrewHasDeadMembers
    {
        get
        {
            foreach (var member in crew)
            {
                if (member.dead)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Returns true if at least one member has freeTP above zero.
    /// </summary>
    public bool CrewHasUnspentTP
    {
        get
        {
            foreach (var member in crew)
            {
                if (member.stats.freeTP > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True only when the crew is non-empty and every member is dead. Null or empty gives false,
    /// and any living member gives false at once.
    /// </summary>
    public bool IsCrewDead
    {
        get
        {
            //unless specifically changed, crew shouldn't be dead
            if (crewMembers == null || crewMembers.Count == 0)
            {
                return false;
            }

            foreach (var member in crewMembers)
            {
                if (!member.dead)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// The check is strict. With 0 living quarters (capacity 5), six members are overburdened and
    /// five are not.
    /// </summary>
    public bool IsOverburdened
    {
        get { return crewMembers.Count > CrewMaxCapacity; }
    }

    /// <summary>
    /// Capacity is 5 plus 3 per living-quarters module, so 2 modules give 11. If GameManager, its
    /// ship or playerShip is null, the module count stays 0 and the result is 5.
    /// </summary>
    public int CrewMaxCapacity
    {
        get
        {
            int crewCapacity = 5;
            int numLivingQuarters = 0;

            if (GameManager.instance != null && GameManager.instance.ship != null && GameManager.instance.ship.playerShip != null)
            {
                numLivingQuarters = GameManager.instance.ship.playerShip.GetNumberOfModules(MainShipRoomType.livingQuarters);
            }

            crewCapacity += (numLivingQuarters * CrewCapacityIncreasePerLivingQuarters);
            return crewCapacity;
        }
    }

    /// <summary>
    /// Returns the capacity the ship would have with one living-quarters room fewer. With 2 modules
    /// that is 11 - 3 = 8. Other room types leave the capacity unchanged.
    /// </summary>
    public int GetCrewMaxCapacityWithoutRoom(MainShipRoomType roomType)
    {
        if (roomType == MainShipRoomType.livingQuarters)
        {
            return CrewMaxCapacity - CrewCapacityIncreasePerLivingQuarters;
        }

        return CrewMaxCapacity;
    }

    /// <summary>
    /// Returns the lowest key from 0 to 254 not in the table. If ids 0, 1 and 3 are taken, it
    /// returns 2. If 0 to 254 are all taken, it returns 255.
    /// </summary>
    byte FindFreeID()
    {
        for (byte b = 0; b < 255; b++)
        {
            if (!crewMemberTable.ContainsKey(b))
            {
                return b;
            }
        }

        return 255;
    }

    /// <summary>
    /// Returns null when no member holds that id.
    /// </summary>
    public CrewMember FindCrewMember(byte memberID)
    {
        if (crewMemberTable.ContainsKey(memberID))
        {
            return crewMemberTable[memberID];
        }
        return null;
    }

    /// <summary>
    /// Builds a new list on each call, in crew order, so callers may change it freely.
    /// </summary>
    public List<CrewMember> GetAllDeadCrewMembers()
    {
        List<CrewMember> deadMembers = new List<CrewMember>();
        foreach (CrewMember member in crewMembers)
        {
            if (member.dead)
            {
                deadMembers.Add(member);
            }
        }
        return deadMembers;
    }

    /// <summary>
    /// When addToCrew is true, the member is appended, given an id and registered before
    /// OnAddCrewMember fires. When it is false, the member is only constructed. partOfCrew is not
    /// set here; the flag goes to the CrewMember constructor. Unlike AddMemberToCrew, there is no
    /// duplicate check.
    /// </summary>
    public CrewMember Create(string name, bool addToCrew = true)
    {
        CrewMember crewMember = new CrewMember(name, addToCrew);
        if (addToCrew)
        {
            crewMembers.Add(crewMember);
            crewMember.id = FindFreeID();
            crewMemberTable.Add(crewMember.id, crewMember);

            if (OnAddCrewMember != null)
            {
                OnAddCrewMember(crewMember);
            }
        }
        return crewMember;
    }

    /// <summary>
    /// The member is built with addToCrew false, so all gear is fitted before AddMemberToCrew
    /// raises OnAddCrewMember.
    /// </summary>
    public CrewMember CreateRandom(int level = 1, bool addToCrew = true, CrewMemberTypes memberType = CrewMemberTypes.Random, CharacterClass characterClass = CharacterClass.none)
    {
        string name = NameGenerator.instance.GetName();

        CrewMember member = new CrewMember(name, false);

        member.stats.SetGender(Utils.FlipCoin() ? EntityGender.male : EntityGender.female);
        member.UpdateBodyModel();
        member.AddEmptyItems();
        // Actual stats are set up before the tutorial tool rolls read RemainingWeight through
        // weaponSecondaryPredicate.
        member.InitActualStats();

        // Random.Range on ints excludes its maximum, so level + 1 keeps level as a possible
        // result. Level 5 gives item levels 3 to 5, level 2 gives 1 to 2, and level 1 always gives
        // 1.
        int lowerLevelRange = Mathf.Max(1, level - 2);
        int weaponLevel = UnityEngine.Random.Range(lowerLevelRange, level + 1);
        int armorLevel = UnityEngine.Random.Range(lowerLevelRange, level + 1);
        int toolLevel = UnityEngine.Random.Range(lowerLevelRange, level + 1);
        int helmetLevel = UnityEngine.Random.Range(lowerLevelRange, level + 1);

        // Keeps items that can be equipped and whose minimum item level does not exceed the
        // requested level. Helmets in every case, and armor in the tutorial cases, use this
        // filter.
        Predicate<Loot> LootValidityTable = delegate(Loot x) { return x.canBeEquipped && !(x.minILvl > level); };

        // Every switch case replaces this default before it is used.
        Predicate<Loot> weaponPredicate = delegate(Loot x) { return x.canBeEquipped && !(x.minILvl > level); };
        // Reads the weight left when an item is rolled, so armor and helmet rolls account for the
        // gear assigned before them.
        Predicate<InventoryItem> weaponSecondaryPredicate = delegate(InventoryItem x) { return x.actualWeight < member.actualStats.RemainingWeight();};

        switch (memberType)
        {
            case CrewMemberTypes.Random:
                // Picks one of the enum values 1 to 5, because the upper bound 6 is excluded.
                CharacterClass charClass = (CharacterClass)UnityEngine.Random.Range(1, 6);

                // Casts each tool candidate to ToolItem, so every candidate in the tool pool must
                // be a ToolItem for the cast to succeed.
                weaponPredicate = delegate(Loot x) { return ((ToolItem)x).characterClassToggle == charClass && x.canBeEquipped && !(x.minILvl > level); };

                // The tool roll has no weight check; only the primary predicate filters it.
                Predicate<InventoryItem> secondPredicate = delegate { return true; };

                // A failed roll, or one of the wrong type, falls back to InventoryToolItem.empty,
                // so member.tool is never null when its baseStats are read below.
                member.tool = InventoryManager.instance.CreateRandom(InventoryItem.Type.tool, toolLevel, weaponPredicate, secondPredicate, QualityTable.startItem, false, true, true, true) as InventoryToolItem ?? InventoryToolItem.empty;
                // Actual stats are set up again after stat generation, before any weapon or armor
                // roll reads RemainingWeight.
                CrewMember.GenerateRandomStats(level, ref member);
                member.InitActualStats();

                // Branches on the class toggle of the tool actually rolled. A toggle that matches
                // none of the five branches leaves weapon and armor unset, and only the helmet
                // coin flip follows.
                if (member.tool.baseStats.characterClassToggle == CharacterClass.engineer)
                {
                    // Engineers get a ranged weapon that is two-handed 90% of the time, capped by
                    // the weight left after the tool.
                    member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, false, Utils.FlipCoin(0.9f), member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;

                    // Only light armor lighter than the remaining weight is allowed. The level is
                    // checked against member.stats.level, not the level argument.
                    Predicate<Loot> armorPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.light && x.weight < member.actualStats.RemainingWeight(); };

                    // weaponSecondaryPredicate re-checks the weight of the rolled item against the
                    // weight left after the weapon.
                    member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, armorPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                }
                else if (member.tool.baseStats.characterClassToggle == CharacterClass.marine)
                {
                    // Only use a symmetric weapon pair if not generating a gun. Currently, doesn't make sense to have both elements of a two handed gun pair be the same color
                    // (prevents duplicating the reload process). A completely symmetric pair of knives, however, is fine.
                    var couldLeftHandDuplicateRightHand = Utils.FlipCoin(0.2f);
                    var melee = member.tool.baseStats.lootName != "Automatic Reloader" && Utils.FlipCoin(0.4f); // Don't do melee if Reloader, a guaranteed two-handed ranged piece of gear.
                    // A two-handed request needs the 80% no-duplicate outcome and the 65% flip, so
                    // about 52% of marines ask for a two-handed weapon.
                    var twoHanded = !couldLeftHandDuplicateRightHand && Utils.FlipCoin(0.65f);

                    member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, melee, twoHanded, member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;
                    
                    // Make a symmetric pair if we didn't generate a two-handed weapon (so it's relatively sensible for a marine to have) and the coin toss passes.
                    if (!member.weapon.baseStats.isTwoHanded && couldLeftHandDuplicateRightHand)
                    {
                        // The second weapon matches the first's melee or ranged kind, is
                        // one-handed, and is capped by the weight left after the first. Marines
                        // get no armor from this branch.
                        member.secondaryWeapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, member.weapon.baseStats.isMelee, false, member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;
                    }
                }
                else if (member.tool.baseStats.characterClassToggle == CharacterClass.medic)
                {
                    // Medics get a ranged weapon that is two-handed 10% of the time.
                    member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, false, Utils.FlipCoin(0.1f), member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;

                    Predicate<Loot> armorPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.light && x.weight < member.actualStats.RemainingWeight(); };

                    member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, armorPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                }
                else if (member.tool.baseStats.characterClassToggle == CharacterClass.scout)
                {
                    // Scouts always get a ranged two-handed weapon.
                    member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, false, true, member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;

                    Predicate<Loot> armorPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.light && x.weight < member.actualStats.RemainingWeight(); };

                    member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, armorPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                }
                else if (member.tool.baseStats.characterClassToggle == CharacterClass.vanguard)
                {
                    // The conditional operator binds last, so either named tool forces melee;
                    // otherwise melee has a 75% chance.
                    bool isMelee = member.tool.baseStats.lootName == "Kinetic Shield" || member.tool.baseStats.lootName == "Assault Frame" ? true : Utils.FlipCoin(0.75f);

                    // A melee weapon is never two-handed here. A ranged one is two-handed 10% of
                    // the time.
                    member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, isMelee, isMelee ? false : Utils.FlipCoin(0.1f), member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;

                    // Vanguards are the only random class limited to heavy armor.
                    Predicate<Loot> armorPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.heavy && x.weight < member.actualStats.RemainingWeight(); };

                    member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, armorPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                }

                // Rolled after armor, so the weight check in weaponSecondaryPredicate includes the
                // armor's weight.
                if (Utils.FlipCoin())
                {
                    member.helmet = InventoryManager.instance.CreateRandom(InventoryItem.Type.helmet, helmetLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryHelmetItem ?? InventoryHelmetItem.empty;
                }

                break;

            case CrewMemberTypes.TutorialVanguard:
                // The tutorial tool is fixed by loot name, and unlike the random case its roll is
                // weight-checked. The weapon is melee and one-handed. Armor uses
                // LootValidityTable, so any armor type can appear.
                weaponPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.lootName == "Kinetic Shield"; };
                member.tool = InventoryManager.instance.CreateRandom(InventoryItem.Type.tool, toolLevel, weaponPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryToolItem ?? InventoryToolItem.empty;
                CrewMember.GenerateRandomStats(level, ref member);
                member.InitActualStats();
                member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, true, false, member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;
                member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                if (Utils.FlipCoin())
                {
                    member.helmet = InventoryManager.instance.CreateRandom(InventoryItem.Type.helmet, helmetLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryHelmetItem ?? InventoryHelmetItem.empty;
                }
                break;

            case CrewMemberTypes.TutorialMedic:
                // The tutorial medic tool is fixed by name, and the ranged weapon is two-handed
                // half the time.
                weaponPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.lootName == "Nanobot Injector"; };
                member.tool = InventoryManager.instance.CreateRandom(InventoryItem.Type.tool, toolLevel, weaponPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryToolItem ?? InventoryToolItem.empty;

                CrewMember.GenerateRandomStats(level, ref member);
                member.InitActualStats();
                member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, false, Utils.FlipCoin(0.5f), member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;
                member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                if (Utils.FlipCoin())
                {
                    member.helmet = InventoryManager.instance.CreateRandom(InventoryItem.Type.helmet, helmetLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryHelmetItem ?? InventoryHelmetItem.empty;
                }
                break;
            case CrewMemberTypes.TutorialMarine:
                // The tutorial marine tool is fixed by name, with the same weapon odds as the
                // tutorial medic.
                weaponPredicate = delegate(Loot x) { return x.canBeEquipped && x.minILvl <= member.stats.level && x.lootName == "Automatic Reloader"; };
                member.tool = InventoryManager.instance.CreateRandom(InventoryItem.Type.tool, toolLevel, weaponPredicate, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryToolItem ?? InventoryToolItem.empty;
                CrewMember.GenerateRandomStats(level, ref member);
                member.InitActualStats();
                member.weapon = InventoryManager.instance.CreateRandomWeapon(weaponLevel, false, Utils.FlipCoin(0.5f), member.actualStats.RemainingWeight()) as InventoryWeaponItem ?? InventoryWeaponItem.empty;
                member.armor = InventoryManager.instance.CreateRandom(InventoryItem.Type.armour, armorLevel, LootValidityTable,  weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryArmorItem ?? InventoryArmorItem.empty;
                if (Utils.FlipCoin())
                {
                    member.helmet = InventoryManager.instance.CreateRandom(InventoryItem.Type.helmet, helmetLevel, LootValidityTable, weaponSecondaryPredicate, QualityTable.startItem, false, true, true, true) as InventoryHelmetItem ?? InventoryHelmetItem.empty;
                }
                break;
        }

        if (addToCrew)
        {
            // Joining goes through AddMemberToCrew, which sets partOfCrew, assigns the id and
            // raises OnAddCrewMember.
            Singleton<CrewManager>.instance.AddMemberToCrew(member);
        }

        return member;
    }

    /// <summary>
    /// Members not flagged partOfCrew are ignored, so no update event fires for them.
    /// </summary>
    public void UpdateCrewMember(CrewMember member)
    {
        if (OnCrewMemberUpdate != null && member.partOfCrew)
        {
            OnCrewMemberUpdate(member);
        }
    }

    /// <summary>
    /// partOfCrew is set before the duplicate check. Re-adding a member already in the crew only
    /// sets the flag again, with no new id and no event.
    /// </summary>
    public void AddMemberToCrew(CrewMember member)
    {
        member.partOfCrew = true;

        if (crew.Contains(member))
        {
            return;
        }

        crew.Add(member);
        member.id = FindFreeID();

        crewMemberTable.Add(member.id, member);

        if (OnAddCrewMember != null)
        {
            OnAddCrewMember(member);
        }
    }

    /// <summary>
    /// The table entry is removed only if it still maps to this same member, so an id now held by
    /// another member stays registered. partOfCrew is not cleared. The event fires only if the
    /// member was in the list.
    /// </summary>
    public void RemoveMemberFromCrew(CrewMember member)
    {
        if (crewMembers.Contains(member))
        {
            crewMembers.Remove(member);
            if (crewMemberTable.ContainsKey(member.id))
            {
                CrewMember tempMember = crewMemberTable[member.id];

                if (tempMember == member)
                {
                    crewMemberTable.Remove(member.id);
                }
            }

            if (OnRemoveCrewMember != null)
            {
                OnRemoveCrewMember(member);
            }
        }

    }

    /// <summary>
    /// Averages the levels of at most the first 10 members in list order, truncating toward zero.
    /// Levels 3, 4 and 4 give 11 / 3 = 3.67, returned as 3. An empty crew returns 0 before the
    /// do-while loop reads index 0.
    /// </summary>
    public int GetCrewLevel()
    {
        int level = 0;

        int i = 0;

        if (crewMembers.Count == 0)
        {
            return level;
        }

        do
        {
            level += crewMembers[i].stats.level;
            i++;
        }
        while ((i < 10) && (i < crewMembers.Count));

        level = (int)((float)level / (float)i);

        return level;
    }

    /// <summary>
    /// Returns the member's position in list order, or -1 when it is not in the crew.
    /// </summary>
    public int GetCrewMemberIndex(CrewMember member)
    {
        for (int b = 0; b < crewMembers.Count; b++)
        {
            CrewMember member2 = crewMembers[b];

            if (member2 == member)
            {
                return b;
            }
        }

        return -1;
    }

    /// <summary>
    /// Raises OnAddCrewMember again for every current member, so listeners that subscribed after
    /// members joined still receive each one.
    /// </summary>
    public void BroadcastCrewMembers()
    {
        foreach (var member in crewMembers)
        {
            if (OnAddCrewMember != null)
            {
                OnAddCrewMember(member);
            }
        }
    }

    /// <summary>
    /// Sorts the given list in place, or the crew list itself when null is passed. Members whose
    /// order is not 255 come first by order value. With orders 2, 255 and 0, the result is 0, 2,
    /// 255.
    /// </summary>
    public void SortCrew(List<CrewMember> members = null)
    {
        (members ?? crewMembers).Sort((x, y) =>
        {
            // When both orders are 255, the members are compared by character class instead.
            if (x.order == 255 && y.order == 255)
            {
                CharacterClass xClass = x.stats.characterClass;
                CharacterClass yClass = y.stats.characterClass;

                if (xClass == yClass) return 0;
                // Members with class none sort after all others whose order is 255.
                if (xClass == CharacterClass.none) return 1;
                if (yClass == CharacterClass.none) return -1;

                return xClass.CompareTo(yClass);
            }

            return x.order.CompareTo(y.order);
        });
    }
}
