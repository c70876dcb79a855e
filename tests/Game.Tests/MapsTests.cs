using System.Linq;
using UnityEngine;
using Xunit;

public class MapsTests {
  static readonly Color32 RoomColour = new Color32(0, 255, 0, 255), CorridorColour = new Color32(0, 0, 255, 255);

  static void Fill(Texture2D t, int x, int y, int w, int h, Color32 c) {
    for (int i = x; i < x + w; i++)
      for (int j = y; j < y + h; j++)
        t.SetPixel(i, j, c);
  }

  // A node sheet of one vertical tile (20 x 40 pixels after a 3-pixel padding): a corridor at the
  // lower left edge that opens into a room.
  [Fact]
  public void ATileSheetGivesNodesWhoseConnectionsTheConditionsPick() {
    EngineHost.Reset();
    var go = new GameObject("map nodes");
    go.AddComponent<MapNodeColors>().colors = new[] {
      new TileMapRoomColor { type = TileMapRoomType.room, color = RoomColour },
      new TileMapRoomColor { type = TileMapRoomType.corridor, color = CorridorColour } };
    var loader = go.AddComponent<MapNodeLoader>();
    loader.verticalTilesX = loader.verticalTilesY = 1;
    loader.horizTilesX = loader.horizTilesY = 0;
    var sheet = new Texture2D(23, 43);
    Fill(sheet, 3, 13, 2, 2, CorridorColour);
    Fill(sheet, 5, 13, 10, 4, RoomColour);
    loader.LoadNodes(sheet);

    Assert.Equal(2, loader.vertical.Count);
    var node = loader.vertical[0];
    Assert.Equal(new[] { TileMapRoomType.corridor, TileMapRoomType.room }, node.rooms.Select(r => r.type));
    Assert.Single(node.rooms[0].doors);
    Assert.Equal(TileMapConnectionType.vertLeftLower, node.rooms[0].connection);
    Assert.Equal(1, node.connectionCount);
    // The mirrored copy opens to the right instead.
    Assert.Same(loader.vertical[1].rooms[0], loader.vertical[1].connections[TileMapConnectionType.vertRightLower]);

    var any = TileMapNodeCondition.dontCare;
    var leftOnly = new[] { any, any, any, TileMapNodeCondition.connection, any, TileMapNodeCondition.noConnection };
    Assert.Same(node, loader.GetRandomNode(true, leftOnly));
    Assert.Equal(2, loader.GetNodeList(true, new[] { any, any, any, any, any, any }).Count);
    Assert.Null(loader.GetRandomNode(true, Enumerable.Repeat(TileMapNodeCondition.noConnection, 6).ToArray()));
  }

  static T Data<T>(GameObject m, string file) where T : DataHandler<T> {
    var h = m.AddComponent<T>();
    h.dataFiles = new[] { file };
    h.ignoreFromChecksum = new string[0];
    return h;
  }

