/*
 * Turns inventory items, map targets, crew members, ships and hackable objects into field
 * sequences on a NetPacket and rebuilds them from one. Each Write method has a matching Read
 * method that must consume the same fields in the same order and with the same sizes, because the
 * packet carries no field tags. Nested objects reuse the item pair: crew equipment and ship
 * defence objects are written inline with WriteInventoryItemToPacket. Every public Read wraps a
 * private Unsafe reader in a try/catch that logs and returns null. The last methods pack floats
 * and 2D vectors into single bytes for compact position data.
 */
using UnityEngine;


public class NetUtils
{
    /// <summary>
    /// Writes a fixed header (base name, modifier names, quality, type, level, flags) and then
    /// optional and type-specific fields. ReadInventoryItemFromPacketUnsafe uses the header bytes
    /// to decide which of those later fields to read.
    /// </summary>
    public static void WriteInventoryItemToPacket(NetPacket p, InventoryItem item)
    {
        p.Write(item.baseName);
        // The modifier count goes out as one byte, so the reader allocates exactly that many name
        // slots before the names that follow.
        p.Write((byte)item.modifiers.Count);
        foreach (ItemModifier mod in item.modifiers)
        {
            p.Write(mod.name);
        }
        p.Write((byte)item.quality);
        p.Write((byte)item.type);
        p.Write((byte)item.itemLevel);
        p.Write((byte)item.flags);

        // A display name is sent for fake items of any quality, and otherwise only for artifact,
        // legendary and ultimate items. The reader repeats this test on the flags and quality it
        // has already read.
        if (item.fake)
        {
            // write its name
            p.Write(item.name);
        }
        else if (item.quality == ItemQuality.artifact || item.quality == ItemQuality.legendary || item.quality == ItemQuality.ultimate)
        {
            // just write its name
            p.Write(item.name);
        }

        // The stack size is present only when the item is stackable, and the reader checks the
        // stackable bit in the flags byte to match.
        if (item.stackable)
        {
            p.Write(item.stack);
        }

        //item specific data
        if (item.type == InventoryItem.Type.misc)
        {
            // The misc subtype is written ahead of the switch so the reader has it before it
            // creates the item. The credits case below depends on it.
            p.Write((byte)((InventoryMiscItem)item).stats.miscType);
        }
        // Each item type adds its own tail: three upgrade bools for weapons, two for armour, one
        // for helmets, a credit amount for credits items and a seed for tools. Other types add
        // nothing.
        switch (item.type)
        {
            case InventoryItem.Type.weapon:
                {
                    InventoryWeaponItem weapon = (InventoryWeaponItem)item;
                    p.Write(weapon.superAcidFluidsActive);
                    p.Write(weapon.nanoMaterialsActive);
                    p.Write(weapon.magneticMonopolyActive);
                }
                break;
            case InventoryItem.Type.armour:
                {
                    InventoryArmorItem armor = (InventoryArmorItem)item;
                    p.Write(armor.resilienceOptimizedLatticesActive);
                    p.Write(armor.reflectiteAlloysActive);
                }
                break;
            case InventoryItem.Type.helmet:
                {
                    InventoryHelmetItem helmet = (InventoryHelmetItem)item;
                    p.Write(helmet.resilienceOptimizedLatticesActive);
                }
                break;
            case InventoryItem.Type.misc:
                {
                    // Only credits misc items carry an extra value, their base credit amount.
                    // Other misc subtypes end after the subtype byte.
                    if (((InventoryMiscItem)item).stats.miscType == MiscItemType.credits)
                    {
                        p.Write(((CreditsMiscItem)((InventoryMiscItem)item).stats).creditsBaseAmount);
                    }
                }
                break;
            case InventoryItem.Type.tool:
                {
                    InventoryToolItem tool = (InventoryToolItem)item;
                    p.Write(tool.randomSeed);
                }
                break;
        }
    }

