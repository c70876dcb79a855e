using System.IO;
using UnityEngine;
using Xunit;

public class MetaTests {
  // Steam and the network manager, which the menu holds before any of the meta game's managers.
  static GameObject Menu() {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656119, "Tester");
    new GameObject("steam").AddComponent(typeof(GameManager).Assembly.GetType("SteamManager"));
    var m = new GameObject("managers");
    m.AddComponent<NetworkManager>();
    m.AddComponent<StartGameDialogData>();
    EngineHost.RunFrame();
    return m;
  }

  static T Data<T>(GameObject m, string file) where T : DataHandler<T> {
    var h = m.AddComponent<T>();
    h.dataFiles = new[] { file };
    h.ignoreFromChecksum = new string[0];
    return h;
  }

  // The objects of the meta game that its managers look up: data handlers, the game manager with
  // the ship (disabled, so its Start that lays out the galaxy map stays out) and the local tech tree.
  static GameManager MetaGame() {
    var m = Menu();
    m.SetActive(false);
    m.AddComponent<ModifierHandler>();
    // One ship layout: a bridge and two module rooms side by side in the first horizontal tile.
    m.AddComponent<MapNodeLoader>();
    m.AddComponent<MapNodeColors>().colors = new[] { new TileMapRoomColor { type = TileMapRoomType.shipBridge, color = new Color32(0, 255, 0, 255) },
      new TileMapRoomColor { type = TileMapRoomType.room, color = new Color32(255, 0, 0, 255) } };
    var sheet = new Texture2D(368, 356);
    for (int x = 3; x < 43; x++)
      for (int y = 175; y < 195; y++)
        sheet.SetPixel(x, y, x < 13 ? Color.green : x == 27 ? Color.black : Color.red);
    var ships = Data<ShipLayoutManager>(m, "shiptemplates");
    ships.shipLayoutTextures = new Texture[] { sheet };
    ships.defaultLayoutTexture = sheet;
    m.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] { Data<MapQuestManager>(m, "questitems"),
      Data<LootHandler>(m, "lootlist"), Data<LootTableHandler>(m, "loottables"), Data<EventHandler>(m, "events"), ships };
    var tutorial = m.AddComponent<TutorialManager>();
    tutorial.uiTutorial = new GameObject("tutorial");
    tutorial.enabled = false;
    m.AddComponent<FirstEncounterHandler>().encounters = new FirstEncounter[(int)EnemyEncounterGroup.numGroups];
    m.AddComponent<NameGenerator>();
    m.AddComponent<PaperdollManager>();
    m.AddComponent<ProgressManager>().storyEvents = new ProgressManager.Event[0];
    m.SetActive(true);
    EngineHost.RunFrame();
    var g = new GameObject("game");
    g.SetActive(false);
    g.AddComponent<Ship>();
    var gm = g.AddComponent<GameManager>();
    gm.enabled = false;
    g.AddComponent(typeof(GameManager).Assembly.GetType("LandingPartyInstantiator"));
    gm.mapPrefabs = new GameObject[(int)MapType.numTypes];
    for (int i = 0; i < gm.mapPrefabs.Length; i++)
      gm.mapPrefabs[i] = EngineHost.NewPrefab("map " + (MapType)i);
    var forest = gm.mapPrefabs[(int)MapType.forestZone].AddComponent<OutsideMap>();
    forest.zoneType = OutsideZoneType.forest;
    forest.insideRoomTypes = new System.Collections.Generic.List<InsideRoomType> { InsideRoomType.cyborgBunkerLegacy };
    g.SetActive(true);
    TechTree.Create(1);
    gm.ship.SetShipData(new ShipData(MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplate(-1), "Sparrow"), false);
    return gm;
  }

  [Fact]
  public void AGameSavedBySaveGameComesBackWholeThroughLoadGame() {
    var ship = MetaGame().ship;
    MonoSingletonMultiScene<StartGameDialogData>.instance.SetAnswerToQuestion(3, 3);
    ship.SetCredits(1234);
    ship.SetMatter(56f);
    ship.SetOriginalPosition(12.5f, 30.5f);
    ship.playerShip.rooms[1].ChangeRoomType(MainShipRoomType.scienceLab);
    Singleton<ResearchManager>.instance.SetResearchPoints(345);
    TechTree.local.superAcidFluids.SetAchieved(true);
    Singleton<SettingsManager>.instance.sellReplicasWarningDisabled = true;
    var crew = Singleton<CrewManager>.instance;
    crew.CreateRandom(1);
    crew.CreateRandom(1).cloneGeneration = 2;
    var inventory = Singleton<InventoryManager>.instance;
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 3);
    pistol.isQualityRevealedInBM = true;
    inventory.AddToInventory(pistol);
    inventory.CraftingCube.AddInventoryItem(inventory.CreateRandomFromModel("QDT Research Report #1", 1));
    var planet = MapTarget.Create(2, 10, 12, MapTargetType.planet);
    planet.SetValues("Oxia", 99, 0, 3, true, MapTargetType.planet, (byte)MapType.forestZone, 0.5f);
    planet.artifactsToBeGenerated = 3;
    planet.SetQuest(MonoSingletonMultiScene<EventHandler>.instance.FindEvent("quest_collect_drops"), QuestGiverType.theCompany, false, true, 77, 4);
    Singleton<MapManager>.instance.originalGalaxy.AddTarget(planet);
    var names = crew.crew.ConvertAll(c => c.name);
    Singleton<SaveManager>.instance.SaveGame("Round Trip", 3600);

    ship = MetaGame().ship;
    var save = Singleton<SaveManager>.instance;
    Assert.True(save.LoadGame(save.GetSaveFile("Round Trip")));
    Assert.Equal(1234, ship.credits);
    Assert.Equal(56f, ship.matter);
    Assert.Equal(12.5f, ship.origMapX);
    Assert.Equal("Sparrow", ship.playerShip.name);
    Assert.Equal(MainShipRoomType.scienceLab, ship.playerShip.rooms[1].roomType);
    Assert.Equal(345, Singleton<ResearchManager>.instance.researchPoints);
    Assert.True(TechTree.local.superAcidFluids.achieved);
    Assert.False(TechTree.local.quasiEmpiricism.achieved);
    Assert.True(Singleton<SettingsManager>.instance.sellReplicasWarningDisabled);
    Assert.Equal(names, Singleton<CrewManager>.instance.crew.ConvertAll(c => c.name));
    var items = Singleton<InventoryManager>.instance.GetAllItems(ItemQuality.ultimate, false);
    var loaded = items.Find(i => i.baseName == "Impact Pistol");
    Assert.Equal(pistol.name, loaded.name);
    Assert.Equal(pistol.itemLevel, loaded.itemLevel);
    Assert.True(loaded.isQualityRevealedInBM);
    Assert.Equal("QDT Research Report #1", Singleton<InventoryManager>.instance.CraftingCube[0].baseName);
    Assert.Equal(3, Singleton<MapManager>.instance.originalGalaxy.planets[0].artifactsToBeGenerated);
    var quest = Singleton<MapManager>.instance.originalGalaxy.planets[0].quest;
    Assert.False(quest.completed);
    Assert.True(quest.recentlyRequested);
    Assert.Equal(77, quest.questSeed);
    Assert.Equal(4, quest.questLevel);
  }

  // As the game manager's Update drives it: one research cycle per second of game time.
  static void Research(System.Func<bool> until) {
    Time.timeScale = 60;
    for (int i = 0; i < 2000 && !until(); i++) {
      EngineHost.RunFrame();
      Singleton<ResearchManager>.instance.Process();
    }
  }

  [Fact]
  public void ResearchingAnArtifactEarnsThePointsThatResearchingAnItemSpends() {
    MetaGame();
    MonoSingletonMultiScene<StartGameDialogData>.instance.SetAnswerToQuestion(2, 1);
    var research = Singleton<ResearchManager>.instance;
    var inventory = Singleton<InventoryManager>.instance;
    var sample = inventory.CreateRandomFromModel("Alien Tissue Sample", 1);
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 1);
    sample.unidentified = pistol.unidentified = true;
    research.AddNewResearch(pistol);
    Research(() => Time.time > 10);
    Assert.Equal(0, pistol.research.status);

    research.AddNewResearch(sample);
    Research(() => sample.research.completed && pistol.research.completed);
    Assert.False(sample.unidentified);
    Assert.False(pistol.unidentified);
    Assert.Equal(sample.research.cost - pistol.research.cost, research.researchPoints);
  }

  // The galaxy map's inspector: each widget, camera or object it points at is a blank child.
  static T Fill<T>(T c) where T : Component {
    foreach (var f in typeof(T).GetFields()) {
      if (f.IsStatic || f.GetValue(c) != null || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
      var go = new GameObject(f.Name);
      go.transform.SetParent(c.transform, false);
      if (f.FieldType == typeof(GameObject)) f.SetValue(c, go);
      else if (f.FieldType.IsAbstract) continue;
      else if (f.FieldType != typeof(GalaxyMapItemController)) f.SetValue(c, go.AddComponent(f.FieldType));
      if (f.FieldType == typeof(UIScrollView)) go.AddComponent<UIPanel>();
    }
    return c;
  }

  [Fact]
  public void TheShipFliesTheAStarPathToTheTileItWasSentTo() {
    var gm = MetaGame();
    var ui = new GameObject("galaxy");
    ui.SetActive(false);
    var map = ui.AddComponent<GalaxyMap>();
    map.lineRendererPrefab = EngineHost.NewPrefab("line");
    map.lineRendererPrefab.AddComponent<LineRenderer>();
    EngineHost.NewPrefab("glow", map.lineRendererPrefab.transform);
    map.pathSeeker = ui.AddComponent<Pathfinding.Seeker>();
    Fill(map);
    gm.ship.shipPrefab = EngineHost.NewPrefab("ship");
    gm.ship.shipPrefab.AddComponent<UI2DSprite>();
    EngineHost.NewPrefab("distress", gm.ship.shipPrefab.transform).AddComponent<ParticleSystem>();
    Fill(ui.AddComponent<FuelConverter>());
    Fill(ui.AddComponent<DistressHandler>());
    Fill(ui.AddComponent<QuestScreen>()).enabled = false;
    Fill(ui.AddComponent<ChatWindow>()).enabled = false;
    ui.AddComponent<AudioHandler>();
    ui.AddComponent<Rigidbody>();
    gm.ship.cameraMovement = Fill(ui.AddComponent<MenuMoveCameraInSpace>());
    ui.SetActive(true);
    EngineHost.RunFrame();
    gm.ship.SetOriginalPosition(20.5f, 20.5f);
    gm.ship.SetOriginalFuel(100f);
    map.CreateShipIcon();

    Pathfinding.Path path = null;
    map.pathSeeker.StartPath(map.GridToPathCoords(new Vector2(20, 20)), map.GridToPathCoords(new Vector2(27, 23)), p => path = p);
    EngineHost.RunFrames(2);
    Assert.Equal(new Vector2(27, 23), map.GetLastPathNodeGridPosition(path));
    gm.ship.SetPath(path);
    for (int i = 0; i < 3000 && !gm.ship.shipStationary; i++)
      EngineHost.RunFrame();
    Assert.Equal(new Vector2(27, 23), map.GetShipGridPosition());
    Assert.True(gm.ship.fuel < 100f);
  }

  [Fact]
  public void ANewCrewMemberGetsAClassAndGearWithinWhatTheyCanCarry() {
    MetaGame();
    for (int i = 0; i < 10; i++) {
      var c = Singleton<CrewManager>.instance.CreateRandom(1);
      Assert.NotEqual(CharacterClass.none, c.stats.characterClass);
      Assert.NotEqual(InventoryWeaponItem.empty, c.weapon);
      Assert.True(c.actualStats.RemainingWeight() >= 0, c.name);
      Assert.False(string.IsNullOrEmpty(c.name));
    }
    Assert.Equal(10, Singleton<CrewManager>.instance.crew.Count);
  }

  [Fact]
  public void OptionsAppliedInTheMenuComeBackFromConfigXmlOnTheNextStart() {
    Menu();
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