  // A tile whose sprite is w x h world units.
  static GameObject Tile(string name, float w, float h) {
    var t = EngineHost.NewPrefab(name);
    var r = t.AddComponent<SpriteRenderer>();
    r.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0.5f));
    r.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
    return t;
  }

  // The objects the galaxy scene leaves to the mission (kept over the load), and the mission scene
  // with the training facility's map.
  static CTFMap TrainingFacility() {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656119, "Tester");
    var game = typeof(GameManager).Assembly;
    CTFMap map = null;
    var elements = Enumerable.Range(0, 53).Select(i => Tile("element" + i, 0.24f, 0.5f)).ToArray();
    EngineHost.RegisterScene(1, "testmetagame", () => {
      new GameObject("steam").AddComponent(game.GetType("SteamManager"));
      var m = new GameObject("managers");
      Object.DontDestroyOnLoad(m);
      m.SetActive(false);
      m.AddComponent<NetworkManager>();
      var spiky = EngineHost.NewPrefab("spiky");
      spiky.AddComponent<Enemy>();
      spiky.AddComponent<BoxCollider>();
      spiky.AddComponent<Rigidbody>();
      spiky.AddComponent<CollisionEntity>();
      spiky.AddComponent<EntityAI>();
      var info = spiky.AddComponent<ModelInfo>();
      info.modelName = "forest_spiky";
      info.modelGroups = new[] { "forest_native" };
      m.AddComponent<EntityModelManager>().modelPrefabs = new[] { spiky };
      var weapons = m.AddComponent<WeaponModelManager>();
      weapons.modelPrefabs = new GameObject[0];
      var loot = Tile("loot", 0.1f, 0.1f);
      loot.AddComponent<Rigidbody>();
      var lootItem = loot.AddComponent<LootItem>();
      lootItem.collisionEntity = loot.AddComponent<CollisionEntity>();
      lootItem.nirppu = EngineHost.NewPrefab("sparkle", loot.transform).AddComponent<ParticleSystem>();
      weapons.weaponLootPrefab = loot;
      m.AddComponent<InputHandler>();
      m.AddComponent<ModifierHandler>();
      m.AddComponent<EntityAIProfileManager>();
      m.AddComponent<BarManager>();
      m.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] { Data<EventHandler>(m, "events"),
        Data<EventTableHandler>(m, "eventtables/tutorial"), Data<MapQuestManager>(m, "questitems"),
        Data<LootHandler>(m, "lootlist"), Data<LootTableHandler>(m, "loottables"), Data<EnemyStatHandler>(m, "enemylist") };
      var prefabs = m.AddComponent<MapPrefabManager>();
      prefabs.roomElementPrefabs = elements;
      prefabs.classicMainShipPrefabs = new GameObject[0];
      prefabs.insideElementPrefabs = new InsideRoomElementContainer[0];
      prefabs.CompanyTrainingFacilityPrefabs = Enumerable.Range(0, 9).Select(i => Tile("ctf" + i, 0.2f, 0.2f)).ToArray();
      for (int i = 3; i < 6; i++)
        prefabs.CompanyTrainingFacilityPrefabs[i].AddComponent<PropSizeContainer>().propSize = new Vector2(4.6f, 2.26f);
      prefabs.CompanyTrainingFacilityPrefabs[7].AddComponent<DoorOpenAutomatic>();
      m.SetActive(true);
      var g = new GameObject("game");
      Object.DontDestroyOnLoad(g);
      g.AddComponent<Ship>();
      g.AddComponent<GameManager>().enabled = false;
      g.AddComponent(game.GetType("LandingPartyInstantiator"));
      g.AddComponent<LandingPartyHandler>();
      g.AddComponent<CombatIntensityAnalyzator>();
    });
    EngineHost.RegisterScene(2, "testscene", () => {
      var room = EngineHost.NewPrefab("room");
      room.AddComponent<CTFRoom>();
      var init = new GameObject("init").AddComponent<InitGame>();
      init.inspectorMapContainer = new GameObject("map container");
      init.enabled = false;
      init.gameObject.AddComponent<TeleportFailureHandler>();
      init.gameObject.AddComponent<ColliderHandler>();
      init.gameObject.AddComponent<ConversationManager>();
      init.gameObject.AddComponent<LandingPartyControlUI>().enabled = false;
      var messages = new GameObject("messages");
      messages.SetActive(false);
      messages.AddComponent<MessageDisplay>().waveTimerLabel = new GameObject("wave timer").AddComponent<UILabel>();
      messages.SetActive(true);
      var go = new GameObject("map");
      go.AddComponent<MapNodeLoader>();
      new GameObject("camera").AddComponent<Camera>().tag = "MainCamera";
      map = go.AddComponent<CTFMap>();
      map.roomPrefabs = new[] { room };
      map.roomElementPrefabs = elements;
      map.roomCollidableElementPrefabs = new GameObject[0];
    });
    EngineHost.LoadScene(1);
    EngineHost.RunFrame();
    TechTree.Create(1);
    Singleton<MapManager>.instance.SetCurrentMap(MapTarget.CreateRandom("training facility", MapType.tutorialForest, 1, 5));
    EngineHost.LoadScene(2);
    EngineHost.RunFrames(20);
    return map;
  }

  [Fact]
  public void TheTrainingFacilityIsBuiltFromThreeRoomsWithTheirTutorialEvents() {
    var map = TrainingFacility();
    Assert.True(map.finishedStartup);
    Assert.Equal(3, map.rooms.Count);
    Assert.Equal(new[] { "tutorial_welcome", "enemy_room", "loot_room" }, map.rooms.Select(r => r.randomEvent.eventData.name));
    for (int i = 0; i < 3; i++) {
      var room = map.rooms[i];
      Assert.True(room.instantiated);
      Assert.Equal(i == 1 ? 2 : 1, room.doors.Count);
      // The floor of each room can be walked from wall to wall.
      Assert.True(room.IsNavGridWalkable());
    }
    Assert.Same(map.rooms[1], map.rooms[0].doors[0].GetOtherRoom(map.rooms[0]));
    Assert.Same(map.rooms[1], map.GetRoom(map.rooms[1].roomID));
  }

  // The second room's event (enemy_room) put its two enemies in the room when it was generated.
  // Once triggered, as the host does when the landing party stands in the room, it stays open
  // while its ending condition (no enemy left) does not hold.
  [Fact]
  public void ATriggeredEnemyRoomEventStaysOpenWhileItsEnemiesLive() {
    var room = TrainingFacility().rooms[1];
    var e = room.randomEvent;
    Assert.Equal(2, e.entities.Count);
    Assert.All(e.entities, x => Assert.Same(room, x.currentRoom));
    Assert.False(e.triggered);
    e.Trigger();
    e.Process();
    EngineHost.RunFrames(3);
    Assert.True(e.triggered);
    Assert.False(e.completed);
  }

  // A group without a line of its own speaks the common pool's quote, in its own colour; a line
  // that neither has stays silent.
  [Fact]
  public void AGroupWithoutALineSpeaksTheCommonQuoteInItsOwnColour() {
    EngineHost.Reset();
    var d = new GameObject("dialogue").AddComponent<DialogueManager>();
    EngineHost.RunFrame();
    Color colour;
    DialogueLine line;
    Assert.Equal("Well done. The company thanks you.", d.GetLine(DialogueClass.forestNative, "company_bot_congratulate", out colour, out line));
    Assert.Equal(d.GetGroupColor(DialogueClass.forestNative), colour);
    Assert.NotEqual(d.GetGroupColor(DialogueClass.common), colour);
    Assert.Null(d.GetLine(DialogueClass.forestNative, "panic", out colour, out line));
    Assert.Equal("We need to get out of here!", d.GetLine(DialogueClass.crew, "panic", out colour, out line));
  }
}