    /// <summary>
    /// On any exception while parsing, this logs the message and returns null rather than throwing.
    /// Callers such as the crew and ship readers get null and carry on reading the packet from
    /// wherever the failed read stopped.
    /// </summary>
    public static InventoryItem ReadInventoryItemFromPacket(NetPacket p)
    {
        try
        {
            return ReadInventoryItemFromPacketUnsafe(p);
        }
        catch (System.Exception e)
        {
            Debug.LogError("NetUtils.ReadInventoryItemFromPacket: Something went wrong: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads every field into locals first, then builds the item through
    /// InventoryManager.CreateFromSaveData, then applies flags, name, stack and type-specific
    /// upgrades. The trailing fields are read even when creation returns null, so the packet
    /// position stays in step with the writer.
    /// </summary>
    private static InventoryItem ReadInventoryItemFromPacketUnsafe(NetPacket p)
    {
        string baseName;
        string name = string.Empty;
        byte mods = 0;
        string[] modNames = null;
        byte qualityRaw, typeRaw;
        byte miscType = 0;
        byte flags = 0;
        int itemLevel;
        bool fake, stackable;
        int randomProModSeed=0;
        byte stack = 0;
        bool unidentified = false;

        baseName = p.ReadString();
        mods = p.ReadByte();
        modNames = new string[mods];
        for (int i = 0; i < mods; i++)
        {
            modNames[i] = p.ReadString();
        }
        qualityRaw = p.ReadByte();
        typeRaw = p.ReadByte();
        itemLevel = p.ReadByte();
        flags = p.ReadByte();
        // The single flags byte holds several bits. Fake, stackable and unidentified are pulled
        // out here, and favourite is tested later directly on the same value.
        InventoryItem.Flags f = (InventoryItem.Flags)flags;
        fake = (f & InventoryItem.Flags.fake) != InventoryItem.Flags.none;
        stackable = (f & InventoryItem.Flags.stackable) != InventoryItem.Flags.none;
        unidentified = (f & InventoryItem.Flags.unidentified) != InventoryItem.Flags.none;

        // This mirrors the writer's name rule. Fake items always carry a name; non-fake items
        // carry one only at artifact, legendary or ultimate quality.
        if (!fake)
        {
            if (qualityRaw == (byte)ItemQuality.artifact || qualityRaw == (byte)ItemQuality.legendary || qualityRaw == (byte)ItemQuality.ultimate)
            {
                name = p.ReadString();
            }
        }
        else
        {
            name = p.ReadString();
        }
        

        if (stackable)
        {
            stack = p.ReadByte();
        }
       
        // The misc subtype byte comes after the stack, the same position as in the writer.
        if (typeRaw == (byte)InventoryItem.Type.misc)
        {
            miscType = p.ReadByte();
        }
        
        // The item type byte is not passed to CreateFromSaveData. It only chooses which trailing
        // fields to read below.
        InventoryItem item = Singleton<InventoryManager>.instance.CreateFromSaveData(baseName, modNames, (ItemQuality)qualityRaw, itemLevel, false, -1, 0);
        if (item != null)
        {
            item.fake = fake;
            item.favourite = (f & InventoryItem.Flags.favourite) != InventoryItem.Flags.none;
            item.unidentified = unidentified;
        }

        if (item != null && fake)
        {
            item.SetName(name, baseName);
        }
        else if (item != null)
        {
            // For non-fake high-quality items, a null or empty name leaves whatever name the item
            // was created with.
            if (qualityRaw == (byte)ItemQuality.artifact || qualityRaw == (byte)ItemQuality.legendary || qualityRaw == (byte)ItemQuality.ultimate)
            {
                if (name != string.Empty && name != null)
                    item.SetName(name, baseName);
            }
        }
        if (item != null && stackable)
        {
            item.stack = stack;
        }
        
        // Each case reads its fields whatever happens to the item. The upgrades are applied only
        // when the created item has the expected class, and each Activate call runs only for bits
        // that are true.
        switch ((InventoryItem.Type)typeRaw)
        {
            case InventoryItem.Type.weapon:
                {
                    bool superAcid = p.ReadBool();
                    bool nanoMat = p.ReadBool();
                    bool magMono = p.ReadBool();

                    InventoryWeaponItem weapon = item as InventoryWeaponItem;
                    if (weapon != null)
                    {
                        if (superAcid) weapon.ActivateSuperAcidFluids();
                        if (nanoMat) weapon.ActivateNanoMaterials();
                        if (magMono) weapon.ActivateMagneticMonopoly();
                    }
                }
                break;
            case InventoryItem.Type.armour:
                {
                    bool ros = p.ReadBool();
                    bool ref_alloy = p.ReadBool();

                    InventoryArmorItem armor = item as InventoryArmorItem;
                    if (armor != null)
                    {
                        if (ros) armor.ActivateResilienceOptimizedLattices();
                        if (ref_alloy) armor.ActivateReflectiteAlloys();
                    }
                }
                break;
            case InventoryItem.Type.helmet:
                {
                    bool ros = p.ReadBool();

                    InventoryHelmetItem helmet = item as InventoryHelmetItem;
                    if (helmet!=null && ros)
                    {                        
                        helmet.ActivateResilienceOptimizedLattices();
                    }
                }
                break;
            case InventoryItem.Type.misc:
                {
                    if (miscType == (byte)MiscItemType.credits)
                    {
                        int amount = p.ReadInt();
                        InventoryCreditsMiscItem creditsItem = (InventoryCreditsMiscItem)item;
                        creditsItem.SetCredits(amount);
                    }
                }
                break;
            case InventoryItem.Type.tool:
                {
                    // The tool seed is kept in a local and applied after the switch. For every
                    // other type it stays 0, so every non-null item ends up with
                    // SetRandomPropertySeed called, using 0 for non-tools.
                    randomProModSeed = p.ReadInt();
                }
                break;
        }

        if (item != null)
        {
            item.SetRandomPropertySeed(randomProModSeed);
        }

        return item;
    }

    /// <summary>
    /// Writes the map target's common fields, then an optional quest block behind a presence bool,
    /// then a tail chosen by target type. Byte casts keep only the low 8 bits of the ID's
    /// lower-range fields, such as coordinates and danger levels.
    /// </summary>
    public static void WriteMapTargetToPacket(NetPacket p, MapTarget target)
    {
        p.Write((ushort)target.ID);

        p.Write(target.targetName);
        p.Write(target.seed);
        p.Write((byte)target.mapType);
        p.Write((byte)target.targetType);
        p.Write((byte)target.icon);
        // Coordinates are sent as single bytes. For example, an x of 260 arrives as 4.
        p.Write((byte)target.x);
        p.Write((byte)target.y);
        p.Write((byte)target.dangerLevel);
        p.Write((byte)target.mapGenerationInitialDangerLevel);
        p.Write((byte)target.artifactsToBeGenerated);

        p.Write(target.claimed);
        p.Write(target.mapRevealed);
        p.Write((sbyte)target.bossType);
        p.Write(target.spawnsBoss);
        p.Write(target.previouslyVisited);
        // A quest is sent only when it exists and is not completed, so the completed bool written
        // below is always false.
        bool upToDateQuest = (target.quest!=null && !target.quest.completed);
        p.Write(upToDateQuest);
        if (upToDateQuest)
        {
            p.Write(target.quest.data.name);
            p.Write(target.quest.questSeed);
            p.Write((byte)target.quest.questLevel);
            p.Write(target.quest.completed);
            p.Write((byte)target.quest.questGiver);
            p.Write(target.quest.recentlyRequested);
        }

        // Planets add four floats and an int in the order the reader expects. Enemy ships add
        // their stronghold ID, and wormholes add rank and stability. Strongholds and other types
        // add nothing.
        switch (target.targetType)
        {
            case MapTargetType.planet:
                {
                    PlanetTarget planet = (PlanetTarget)target;
                    p.Write(planet.maximumPopulation);
                    p.Write(planet.tradeAmount);
                    p.Write(planet.militaryProg);
                    p.Write(planet.military);
                    p.Write(planet.timeClaimed);
                } break;
            case MapTargetType.enemyShip:
                {
                    EnemyShipTarget enemy = (EnemyShipTarget)target;
                    // When there is no stronghold, -1 is sent. The reader treats any ID that is
                    // missing from the galaxy's target list as "no stronghold".
                    p.Write(enemy.stronghold != null ? enemy.stronghold.ID : -1);
                } break;
            case MapTargetType.strongHold:
                {

                } break;
            case MapTargetType.wormhole:
                {
                    WormholeTarget wh = (WormholeTarget)target;
                    p.Write((byte)wh.rank);
                    p.Write(wh.stable);
                } break;
        }

    }

    /// <summary>
    /// Like the other wrappers, this logs and returns null on any parse exception. The galaxy
    /// argument is only used to link enemy ships to their strongholds.
    /// </summary>
    public static MapTarget ReadMapTargetFromPacket(NetPacket p, GalaxyMapData galaxy)
    {
        try
        {
            return ReadMapTargetFromPacketUnsafe(p, galaxy);
        }
        catch (System.Exception e)
        {
            Debug.LogError("NetUtils.ReadMapTargetFromPacket: Something went wrong: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads the whole common header and the quest block first, creates the target with
    /// MapTarget.Create, and applies its values. The type-specific tail is read only after
    /// creation, so if Create returns null the method returns before reading that tail.
    /// </summary>
    private static MapTarget ReadMapTargetFromPacketUnsafe(NetPacket p, GalaxyMapData galaxy)
    {
        ushort ID;
        string targetName;
        int seed;
        byte mapType;
        byte targetType;
        byte icon;
        byte x;
        byte y;
        byte dangerLevel;
        byte mgDangerLevel;
        bool claimed, mapRevealed, spawnsBoss, previouslyVisited; 
        sbyte bossType;

        string questName = null;
        int questSeed = 0;
        byte questLevel = 1;
        byte questGiver = 0;
        bool questComplete = false;
        bool recentlyRequested = true;

        int dummyData = 0;

        ID = p.ReadUShort();
        targetName = p.ReadString();
        seed = p.ReadInt();
        mapType = p.ReadByte();
        targetType = p.ReadByte();
        icon = p.ReadByte();
        x = p.ReadByte();
        y = p.ReadByte();
        dangerLevel = p.ReadByte();
        mgDangerLevel = p.ReadByte();
        // This byte is the writer's artifactsToBeGenerated value. It is copied straight back into
        // that field below.
        dummyData = p.ReadByte();
        claimed = p.ReadBool();
        mapRevealed = p.ReadBool();
        bossType = p.ReadSByte();
        spawnsBoss = p.ReadBool();
        previouslyVisited = p.ReadBool();

        bool queststate = p.ReadBool();
        if (queststate)
        {
            questName = p.ReadString();
            questSeed = p.ReadInt();
            questLevel = p.ReadByte();
            questComplete = p.ReadBool();
            questGiver = p.ReadByte();
            recentlyRequested = p.ReadBool();
        }

        // Creation needs only the icon, position and type. Name, seed, danger level and map type
        // are supplied separately through SetValues.
        MapTarget target = MapTarget.Create(icon, x, y, (MapTargetType)targetType);
        if (target == null)
        {
            return null;
        }

        // ClaimThis or UnClaimThis is called explicitly in both cases, so the received claim state
        // is the one that ends up set.
        target.SetValues(targetName, seed, 0, dangerLevel, false, (MapTargetType)targetType, mapType, 0);
        target.mapGenerationInitialDangerLevel = mgDangerLevel;
        target.artifactsToBeGenerated = dummyData;
        target.mapRevealed = mapRevealed;
        target.SetID(ID);
        target.SetBoss((BossType)bossType);
        if (spawnsBoss) target.ActivateBoss();
        if (claimed)
        {
            target.ClaimThis();
        }
        else
        {
            target.UnClaimThis();
        }
        if (previouslyVisited)
        {
            target.SetAsVisited();
        }

        // Each case reads exactly the fields its writer case wrote. Stronghold and other types
        // have no tail, which matches the writer.
        switch ((MapTargetType)targetType)
        {
            case MapTargetType.planet:
                {
                    float maxPop = p.ReadFloat();
                    float tradeAmount = p.ReadFloat();
                    float mProg = p.ReadFloat();
                    int mLevel = p.ReadInt();
                    float timeClaimed = p.ReadFloat();
                    PlanetTarget planet = (PlanetTarget)target;
                    planet.SetPlanetData(maxPop, tradeAmount, mProg, mLevel, timeClaimed, 0f);
                }
                break;
            case MapTargetType.enemyShip:
                {
                    EnemyShipTarget enemy = (EnemyShipTarget)target;
                    int sID = p.ReadInt();
                    // The stronghold is looked up in the galaxy's existing list at read time. A
                    // link is made only if a StrongholdTarget with that ID is already present
                    // there. Otherwise the ID is consumed and the ship stays unlinked.
                    StrongholdTarget stronghold = (galaxy != null && galaxy.mapTargetList.ContainsKey(sID)) ? galaxy.mapTargetList[sID] as StrongholdTarget : null;
                    if (stronghold != null)
                    {
                        stronghold.AddShip(enemy);
                        enemy.SetStronghold(stronghold);
                    }
                }
                break;
            case MapTargetType.wormhole:
                {
                    byte wormholeClass = p.ReadByte();
                    bool stability = p.ReadBool();
                    WormholeTarget wh = target as WormholeTarget;
                    if (wh != null)
                    {
                        wh.SetClass(wormholeClass);
                        if (stability) wh.Stabilize();
                    }
                }

                    break;
        }

        //quest
        if (queststate)
        {
            // The quest is rebuilt from its name, giver, seed and level. When the sender's
            // recentlyRequested flag is false, the quest is then marked as old.
            target.SetRandomQuest(questName, (QuestGiverType)questGiver, questSeed, questLevel, questComplete);

            if (!recentlyRequested)
            {
                target.quest.MarkAsOld();
            }
        }

        return target;

    }

    /// <summary>
    /// Writes identity, stats and appearance in a fixed order, then five presence bools, then only
    /// the equipment items that are present. All five bools come before any item so the reader
    /// knows in advance which items follow.
    /// </summary>
    public static void WriteCrewMemberToPacket(NetPacket p, CrewMember member)
    {
        p.Write(member.baseName);
        p.Write((byte)member.cloneGeneration);
        p.Write((byte)member.stats.gender);
        p.Write((byte)member.stats.level);
        p.Write(member.stats.experience);
        p.Write((ushort)member.stats.freeTP);

        p.Write(member.stats.baseHP);
        p.Write(member.stats.strength);
        p.Write(member.stats.agility);
        p.Write(member.stats.speed);
        p.Write(member.stats.intelligence);
        p.Write(member.stats.willpower);
        p.Write(member.stats.stamina);

        // Each appearance part is sent as its sheet index, then its sheet number as chars, then
        // its colour. The reader names these T and S in that order.
        p.Write((char)member.hairModel.sheetIndex);
        p.Write((char)member.hairModel.sheetNumber);
        p.Write(member.hairColor);
        p.Write((char)member.bodyModel.sheetIndex);
        p.Write((char)member.bodyModel.sheetNumber);
        p.Write(member.bodyColor);
        p.Write((char)member.faceModel.sheetIndex);
        p.Write((char)member.faceModel.sheetNumber);
        p.Write(member.faceColor);
        p.Write((char)member.accessoryModel.sheetIndex);
        p.Write((char)member.accessoryModel.sheetNumber);
        p.Write(member.accessoryColor);

        // A slot counts as equipped only if it is non-null and is not the shared empty
        // placeholder, so placeholders are never serialized.
        bool hasWeapon = member.weapon != null && member.weapon != InventoryWeaponItem.empty;
        bool hasSecondary = member.secondaryWeapon != null && member.secondaryWeapon != InventoryWeaponItem.empty;
        bool hasArmor = member.armor != null && member.armor != InventoryArmorItem.empty;
        bool hasHelmet = member.helmet != null && member.helmet != InventoryHelmetItem.empty;
        bool hasTool = member.tool != null && member.tool != InventoryToolItem.empty;

        p.Write(hasWeapon);
        p.Write(hasSecondary);
        p.Write(hasArmor);
        p.Write(hasHelmet);
        p.Write(hasTool);

        if(hasWeapon)
        {
            WriteInventoryItemToPacket(p, member.weapon);
        }
        if (hasSecondary)
        {
            WriteInventoryItemToPacket(p, member.secondaryWeapon);
        }
        if (hasArmor)
        {
            WriteInventoryItemToPacket(p, member.armor);
        }
        if (hasHelmet)
        {
            WriteInventoryItemToPacket(p, member.helmet);
        }
        if (hasTool)
        {
            WriteInventoryItemToPacket(p, member.tool);
            // The tool's usage mode follows the tool item. The reader reads it as one byte right
            // after the tool.
            p.Write(member.tool.usageContainer.mode);
        }
    }

    public static CrewMember ReadCrewMemberFromPacket(NetPacket p)
    {
        try
        {
            return ReadCrewMemberFromPacketUnsafe(p);
        }
        catch (System.Exception e)
        {
            Debug.LogError("NetUtils.ReadCrewMemberFromPacket: Something went wrong: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads everything up to the equipment flags, creates the crew member through CrewManager,
    /// applies stats, then reads the flagged items in writer order (weapon, secondary, armor,
    /// helmet, tool plus mode byte), and finally sets looks.
    /// </summary>
    private static CrewMember ReadCrewMemberFromPacketUnsafe(NetPacket p)
    {
        string baseName = p.ReadString();
        byte cloneGen = p.ReadByte();
        EntityGender gender = (EntityGender) p.ReadByte();
        byte lvl = p.ReadByte();
        float exp = p.ReadFloat();
        ushort ftp = p.ReadUShort();

        float hp = p.ReadFloat();
        float str = p.ReadFloat();
        float agi = p.ReadFloat();
        float spd = p.ReadFloat();
        float inte = p.ReadFloat();
        float will = p.ReadFloat();
        float stam = p.ReadFloat();

        char hairT = p.ReadChar();
        char hairS = p.ReadChar();
        Color hairColor = p.ReadColor();
        char bodyT = p.ReadChar();
        char bodyS = p.ReadChar();
        Color bodyColor = p.ReadColor();
        char faceT = p.ReadChar();
        char faceS = p.ReadChar();
        Color faceColor = p.ReadColor();
        char accT = p.ReadChar();
        char accS = p.ReadChar();
        Color accColor = p.ReadColor();

        bool hasWeapon = p.ReadBool();
        bool hasSecondary = p.ReadBool();
        bool hasArmor = p.ReadBool();
        bool hasHelmet = p.ReadBool();
        bool hasTool = p.ReadBool();

        // The crew member is created from the base name only. Every other value below overwrites
        // what creation set.
        CrewMember crew = Singleton<CrewManager>.instance.Create(baseName, false);

        crew.cloneGeneration = cloneGen;
        crew.stats.SetGender(gender);
        crew.stats.level = lvl;
        crew.stats.experience = exp;
        // Experience needed for the next level is not sent. It is recomputed from the received
        // level.
        crew.stats.experienceToNextLvl = EntityStats.ExperienceNeededToLvl(lvl);
        crew.stats.SetFreeTP(ftp);

        // The parameter order differs from the wire order: wire is hp, str, agi, spd, int, will,
        // stam, while this call passes str, agi, spd, stam, int, will, hp.
        crew.stats.SetPrimaryStats(str, agi, spd, stam, inte, will, hp, 1, 0f, "No name");
        // These placeholders cover the case where the secondary weapon or tool flag is false.
        // Weapon, armor and helmet are filled in with ?? after the reads instead.
        crew.secondaryWeapon = InventoryWeaponItem.empty;
        crew.tool = InventoryToolItem.empty;

        if (hasWeapon)
        {
            crew.weapon = ReadInventoryItemFromPacket(p) as InventoryWeaponItem;
        }
        if (hasSecondary)
        {
            crew.secondaryWeapon = ReadInventoryItemFromPacket(p) as InventoryWeaponItem;
        }
        if (hasArmor)
        {
            crew.armor = ReadInventoryItemFromPacket(p) as InventoryArmorItem;
        }
        if (hasHelmet)
        {
            crew.helmet = ReadInventoryItemFromPacket(p) as InventoryHelmetItem;
        }
        if (hasTool)
        {
            crew.tool = ReadInventoryItemFromPacket(p) as InventoryToolItem;
            byte toolMode = p.ReadByte();
            if (crew.tool != null && crew.tool.usageContainer!=null)
            {
                crew.tool.usageContainer.ForceSetMode(toolMode);
            }
        }

        // A slot that was absent, or whose item read returned null or was of the wrong class,
        // falls back to the empty placeholder here.
        crew.weapon = crew.weapon ?? InventoryWeaponItem.empty;
        crew.armor = crew.armor ?? InventoryArmorItem.empty;
        crew.helmet = crew.helmet ?? InventoryHelmetItem.empty;

        crew.InitActualStats();

        // The arguments pass sheet number (S) before sheet index (T) for each part, in face, body,
        // hair, accessory order.
        crew.SetLooks(faceS, faceT, faceColor, bodyS, bodyT, bodyColor, hairS, hairT, hairColor, accS, accT, accColor);

        return crew;
    }

    /// <summary>
    /// Writes the name, layout index and room count, then for each room its type and its installed
    /// defence objects as hardpoint plus full item. NPC and vacuum-cleaner data close the record.
    /// </summary>
    public static void WriteShipToPacket(NetPacket p, ShipData ship)
    {
        p.Write(ship.name);
        p.Write((sbyte)ship.layout.layoutIndex);
        p.Write((byte)ship.rooms.Length);
        for (int i = 0; i < ship.rooms.Length; i++)
        {
            ShipRoomData room = ship.rooms[i];
            p.Write((byte)room.roomType);
            p.Write((byte)room.installedDefenceObjects.Count);
            for (int j = 0; j < room.installedDefenceObjects.Count; j++)
            {
                p.Write(room.installedDefenceObjects[j].hardpoint);
                WriteInventoryItemToPacket(p, room.installedDefenceObjects[j].item);
            }
        }
        p.Write(ship.npcs);
        p.Write(ship.vacuumCleaners);
    }

    public static ShipData ReadShipFromPacket(NetPacket p)
    {
        try
        {
            return ReadShipFromPacketUnsafe(p);
        }
        catch (System.Exception e)
        {
            Debug.LogError("NetUtils.ReadShipFromPacket: Something went wrong: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// The ship is built from the layout template and then patched room by room. Every room and
    /// defence byte is read even when the ship or a room is missing, so the reads stay aligned with
    /// the writer.
    /// </summary>
    private static ShipData ReadShipFromPacketUnsafe(NetPacket p)
    {
        string name = p.ReadString();
        sbyte layout = p.ReadSByte();
        ShipData ship = null;
        // The layout index is read as a signed byte, the same size as the writer's cast.
        ShipTemplateData t = MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(layout);
        if(t!=null && name!=null)
        {
            ship = new ShipData(t, name);
        }

        byte count = p.ReadByte();
        for (int i = 0; i < count; i++)
        {
            // Received rooms beyond the template's room count are read and discarded.
            ShipRoomData room = (ship!=null && i < ship.rooms.Length) ?
                ship.rooms[i] : null;
            byte type = p.ReadByte();
            if(room!=null) room.ChangeRoomType((MainShipRoomType)type);
            byte dCount = p.ReadByte();
            for (int j = 0; j < dCount; j++)
            {
                byte hardpoint = p.ReadByte();
                InventoryItem item = ReadInventoryItemFromPacket(p);
                if(room!=null)
                    room.AddDefenceObject(hardpoint, (InventoryShipDefenceMiscItem)item);
            }
        }
        // The NPC count is read as a uint and the vacuum flag as a bool, in writer order.
        uint npcs = p.ReadUInt();
        ship.SetNPCs(npcs);
        bool vacuums = p.ReadBool();
        ship.SetHasVacuumCleaners(vacuums);
        return ship;
    }

    /// <summary>
    /// Writes a type byte and then the identifying data for that type: room ID plus control ID, the
    /// entity itself, or the trap ID. Other hackable types write only the type byte.
    /// </summary>
    public static void WriteHackableToPacket(NetPacket p, IHackable hackable)
    {
        p.Write((byte)hackable.hackableType);
        switch(hackable.hackableType)
        {
            case HackableType.roomControl:
                {
                    RoomControl rc = (RoomControl)hackable.GetHackedObject<RoomControl>();
                    p.Write(rc.room.roomID);
                    p.Write(rc.id);
                }
                break;
            case HackableType.entity:
                {
                    GameEntity entity = hackable.GetHackedObject<GameEntity>();
                    p.Write(entity);
                }
                break;
            case HackableType.trap:
                {
                    Trap t = hackable.GetHackedObject<Trap>();
                    p.Write(t.id);
                }
                break;
        }
    }

    public static IHackable ReadHackableFromPacket(NetPacket p)
    {
        try
        {
            return ReadHackableFromPacketUnsafe(p);
        }
        catch (System.Exception e)
        {
            Debug.LogError("NetUtils.ReadHackableFromPacket: Something went wrong: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Resolves the hackable from IDs against objects that already exist locally. Null is returned
    /// when the room, control or trap is not found, when the type has no case here, or when the
    /// trap is not a TrapMine.
    /// </summary>
    private static IHackable ReadHackableFromPacketUnsafe(NetPacket p)
    {
        HackableType hType = (HackableType)p.ReadByte();
        IHackable targetHackable = null;
        switch(hType)
        {
            case HackableType.roomControl:
                {
                    ushort roomID = p.ReadUShort();
                    byte controlID = p.ReadByte();
                    Room r = MonoSingleton<IMap>.instance.GetRoom(roomID);
                    if (r != null)
                    {
                        RoomControl rc = r.GetRoomControl(controlID);
                        if (rc != null)
                        {
                            // The IHackable is taken from a component on the room control's
                            // object, not from the control itself.
                            targetHackable = rc.GetComponent(typeof(IHackable)) as IHackable;
                        }
                    }
                }
                break;
            case HackableType.entity:
                {
                    GameEntity entity = p.ReadEntity();
                    targetHackable = entity;
                }
                break;
            case HackableType.trap:
                {
                    byte trapID = p.ReadByte();
                    // Traps are looked up by ID in the Trap NetObjectManager. Only TrapMine
                    // instances are returned; any other trap type leaves the result null.
                    Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(trapID);
                    TrapMine tMine = trap as TrapMine;
                    if(tMine != null)
                    {
                        targetHackable = tMine;
                    }
                }
                break;
        }
        return targetHackable;
    }

    /// <summary>
    /// Maps an offset over [0, 2 × room floor height] onto 0..255, clamping values outside that
    /// range. With no room it returns 127. For example, with height 5, an offset of 5 gives p =
    /// 0.5, and 255 × 0.5 = 127.5 truncates to 127.
    /// </summary>
    public static byte CompressFloorOffset(float offset, Room room)
    {
        if(room == null)
        {
            return 127;
        }
        // The clamp keeps p within [0, 1], so the byte cast cannot wrap.
        float p = Mathf.Clamp(offset / (2f * room.floorBoundaries.height), 0f,1f);
        return (byte)((byte.MaxValue) * p);
    }

    public static float DecompressFloorOffset(byte offset, Room room)
    {
        if (room == null)
        {
            return 0.5f;
        }
        // This is the inverse scaling. With height 5, byte 127 gives 127 / 255 × 10 ≈ 4.98, so
        // precision is about 1/255 of the range and truncation in the compressor biases values
        // slightly downward. With no room it returns 0.5.
        float p = (float)offset / (float)byte.MaxValue;
        return p * (2f * room.floorBoundaries.height);
    }

    /// <summary>
    /// Linearly maps value from [min, max] onto 0..255 with truncation and no clamping, so value
    /// must lie within the range and max must differ from min. For example, min 0, max 10 and value
    /// 2.5 give 63.75, which becomes 63.
    /// </summary>
    public static byte CompressFloatToByte(float value, float min, float max)
    {
        return (byte)((byte.MaxValue) * ((value-min)/(max-min)));        
    }

    /// <summary>
    /// The inverse of CompressFloatToByte. For example, 63 with range 0..10 gives 63 / 255 × 10 ≈
    /// 2.47.
    /// </summary>
    public static float DecompressFloatFromByte(byte value, float min, float max)
    {
        return min + ((float)value / (float)byte.MaxValue) * (max-min);
    }

    /// <summary>
    /// Clamps each component to [-maxValue, maxValue], shifts it into [0, 2 × maxValue], and scales
    /// it to a byte, writing x then y. With the default maxValue of 2, x = 1 becomes 3, and 255 × 3
    /// / 4 = 191.25 truncates to 191.
    /// </summary>
    public static void CompressVector2(NetPacket p, Vector2 vec, float maxValue=2f)
    {
        // Shifting before scaling makes negative components map to the low byte values. Zero lands
        // at 127, not exactly in the middle.
        vec.x = maxValue + Mathf.Clamp(vec.x, -maxValue, maxValue);
        vec.y = maxValue + Mathf.Clamp(vec.y, -maxValue, maxValue);

        p.Write((byte)(((float)byte.MaxValue)*vec.x / (2f * maxValue)));
        p.Write((byte)(((float)byte.MaxValue) * vec.y / (2f * maxValue)));
    }

    public static Vector2 DecompressVector2(NetPacket p, float maxValue=2f)
    {
        byte x = p.ReadByte();
        byte y = p.ReadByte();
        // The inverse of CompressVector2 for the same maxValue. For example, 191 gives 4 × 191 /
        // 255 − 2 ≈ 0.996, and 127 gives about −0.008, so a zero input comes back slightly
        // negative.
        return new Vector2(2f * maxValue * x / ((float)byte.MaxValue) - maxValue, 2f * maxValue * y / ((float)byte.MaxValue) - maxValue);
    }

}    
