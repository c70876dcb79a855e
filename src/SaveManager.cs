/*
 * Writes the whole game into a versioned binary save file and rebuilds it later, either on local
 * disk or in Steam cloud storage depending on SteamManager.instance.cloudEnabled. SaveGame writes
 * five sections in a fixed order: settings, game state, world, crew and inventory. LoadGame reads
 * them back in the same order through matching Load* methods. Both directions share per-record
 * writers and readers for map targets, crew members, items, loot and ships, so each Save* method
 * and its Load* counterpart together define the byte layout. Reads pass file version numbers so
 * that older files fall back to defaults for fields they lack, and files below MinVersion are
 * refused. Helper methods list, count, delete and copy save files.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Extensions;

/// <summary>
/// Holds no per-save state of its own, only constants. Every value goes straight between the
/// SaveFile stream and the game managers. No section markers are written between the sections, so a
/// field added to or removed from any Save* method must be matched by a read at the same position
/// in the paired Load* method. Otherwise every later read in the file is shifted.
/// </summary>
public class SaveManager : Singleton<SaveManager>
{
    #region Constants

    /// <summary>
    /// Current save format number. LoadGameState also passes it as the version argument when
    /// reading the ship-market flag. Any new field written here needs a matching versioned read in
    /// the loader.
    /// </summary>
    public const int Version = 91;
    /// <summary>
    /// IsFileSupportedByGame compares only against this lower bound. For example, a file with
    /// header version 53 is refused and one with 54 is accepted. GetListOfSavedGames deletes
    /// refused files from cloud storage.
    /// </summary>
    public const int MinVersion = 54;
    /// <summary>
    /// Upper limit checked by HasFreeSaveSlots against the number of supported saves found by
    /// GetListOfSavedGames.
    /// </summary>
    public const int MaxSaveFiles = 50;

    /// <summary>
    /// Appended by GetFileName for named saves. GetListOfSavedGames and CopySaveFilesToCloud also
    /// filter on it, so files with any other ending are ignored when listing or copying.
    /// </summary>
    private const string saveExtension = ".sav";

    #endregion

    #region Loading

    //Starts loading a game by selecting the SceneGame and then setting all necessary sytems from the file given
    public bool LoadGame(SaveFile<PrivateersSaveHeader> file)
    {
        // Any exception thrown while reading, such as from a truncated file or a shifted layout,
        // lands in the catch below. Callers therefore only ever see false, never an exception.
        try
        {
            //The file may already have been opened and loaded, then we can not (and don't need to) load again
            if (!file.hasBeenOpenedForLoading) {
                // Load reads the header, which both the support check and the start-question flag
                // below depend on. A file returned by GetSaveFile has already been loaded, so this
                // guard stops it from being loaded a second time.
                file.Load();
            }
            
            //Check if the save file is supported by the game
            if (!IsFileSupportedByGame(file))
            {
                Debug.LogError("Save file '" + file.name + "' is not supported by this version of the game.");
                return false;
            }

            //Carry over whether the start questions have already been answered
            if (file.header.hasAnsweredStartQuestions) {
                // Only a set flag is carried over. A false flag in the header leaves the
                // GameManager's current value untouched.
                GameManager.instance.SetHasAnsweredStartQuestions();
            }

            //Load different parts of the save file
            //Important: The file has to be loaded in the correct order so that the memory is read in correctly!
            LoadSettings(file);
            // Each Load* step leaves the stream at the start of the next section. LoadGameState
            // must also run before LoadCrew, because it stores the loaded map target and the
            // landing-party crew indices that LoadCrew remaps once the crew is sorted.
            LoadGameState(file);
            LoadWorld(file);
            // LoadCrew checks isLoadedMapTargetSet and loadedLandingPartyList, which LoadGameState
            // may have filled in. Moving this call earlier would lose the landing-party remapping.
            LoadCrew(file);
            LoadInventory(file);

            return true;
        }
        catch (Exception e)
        {
            // Sections already read before the exception have been applied to the managers. The
            // error flag below is the only signal to the rest of the game that the load stopped
            // partway.
            Debug.LogError("An error occured when loading save file '" + file.name + "'!" + e.Message + e.StackTrace);
            GameManager.instance.SetErrorOccuredDuringLoading();
            return false;
        }
    }

    #endregion

    #region Saving

    //Starts saving the game state by serializing all different parts of the game into a binary file
    public void SaveGame(string saveName, long playTime = 0)
    {
        //Check if the save folder already exists
        if (!Directory.Exists(SettingsManager.savePath))
        {
            Directory.CreateDirectory(SettingsManager.savePath);
        }

        //Generate save game name from save name
        string fileName = GetFileName(saveName);

        //Use the quick save name if no save name is given
        saveName = saveName ?? Language.GetTranslationByOriginal("Quick Save");

        // GetFileName ran before saveName received its default. A null name therefore maps to the
        // fixed quick.save file, while the header receives the translated "Quick Save" display
        // name. The second constructor argument chooses cloud or local storage, the same switch
        // that SaveExists and DeleteSaveFile use.
        SaveFile<PrivateersSaveHeader> file = new SaveFile<PrivateersSaveHeader>(fileName, SteamManager.instance.cloudEnabled);
        //The default header is written at the start of the file, but we first have to update it with the savegame specific values such as the save name
        file.Save(saveName, playTime);
        //Save all parts of the save file
        SaveSettings(file);
        // SaveGameState continues right after the settings block that SaveSettings left in the
        // stream. This sequence must match LoadGame's order exactly, because the sections are read
        // back with no markers between them.
        SaveGameState(file);
        SaveWorld(file);
        SaveCrew(file);
        SaveInventory(file);
        // Close is called only after the last section has been written. Nothing is written to the
        // file after this point.
        file.Close();
    }

    //Deletes a file by its name
    public bool DeleteSave(string saveName)
    {
        // The existence check runs first, so an unknown name returns false without touching
        // storage. Both this check and the delete go through GetFileName, so "My Save" and
        // "my_save" refer to the same file.
        if (!SaveExists(saveName))
        {
            return false;
        }
        return DeleteSaveFile(GetFileName(saveName));
    }

    /// <summary>
    /// Takes a full file name as built by GetFileName, not a save name. In cloud mode it returns
    /// Steam's own result for the delete. Locally, any exception from File.Delete, for example from
    /// a locked file, is logged as a warning and returned as false. File.Delete does not throw for
    /// a file that does not exist, so that case returns true.
    /// </summary>
    private bool DeleteSaveFile(string fileName) {
        if (SteamManager.instance.cloudEnabled) {
            return Steamworks.SteamRemoteStorage.FileDelete(fileName);
        }
        else {
            try {
                File.Delete(fileName);
            }
            catch (Exception e) {
                Debug.LogWarning("Could not delete save file '" + fileName + "': " + e.Message);
                return false;
            }
            return true;
        }
    }

    //Checks if this save file is supported by the game
    public bool IsFileSupportedByGame(SaveFile<PrivateersSaveHeader> file)
    {
        // Only the lower bound is checked, so a header version above Version is accepted as well.
        return file.header.version >= MinVersion;
    }

    //Checks if there is a save file by a certain name
	public bool SaveExists(string saveName)
    {
        // In cloud mode only cloud storage is checked, so a local file with the same name counts
        // as missing. In local mode a missing save folder returns false before the file itself is
        // checked.
        if (SteamManager.instance.cloudEnabled) {
            if (!Steamworks.SteamRemoteStorage.FileExists(GetFileName(saveName))) {
                return false;
            }
        }
        else {
            if (!Directory.Exists(SettingsManager.savePath))
            {
                return false;
            }
            if (!File.Exists(GetFileName(saveName)))
            {
                return false;
            }
        }
        return true;
    }

    //Generates a save file name from a save game name
    public string GetFileName(string saveName) {
        // A null name means a quick save and always maps to the same file. That name ends in
        // ".save", not saveExtension, so the listing methods, which filter on saveExtension, do
        // not pick it up.
        if (saveName == null) {
            return SettingsManager.savePath + "quick.save";
        }
        // Spaces and question marks become underscores and the result is lowercased. For example,
        // "My Save?" becomes savePath + "my_save_.sav". Different names can map to one file this
        // way: "A B" and "a_b" both give "a_b.sav".
        saveName = saveName.Replace(' ', '_').Replace('?', '_');
        string file = SettingsManager.savePath + saveName.ToLower() + saveExtension;
        return file;
    }

    //Used by the main menu to get a sample file to read the save game name, play time and date saved
    public SaveFile<PrivateersSaveHeader> GetSaveFile(string saveName)
    {
        // Returns null both when the save is missing and when loading it throws. A file that is
        // returned has already been loaded, so passing it to LoadGame skips the second Load call.
        if (!SaveExists(saveName))
        {
            return null;
        }

        string fileName = GetFileName(saveName);

        try
        {
            SaveFile<PrivateersSaveHeader> file = new SaveFile<PrivateersSaveHeader>(fileName, SteamManager.instance.cloudEnabled);
            file.Load();
            return file;
        }
        catch (Exception)
        {
            Debug.LogError("An error occured when trying to open save file '" + fileName + "'!");
            return null;
        }
    }

    //Saves the global game settings such as control or volume settings
    private void SaveSettings(SaveFile<PrivateersSaveHeader> file)
    {
        // The six warning flags come first, in this exact order. LoadSettings reads them at the
        // same positions, each with its own minimum file version.
        file.Write(SettingsManager.instance.disintegrateWarningDisabled);
        file.Write(SettingsManager.instance.loadFuelWarningDisabled);
        file.Write(SettingsManager.instance.dismissCrewMemberWarningDisabled);
        file.Write(SettingsManager.instance.sellAllWarningDisabled);
        file.Write(SettingsManager.instance.sellReplicasWarningDisabled);
        file.Write(SettingsManager.instance.fuelConversionWarningDisabled);
        // The formation enum is narrowed to a char here and read back as a char, with line1 as the
        // default for files that lack it.
        file.Write((char) SettingsManager.instance.landingPartyFormation);
        // Tightness is stored only for formation values 1 to 5. LoadSettings loops over the same
        // five values in the same order.
        for (int i = 1; i <= 5; ++i) {
            file.Write(SettingsManager.instance.GetFormationTightness((Formation) i));
        }
        file.Write((char)SettingsManager.instance.ASSLevel);
        file.Write((byte) SettingsManager.instance.inventorySortFlags);
        file.Write((byte) SettingsManager.instance.inventorySortType);

        //Save tutorial message confirmations
        file.Write(72);
        // An int count of 72 is written ahead of the flags, so LoadSettings loops over the stored
        // count. Each flag is mapped back to a TutorialMessage by its position.
        for (int i = 0; i < 72; ++i) {
            file.Write(TutorialManager.instance.tutorialConfirmed[i]);
        }
    }

    //Saves the game state such as current game/map position, tech tree progress or faction relationships
    private void SaveGameState(SaveFile<PrivateersSaveHeader> file)
    {
        Ship ship = GameManager.instance.ship;
        // When this instance is a network client or a network error has been recorded, the
        // original map position and fuel are stored instead of the current values. In that case no
        // pending ship event and no combat landing party are saved either.
        bool errorErasesPartOfState = (NetworkManager.instance.isClient || NetworkManager.instance.errorEncountered);
        //Save first map tile position
        file.Write(errorErasesPartOfState ? ship.origMapX : ship.mapX);
        file.Write(errorErasesPartOfState ? ship.origMapY : ship.mapY);

        //Save credits, matter, and fuel
        file.Write(ship.credits);
        file.Write(ship.matter);
        file.Write(errorErasesPartOfState ? ship.origFuel : ship.fuel);

        //Save research points, whether item or artifact research is paused, and TechTree
        file.Write(ResearchManager.instance.researchPoints);
        file.Write(ResearchManager.instance.itemsPaused);
        file.Write(ResearchManager.instance.artifactsPaused);
        file.Write(TechTree.local.techStates);

        //Save reputation with the factions
        file.Write(ship.GetReputation(Faction.cyborg, true));
        file.Write(ship.GetReputation(Faction.imperium, true));
        file.Write(ship.GetReputation(Faction.pacifier, true));
        file.Write(ship.GetReputation(Faction.glorious, true));
        file.Write(ship.GetReputation(Faction.trychfilian, true));
        file.Write(ship.GetReputation(Faction.primordial, true));

        //Save distance traveled afetr the last rotocraft encounter
        file.Write(ship.distanceTravelledSinceLastEncounter);

        //Save gems
        file.Write(GameManager.instance.localGems.gems);
        file.Write(GameManager.instance.localGems.collectecGems);

        //Save story line event progress
        file.Write((byte)8);
        // A count byte precedes the per-event flag bytes. LoadGameState reads as many flags as
        // that byte says and applies only indices below StoryLineEvent.numEvents.
        for (StoryLineEvent e = StoryLineEvent.strangerEncounter; e < StoryLineEvent.numEvents; ++e) {
            file.Write(ProgressManager.instance.GetEventFlags(e));
        }

        //Save enemy/planet first encouner progress and planets
        file.Write((byte)9);
        // Each group writes an encountered flag followed by its encounter planet. LoadGameState
        // reads these as a bool and a ushort, and ignores group indices the game does not know.
        for (EnemyEncounterGroup e = EnemyEncounterGroup.forestNative; e < EnemyEncounterGroup.numGroups; ++e) {
            file.Write(FirstEncounterHandler.instance.HasBeenEncountered(e, true));
            file.Write(FirstEncounterHandler.instance.GetEncounterPlanet(e, true));
        }

        //Save start dialog results
        if (StartGameDialogData.instance == null) {
            // With no dialog data a zero count is written, so the loader reads no question and
            // answer pairs.
            file.Write((byte)0);
        }
        else {
            // The question count, each question index and each answer are all narrowed to single
            // bytes.
            file.Write((byte)StartGameDialogData.instance.questions.Count);
            foreach (StartGameQuestion q in StartGameDialogData.instance.questions) {
                file.Write((byte)q.index);
                file.Write((byte)q.answer);
            }
        }

        //Save unique planet/structure events before encountering them
        file.Write(GameManager.instance.uniqueEvents.Count);
        foreach (KeyValuePair<int, ushort> p in GameManager.instance.uniqueEvents) {
            file.Write(p.Key);
            file.Write(p.Value);
        }

        //Save ship event if there is one
        ShipEvent shipEvent = GameManager.instance.shipEvent;
        // Only the event's name is stored. LoadGameState looks the event up again through
        // ShipEventHandler and queues it only after the player's ship data has been restored.
        if (shipEvent != null && !errorErasesPartOfState) {
            file.Write(true);
            file.Write(shipEvent.name);
        }
        else {
            file.Write(false);
        }

        //Save party members for combat start if applicable
        if (GameManager.instance.scene == GameManager.Scene.combatMode) {
            // No party is stored while someone is fighting, when the party is dead, in
            // multiplayer, after a network problem or in the tutorial galaxy. A map whose ID is -1
            // is skipped as well. Each of these cases writes only a false flag.
            if (LandingPartyHandler.instance.IsSomeoneInCombat()
                || LandingPartyHandler.instance.landingPartyDead 
                || NetworkManager.instance.isInMultiplayer 
                || errorErasesPartOfState
                || GameManager.instance.currentlyInTutorialGalaxy) {
                file.Write(false);
            }
            else if (MapManager.instance.map.ID == -1) {
                file.Write(false);
            }
            else {
                file.Write(true);
                file.Write(MapManager.instance.map.ID);
                List<Character> chars = LandingPartyGrid.instance.GetCharactersInOrder(false);
                List<CrewMember> charMembers = new List<CrewMember>();
                // On hard difficulty, dead and incapacitated characters are dropped before
                // writing, so only the remaining fighters are restored on load.
                if (GameManager.instance.difficulty == Difficulty.hard) {
                    chars.RemoveAll(c => c.dead || c.incapacitated);
                }
                chars.ForEach(c => charMembers.Add(c.crewMember));
                // The party is sorted with SortCrew before writing. The written count is the
                // number of remaining members, followed by that many crew indices.
                CrewManager.instance.SortCrew(charMembers);
                file.Write(charMembers.Count);
                foreach (CrewMember member in charMembers) {
                    // Crew indices are narrowed to bytes. LoadCrew uses them as positions in the
                    // member list as read from the file, before that list is sorted.
                    byte memberIndex = (byte) CrewManager.instance.GetCrewMemberIndex(member);
                    file.Write(memberIndex);
                }
            }
        }
        else {
            file.Write(false);
        }

        //Save the number of care packages collected 
        file.Write(GameManager.instance.CarePackagesCollected);

        //Save player's ship data
        SaveShip(file, ship.playerShip);

        //Save playthrough attributes
        file.Write(GameManager.instance.localPlaythrough);
        file.Write(GameManager.instance.localPlaythroughStartLevel);

        //Save ship market if player has already bought a ship
        MarketStationTarget shipMarketTarget = MapManager.instance.originalGalaxy.shipMarket;
        // The ship market is saved only when one exists and the player's ship has a merchant room.
        // It uses the same SaveGalaxyMapTarget record as world targets, and LoadGameState reads it
        // back as a market station.
        bool useShipMarket = shipMarketTarget != null && GameManager.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.merchantRoom);
        file.Write(useShipMarket);
        if (useShipMarket) {
            SaveGalaxyMapTarget(file, shipMarketTarget);
        }
    }

    //Saves the world state at the moment the player saved the game: every planet, stronghold, enemy ship, market station and the wormhole
    private void SaveWorld(SaveFile<PrivateersSaveHeader> file)
    {
        // Each group is an int count followed by that many target records. The order is planets,
        // strongholds, enemy ships, market stations and then the wormhole, and it must match
        // LoadWorld. Strongholds come before ships because an enemy ship's record refers to its
        // stronghold by ID.
        file.Write(MapManager.instance.originalGalaxy.planets.Count);
        foreach (MapTarget planet in MapManager.instance.originalGalaxy.planets) {
            SaveGalaxyMapTarget(file, planet);
        }

        file.Write(MapManager.instance.originalGalaxy.strongholds.Count);
        foreach (MapTarget stronghold in MapManager.instance.originalGalaxy.strongholds) {
            SaveGalaxyMapTarget(file, stronghold);
        }

        file.Write(MapManager.instance.originalGalaxy.ships.Count);
        foreach (MapTarget ship in MapManager.instance.originalGalaxy.ships) {
            SaveGalaxyMapTarget(file, ship);
        }

        file.Write(MapManager.instance.originalGalaxy.marketStations.Count);
        foreach (MapTarget ms in MapManager.instance.originalGalaxy.marketStations) {
            SaveGalaxyMapTarget(file, ms);
        }

        // A flag precedes the wormhole record, so a galaxy without a wormhole writes only false.
        bool hasWormhole = MapManager.instance.originalGalaxy.wormhole != null;
        file.Write(hasWormhole);
        if (hasWormhole) {
            SaveGalaxyMapTarget(file, MapManager.instance.originalGalaxy.wormhole);
        }
    }

    //Saves the local crew state, promotions/level ups, order of standing, etc. as well as their stats
    private void SaveCrew(SaveFile<PrivateersSaveHeader> file)
    {
        // Each crew record is followed by that member's order value. LoadCrew reads them in pairs
        // and reads the order as a byte.
        file.Write(CrewManager.instance.crew.Count);
        foreach (CrewMember member in CrewManager.instance.crew)
        {
            SaveCrewMember(file, member);
            file.Write(member.order);
        }
    }

    //Saves all the inventory, from recent list to research list and items the player equipped
    private void SaveInventory(SaveFile<PrivateersSaveHeader> file) {
        //Save generic inventory
        file.Write(InventoryManager.instance.miscItems.Count);
        // Each item's slot is written inside its own record, which lets the loader place
        // containers' items back at their positions.
        foreach (InventoryItem item in InventoryManager.instance.miscItems) {
            SaveInventoryItem(file, item);
        }

        //Save ship container list
        file.Write(InventoryManager.instance.shipStorageContainers.Count);
        foreach (InventoryItemContainer container in InventoryManager.instance.shipStorageContainers) {
            // The count comes from NumberOfItems, while the loop writes only non-null slots. The
            // loader reads exactly that many item records, so the two numbers must agree. Each
            // item keeps its position through inventorySlot, which LoadInventory passes back to
            // AddToInventory.
            file.Write(container.NumberOfItems);
            for (int i = 0; i < container.Size; ++i) {
                if (container[i] != null) {
                    SaveInventoryItem(file, container[i]);
                }
            }
        }

        //Save research lab container list
        file.Write(InventoryManager.instance.researchLabContainers.Count);
        // Same layout as the ship containers. On load the i-th stored container is matched to the
        // i-th research lab container by position.
        foreach (InventoryItemContainer container in InventoryManager.instance.researchLabContainers) {
            file.Write(container.NumberOfItems);
            for (int i = 0; i < container.Size; ++i) {
                if (container[i] != null) {
                    SaveInventoryItem(file, container[i]);
                }
            }
        }

        //Save research archive
        file.Write(InventoryManager.instance.ResearchArchive.Count);
        // Only the values are written. The loader uses each record's ItemName as its archive key.
        foreach (var kvp in InventoryManager.instance.ResearchArchive) {
            SaveResearchItemData(file, kvp.Value);
        }

        //Save pinned consumable skill bar buttons
        file.Write(InventoryManager.instance.SkillBarConsumableButtonItemTemplateNames.Count);
        foreach (string itemName in InventoryManager.instance.SkillBarConsumableButtonItemTemplateNames) {
            file.Write(itemName);
        }

        //Save crafting cube
        file.Write(InventoryManager.instance.CraftingCube.NumberOfItems);
        // Same count-then-non-null-slots layout as the containers. LoadInventory puts each item
        // back at its saved slot.
        for (int i = 0; i < InventoryManager.instance.CraftingCube.Size; ++i) {
            if (InventoryManager.instance.CraftingCube[i] != null) {
                SaveInventoryItem(file, InventoryManager.instance.CraftingCube[i]);
            }
        }
    }
       
    //Saves research item archive data
    private void SaveResearchItemData(SaveFile<PrivateersSaveHeader> file, ResearchItemData data) {
        // Eleven fields in a fixed order, read back one by one by LoadResearchItemData, which
        // accepts them from file version 36 on.
        file.Write(data.ItemName);
        file.Write(data.NumResearchedPoor);
        file.Write(data.NumResearchedCommon);
        file.Write(data.NumResearchedUncommon);
        file.Write(data.NumResearchedExceptional);
        file.Write(data.NumResearchedRare);
        file.Write(data.NumResearchedEpic);
        file.Write(data.NumResearchedArtifact);
        file.Write(data.NumResearchedLegendary);
        file.Write(data.NumResearchedUltimate);
        file.Write(data.NumTotalResearched);
    }

    //Saves a generic inventory item
    private void SaveInventoryItem(SaveFile<PrivateersSaveHeader> file, InventoryItem item) {
        file.Write(item.baseName);
        // Modifiers named "I" are left out of the count and the list. The loader passes the
        // remaining names to CreateFromSaveData to rebuild the item.
        List<ItemModifier> modifiers = item.modifiers.FindAll(x => x.name != "I");
        file.Write(modifiers.Count);
        foreach (ItemModifier modifier in modifiers) {
            file.Write(modifier.name);
        }
        // Quality, type and flags are narrowed to bytes. The loader takes the fake, favourite,
        // stackable and replicated markers from the flag byte.
        file.Write((byte)item.quality);
        file.Write((byte)item.type);
        file.Write(item.itemLevel);
        file.Write((byte)item.flags);

        // A custom name is stored for fake items and for artifact, legendary and ultimate items.
        // LoadInventoryItem applies the same tests, based on the flags and the quality byte, to
        // decide whether to read a name, so the conditions here and there have to stay equal.
        if (item.fake) {
            file.Write(item.name);
        }
        else if (item.quality == ItemQuality.artifact || item.quality == ItemQuality.legendary || item.quality == ItemQuality.ultimate) {
            file.Write(item.name);
        }

        // The misc subtype is written early so that the loader knows whether a credits amount
        // appears in the type-specific tail.
        if (item.type == InventoryItem.Type.misc) {
            file.Write((byte)((InventoryMiscItem) item).stats.miscType);
        }

        file.Write(item.isQualityRevealedInBM);
        file.Write(item.inventorySlot);

        // Research is stored only when it has started and is not finished. A status of 0 or a
        // completed research writes just false. Otherwise speed, status and cost follow and are
        // handed back to ResearchManager.AddExistingResearch on load.
        bool savingResearch = item.research != null && item.research.status > 0 && !item.research.completed;
        file.Write(savingResearch);
        if (savingResearch) {
            file.Write(item.research.speed);
            file.Write(item.research.status);
            file.Write(item.research.cost);
        }

        file.Write(item.unidentified);

        // The loader decides whether to read a stack from the stackable bit of the saved flags,
        // not from this property. The two must agree, or one byte is left unread or read by
        // mistake.
        if (item.stackable) {
            file.Write(item.stack);
        }

        //Save special item characteristics
        switch (item.type) {
        // Type-specific tails follow: three booleans for weapons, two for armour, one for helmets,
        // the base amount for credits items, and seed plus mode for tools. Other types add
        // nothing. LoadInventoryItem reads these in the same order.
        case InventoryItem.Type.weapon:
            InventoryWeaponItem weaponItem = (InventoryWeaponItem) item;
            file.Write(weaponItem.superAcidFluidsActive);
            file.Write(weaponItem.nanoMaterialsActive);
            file.Write(weaponItem.magneticMonopolyActive);
            break;
        case InventoryItem.Type.armour:
            InventoryArmorItem armorItem = (InventoryArmorItem) item;
            file.Write(armorItem.resilienceOptimizedLatticesActive);
            file.Write(armorItem.reflectiteAlloysActive);
            break;
        case InventoryItem.Type.helmet:
            InventoryHelmetItem helmetItem = (InventoryHelmetItem) item;
            file.Write(helmetItem.resilienceOptimizedLatticesActive);
            break;
        case InventoryItem.Type.misc:
            if (((InventoryMiscItem) item).stats.miscType == MiscItemType.credits) {
                file.Write(((CreditsMiscItem) ((InventoryMiscItem) item).stats).creditsBaseAmount);
            }
            break;
        case InventoryItem.Type.tool:
            InventoryToolItem toolItem = (InventoryToolItem) item;
            // The seed is written for every tool. The loader passes it to SetRandomPropertySeed,
            // while all other item types are given a seed of 0.
            file.Write(toolItem.randomSeed);
            file.Write(toolItem.usageContainer.mode);
            break;
        }
    }

    //Saves the data for one crew member in the player's crew
    private void SaveCrewMember(SaveFile<PrivateersSaveHeader> file, CrewMember member)
    {
        // Used both for the player's crew and for hireable characters in planet and station
        // markets. LoadCrewMember reads the same layout in both cases.
        file.Write(member.baseName);
        file.Write(member.cloneGeneration);
        file.Write((byte)member.stats.gender);
        file.Write(member.dead);

        //Save crew member stats
        file.Write(member.stats.freeTP);
        file.Write(member.stats.level);
        file.Write(member.stats.experience);
        file.Write(member.stats.baseHP);
        file.Write(member.stats.strength);
        file.Write(member.stats.agility);
        file.Write(member.stats.speed);
        file.Write(member.stats.intelligence);
        file.Write(member.stats.willpower);
        file.Write(member.stats.stamina);
        file.Write(member.stats.tpFromCodexes);

        //Save crew member look
        file.Write(member.hairModel.sheetIndex);
        file.Write(member.hairModel.sheetNumber);
        file.Write(member.hairColor);

        file.Write(member.bodyModel.sheetIndex);
        file.Write(member.bodyModel.sheetNumber);
        file.Write(member.bodyColor);

        file.Write(member.faceModel.sheetIndex);
        file.Write(member.faceModel.sheetNumber);
        file.Write(member.faceColor);

        file.Write(member.accessoryModel.sheetIndex);
        file.Write(member.accessoryModel.sheetNumber);
        file.Write(member.accessoryColor);

        //Save crew member inventory
        bool hasWeapon = member.weapon != null && member.weapon != InventoryWeaponItem.empty;
        bool hasSecondaryWeapon = member.secondaryWeapon != null && member.secondaryWeapon != InventoryWeaponItem.empty;
        bool hasArmor = member.armor != null && member.armor != InventoryArmorItem.empty;
        bool hasHelmet = member.helmet != null && member.helmet != InventoryHelmetItem.empty;
        bool hasTool = member.tool != null && member.tool != InventoryToolItem.empty;
        // A slot counts as filled only when it holds a real item, not null and not the type's
        // shared empty item. All five flags come before any item, so the loader knows which item
        // records follow and in what order.
        file.Write(hasWeapon);
        file.Write(hasSecondaryWeapon);
        file.Write(hasArmor);
        file.Write(hasHelmet);
        file.Write(hasTool);

        if (hasWeapon) {
            SaveInventoryItem(file, member.weapon);
        }
        if (hasSecondaryWeapon) {
            SaveInventoryItem(file, member.secondaryWeapon);
        }
        if (hasArmor) {
            SaveInventoryItem(file, member.armor);
        }
        if (hasHelmet) {
            SaveInventoryItem(file, member.helmet);
        }
        if (hasTool) {
            SaveInventoryItem(file, member.tool);
        }
    }

    //Saves the state of a gallaxy map target (planet, stronghold, enemy ship, market station or wormhole)
    private void SaveGalaxyMapTarget(SaveFile<PrivateersSaveHeader> file, MapTarget target)
    {
        // This common block is written for every target type. The stored targetType decides which
        // subtype branch LoadGalaxyMapTarget takes after reading it.
        file.Write(target.ID);
        file.Write(target.targetName);
        file.Write(target.seed);
        file.Write((byte)target.mapType);
        file.Write((byte)target.targetType);
        file.Write((byte)target.icon);
        file.Write(target.x);
        file.Write(target.y);
        file.Write(target.dangerLevel);
        file.Write(target.mapGenerationInitialDangerLevel);
        file.Write(target.artifactsToBeGenerated);
        file.Write(target.mapRevealed);
        file.Write(target.previouslyVisited);
        file.Write(target.mapGenerated);
        file.Write(target.claimed);
        // The boss type is stored as a signed byte. Files lacking it load as -1.
        file.Write((sbyte)target.bossType);
        file.Write(target.spawnsBoss);
        file.Write(target.completion);
        file.Write(target.previousRoom);

        //Save information that belongs to that map target subtype only
        switch (target.targetType) {
        // Market stations and wormholes return from this switch, so they carry no rooms, doors,
        // loot, quest or reward data. Planets, enemy ships and strongholds fall through to those
        // sections. The loader returns at the same two points.
        case MapTargetType.planet:
            PlanetTarget planet = (PlanetTarget) target;
            file.Write(planet.maximumPopulation);
            file.Write(planet.tradeAmount);
            file.Write(planet.militaryProg);
            file.Write(planet.military);
            file.Write(planet.timeClaimed);

            //Save planet market
            file.Write(planet.market.marketTimer);
            file.Write(planet.market.numItems);
            file.Write(planet.market.generated);
            // Item lists, hireable characters and ships are written only after their generated
            // flags. A market that has not been generated stores just false for each part, and it
            // stays ungenerated on load.
            if (planet.market.generated) {
                List<InventoryItem> normalMarket = planet.market.GetItemList(MapTargetMarket.Type.market);
                file.Write(normalMarket.Count);
                foreach (InventoryItem item in normalMarket) {
                    SaveInventoryItem(file, item);
                }
                List<InventoryItem> blackMarket = planet.market.GetItemList(MapTargetMarket.Type.blackMarket);
                file.Write(blackMarket.Count);
                foreach (InventoryItem item in blackMarket) {
                    SaveInventoryItem(file, item);
                }
            }
            file.Write(planet.market.crewMembersGenerated);
            if (planet.market.crewMembersGenerated) {
                file.Write(planet.market.hireableCharacters.Count);
                foreach (CrewMember crewMember in planet.market.hireableCharacters) {
                    SaveCrewMember(file, crewMember);
                }
            }
            file.Write(planet.market.NumReplicatedItemsSold);
            file.Write(planet.market.shipListGenerated);
            if (planet.market.shipListGenerated) {
                // The ship count is narrowed to a byte. Each ship is preceded by its market index,
                // which the loader passes to AddShip.
                file.Write((byte) planet.market.ships.Count);
                foreach (ShipData data in planet.market.ships) {
                    file.Write(data.marketIndex);
                    SaveShip(file, data);
                }
            }
            break;
        case MapTargetType.marketStation:
            // Same market layout as the planet branch, without the planet population, trade and
            // military fields. LoadGalaxyMapTarget reads it in its marketStation branch.
            MarketStationTarget ms = (MarketStationTarget) target;

            //Save station market
            file.Write(ms.market.marketTimer);
            file.Write(ms.market.numItems);
            file.Write(ms.market.generated);
            if (ms.market.generated) {
                List<InventoryItem> normalMarket = ms.market.GetItemList(MapTargetMarket.Type.market);
                file.Write(normalMarket.Count);
                foreach (InventoryItem item in normalMarket) {
                    SaveInventoryItem(file, item);
                }
                List<InventoryItem> blackMarket = ms.market.GetItemList(MapTargetMarket.Type.blackMarket);
                file.Write(blackMarket.Count);
                foreach (InventoryItem item in blackMarket) {
                    SaveInventoryItem(file, item);
                }
            }
            file.Write(ms.market.crewMembersGenerated);
            if (ms.market.crewMembersGenerated) {
                file.Write(ms.market.hireableCharacters.Count);
                foreach (CrewMember crewMember in ms.market.hireableCharacters) {
                    SaveCrewMember(file, crewMember);
                }
            }
            file.Write(ms.market.NumReplicatedItemsSold);
            file.Write(ms.market.shipListGenerated);
            if (ms.market.shipListGenerated) {
                file.Write((byte) ms.market.ships.Count);
                foreach (ShipData data in ms.market.ships) {
                    file.Write(data.marketIndex);
                    SaveShip(file, data);
                }
            }
            return;
        case MapTargetType.enemyShip:
            EnemyShipTarget shipTarget = (EnemyShipTarget)target;
            // A ship with no stronghold stores -1. On load, an ID that resolves to no stronghold
            // makes LoadGalaxyMapTarget return null, and the ship is not added.
            file.Write(shipTarget.stronghold != null ? shipTarget.stronghold.ID : -1);
            break;
        case MapTargetType.strongHold:
            break;
        case MapTargetType.wormhole:
            WormholeTarget wormhole = (WormholeTarget) target;
            file.Write((byte) wormhole.rank);
            file.Write(wormhole.stable);
            return;
        }

        //Save rooms
        file.Write(target.miniMapRooms.Count);
        // Each room stores its ID, rectangle, completion and outside flag. The loader rebuilds the
        // minimap entry from the rectangle and then applies the completed state by ID.
        foreach (MiniMapRoom room in target.miniMapRooms)
        {
            //Careful, has to be the same order as when loading
            file.Write(room.ID);
            file.Write(room.dimensions.x);
            file.Write(room.dimensions.y);
            file.Write(room.dimensions.width);
            file.Write(room.dimensions.height);
            file.Write(room.completed);
            file.Write(room.OutsideRoom);
        }

        //Save door positions (toggle for automap)
        file.Write(target.miniMapDoors.Count);
        foreach (MiniMapDoor d in target.miniMapDoors)
        {
            file.Write(d.pos.x);
            file.Write(d.pos.y);
            file.Write(d.Virtual);
        }
             
        //Save elevator positions (which platform key a user pressed last)
        file.Write(target.elevators.Count);
        foreach (MapTargetElevator elevator in target.elevators) {
            // The room is narrowed to a short, matching the short read in the loader, followed by
            // the platform height.
            file.Write((short) elevator.room);
            file.Write(elevator.platformHeight);
        }

        //Save doors
        file.Write(target.doors.Count);
        // Each door stores its door value and its flags. The loader passes both to AddDoor.
        foreach (MapTargetDoor d in target.doors) {
            file.Write(d.door);
            file.Write(d.flags);
        }

        //Save destroyables
        file.Write(target.destroyables.Count);
        // The loader clears the target's destroyables before adding these, so only the saved
        // entries remain.
        foreach (MapTargetDestroyableObject o in target.destroyables) {
            file.Write(o.room);
            file.Write(o.id);
        }

        //Save loot
        file.Write(target.loot.Count);
        // Each loot record holds the position, rotation, spinning flag and the full item record.
        foreach (MapTargetLoot item in target.loot) {
            SaveLootItem(file, item);
        }

        //Save loot containers
        file.Write(target.lootContainers.Count);
        // Containers are stored as room, ID and opened flag. On load, a new MapLootContainer is
        // rebuilt from each entry.
        foreach (MapLootContainer container in target.lootContainers) {
            file.Write(container.room);
            file.Write(container.id);
            file.Write(container.opened);
        }

        //Save quests, we do not need to save the local quest data since they will simply be regenerated
        bool saveQuest = target.quest != null && (!target.quest.completed || (target.rewardChest != null && !target.rewardChest.used));
        // A quest is fully saved while open, or when completed with a reward chest that exists and
        // has not been used. Otherwise only the flags and name are written, and the
        // quest is set up again from its name.
        file.Write(target.quest != null);
        // The quest name and the recently-requested flag are written whenever a quest exists,
        // ahead of the detailed data. This lets LoadGalaxyMapTarget set up an unsaved quest from
        // its name alone.
        if (target.quest != null) {
            file.Write(saveQuest);
            file.Write(target.quest.data.name);
            file.Write(target.quest.recentlyRequested);
            if (saveQuest) {
                file.Write(target.quest.completed);
                file.Write(target.quest.questSeed);
                file.Write(target.quest.questLevel);
                file.Write((byte) target.quest.questGiver);

                //Save how many quest items have already been collected so that they are not collected multiple times
                byte numCollectedItems = target.quest.collectedItems != null && target.quest.collectedItems.Length > 0 ? (byte) target.quest.collectedItems.Length : (byte) 0;
                // A null or empty array writes 0. The loader then allocates no array and passes
                // null to SetCollectedItemCounts.
                file.Write(numCollectedItems);
                for (byte i = 0; i < numCollectedItems; ++i) {
                    file.Write(target.quest.collectedItems[i]);
                }

                //Save quest variables
                file.Write((byte) target.quest.variables.Count);
                // The variable count is narrowed to a byte before the name and value pairs.
                foreach (var kvp in target.quest.variables) {
                    file.Write(kvp.Key);
                    file.Write(kvp.Value);
                }

                //Save collectible location data
                byte numCollectiblesCollected = (byte) target.quest.RealCollectibles.Count;
                file.Write(numCollectiblesCollected);
                for (byte i = 0; i < numCollectiblesCollected; ++i) {
                    file.Write(target.quest.RealCollectibles[i].Collected);
                }

                //Save kill target data
                byte numKills = target.quest.killTargets != null ? (byte) target.quest.killTargets.Count : (byte) 0;
                // Only Item3 of each kill target is stored, narrowed to a byte. The loader copies
                // it back onto the regenerated quest's kill targets by position.
                file.Write(numKills);
                for (byte i = 0; i < numKills; ++i) {
                    file.Write((byte) target.quest.killTargets[i].Item3);
                }
            }
        }

        //Save reward chests
        bool saveReward = target.rewardChestSpawned;
        // The chest is saved based on rewardChestSpawned, not on whether rewardChest is set.
        file.Write(saveReward);
        if (saveReward) {
            MapTarget.RewardChest chest = target.rewardChest;
            file.Write(chest.room);
            file.Write(chest.seed);
            file.Write(chest.opened);
            file.Write((byte) chest.rewardType);
            file.Write((byte) chest.questGiver);
            file.Write(chest.used);
        }
    }

    //Saves a persistent item loot
    private void SaveLootItem(SaveFile<PrivateersSaveHeader> file, MapTargetLoot loot)
    {
        // Only x and y of the position are stored. The loader restores the rotation as a turn
        // around the Y axis.
        file.Write(new Vector2(loot.position.x, loot.position.y));
        file.Write(loot.rotation);
        file.Write(loot.spinning);
        SaveInventoryItem(file, loot.item);
    }

    //Saves a ship
    private void SaveShip(SaveFile<PrivateersSaveHeader> file, ShipData ship) {
        // The layout index is stored as a signed byte and the room count as a byte. Each room
        // lists its type and its defence objects, given as hardpoint plus item. The NPC data and
        // the vacuum-cleaner flag come last.
        file.Write(ship.name);
        file.Write((sbyte) ship.layout.layoutIndex);

        file.Write((byte) ship.rooms.Length);
        for (int i = 0; i < ship.rooms.Length; ++i) {
            ShipRoomData room = ship.rooms[i];
            file.Write((byte) room.roomType);
            file.Write((byte) room.installedDefenceObjects.Count);
            for (int j = 0; j < room.installedDefenceObjects.Count; ++j) {
                file.Write(room.installedDefenceObjects[j].hardpoint);
                SaveInventoryItem(file, room.installedDefenceObjects[j].item);
            }
        }

        file.Write(ship.npcs);
        file.Write(ship.vacuumCleaners);
    }

    #endregion

    #region Reading

    //Loads the settings
    private void LoadSettings(SaveFile<PrivateersSaveHeader> file)
    {
        // Each flag is read only from its own minimum file version and otherwise keeps the
        // default. For example, a version 60 file reads the first five flags and leaves
        // fuelConversionWarning unset, because that flag starts at 63.
        file.Read(out bool disintegrateWarning, 1);
        file.Read(out bool loadFuelWarning, 1);
        file.Read(out bool dismissCrewMemberWarning, 20);
        file.Read(out bool sellAllWarning, 23);
        file.Read(out bool sellReplicasWarning, 43);
        file.Read(out bool fuelConversionWarning, 63);

        SettingsManager.instance.disintegrateWarningDisabled = disintegrateWarning;
        SettingsManager.instance.loadFuelWarningDisabled = loadFuelWarning;
        SettingsManager.instance.dismissCrewMemberWarningDisabled = dismissCrewMemberWarning;
        SettingsManager.instance.sellAllWarningDisabled = sellAllWarning;
        SettingsManager.instance.sellReplicasWarningDisabled = sellReplicasWarning;
        SettingsManager.instance.fuelConversionWarningDisabled = fuelConversionWarning;
        // Files that lack the formation value get line1 as the default.
        file.Read(out char landingPartyFormation, 1, -1, (char) Formation.line1);
        // A single shared tightness value exists only within the 1 to 11 version range. From 11
        // on, the loop reads one value per formation, with 0.25 as the default for files outside
        // that range.
        file.Read(out float formationTightness, 1, 11);
        SettingsManager.instance.landingPartyFormation = (Formation) landingPartyFormation;
        for (int i = 1; i <= 5; ++i) {
            file.Read(out formationTightness, 11, -1, 0.25f);
            SettingsManager.instance.SetFormationTightness((Formation) i, formationTightness);
        }
        file.Read(out char assLevel, 31, -1, (char)ASSLevel.onlyLandingPartyDetails);
        SettingsManager.instance.ASSLevel = (ASSLevel) assLevel;

        file.Read(out byte inventorySortFlags, 27, -1, (byte) 2);
        file.Read(out byte inventorySortType, 27, -1, (byte)SortType.quality);
        SettingsManager.instance.inventorySortFlags = (SortTypeFlags) inventorySortFlags;
        SettingsManager.instance.inventorySortType = (SortType) inventorySortType;

        //Load tutorial message confirmations
        int numTutorialMessages = 0;
        bool confirmed = false;
        // The loop follows the stored count, not the game's current number of messages. Each
        // confirmed index is cast to TutorialMessage.
        file.Read(out numTutorialMessages, 8);
        for (int i = 0; i < numTutorialMessages; ++i) {
            file.Read(out confirmed, 8);
            if (confirmed) {
                TutorialManager.instance.ConfirmMessage((TutorialMessage) i);
            }
        }
    }

    //Loads the game state
    private void LoadGameState(SaveFile<PrivateersSaveHeader> file)
    {
        //Load first map tile position
        float mapX = 0f;
        // These values are read into locals in stream order. They are applied to the ship, the
        // tech tree and ResearchManager only after the fixed block up to the encounter groups has
        // been read.
        file.Read(out mapX, 1);
        float mapY = 0f;
        file.Read(out mapY, 1);
        int credits = 0;
        file.Read(out credits, 1);
        float matter = 0f;
        file.Read(out matter, 1);
        float fuel = 0f;
        file.Read(out fuel, 1);
        int researchPoints = 0;
        file.Read(out researchPoints, 1);

        bool researchPaused = false;
        bool artifactsPaused = false;
        file.Read(out researchPaused, 10);
        file.Read(out artifactsPaused, 10);

        uint techTreeChecksum = 0;
        int techTreeLevel = 0;
        // The tech tree level belongs to files between versions 37 and 65. The bit field is read
        // from version 64 on. ReadBitfield may yield null, which is checked before
        // RestoreTechStates.
        file.Read(out techTreeLevel, 37, 65);
        BitField techTreeBitField = file.ReadBitfield(64);

        int teleporterUpgradeRange = 0;
        int commsUpgradeRange = 0;
        int movementSpeedUpgradeFuelCost = 0;
        int combatReservesUpgradeRange = 0;
        int techLevel = 0;
        // These five values belong only to files up to version 64. They feed the legacy refund
        // further down.
        file.Read(out teleporterUpgradeRange, 1, 64);
        file.Read(out commsUpgradeRange, 1, 64);
        file.Read(out movementSpeedUpgradeFuelCost, 1, 64);
        file.Read(out combatReservesUpgradeRange, 1, 64);
        file.Read(out techLevel, 1, 64);

        float cybRep = 0f;
        float impRep = 0f;
        float pacRep = 0f;
        float holRep = 0f;
        float tryRep = 0f;
        float priRep = 0f;
        file.Read(out cybRep, 24);
        file.Read(out impRep, 24);
        file.Read(out pacRep, 24);
        file.Read(out holRep, 24);
        file.Read(out tryRep, 24);
        file.Read(out priRep, 24);
        // The checksum defaults to uint.MaxValue when the file lacks it. It is read here to keep
        // the stream position; nothing below uses it.
        file.Read(out techTreeChecksum, 30, 57, uint.MaxValue);

        byte numReplicatedArtifacts = 0;
        file.Read(out numReplicatedArtifacts, 48, 71);

        float distanceSinceLastEncounter = 0f;
        file.Read(out distanceSinceLastEncounter, 48);

        byte numGemsInPossession = 0;
        byte numGemsCollected = 0;
        file.Read(out numGemsInPossession, 68);
        file.Read(out numGemsCollected, 68);
        // Both gem counts replace the GameManager's gem handler with a new AbyssGemHandler.
        GameManager.instance.SetAbyssGems(new AbyssGemHandler(numGemsInPossession, numGemsCollected));

        //Load story line event progress
        byte numStoryEvents;
        // Indices at or above numEvents are read and dropped, so a file that stores more events
        // than the game knows still stays aligned.
        file.Read(out numStoryEvents, 72);
        for (int i = 0; i < numStoryEvents; ++i) {
            byte flags = 0;
            file.Read(out flags, 72);
            // Flags are assigned to StoryLineEvent values by position, starting from 0.
            if (i < (int) StoryLineEvent.numEvents) {
                ProgressManager.instance.SetEventFlags((StoryLineEvent) i, flags);
            }
        }

        //Read enemy/planet first encouner progress and planets
        byte numEncounterGroups;
        file.Read(out numEncounterGroups, 86);
        for (int i = 0; i < numEncounterGroups; ++i) {
            file.Read(out bool encountered, 86);
            file.Read(out ushort encounteredPlanet, 89);
            if (i < (int) EnemyEncounterGroup.numGroups) {
                FirstEncounterHandler.instance.SetGroupEncountered((EnemyEncounterGroup) i, encountered, encounteredPlanet, true);
            }
        }

        Ship ship = GameManager.instance.ship;
        // Position and fuel are applied through the original-value setters, mirroring the original
        // values that SaveGameState writes when a network problem occurred.
        ship.SetOriginalPosition(mapX, mapY);
        ship.SetCredits(credits);
        ship.SetMatter(matter);
        ship.SetOriginalFuel(fuel);

        // A fresh tech tree is always created first. The stored bit field then restores tech
        // states only when present.
        TechTree.Create(techTreeLevel, null);
        if (techTreeBitField != null){
            TechTree.local.RestoreTechStates(techTreeBitField);
        }

        ResearchManager.instance.SetResearchPoints(researchPoints);
        ResearchManager.instance.itemsPaused = researchPaused;
        ResearchManager.instance.artifactsPaused = artifactsPaused;

        //OLD REFUND COMPUTATION, only done once per save that has to be updated
        if (file.header.version < 64) {
            // The five legacy values are summed and 5 is subtracted, then the cost of each tech
            // from 1 up to that number is refunded. For example, values 2, 1, 1, 1 and techLevel 1
            // sum to 6, giving 1 research and refunding GetTechCost(1). A result of 0 or less
            // refunds nothing.
            int numCompletedResearches = teleporterUpgradeRange +
                commsUpgradeRange +
                movementSpeedUpgradeFuelCost +
                combatReservesUpgradeRange +
                techLevel - 5;
            int pointsToRefund = 0;
            for (int i = 1; i <= numCompletedResearches; ++i) {
                pointsToRefund += TechTree.local.GetTechCost(i);
            }
            Debug.Log("Detected a save file with a legacy tech tree, refunding " + pointsToRefund + " research points from " + numCompletedResearches + " techs");
            ResearchManager.instance.AddResearchPoints(pointsToRefund);
        }

        // The six reputations are applied in the same faction order in which SaveGameState writes
        // them.
        ship.SetReputation(Faction.cyborg, cybRep, true);
        ship.SetReputation(Faction.imperium, impRep, true);
        ship.SetReputation(Faction.pacifier, pacRep, true);
        ship.SetReputation(Faction.glorious, holRep, true);
        ship.SetReputation(Faction.trychfilian, tryRep, true);
        ship.SetReputation(Faction.primordial, priRep, true);
        ship.SetRandomEncounterValues(distanceSinceLastEncounter);

        byte numStartDialogAnswers;
        file.Read(out numStartDialogAnswers, 9);
        for (byte i = 0; i < numStartDialogAnswers; ++i) {
            byte questionIndex;
            byte answerIndex;
            file.Read(out questionIndex, 9);
            // An answer byte of 255, which is also the default for files lacking it, is passed on
            // as -1.
            file.Read(out answerIndex, 9, -1, (byte) 255);
            if (StartGameDialogData.instance != null) {
                StartGameDialogData.instance.SetAnswerToQuestion(questionIndex, answerIndex == 255 ? -1 : answerIndex);
            }
        }
        InventoryManager.instance.OnPostLoadGameData();

        //Load unique event planets
        int numUniqueEvents;
        file.Read(out numUniqueEvents, 13);
        for (int i = 0; i < numUniqueEvents; ++i) {
            int key;
            ushort value;
            file.Read(out key, 13);
            file.Read(out value, 90);
            GameManager.instance.uniqueEvents.Add(key, value);
        }

        //Load ship event if there is one
        ShipEvent shipEvent = null;
        bool hasShipEvent;
        file.Read(out hasShipEvent, 18);
        if (hasShipEvent) {
            string eventName;
            file.Read(out eventName, 18);
            // The event is only looked up here. It is queued further down, after the player's ship
            // data is restored, and only when this instance is not a network client.
            shipEvent = ShipEventHandler.instance.GetEvent(eventName);
        }

        //Load the landing party members for the combat part of the save file
        bool tryLoadingPartyMembers = false;
        file.Read(out tryLoadingPartyMembers, 21);
        if (tryLoadingPartyMembers) {
            MapTarget target = null;
            int targetID = -1;
            int numPartyMembers;
            byte[] members = null;
            byte memberIndex;
            bool invalidHint = false;
            file.Read(out targetID, 21);
            file.Read(out numPartyMembers, 22);
            // A count of 0 or less leaves members as null, which is then passed as the
            // landing-party list.
            if (numPartyMembers > 0) {
                members = new byte[numPartyMembers];
                for (int i = 0; i < numPartyMembers; ++i) {
                    file.Read(out memberIndex, 22);
                    // Each index is checked against the entries read so far. For example, stored
                    // indices 3, 1, 3 stop at the third entry and mark the hint invalid.
                    if (members.Contains((byte) memberIndex, i)) { // Same member chosen for the party twice!
                        file.SeekFromCurrentPos(-1); // Seek back in case we want this logged!
                        invalidHint = true;
                        break;
                    }
                    else {
                        members[i] = memberIndex;
                    }
                }
            }
            // A stored target ID of -1 means a tutorial zone target record follows in the stream.
            // Any other ID leaves target null and passes only the ID on.
            if (targetID == -1) { //Only the tutorial has this ID
                target = LoadGalaxyMapTarget(file, MapTargetType.tutorialZone);
            }
            // When a duplicate was found, neither the map target nor the party list is handed to
            // the GameManager, so LoadCrew sees no loaded party.
            if (!invalidHint) {
                GameManager.instance.SetLoadedMapTarget(target, targetID);
                GameManager.instance.SetLandingPartyList(members);
            }
        }

        //Load the number of care packages collected
        int carePackagesCollected = 0;
        file.Read(out carePackagesCollected, 39);
        GameManager.instance.CarePackagesCollected = carePackagesCollected;

        //Load player's ship
        ShipData playerShipData = LoadShip(file);
        // LoadShip returns null when the layout or the name is missing. The player's ship then
        // keeps its current data.
        if (playerShipData != null) {
            GameManager.instance.ship.SetShipData(playerShipData, false);
        }

        //Enqueue a ship event if it has been loaded
        if (shipEvent != null && !NetworkManager.instance.isClient) {
            // Queued after SetShipData, so the event is attached to the ship data that was just
            // loaded.
            GameManager.instance.SetShipEvent(shipEvent, ship.playerShip);
        }

        //Load playthrough attributes
        byte playthrough;
        byte playthroughStartLevel;
        file.Read(out playthrough, 60, -1, (byte) 1);         // playthrough added in file version 60
        file.Read(out playthroughStartLevel, 61, -1, (byte) 1);   // playthroughStartLevel added in file version 61
        GameManager.instance.SetCurrentPlaythrough(playthrough, playthroughStartLevel);

        //Load ship market if possible
        bool useShipMarket;
        file.Read(out useShipMarket, Version); // "equivalent" version number to current. We always consider this, so never update this.
        if (useShipMarket) {
            // A null result, or a target that is not a MarketStationTarget, leaves the galaxy
            // without a ship market.
            MarketStationTarget shipMarketTarget = LoadGalaxyMapTarget(file, MapTargetType.marketStation) as MarketStationTarget;
            if (shipMarketTarget != null) {
                MapManager.instance.originalGalaxy.SetShipMarket(shipMarketTarget);
            }
        }
    }

    //Loads all the planets, strongholds, ships and other faction locations back into the original map state
    private void LoadWorld(SaveFile<PrivateersSaveHeader> file)
    {
        //Load all planet targets
        MapTarget target = null;
        int numPlanetTargets;
        // Targets that fail to load return null and are not added.
        file.Read(out numPlanetTargets, 1);
        for (int i = 0; i < numPlanetTargets; ++i)
        {
            target = LoadGalaxyMapTarget(file, MapTargetType.planet);
            if (target != null) {
                MapManager.instance.originalGalaxy.AddTarget(target);
            }
            //The important part about the abyss entrance is that it is not unique but any planet of the abyss resource can serve as that entrance
            if (target.mapType == MapType.abyss) {
                // When several abyss planets exist, the last one read becomes abyssMapTarget.
                MapManager.instance.galaxy.abyssMapTarget = target;
            }
        }

        //Load all stronghold targets
        int numStrongholdTargets;
        file.Read(out numStrongholdTargets, 6);
        for (int i = 0; i < numStrongholdTargets; ++i)
        {
            // Strongholds are read before enemy ships, so each enemy ship record can find its
            // stronghold by ID when it is loaded.
            target = LoadGalaxyMapTarget(file, MapTargetType.strongHold);
            if (target != null) {
                MapManager.instance.originalGalaxy.AddTarget(target);
            }
        }

        //Load all enemy ship targets
        int numEnemyShipTargets;
        file.Read(out numEnemyShipTargets, 5);
        for (int i = 0; i < numEnemyShipTargets; ++i)
        {
            // An enemy ship whose stronghold cannot be found comes back as null and is left out of
            // the galaxy.
            target = LoadGalaxyMapTarget(file, MapTargetType.enemyShip);
            if (target != null) {
                MapManager.instance.originalGalaxy.AddTarget(target);
            }
        }

        //Load all market station targets
        int numMarketStationTargets;
        file.Read(out numMarketStationTargets, 40);
        for (int i = 0; i < numMarketStationTargets; ++i) {
            target = LoadGalaxyMapTarget(file, MapTargetType.marketStation);
            if (target != null) {
                MapManager.instance.originalGalaxy.AddTarget(target);
            }
        }

        //Load wormhole target
        bool loadWormhole;
        file.Read(out loadWormhole, 53);
        // The flag is read from version 53 on, and the wormhole record is read only for files of
        // version 52 or later with the flag set.
        if (file.header.version >= 52 && loadWormhole) {
            target = LoadGalaxyMapTarget(file, MapTargetType.wormhole);
            MapManager.instance.originalGalaxy.AddTarget(target);
        }
    }

    //Loads all the crew members back in
    private void LoadCrew(SaveFile<PrivateersSaveHeader> file)
    {
        int numCrewMember;
        // Members are created without being added to the crew, so they can be sorted first and
        // renumbered below.
        file.Read(out numCrewMember, 1);

        //Save loaded characters in a list to sort them
        List<CrewMember> members = new List<CrewMember>();
        for (int i = 0; i < numCrewMember; ++i)
        {
            CrewMember member = LoadCrewMember(file, false);
            byte savedOrder;
            // Files lacking the order byte give 255. The renumbering after SortCrew overwrites
            // every stored order anyway.
            file.Read(out savedOrder, 66, -1, (byte) 255);
            if (member != null) {
                members.Add(member);
                member.order = savedOrder;

                //If the save was still before the revamp of stats, refund the character level growth
                if (file.header.version < 67) {
                    // For files below version 67, stats are reset to level 1 with 8 free training
                    // points. OnGainLevel is then replayed once per level above 1. For example, a
                    // level 4 member gets three calls, for levels 2, 3 and 4, and experience is
                    // cleared.
                    int numLevelUps = member.stats.level;
                    member.stats.SetPrimaryStats(1f, 1f, 1f, 1f, 1f, 1f, 100f, 1, 0, "No name");
                    member.stats.level = 1;
                    member.stats.SetFreeTP(8);
                    if (numLevelUps > 1) {
                        for (int l = 2; l <= numLevelUps; ++l) {
                            member.stats.OnGainLevel();
                        }
                    }
                    member.stats.experience = 0f;
                    Debug.Log("Refunding " + member.stats.freeTP + " training points for character " + member.name + " due to legacy stats save");
                }
            }
        }

        //If the landing party from the previous scene is already known, load those members back up first
        List<CrewMember> orderedLandingPartyMembers = null;
        // The loaded landing-party list holds indices into members in file order, before sorting.
        // They are resolved to CrewMember objects now because SortCrew changes positions. For
        // example, index 2 means the third member read. Indices past the end are dropped.
        if (GameManager.instance.isLoadedMapTargetSet && GameManager.instance.loadedLandingPartyList != null) {
            orderedLandingPartyMembers = new List<CrewMember>();
            foreach (byte i in GameManager.instance.loadedLandingPartyList) {
                CrewMember member = (i < members.Count) ? members[i] : null;
                if (member != null) {
                    orderedLandingPartyMembers.Add(member);
                }
            }
        }

        //Now sort them by order
        CrewManager.instance.SortCrew(members);

        // order is a byte, so a crew larger than 256 would wrap back to 0.
        byte order = 0;
        //And then add them to the crew manage member index list and the crew list to have ordered them by placement
        members.ForEach(c => {
            // Members are numbered 0, 1, 2 and so on in sorted sequence and added to the crew in
            // that order, so gaps or repeats in the stored order values do not survive.
            c.order = order++;
            CrewManager.instance.AddMemberToCrew(c);
        });

        //Set the correct orders for members already in the landing party, but don't actually add their characters.
        if (GameManager.instance.isLoadedMapTargetSet && orderedLandingPartyMembers != null) {
            // The landing-party list is rewritten with each member's id, read after every member
            // has gone through AddMemberToCrew, and it keeps the saved party order.
            byte[] orderedMemberIndexOrder = new byte[orderedLandingPartyMembers.Count];
            int count = 0;
            foreach (CrewMember member in orderedLandingPartyMembers) {
                orderedMemberIndexOrder[count++] = member.id;
            }
            GameManager.instance.SetLandingPartyList(orderedMemberIndexOrder);
        }
    }

    //Loads all items in the inventory that the player has already possessed
    private void LoadInventory(SaveFile<PrivateersSaveHeader> file)
    {
        InventoryItem item;
        // Files below version 34 use an older inventory layout made of equipped, misc and
        // unidentified lists, and the method returns after reading it.
        if (file.header.version < 34) {
            //Load equipped regular items
            int numEquippedItems;
            file.Read(out numEquippedItems, 1);
            for (int i = 0; i < numEquippedItems; ++i)
            {
                item = LoadInventoryItem(file);
                if (item != null)
                {
                    InventoryManager.instance.AddToInventory(item);
                }
            }

            //Load legacy misc items
            int numMiscItems;
            file.Read(out numMiscItems, 1);
            for (int i = 0; i < numMiscItems; ++i) {
                item = LoadInventoryItem(file);
                if (item != null) {
                    InventoryManager.instance.AddToMiscItems(item);
                }
            }

            //Load unidentified items
            int numUnidentifiedItems;
            file.Read(out numUnidentifiedItems, 1);
            for (int i = 0; i < numUnidentifiedItems; ++i)
            {
                item = LoadInventoryItem(file);
                if (item != null)
                {
                    InventoryManager.instance.AddToUnidentifiedItems(item);
                }
            }
            return;
        }

        //Load legacy misc items
        int numMiscItems2;
        // From version 34 on, misc items come first, followed by ship containers, research lab
        // containers, the research archive, pinned buttons and the crafting cube.
        file.Read(out numMiscItems2, 1);
        for (int i = 0; i < numMiscItems2; ++i) {
            item = LoadInventoryItem(file);
            if (item != null) {
                InventoryManager.instance.AddToMiscItems(item);
            }
        }

        //Load ship item containers
        int numShipContainers;
        file.Read(out numShipContainers, 34);
        for (int i = 0; i < numShipContainers; ++i) {
            int numItems;
            file.Read(out numItems, 34);
            for (int j = 0; j < numItems; ++j) {
                item = LoadInventoryItem(file);
                if (item != null) {
                    // The i-th stored container goes into the i-th existing ship container. Each
                    // item is added at its saved inventorySlot.
                    InventoryItemContainer container = InventoryManager.instance.shipStorageContainers[i];
                    InventoryManager.instance.AddToInventory(item, container, item.inventorySlot);
                }
            }
        }

        //Load research lab item containers
        int numResearchLabContainers;
        file.Read(out numResearchLabContainers, 34);
        for (int i = 0; i < numResearchLabContainers; ++i) {
            int numItems;
            file.Read(out numItems, 34);
            for (int j = 0; j < numItems; ++j) {
                item = LoadInventoryItem(file);
                if (item != null) {
                    InventoryItemContainer container = InventoryManager.instance.researchLabContainers[i];
                    InventoryManager.instance.AddToInventory(item, container, item.inventorySlot);
                }
            }
        }

        //Load research archive
        int NumItemsInResearchArchive;
        file.Read(out NumItemsInResearchArchive, 36);
        for (int i = 0; i < NumItemsInResearchArchive; ++i) {
            ResearchItemData data = LoadResearchItemData(file);
            if (data != null) {
                // Each record is keyed by its ItemName.
                InventoryManager.instance.ResearchArchive.Add(data.ItemName, data);
            }
        }

        //Load pinned consumable skill bar buttons
        int NumSkillBarConsumableButtons;
        file.Read(out NumSkillBarConsumableButtons, 49);
        string itemName;
        for (int i = 0; i < NumSkillBarConsumableButtons; ++i) {
            file.Read(out itemName, 49);
            // Null or empty names are skipped, so only real pinned entries are restored.
            if (!string.IsNullOrEmpty(itemName)) {
                InventoryManager.instance.SkillBarConsumableButtonItemTemplateNames.Add(itemName);
            }
        }

        //Load crafting cube
        int numCraftingCubeItems;
        file.Read(out numCraftingCubeItems, 76);
        for (int i = 0; i < numCraftingCubeItems; ++i) {
            item = LoadInventoryItem(file);
            if (item != null) {
                InventoryItemContainer container = InventoryManager.instance.CraftingCube;
                // Items go straight into the crafting cube container at their saved slot, without
                // going through InventoryManager.AddToInventory.
                container.AddInventoryItem(item, item.inventorySlot);
            }
        }
    }

    //Loads a research item archive data
    private ResearchItemData LoadResearchItemData(SaveFile<PrivateersSaveHeader> file) {
        // Always returns a new object, so the null check at the call site never drops an entry.
        ResearchItemData data = new ResearchItemData();
        file.Read(out data.ItemName, 36);
        file.Read(out data.NumResearchedPoor, 36);
        file.Read(out data.NumResearchedCommon, 36);
        file.Read(out data.NumResearchedUncommon, 36);
        file.Read(out data.NumResearchedExceptional, 36);
        file.Read(out data.NumResearchedRare, 36);
        file.Read(out data.NumResearchedEpic, 36);
        file.Read(out data.NumResearchedArtifact, 36);
        file.Read(out data.NumResearchedLegendary, 36);
        file.Read(out data.NumResearchedUltimate, 36);
        file.Read(out data.NumTotalResearched, 36);
        return data;
    }

    //Loads one generic inventory item
    private InventoryItem LoadInventoryItem(SaveFile<PrivateersSaveHeader> file) {
        string baseName;
        string baseNameAdditional = string.Empty;
        int numItemModifiers = 0;
        string[] modifierNames;
        byte itemQuality, itemType;
        int itemLevel;
        byte itemType2 = 0;
        bool magneticMonopolyActive = false;
        int researchSpeed = 0;
        int researchStatus = 0;
        int researchCost = 0;
        bool hasResearch;
        int researchSeed = 0;

        // Every field of the record is read before the item is checked or dropped, so a null or
        // mismatched item still leaves the stream at the next record.
        file.Read(out baseName);
        bool isFake;
        // Files below version 15 store exactly two modifier names. Later files store a count
        // followed by that many names.
        if (file.header.version < 15) {
            modifierNames = new string[2];
            file.Read(out modifierNames[0], 1, 15);
            file.Read(out modifierNames[1], 1, 15);
        }
        else {
            file.Read(out numItemModifiers, 15);
            modifierNames = new string[numItemModifiers];
            for (int i = 0; i < numItemModifiers; ++i) {
                file.Read(out modifierNames[i], 15);
            }
        }
        // Fakeness comes either from the separate flag in the 16 to 19 version range or from the
        // fake bit of the flag byte, which is read from 19 on.
        file.Read(out isFake, 16, 19);
        file.Read(out itemQuality);

        file.Read(out itemType);
        file.Read(out itemLevel);
        byte savedFlags = 0;
        file.Read(out savedFlags, 19);
        InventoryItem.Flags flags = (InventoryItem.Flags) savedFlags;
        // This combined value drives both the name read below and the SetName call, mirroring the
        // save-side condition.
        isFake = isFake || (flags & InventoryItem.Flags.fake) != 0;
        if (isFake)
        {
            file.Read(out baseNameAdditional, 16);
        }
        else if (itemQuality == (byte)ItemQuality.artifact || itemQuality == (byte)ItemQuality.legendary || itemQuality == (byte)ItemQuality.ultimate)
        {
            file.Read(out baseNameAdditional, 14);
        }

        if (itemType == (byte)InventoryItem.Type.misc)
        {
            file.Read(out itemType2, 2);
        }
            
        file.Read(out bool revealed, 88);
        file.Read(out int inventorySlot);
        file.Read(out hasResearch, 1);
        if (hasResearch)
        {
            file.Read(out researchSpeed);
            file.Read(out researchStatus);
            file.Read(out researchCost);
        }
        bool savedUnidentified;
        file.Read(out savedUnidentified, 35);
        // Whether a stack byte follows depends only on the stackable bit. Without it the stack
        // stays 0 and is not applied.
        bool hasStack = (flags & InventoryItem.Flags.stackable) != 0;
        byte stack = 0;
        if (hasStack) {
            file.Read(out stack, 42);
        }

        // CreateFromSaveData may return null. All remaining fields are still read, and every use
        // of the item below is guarded by a null check.
        InventoryItem loadedItem = InventoryManager.instance.CreateFromSaveData(baseName, modifierNames, (ItemQuality)itemQuality, itemLevel, false, inventorySlot, 0);
        if (loadedItem != null) {
            loadedItem.fake = isFake;
            loadedItem.favourite = (flags & InventoryItem.Flags.favourite) != 0;
            loadedItem.unidentified = savedUnidentified;
            loadedItem.isQualityRevealedInBM = revealed;
            loadedItem.viewedInInventory = true;
            if (hasStack) {
                loadedItem.stack = stack;
            }
            loadedItem.replicated = (flags & InventoryItem.Flags.replicated) != 0;
        }

        if (loadedItem != null && isFake)
        {
            loadedItem.SetName(baseNameAdditional, baseName);
        }
        else if (loadedItem != null && (itemQuality == (byte)ItemQuality.artifact || itemQuality == (byte)ItemQuality.legendary || itemQuality == (byte)ItemQuality.ultimate))
        {
            // An empty stored name leaves the item with its default name.
            if (baseNameAdditional != string.Empty && baseNameAdditional != null)
            {
                loadedItem.SetName(baseNameAdditional, baseName);
            }
        }

        switch ((InventoryItem.Type) itemType) {
        case InventoryItem.Type.weapon:
            bool aulacinStealthHCActive;
            bool superHeatingActive;
            bool nanoMaterialsActive;
            // Weapons from the 1 to 62 version range carry one extra leading flag that is read and
            // not applied. The next three flags follow the save order.
            file.Read(out aulacinStealthHCActive, 1, 62);
            file.Read(out superHeatingActive);
            file.Read(out nanoMaterialsActive);
            file.Read(out magneticMonopolyActive);
            InventoryWeaponItem weaponItem = loadedItem as InventoryWeaponItem;
            if (weaponItem != null) {
                // The second weapon flag, stored from superAcidFluidsActive, activates the super
                // acid fluids.
                if (superHeatingActive) {
                    weaponItem.ActivateSuperAcidFluids();
                }
                if (nanoMaterialsActive) {
                    weaponItem.ActivateNanoMaterials();
                }
                if (magneticMonopolyActive) {
                    weaponItem.ActivateMagneticMonopoly();
                }
            }
            break;
        case InventoryItem.Type.armour:
            bool piezoelectricPolymersActive;
            bool reflectiteAlloysActive;
            file.Read(out piezoelectricPolymersActive);
            file.Read(out reflectiteAlloysActive);
            InventoryArmorItem armorItem = loadedItem as InventoryArmorItem;
            if (armorItem != null) {
                // The first armour flag, stored from resilienceOptimizedLatticesActive, activates
                // the lattices. The second activates the reflectite alloys.
                if (piezoelectricPolymersActive) {
                    armorItem.ActivateResilienceOptimizedLattices();
                }
                if (reflectiteAlloysActive) {
                    armorItem.ActivateReflectiteAlloys();
                }
            }
            break;
        case InventoryItem.Type.helmet:
            bool resilienceOptimizedLatticesActive;
            file.Read(out resilienceOptimizedLatticesActive);
            InventoryHelmetItem helmetItem = loadedItem as InventoryHelmetItem;
            if (helmetItem != null && resilienceOptimizedLatticesActive) {
                helmetItem.ActivateResilienceOptimizedLattices();
            }
            break;
        case InventoryItem.Type.misc:
            if (itemType2 == (byte)MiscItemType.credits) {
                int creditsBaseAmount;
                file.Read(out creditsBaseAmount, 2);
                InventoryCreditsMiscItem miscItem = (InventoryCreditsMiscItem)loadedItem;
                miscItem.SetCredits(creditsBaseAmount);
            }
            break;
        case InventoryItem.Type.tool:
            // The tool's seed is read into researchSeed and applied to the item below through
            // SetRandomPropertySeed. The mode is read from version 78 on.
            file.Read(out researchSeed, 25);
            byte toolMode;
            file.Read(out toolMode, 78);
            InventoryToolItem toolItem = loadedItem as InventoryToolItem;
            if (toolItem != null && toolItem.usageContainer != null) {
                toolItem.usageContainer.ForceSetMode(toolMode);
            }
            break;
        }

        if (loadedItem != null) {
            if (hasResearch) {
                ResearchManager.instance.AddExistingResearch(loadedItem, researchSpeed, researchStatus, researchCost);
            }

            // Every loaded item gets a seed. Non-tool items get 0.
            loadedItem.SetRandomPropertySeed(researchSeed);

            // If the template behind baseName now creates a different type than the stored one,
            // the item is dropped. Its type-specific bytes were already consumed above, so the
            // stream stays aligned.
            if (itemType != (int) loadedItem.type) {
                return null;
            }
        }

        return loadedItem;
    }

    //Loads one crew member
    private CrewMember LoadCrewMember(SaveFile<PrivateersSaveHeader> file, bool addToCrew)
    {
        string name;
        int cloneGeneration;
        int freeTP;
        int level;
        byte gender;
        bool dead = false;
        // The stats and looks are read into locals first, and the member is built from them only
        // once the equipment flags are known.
        file.Read(out name, 1);
        file.Read(out cloneGeneration, 1);
        file.Read(out gender, 1, -1, (byte)EntityGender.male);
        file.Read(out dead, 29);
        file.Read(out freeTP, 1);
        file.Read(out level, 1);

        float experience;
        float maxHP;
        float strength;
        float agility;
        float speed;
        float intelligence;
        float willpower;
        float stamina;

        file.Read(out experience, 1);
        file.Read(out maxHP, 1);
        file.Read(out strength, 1);
        file.Read(out agility, 1);
        file.Read(out speed, 1);
        file.Read(out intelligence, 1);
        file.Read(out willpower, 1);
        file.Read(out stamina, 1);

        byte tpFromCodexes;
        // Codex training points are read from version 73 on and are applied after the free
        // training points.
        file.Read(out tpFromCodexes, 73);

        int hairModelIndex;
        int hairModelNumber;
        Color hairColor;

        // Each look is stored as sheet index, sheet number and color. SetLooks below takes number
        // before index. Colors default to white for files that lack them.
        file.Read(out hairModelIndex, 1);
        file.Read(out hairModelNumber, 1);
        file.Read(out hairColor, 1, -1, Color.white);

        int bodyModelIndex;
        int bodyModelNumber;
        Color bodyColor;

        file.Read(out bodyModelIndex, 1);
        file.Read(out bodyModelNumber, 1);
        file.Read(out bodyColor, 1, -1, Color.white);

        int faceModelIndex;
        int faceModelNumber;
        Color faceColor;

        file.Read(out faceModelIndex, 1);
        file.Read(out faceModelNumber, 1);
        file.Read(out faceColor, 1, -1, Color.white);

        int accessoryModelIndex;
        int accessoryModelNumber;
        Color accessoryColor;

        file.Read(out accessoryModelIndex, 1);
        file.Read(out accessoryModelNumber, 1);
        file.Read(out accessoryColor, 1, -1, Color.white);

        bool hasWeapon;
        bool hasSecondaryWeapon;
        bool hasArmor;
        bool hasHelmet;
        bool hasTool;
        file.Read(out hasWeapon, 1);
        file.Read(out hasSecondaryWeapon, 1);
        file.Read(out hasArmor, 1);
        file.Read(out hasHelmet, 1);
        file.Read(out hasTool, 1);

        // The member is created here, but it joins the crew only when addToCrew is true.
        CrewMember member = CrewManager.instance.Create(name, false);
        member.cloneGeneration = cloneGeneration;
        member.stats.SetGender((EntityGender) gender);
        member.stats.level = level;
        member.stats.experience = experience;
        // Experience needed for the next level is recomputed from the loaded level rather than
        // read from the file.
        member.stats.experienceToNextLvl = EntityStats.ExperienceNeededToLvl(level);
        member.dead = dead;
        member.stats.SetPrimaryStats(strength, agility, speed, stamina, intelligence, willpower, maxHP, 1, 0f, "No name");
        member.stats.SetFreeTP(freeTP);
        member.stats.SetTPFromCodexes(tpFromCodexes);

        // The secondary weapon and the tool start as the empty items, so a slot whose flag is
        // false keeps the empty item.
        member.secondaryWeapon = InventoryWeaponItem.empty;
        member.tool = InventoryToolItem.empty;

        if (hasWeapon) {
            member.weapon = LoadInventoryItem(file) as InventoryWeaponItem;
        }
        if (hasSecondaryWeapon) {
            member.secondaryWeapon = LoadInventoryItem(file) as InventoryWeaponItem;
        }
        if (hasArmor) {
            member.armor = LoadInventoryItem(file) as InventoryArmorItem;
        }
        if (hasHelmet) {
            member.helmet = LoadInventoryItem(file) as InventoryHelmetItem;
        }
        if (hasTool) {
            member.tool = LoadInventoryItem(file) as InventoryToolItem;
        }

        // The as casts return null for an item of the wrong type, and CreateFromSaveData can
        // return null too. In both cases the slot falls back to its empty item, just like a slot
        // that was never saved.
        member.weapon = member.weapon ?? InventoryWeaponItem.empty;
        member.armor = member.armor ?? InventoryArmorItem.empty;
        member.helmet = member.helmet ?? InventoryHelmetItem.empty;


        member.InitActualStats();

        //Set all the body parts
        member.SetLooks(faceModelNumber, faceModelIndex, faceColor,
                        bodyModelNumber, bodyModelIndex, bodyColor,
                        hairModelNumber, hairModelIndex, hairColor,
                        accessoryModelNumber, accessoryModelIndex, accessoryColor);

        // Every call in this class passes false. LoadCrew adds members itself after sorting, and
        // market characters go to their market.
        if (addToCrew)
        {
            CrewManager.instance.AddMemberToCrew(member);
        }
        
        return member;
    }

    //Loads one galaxy map target
    private MapTarget LoadGalaxyMapTarget(SaveFile<PrivateersSaveHeader> file, MapTargetType targetType)
    {
        int ID;
        string targetName;
        int seed;
        byte mapType;
        byte icon;
        int legacyValue;
        int x, y, dangerLevel, mapGenerationInitialDangerLevel, artifactsToBeGenerated;
        bool wasRevealed, previouslyVisited, mapGenerated, claimed, spawnsBoss;
        int previousRoom;
        sbyte bossType;
        //The stored target type decides which type specific data follows
        byte mapTargetType;

        PlanetTarget planet;
        EnemyShipTarget enemyShip;

        //Still read for older save files
        bool discoveredBefore;
        bool hasError = false;
        float completion = 0;

        // The ID defaults to -1 for files lacking it. SetID narrows it to ushort, so -1 becomes
        // 65535.
        file.Read(out ID, 6, -1, -1);
        file.Read(out targetName);
        file.Read(out seed);
        file.Read(out mapType);
        // The stored type picks the branch below, with the caller's expected type as the default
        // for files lacking it. The caller's type is what MapTarget.Create and SetValues receive.
        file.Read(out mapTargetType, 5, -1, (byte)targetType);
        // A value present only in files from the 1 to 5 version range is passed on to SetValues.
        file.Read(out legacyValue, 1, 5);
        file.Read(out icon);
        file.Read(out x);
        file.Read(out y);
        file.Read(out dangerLevel);
        file.Read(out mapGenerationInitialDangerLevel, 33);
        file.Read(out artifactsToBeGenerated, 69);
        file.Read(out wasRevealed);
        file.Read(out discoveredBefore, 1, 5);
        file.Read(out previouslyVisited);
        file.Read(out mapGenerated, 3);
        file.Read(out claimed, 5);
        file.Read(out bossType, 38, -1, (sbyte)-1);
        file.Read(out spawnsBoss, 72);
        file.Read(out completion, 84);
        file.Read(out previousRoom);

        MapTarget target = MapTarget.Create(icon, x, y, targetType);
        target.SetValues(targetName, seed, legacyValue, dangerLevel, previouslyVisited, targetType, mapType, completion);
        target.SetCurrentRoom(previousRoom);
        target.mapRevealed = wasRevealed;
        target.SetID((ushort) ID);

        if (mapGenerated) {
            target.SetMapGenerated();
        }
        // Claim state is always set explicitly, so an unclaimed record calls UnClaimThis even on a
        // freshly created target.
        if (claimed) {
            target.ClaimThis();
        }
        else {
            target.UnClaimThis();
        }

        target.mapGenerationInitialDangerLevel = mapGenerationInitialDangerLevel;
        target.artifactsToBeGenerated = artifactsToBeGenerated;
        target.SetBoss((BossType) bossType);
        if (spawnsBoss) {
            target.ActivateBoss();
        }
        
        // Market stations and wormholes return from inside this switch, so no rooms, doors, loot,
        // quest or reward data is read for them. This mirrors SaveGalaxyMapTarget.
        switch ((MapTargetType) mapTargetType) {
        case MapTargetType.planet:
            planet = (PlanetTarget) target;
            float maximumPopulation;
            float tradeAmount;
            float militaryProg;
            int military;
            float timeClaimed;
            float timer;
            int marketItems;
            bool generatedMarket;

            // Files lacking the planet fields give a maximum population of 6e6.
            file.Read(out maximumPopulation, 5, -1, 6e+6f);
            file.Read(out tradeAmount, 5);
            file.Read(out militaryProg, 5);
            file.Read(out military, 5);
            file.Read(out timeClaimed, 5);
            file.Read(out generatedMarket, 55, 69);
            planet.SetPlanetData(maximumPopulation, tradeAmount, militaryProg, military, timeClaimed, completion);

            file.Read(out timer, 5);
            file.Read(out marketItems, 5);
            planet.market.marketTimer = timer;

            bool generatedMarketItems;
            int numMarketItems;
            InventoryItem item;
            file.Read(out generatedMarketItems, 5);
            if (generatedMarketItems) {
                file.Read(out numMarketItems, 5);
                for (int i = 0; i < numMarketItems; ++i) {
                    item = LoadInventoryItem(file);
                    if (item != null) {
                        planet.market.AddItem(item, MapTargetMarket.Type.market, 255);
                    }
                }
                file.Read(out numMarketItems, 5);
                for (int i = 0; i < numMarketItems; ++i) {
                    item = LoadInventoryItem(file);
                    if (item != null) {
                        planet.market.AddItem(item, MapTargetMarket.Type.blackMarket, 255);
                    }
                }
                // The market is marked as generated with the stored item number, only when item
                // lists were saved.
                planet.market.SetItemsGenerated(marketItems);
            }
            bool generatedCharacters;
            int numMarketCharacters;
            CrewMember character;
            file.Read(out generatedCharacters, 7);
            if (generatedCharacters) {
                file.Read(out numMarketCharacters, 7);
                for (int i = 0; i < numMarketCharacters; ++i) {
                    character = LoadCrewMember(file, false);
                    if (character != null) {
                        planet.market.AddHireableCharacter(character, 255);
                    }
                }
                planet.market.SetHireableCharactersGenerated();
            }
            // Read straight into the market's field, starting from version 43.
            file.Read(out planet.market.NumReplicatedItemsSold, 43);
            bool hasShips;
            file.Read(out hasShips, 47);
            if (hasShips) {
                planet.market.SetShipsGenerated();
                byte numShips;
                file.Read(out numShips, 47);
                for (int i = 0; i < numShips; ++i) {
                    byte marketIndex;
                    file.Read(out marketIndex, 47);
                    ShipData ship = LoadShip(file);
                    if (ship != null) {
                        planet.market.AddShip(ship, marketIndex);
                    }
                }
            }
            break;
        case MapTargetType.marketStation:
            MarketStationTarget marketStation = (MarketStationTarget) target;
            float timer2;
            int marketItems2;
            file.Read(out timer2, 40);
            file.Read(out marketItems2, 40);
            marketStation.market.marketTimer = timer2;

            bool generatedMarketItems2;
            int numMarketItems2;
            InventoryItem item2;
            file.Read(out generatedMarketItems2, 40);
            if (generatedMarketItems2) {
                file.Read(out numMarketItems2, 40);
                for (int i = 0; i < numMarketItems2; ++i) {
                    item2 = LoadInventoryItem(file);
                    if (item2 != null) {
                        marketStation.market.AddItem(item2, MapTargetMarket.Type.market, 255);
                    }
                }
                file.Read(out numMarketItems2, 40);
                for (int i = 0; i < numMarketItems2; ++i) {
                    item2 = LoadInventoryItem(file);
                    if (item2 != null) {
                        marketStation.market.AddItem(item2, MapTargetMarket.Type.blackMarket, 255);
                    }
                }
                marketStation.market.SetItemsGenerated(marketItems2);
            }

            bool generatedCharacters2;
            int numMarketCharacters2;
            CrewMember character2;
            file.Read(out generatedCharacters2, 40);
            if (generatedCharacters2) {
                file.Read(out numMarketCharacters2, 40);
                for (int i = 0; i < numMarketCharacters2; ++i) {
                    character2 = LoadCrewMember(file, false);
                    if (character2 != null) {
                        marketStation.market.AddHireableCharacter(character2, 255);
                    }
                }
                marketStation.market.SetHireableCharactersGenerated();
            }
            file.Read(out marketStation.market.NumReplicatedItemsSold, 43);

            bool hasShips2;
            file.Read(out hasShips2, 47);
            if (hasShips2) {
                marketStation.market.SetShipsGenerated();
                byte numShips;
                file.Read(out numShips, 47);
                for (int i = 0; i < numShips; ++i) {
                    byte marketIndex;
                    file.Read(out marketIndex, 47);
                    ShipData ship = LoadShip(file);
                    if (ship != null) {
                        marketStation.market.AddShip(ship, marketIndex);
                    }
                }
            }
            // Market stations end here. Their records contain nothing after the market data.
            return target;
        case MapTargetType.enemyShip:
            enemyShip = (EnemyShipTarget) target;
            int strongholdID;
            file.Read(out strongholdID, 6, -1, -1);

            // The second argument of GetStronghold is true. A miss sets hasError, but the rest of
            // the record is still read before null is returned.
            StrongholdTarget stronghold2 = MapManager.instance.GetStronghold(strongholdID, true);
            if (stronghold2 != null) {
                stronghold2.AddShip(enemyShip);
                enemyShip.SetStronghold(stronghold2);
            }
            else {
                hasError = true;
            }
            break;
        case MapTargetType.strongHold:
            int stageDangerLevel;
            // A stronghold value present in files from the 12 to 21 version range is read and not
            // applied.
            file.Read(out stageDangerLevel, 12, 21, -1);
            break;
        case MapTargetType.wormhole:
            byte wormholeRank;
            file.Read(out wormholeRank, 59, -1, (byte) 1);
            file.Read(out bool wormholeStability, 59);
            WormholeTarget existingWormhole = target as WormholeTarget;
            if (existingWormhole != null) {
                existingWormhole.SetClass(wormholeRank);
                if (wormholeStability) {
                    existingWormhole.Stabilize();
                }
            }
            // Wormholes end here, after the rank and stability flag. Rank defaults to 1 for files
            // lacking it.
            return target;
        }

        //Load rooms
        int numRooms;
        file.Read(out numRooms);
        for (int i = 0; i < numRooms; ++i)
        {
            //Careful, has to be the same order as when saving
            int ID2;
            float x2, y2, width, height;
            bool completed, outsideRoom;
            file.Read(out ID2);
            file.Read(out x2);
            file.Read(out y2);
            file.Read(out width);
            file.Read(out height);
            file.Read(out completed);
            file.Read(out outsideRoom, 81);
            // The minimap entry is added first, and then its completed state is set by room ID.
            target.AddRoomToMiniMap(ID2, new Rect(x2, y2, width, height), outsideRoom);
            target.SetRoomState(ID2, completed);
        }
        //Load door points
        int numDoorPts;
        file.Read(out numDoorPts);
        for (int i = 0; i < numDoorPts; ++i)
        {
            float x3, y3;
            file.Read(out x3);
            file.Read(out y3);
            bool isVirtual;
            file.Read(out isVirtual, 82);
            target.AddDoorToMiniMap(new Vector3(x3, y3, 0f), isVirtual);
        }
        //Load elevator positions (which platform key a user pressed last)
        int numElevators;
        file.Read(out numElevators, 11);
        for (int i = 0; i < numElevators; ++i) {
            short elevatorIndex;
            float platformHeigt;
            file.Read(out elevatorIndex, 11);
            file.Read(out platformHeigt, 11);
            target.AddElevator(elevatorIndex, platformHeigt);
        }
        //Load room doors to correct regenerate disable/enable states
        int numDoors;
        file.Read(out numDoors, 11);
        for (int i = 0; i < numDoors; ++i) {
            int roomDoor;
            bool savedClosed;
            byte savedFlags;
            file.Read(out roomDoor, 11);
            // Older files store a closed flag for the 11 to 17 version range. From 17 on, a flag
            // byte is stored instead and passed to AddDoor.
            file.Read(out savedClosed, 11, 17);
            file.Read(out savedFlags, 17);
            target.AddDoor(roomDoor, savedFlags);
        }
        //Load destroyable positions
        //Clear positions as well since some are generated in the constructor for new targets 
        int numDestroyables;
        file.Read(out numDestroyables, 32);
        target.destroyables.Clear();
        for (int i = 0; i < numDestroyables; ++i) {
            ushort destroyableRoomID;
            byte destroyableID;
            file.Read(out destroyableRoomID, 32);
            file.Read(out destroyableID, 32);
            target.AddDestroyable(destroyableRoomID, destroyableID);
        }

        int numLoot;
        file.Read(out numLoot);
        for (int i = 0; i < numLoot; ++i)
        {
            LoadLootItem(file, target);
        }
        //Skip legacy loot container positions
        int numLootContainers;
        // Loot container records from the 2 to 44 version range are read and discarded. Their
        // replacement list follows.
        file.Read(out numLootContainers, 2, 44);
        for (int i = 0; i < numLootContainers; ++i) {
            int newLootID;
            Vector2 pos2;
            int newLootData;
            bool newLootFacingRight;
            file.Read(out newLootID, 2, 44);
            file.Read(out pos2, 2, 44, Vector2.zero);
            file.Read(out newLootData, 2, 44);
            file.Read(out newLootFacingRight, 2, 44);
        }

        int numContainers;
        file.Read(out numContainers, 44);
        for (int i = 0; i < numContainers; ++i) {
            ushort room;
            byte id;
            bool opened;
            file.Read(out room, 44);
            file.Read(out id, 44);
            file.Read(out opened, 44);
            target.lootContainers.Add(new MapLootContainer(room, id, opened));
        }

        //Load quests
        bool hasQuest = true;
        // Files lacking the quest flag default to true and go on to read the quest block.
        file.Read(out hasQuest, 83, -1, true);
        if (hasQuest) {
            bool savedQuest;
            string questName = null;
            bool recentlyRequested = true;
            EventData eventData = null;
            MapTargetQuest quest = null;
            file.Read(out savedQuest, 41);
            // From version 83 on, the name and recently-requested flag come before the detailed
            // data and are present for every quest. Older files store them only inside the saved
            // block.
            if (file.header.version >= 83) { //Moved to be generated near the top of each save files
                file.Read(out questName, 41);
                file.Read(out recentlyRequested, 80);
            }
            if (savedQuest) {
                if (file.header.version < 83) { //Moved to be generated near the top of each save files
                    file.Read(out questName, 41);
                    file.Read(out recentlyRequested, 80);
                }
                bool questCompleted;
                int questSeed;
                int questLevel;
                byte questGiverType;
                file.Read(out questCompleted, 50);
                file.Read(out questSeed, 51);
                file.Read(out questLevel, 54, -1, 0);
                file.Read(out questGiverType, 58, -1, (byte) 0);
                eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(questName);
                quest = target.SetQuest(eventData, (QuestGiverType) questGiverType, questCompleted, recentlyRequested, questSeed, questLevel);

                byte collectedItems;
                byte[] collectedItemIndices = null;
                file.Read(out collectedItems, 41);
                if (collectedItems != 0) {
                    // No array is allocated for a count of 0, so SetCollectedItemCounts receives
                    // null in that case.
                    collectedItemIndices = new byte[collectedItems];
                }
                for (byte i = 0; i < collectedItems; ++i) {
                    byte collectedItemIndex;
                    file.Read(out collectedItemIndex, 41);
                    collectedItemIndices[i] = collectedItemIndex;
                }
                if (quest != null) {
                    quest.SetCollectedItemCounts(collectedItemIndices);
                }
            
                byte numVariables;
                file.Read(out numVariables, 45);
                for (byte i = 0; i < numVariables; ++i) {
                    string variableName;
                    int variableValue;
                    file.Read(out variableName, 45);
                    file.Read(out variableValue, 45);
                    // Variables already present on the regenerated quest are kept, and stored
                    // values with the same name are skipped.
                    if (quest != null && !quest.variables.ContainsKey(variableName)) {
                        quest.variables.Add(variableName, variableValue);
                    }
                }

                byte numCollectibles;
                file.Read(out numCollectibles, 51);
                for (byte i = 0; i < numCollectibles; ++i) {
                    file.Read(out bool collectibleCollected, 51);
                    // Collectibles, like the kill targets below, beyond what the regenerated quest
                    // has, or of a quest whose event is gone, are read and dropped.
                    if (quest != null && i < target.quest.RealCollectibles.Count) {
                        target.quest.RealCollectibles[i].Collected = collectibleCollected;
                    }
                }

                //Load kill target alive states
                byte numKills;
                file.Read(out numKills, 85);
                for (byte i = 0; i < numKills; ++i) {
                    file.Read(out byte kill, 85);
                    if (quest != null && i < target.quest.killTargets.Count) {
                        target.quest.killTargets[i].Item3 = kill;
                    }
                }
            }
            else {
                eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(questName);
                // A quest that was not saved in detail is rebuilt from its name with
                // numQuestGivers as giver, not completed, seed 0 and level 1.
                quest = target.SetQuest(eventData, QuestGiverType.numQuestGivers, false, recentlyRequested, 0, 1);
            }
        }

        //Load reward chests
        bool saveReward;
        file.Read(out saveReward, 56);
        if (saveReward) {
            ushort room;
            byte type;
            int chestSeed;
            bool chestOpened, chestUsed;
            byte questRewardType, questGiver;
            // Defaults for files lacking these fields: room 65535, loot reward type, and used set
            // to true. The type byte from the 56 to 74 version range is read and not applied.
            file.Read(out room, 56, -1, (ushort) 65535);
            file.Read(out type, 56, 74, (byte) 0);
            file.Read(out chestSeed, 56);
            file.Read(out chestOpened, 56);
            file.Read(out questRewardType, 74, -1, (byte) QuestRewardType.loot);
            file.Read(out questGiver, 75);
            file.Read(out chestUsed, 80, -1, true);
            target.SetRewardChest(new MapTarget.RewardChest((QuestRewardType) questRewardType, (QuestGiverType) questGiver, room, chestOpened, chestSeed));
            // The used flag is set after the chest is attached, because the RewardChest
            // constructor shown here does not take it.
            target.rewardChest.used = chestUsed;
        }

        // Only a missing stronghold for an enemy ship sets hasError. Every byte of the record has
        // been consumed by this point.
        if (hasError) {
            return null;
        }
        else {
            return target;
        }
    }

    //Loads a single loot item
    private void LoadLootItem(SaveFile<PrivateersSaveHeader> file, MapTarget target)
    {
        Vector2 position;
        float rotation;
        bool spinning;

        // The rotation is applied around the Y axis. The spinning flag is read from version 4 on.
        file.Read(out position, 1, -1, Vector2.zero);
        file.Read(out rotation);
        file.Read(out spinning, 4);
        InventoryItem item = LoadInventoryItem(file);
        // An item that fails to load leaves no loot entry, though its bytes were already read.
        if (item != null) {
            target.AddLoot(item, position, new Vector3(0f, rotation, 0f), spinning);
        }
    }

    //Loads a ship
    private ShipData LoadShip(SaveFile<PrivateersSaveHeader> file) {
        string name;
        sbyte layoutIndex;
        // With an unknown layout index or a missing name, ship stays null, but every room, defence
        // object and trailing field is still read to keep the stream aligned.
        file.Read(out name, 46);
        file.Read(out layoutIndex, 46, -1, (sbyte) -1);
        ShipData ship = null;
        ShipTemplateData layout = MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(layoutIndex);
        if (layout != null && name != null) {
            ship = new ShipData(layout, name);
        }

        byte numRooms;
        file.Read(out numRooms, 46);

        for (int i = 0; i < numRooms; ++i) {
            // Stored rooms beyond the layout's room count are read and skipped.
            ShipRoomData loadedRoom = ship != null && i < ship.rooms.Length ? ship.rooms[i] : null;

            byte roomType;
            file.Read(out roomType, 46);
            if (loadedRoom != null) {
                loadedRoom.ChangeRoomType((MainShipRoomType) roomType);
            }

            byte numInstalledDefences;
            file.Read(out numInstalledDefences, 46);
            for (int j = 0; j < numInstalledDefences; ++j) {
                byte roomObjectID;
                file.Read(out roomObjectID, 46);
                InventoryItem defenceObject = LoadInventoryItem(file);
                if (loadedRoom != null && defenceObject != null) {
                    // Each defence item is cast directly to InventoryShipDefenceMiscItem before
                    // being placed at its stored object ID.
                    loadedRoom.AddDefenceObject(roomObjectID, (InventoryShipDefenceMiscItem) defenceObject);
                }
            }
        }

        uint npcMask;
        // Files lacking the mask use a fixed default mask.
        file.Read(out npcMask, 57, -1, 4292870143u);
        if (ship != null) {
            ship.SetNPCs(npcMask);
        }

        bool hasVacuumCleaners;
        file.Read(out hasVacuumCleaners, 87);
        if (ship != null) {
            ship.SetHasVacuumCleaners(hasVacuumCleaners);
        }

        return ship;
    }

    #endregion

    #region Helper

    //Grabs all save files from the save folder
    public List<SaveFile<PrivateersSaveHeader>> GetListOfSavedGames() {
        // Each candidate file is loaded to read its header and then closed again. Only supported
        // files are returned.
        List<SaveFile<PrivateersSaveHeader>> list = new List<SaveFile<PrivateersSaveHeader>>();
        if (SteamManager.instance.cloudEnabled) {
            int cloudFiles = Steamworks.SteamRemoteStorage.GetFileCount();
            for (int i = 0; i < cloudFiles; ++i) {
                int sizeInBytes;
                string fileName = Steamworks.SteamRemoteStorage.GetFileNameAndSize(i, out sizeInBytes);
                // Cloud file names must start with the save path minus its first two characters
                // and end in saveExtension. Other non-empty names are only logged.
                if (fileName.StartsWith(SettingsManager.savePath.Remove(0, 2)) && fileName.EndsWith(saveExtension)) {
                    SaveFile<PrivateersSaveHeader> file = new SaveFile<PrivateersSaveHeader>(fileName, true);
                    if (file != null) {
                        bool supported = true;
                        string saveName = null;
                        // A file whose Load returns false keeps supported set to true. It is
                        // therefore neither listed nor deleted.
                        if (file.Load()) {
                            supported = Singleton<SaveManager>.instance.IsFileSupportedByGame(file);
                            saveName = file.header.saveName;

                            if (supported) {
                                list.Add(file);
                            }
                        }
                        file.Close();

                        //We currently do not support backwards compatibility, so we will remove any too old save file
                        if (!supported) {
                            // Unsupported cloud files are deleted by their cloud file name.
                            // Unsupported local files below are only skipped.
                            Debug.LogError("Removed save file '" + saveName + "' because it is no longer supported by the game");
                            DeleteSaveFile(fileName);
                        }
                    }
                    continue;
                }
                else if (!string.IsNullOrEmpty(fileName)) {
                    Debug.LogError("[SaveManager] Could not open cloud file '" + fileName + "'!");
                }
            }
        }
        else {
            if (Directory.Exists(SettingsManager.savePath)) {
                // The local branch lists .sav files in the save folder. Files that fail to load or
                // are too old are left in place.
                IEnumerable<string> files = Directory.GetFiles(string.Empty + SettingsManager.savePath).Where(s => s.EndsWith(saveExtension));
                foreach (string path in files) {
                    SaveFile<PrivateersSaveHeader> file = new SaveFile<PrivateersSaveHeader>(path, false);
                    if (file != null) {
                        if (file.Load() && Singleton<SaveManager>.instance.IsFileSupportedByGame(file)) {
                            list.Add(file);
                        }
                        file.Close();
                    }
                }
            }
        }
        return list;
    }

    //Ensures that no user can have more than 50 save files
    public bool HasFreeSaveSlots() {
        // Loads every save header in order to count them. For example, 49 supported saves give
        // true and 50 give false.
        return GetListOfSavedGames().Count < MaxSaveFiles;
    }

    /// <summary>
    /// Copies each local .sav file byte for byte to cloud storage under its local path. Local files
    /// are kept, and files whose save name already exists in the cloud are skipped.
    /// </summary>
    public void CopySaveFilesToCloud() {
        if (!SteamManager.instance.cloudEnabled) {
            Debug.LogError("Can't copy old files to cloud, Steam cloud is not active!");
            return;
        }
        int numSavesCopied = 0;
        if (Directory.Exists(SettingsManager.savePath)) {
            IEnumerable<string> files = Directory.GetFiles(string.Empty + SettingsManager.savePath).Where(s => s.EndsWith(saveExtension));
            foreach (string path in files) {
                SaveFile<PrivateersSaveHeader> file = new SaveFile<PrivateersSaveHeader>(path, false);
                if (file != null) {
                    byte[] bytes = file.LoadAndReturnBytes();
                    if (bytes != null) {
                        // The check goes through GetFileName with the header's save name. Because
                        // cloud mode is active here, only the cloud is searched.
                        if (Singleton<SaveManager>.instance.SaveExists(file.header.saveName)) {
                            Debug.LogWarning("Can't copy save " + path + ", a file with the same name already exists in the cloud!");
                            continue;
                        }
                        SaveFile<PrivateersSaveHeader> copiedFile = new SaveFile<PrivateersSaveHeader>(path, true);
                        copiedFile.Save(bytes);
                        copiedFile.Close();
                        ++numSavesCopied;
                    }
                    file.Close();
                }
            }
        }
        Debug.Log("Copied " + numSavesCopied + " files to Steam cloud.");
    }

    #endregion
}
