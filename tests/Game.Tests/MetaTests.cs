using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MetaTests {
  // A game saved in the meta game of a new game (NewGameTests) comes back when the Player starts
  // again and the save is picked from the main menu's load list.
  [Fact]
  public void AGameSavedBySaveGameComesBackWholeThroughTheLoadList() {
    NewGameTests.NewGame(false, 60);
    var ship = GameManager.instance.ship;
    StartGameDialogData.instance.SetAnswerToQuestion(3, 3);
    ship.SetCredits(1234);
    ship.SetMatter(56f);
    ship.SetOriginalPosition(12.5f, 30.5f);
    ship.playerShip.rooms[0].ChangeRoomType(MainShipRoomType.scienceLab);
    ResearchManager.instance.SetResearchPoints(345);
    TechTree.local.superAcidFluids.SetAchieved(true);
    SettingsManager.instance.sellReplicasWarningDisabled = true;
    CrewManager.instance.crew[1].cloneGeneration = 2;
    var inventory = InventoryManager.instance;
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 3);
    pistol.isQualityRevealedInBM = true;
    inventory.AddToInventory(pistol);
    // A forest planet of the new game's galaxy takes a quest.
    var planets = MapManager.instance.originalGalaxy.planets;
    int n = planets.IndexOf(planets.First(p => p.mapType == MapType.forestZone));
    var planet = planets[n];
    planet.artifactsToBeGenerated = 3;
    planet.SetQuest(EventHandler.instance.FindEvent("quest_collect_drops"), QuestGiverType.theCompany, false, true, 77, 4);
    string shipName = ship.playerShip.name, planetName = planet.targetName;
    var names = CrewManager.instance.crew.ConvertAll(c => c.name);
    SaveManager.instance.SaveGame("Round Trip", 3600);

    LoadTheSave();
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    ship = GameManager.instance.ship;
    Assert.Equal(1234, ship.credits);
    Assert.Equal(56f, ship.matter);
    Assert.Equal(12.5f, ship.origMapX);
    Assert.Equal(shipName, ship.playerShip.name);
    Assert.Equal(MainShipRoomType.scienceLab, ship.playerShip.rooms[0].roomType);
    Assert.Equal(345, ResearchManager.instance.researchPoints);
    Assert.True(TechTree.local.superAcidFluids.achieved);
    Assert.False(TechTree.local.quasiEmpiricism.achieved);
    Assert.True(SettingsManager.instance.sellReplicasWarningDisabled);
    Assert.Equal(names, CrewManager.instance.crew.ConvertAll(c => c.name));
    var items = InventoryManager.instance.GetAllItems(ItemQuality.ultimate, false);
    var loaded = items.Find(i => i.baseName == "Impact Pistol");
    Assert.Equal(pistol.name, loaded.name);
    Assert.Equal(pistol.itemLevel, loaded.itemLevel);
    Assert.True(loaded.isQualityRevealedInBM);
    Assert.Equal("QDT Research Report #1", InventoryManager.instance.CraftingCube[0].baseName);
    planet = MapManager.instance.originalGalaxy.planets[n];
    Assert.Equal(planetName, planet.targetName);
    Assert.Equal(3, planet.artifactsToBeGenerated);
    Assert.False(planet.quest.completed);
    Assert.True(planet.quest.recentlyRequested);
    Assert.Equal(77, planet.quest.questSeed);
    Assert.Equal(4, planet.quest.questLevel);
  }

  // The Player started again behind the Steam check, and the one save of its load list loaded.
  internal static void LoadTheSave() {
    PlayerTests.StartBehindSteam();
    foreach (string line in new[] { "click Load Game", "click Save Slot(Clone)", "click loadGameButton", "frames 60" })
      Program.Execute(line);
  }

  // A saved quest whose event the data no longer holds loads as no quest, instead of aborting the
  // load on its kill targets.
  [Fact]
  public void ASavedQuestWhoseEventIsGoneLoadsWithoutIt() {
    NewGameTests.NewGame(false, 60);
    var planet = MapManager.instance.originalGalaxy.planets[0];
    planet.SetQuest(EventHandler.instance.FindEvent("quest_kill_enemies"), QuestGiverType.theCompany);
    SaveManager.instance.SaveGame("Round Trip");
    string path = Directory.GetFiles(System.AppContext.BaseDirectory, "round_trip.sav", SearchOption.AllDirectories).Single();
    File.WriteAllText(path, File.ReadAllText(path, System.Text.Encoding.Latin1).Replace("quest_kill_enemies", "quest_kill_enemiez"), System.Text.Encoding.Latin1);

    LoadTheSave();
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.Null(MapManager.instance.originalGalaxy.planets[0].quest);
  }

  // The game manager's Update runs one research cycle per second of game time: here one a frame,
  // with one physics step a frame. Two techs make each cycle thirteen times faster, which leaves
  // the points that a research earns or spends as they are.
  static void Research(System.Func<bool> until) {
    Time.timeScale = 60;
    Time.fixedDeltaTime = 1;
    for (int i = 0; i < 2000 && !until(); i++)
      EngineHost.RunFrame();
  }

  [Fact]
  public void ResearchingAnArtifactEarnsThePointsThatResearchingAnItemSpends() {
    NewGameTests.NewGame(false, 60);
    var research = ResearchManager.instance;
    var inventory = InventoryManager.instance;
    var sample = inventory.CreateRandomFromModel("Alien Tissue Sample", 1);
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 1);
    sample.unidentified = pistol.unidentified = true;
    TechTree.local.sciTechSoc.SetAchieved(true);
    TechTree.local.impQuantCoher.SetAchieved(true);
    int points = research.researchPoints;
    research.AddNewResearch(pistol);
    Research(() => Time.time > 10);
    Assert.Equal(0, pistol.research.status);

    research.AddNewResearch(sample);
    Research(() => sample.research.completed && pistol.research.completed);
    Assert.False(sample.unidentified);
    Assert.False(pistol.unidentified);
    Assert.Equal(points + sample.research.cost - pistol.research.cost, research.researchPoints);
  }

  // An item put into a slot of another container that is taken stays in its own container.
  [Fact]
  public void AnItemPutIntoATakenSlotStaysInItsContainer() {
    NewGameTests.NewGame(false, 60);
    var inventory = InventoryManager.instance;
    InventoryItemContainer from = new InventoryItemContainer(1), to = new InventoryItemContainer(1);
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 1);
    from.AddInventoryItem(pistol);
    to.AddInventoryItem(inventory.CreateRandomFromModel("Impact Pistol", 1));
    to.AddInventoryItem(pistol, 0);
    Assert.Same(pistol, from[0]);
    Assert.Same(from, pistol.container);
  }

  // An item moved to an empty slot of its container leaves its old slot.
  [Fact]
  public void AnItemMovedWithinItsContainerLeavesItsOldSlot() {
    NewGameTests.NewGame(false, 60);
    var box = new InventoryItemContainer(2);
    var pistol = InventoryManager.instance.CreateRandomFromModel("Impact Pistol", 1);
    box.AddInventoryItem(pistol);
    box.MoveInventoryItemToSlot(pistol, 1);
    Assert.Null(box[0]);
    Assert.Equal(1, pistol.inventorySlot);
  }

  // The ship of a new game flies over the Player's galaxy map, along the route that the map's
  // seeker finds to a free tile three across and one up or down: the first whose route is short
  // of the six tiles after which a random encounter may stop the ship on its way (planets around
  // another may make its route a detour of nine tiles or more). Where planets fill those tiles or
  // wall the start in, a new game is started, as a player would.
  [Fact]
  public void TheShipFliesTheAStarPathToTheTileItWasSentTo() {
    Ship ship = null;
    GalaxyMap map = null;
    Vector2 from = Vector2.zero, to = from;
    Pathfinding.Path path = null;
    for (int game = 0; game < 5 && to == from; game++) {
      NewGameTests.NewGame(false, 60);
      ship = GameManager.instance.ship;
      map = GalaxyMap.instance;
      from = map.GetShipGridPosition();
      to = new[] { new Vector2(3, 1), new Vector2(-3, 1), new Vector2(3, -1), new Vector2(-3, -1) }.Select(d => from + d).Where(map.PointWalkable).FirstOrDefault(t => {
        map.pathSeeker.StartPath(map.GridToPathCoords(from), map.GridToPathCoords(t), p => path = p);
        EngineHost.RunFrames(2);
        return !path.error && path.GetTotalLength() < 6 * GalaxyMap.mapNodeSize / 100;
      }, from);
    }
    float fuel = ship.fuel;
    Assert.Equal(to, map.GetLastPathNodeGridPosition(path));
    ship.SetPath(path);
    // Ten times as fast, with one physics step a second.
    Time.timeScale = 10;
    Time.fixedDeltaTime = 1;
    for (int i = 0; i < 3000 && !ship.shipStationary; i++)
      EngineHost.RunFrame();
    Assert.Equal(to, map.GetShipGridPosition());
    Assert.True(ship.fuel < fuel);
  }

  [Fact]
  public void ANewCrewMemberGetsAClassAndGearWithinWhatTheyCanCarry() {
    NewGameTests.NewGame(false, 60);
    for (int i = 0; i < 10; i++) {
      var c = CrewManager.instance.CreateRandom(1);
      Assert.NotEqual(CharacterClass.none, c.stats.characterClass);
      Assert.NotEqual(InventoryWeaponItem.empty, c.weapon);
      Assert.True(c.actualStats.RemainingWeight() >= 0, c.name);
      Assert.False(string.IsNullOrEmpty(c.name));
    }
    // The new game's two crew members and the ten new ones.
    Assert.Equal(12, CrewManager.instance.crew.Count);
  }

  [Fact]
  public void OptionsAppliedInTheMenuComeBackFromConfigXmlOnTheNextStart() {
    PlayerTests.StartBehindSteam();
    Singleton<SettingsManager>.DestroyInstance();
    Singleton<InputManager>.DestroyInstance();
    if (Directory.Exists(SettingsManager.userPath)) File.Delete(SettingsManager.userPath + "config.xml");
    var s = Singleton<SettingsManager>.CreateInstance();
    Assert.Equal(0.6f, s.musicLevel);
    s.SetSoundOptions(0.25f, 0.75f);
    s.SetNetworkVisibility(NetworkVisibility.inviteOnly);
    s.SetLowHPWarningLimit(0.9f);
    s.SetAutoRun(false);
    Singleton<InputManager>.instance.SetBind(InputAction.chat, (int)KeyCode.Q);
    s.ApplySettings();

    Singleton<SettingsManager>.DestroyInstance();
    Singleton<InputManager>.DestroyInstance();
    s = Singleton<SettingsManager>.CreateInstance();
    Assert.Equal(0.25f, s.musicLevel);
    Assert.Equal(0.75f, s.soundLevel);
    Assert.Equal(NetworkVisibility.inviteOnly, s.networkVisibility);
    Assert.Equal(SettingsManager.LowHPWarningMaxLimit, s.LowHPWarningLimit);
    Assert.False(s.autoRun);
    Assert.Equal((int)KeyCode.Q, Singleton<InputManager>.instance.GetKeyBind(InputAction.chat));
  }

  [Fact]
  public void LanguageLooksATextUpByItsKeyAndKeepsTextsItDoesNotKnow() {
    string cwd = Directory.GetCurrentDirectory(), dir = Path.Combine(Path.GetTempPath(), "lang" + System.Guid.NewGuid());
    Directory.CreateDirectory(Path.Combine(dir, "Language"));
    File.WriteAllText(Path.Combine(dir, "Language", "Default.tsv"), "Key\tText\nstr0007\tCrew\n");
    File.WriteAllText(Path.Combine(dir, "Language", "English.tsv"), "Key\tText\nstr0007\tMiehistö\n");
    Directory.SetCurrentDirectory(dir);
    try {
      Language.ReverseDictionary.Clear();
      Language.DictionaryCollection.Clear();
      Assert.Equal("Miehistö", Language.GetTranslationByOriginal("Crew"));
      Assert.Equal("Ship", Language.GetTranslationByOriginal("Ship"));
      Assert.Equal("No translation found!", Language.GetTranslationByKey("str0008"));
      Assert.Equal("str0008", Language.AddToReverseDictionary("Ship"));
    } finally {
      Directory.SetCurrentDirectory(cwd);
      Language.ReverseDictionary.Clear();
      Language.DictionaryCollection.Clear();
    }
  }
}
