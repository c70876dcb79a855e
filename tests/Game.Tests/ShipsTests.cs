using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShipsTests : System.IDisposable {
  // A visit or a launch saves the game: its save goes, so that the next new game may take the name
  // again.
  public void Dispose() => Singleton<SaveManager>.instance?.DeleteSave("Star Crew");

  // The meta game of a new game (NewGameTests) with its three start questions answered; returns
  // the errors logged on the way.
  internal static List<string> MetaGame() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 20" })
      Program.Execute(line);
    return errors;
  }

  static void SelectWholeCrew() {
    var instantiator = System.Type.GetType("LandingPartyInstantiator, Assembly-CSharp");
    instantiator.GetMethod("SelectAll").Invoke(Object.FindObjectOfType(instantiator), null);
  }

  // The nearest free tile beside a market station with a shipyard within 5 tiles of the ship, where
  // the galaxy map's fog lets the pointer pick it, whose route the pointer shows no longer than the
  // six tiles after which a random encounter may stop the ship (planets may make it a detour), or none.
  static Vector2? BesideAShipyard() {
    var map = GalaxyMap.instance;
    Vector2 ship = map.GetShipGridPosition();
    return MapManager.instance.galaxy.marketStations.Where(m => m.ShipyardAvailable())
      .SelectMany(m => map.GetGridPointsAround(new Vector2(m.x, m.y))).Where(map.PointWalkable)
      .Where(t => Vector2.Distance(t, ship) <= 5).OrderBy(t => Vector2.Distance(t, ship)).Where(t => {
        GalaxyTests.Point(t);
        float cost = map.GetFuelNeededForHoverPath();
        return cost > 0 && cost <= 6 * GameManager.instance.ship.fuelConsumptionFactor;
      }).Cast<Vector2?>().FirstOrDefault();
  }

  // Flown beside a shipyard, the crew buys a ship module at its market, and the ship button opens the
  // own ship in the builder: its rooms from the default layout, a button on each module room. The
  // module, picked from a room's menu, replaces the room; the return button goes back to the meta
  // game, and the module stays in the ship and in the save.
  [Fact]
  public void TheShipButtonOpensTheBuilderWhoseModuleStaysInTheShipAndTheSave() {
    // The galaxy is dealt from the clock: a new game is dealt again until a shipyard is in reach.
    var errors = MetaGame();
    Vector2? tile;
    while ((tile = BesideAShipyard()) == null) errors = MetaGame();
    GalaxyTests.Point(tile.Value);
    foreach (string line in new[] { "frames 10", "doubleclick", "frames 30" })
      Program.Execute(line);
    for (int i = 0; i < 20 && !GameManager.instance.ship.shipStationary; i++)
      Program.Execute("frames 30");
    foreach (string line in new[] { "frames 30", "click marketButton", "click categoryMisc" })
      Program.Execute(line);
    Assert.Equal(tile.Value, GalaxyMap.instance.GetShipGridPosition());
    var rows = Object.FindObjectsOfType<UIMarketItem>().Where(r => r.name == "Market Item(Clone)").ToList();
    int row = rows.FindIndex(r => r.item.baseName == "Medical Bay Module");
    foreach (string line in new[] { "click Market Item(Clone)#" + (row + 1), "click buyButton" })
      Program.Execute(line);
    Assert.Equal(1000 - rows[row].price, GameManager.instance.ship.credits);
    Assert.Equal("Medical Bay Module", Assert.Single(InventoryManager.instance.GetMiscItems(MiscItemType.shipModule)).baseName);

    Program.Execute("click shipButton");
    Program.Execute("frames 120");
    Assert.Equal((int)GameManager.Scene.combatMode, Application.loadedLevel);
    Assert.True(GameManager.instance.shipBuilder);
    var map = Assert.IsType<MainShipMap>(MonoSingleton<IMap>.instance);
    Assert.Equal(new[] { MainShipRoomType.engineRoom, MainShipRoomType.empty, MainShipRoomType.commandBridge, MainShipRoomType.empty, MainShipRoomType.cantine },
      map.rooms.Select(r => ((MainShipRoom)r).mainShipRoomType));
    Assert.Equal(new[] { map.rooms[1], map.rooms[3] }, Object.FindObjectsOfType<ShipBuilderButton>().Select(b => (Room)b.room));

    Program.Execute("click Ship Builder Button(Clone)");
    Assert.Equal("Medical Bay Module", GameObject.Find("Menu Item(Clone)").GetComponentInChildren<UILabel>().text);
    Program.Execute("click Menu Item(Clone)");
    Assert.Equal(MainShipRoomType.medicalBay, ((MainShipRoom)map.rooms[1]).mainShipRoomType);
    Assert.Empty(InventoryManager.instance.GetMiscItems(MiscItemType.shipModule));

    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 30");
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.Equal(MainShipRoomType.medicalBay, GameManager.instance.ship.playerShip.rooms[1].roomType);
    // Visited again, the ship shows the module's room.
    foreach (string line in new[] { "click shipButton", "frames 120" })
      Program.Execute(line);
    Assert.Equal(MainShipRoomType.medicalBay, ((MainShipRoom)MonoSingleton<IMap>.instance.rooms[1]).mainShipRoomType);
    Assert.Empty(errors);

    MetaTests.LoadTheSave();
    Assert.Equal(MainShipRoomType.medicalBay, GameManager.instance.ship.playerShip.rooms[1].roomType);
  }

  // Away from a shipyard the ship button shows the ship with its crew aboard, each in one of its
  // rooms.
  [Fact]
  public void AwayFromAShipyardTheShipButtonShowsTheCrewAboard() {
    var errors = MetaGame();
    // The galaxy is dealt from the clock, and a new game may begin beside a shipyard: the ship
    // moves to a tile with no market station in reach.
    var stations = MapManager.instance.galaxy.marketStations;
    int tile = Enumerable.Range(0, 60 * 60).First(i => stations.All(m => Mathf.Abs(m.x - i % 60) > 2 || Mathf.Abs(m.y - i / 60) > 2));
    GameManager.instance.ship.SetPosition(tile % 60 + 0.5f, tile / 60 + 0.5f);
    GameManager.instance.ship.AutoSelectMarket();
    Program.Execute("click shipButton");
    Program.Execute("frames 120");
    Assert.False(GameManager.instance.shipBuilder);
    Assert.True(InitGame.instance.gameReady);
    var crew = Object.FindObjectsOfType<Character>();
    Assert.Equal(CrewManager.instance.crew.Select(c => c.name).OrderBy(n => n), crew.Select(c => c.crewMember.name).OrderBy(n => n));
    Assert.All(crew, c => Assert.Contains(c.currentRoom, MonoSingleton<IMap>.instance.rooms));
    Assert.Empty(errors);
  }

  // A mission at a cyborg ship or station, set as a host would hand it over: no galaxy holds one (the
  // galaxy map's CreateStrongholds is empty and its CreateEnemyShips is not called). The whole crew
  // lands; returns the map.
  internal static CyborgShipMap Board(MapType type) {
    MapManager.instance.SetCurrentMap(MapTarget.CreateRandom("Cyborgs", type, 2, 2));
    SelectWholeCrew();
    GameManager.instance.SetShipMode(GameManager.ShipMode.combat);
    GameManager.instance.LoadScene(GameManager.Scene.combatMode);
    Program.Execute("frames 240");
    return Assert.IsType<CyborgShipMap>(MonoSingleton<IMap>.instance);
  }

  // A right click on a spot in view (the view scrolled to it first), then frames run.
  static void RightClick(Vector3 at, int frames) {
    MissionTests.ScrollTo(at);
    MissionTests.PointAt(at);
    Program.Execute("key Mouse1");
    Program.Execute("frames " + frames);
  }

  // The door from the room to the next opened by its panel in the room, if it is closed: one right
  // click on the panel opens it, and the party waits until it has stopped moving. The pointer is
  // on the panel's middle, or, where an enemy in the door takes the pointer there, on the point of
  // the panel nearest its middle that the pointer hovers as the panel.
  static void Open(Room room, Room next) {
    var panel = Object.FindObjectsOfType<DoorControl>().Single(d => d.roomControl.room == room && d.door.GetOtherRoom(room) == next);
    Bounds box = panel.GetComponent<Collider>().bounds;
    if (!panel.door.open)
      RightClick(Enumerable.Range(0, 11).Select(i => box.center + new Vector3((i % 2 == 0 ? 1 : -1) * ((i + 1) / 2) * box.extents.x / 6, 0))
        .First(p => room.GetIHoverablesAroundPosition(p, 0.25f).FirstOrDefault() == (IHoverable)panel.roomControl), 0);
    for (int i = 0; i < 10 && (!panel.door.open || panel.door.moving); i++) Program.Execute("frames 100");
    Assert.True(panel.door.open);
  }

  // The selected party walks room by room to the given room: the door to the next room opened,
  // a right click on the next room's floor, in the middle between its walls and clear of the
  // panels, walks the party in.
  static void WalkTo(GameMap map, Room to) {
    var party = LandingPartyHandler.instance.party.members;
    for (Room room = party[0].currentRoom; room != to; ) {
      Room next = map.rooms[map.rooms.IndexOf(room) + (map.rooms.IndexOf(to) > map.rooms.IndexOf(room) ? 1 : -1)];
      Open(room, next);
      var panels = Object.FindObjectsOfType<DoorControl>();
      var floor = new Vector3(next.boundaries.x + (next.boundaries.width - next.thicknessOfWalls) / 2, next.boundaries.y + 0.3f);
      Assert.DoesNotContain(panels, d => { Bounds b = d.GetComponent<Collider>().bounds; return b.min.x < floor.x && floor.x < b.max.x && b.min.y < floor.y && floor.y < b.max.y; });
      RightClick(floor, 0);
      for (int i = 0; i < 10 && party.Any(c => c.currentRoom != next || c.walking); i++) Program.Execute("frames 100");
      room = next;
    }
  }

  // The party fights the enemies, each ordered by a right click on it, until they are dead. A
  // wounded one flees through the ship and the party follows it: the view scrolls after it, a door
  // closed behind it between the party's room and its own is opened, and once it is in view it is
  // clicked again.
  static void Fight(List<GameEntity> enemies) {
    for (int i = 0; i < 20 && enemies.Any(e => !e.dead); i++) {
      GameEntity target = enemies.First(e => !e.dead);
      Room room = LandingPartyHandler.instance.party.members.First(c => !c.dead).currentRoom;
      if (room.doors.Any(d => d.GetOtherRoom(room) == target.currentRoom)) Open(room, target.currentRoom);
      Transform enemy = target.transform;
      MissionTests.ScrollTo(enemy.position);
      float x = Camera.main.WorldToScreenPoint(enemy.position).x;
      if (x > 0 && x < Screen.width) RightClick(enemy.position + new Vector3(0, 0.07f), 300);
      else Program.Execute("frames 300");
    }
    Assert.All(enemies, e => Assert.True(e.dead));
  }

  // A cyborg ship's mission: the map from its layout sheet (three rooms joined by two corridors),
  // each room with an event of its type's tables, the party in the start room, the middle one; with
  // this seed the first corridor holds two Spikies and the last room the cyborgs' group. The party
  // walks through every room and corridor, each door opened by one right click on its panel, and
  // kills the enemies, each ordered by a right click on it: every room's event is completed, the
  // map is cleared, and the return button beams the party back to the meta game.
  [Fact]
  public void ACyborgShipMissionIsPlayedToItsReturn() {
    var errors = MetaGame();
    var map = Board(MapType.cyborgShip_0);
    Assert.True(InitGame.instance.gameReady);
    Assert.Equal(new[] { RoomType.room, RoomType.corridor, RoomType.room, RoomType.corridor, RoomType.room }, map.rooms.Select(r => r.type));
    Assert.All(map.rooms, r => Assert.True(r.IsNavGridWalkable()));
    Assert.Same(map.rooms[2], map.startRoom);
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Same(map.startRoom, c.currentRoom));
    Assert.Equal("enemy_room", map.rooms[1].randomEvent.eventData.name);
    var spikies = map.rooms[1].randomEvent.entities.Cast<GameEntity>().ToList();
    Assert.Equal("cyborg_room", map.rooms[4].randomEvent.eventData.name);
    var cyborgs = map.rooms[4].randomEvent.entities.Cast<GameEntity>().ToList();
    Assert.Equal(new[] { "cyborg_zealot", "cyborg_zealot" }, cyborgs.Select(e => e.model.modelName));

    Program.Execute("key Keypad1");
    WalkTo(map, map.rooms[4]);
    Fight(cyborgs);
    WalkTo(map, map.rooms[1]);
    Fight(spikies);
    WalkTo(map, map.rooms[0]);
    Assert.Equal(1f, map.GetCompletionPercentage());
    Assert.True(map.MapClaimed());

    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 300");
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.Empty(errors);
  }

  // A cyborg space station's mission: the map from its own layout sheet, four rooms joined by three
  // corridors, the party in its start room.
  [Fact]
  public void ACyborgSpaceStationMissionGeneratesItsMapAndLandsTheParty() {
    var errors = MetaGame();
    var map = Board(MapType.cyborgSpaceStation);
    Assert.True(InitGame.instance.gameReady);
    Assert.Equal(7, map.rooms.Count);
    Assert.All(map.rooms, r => Assert.Equal(map.rooms.IndexOf(r) % 2 == 0 ? RoomType.room : RoomType.corridor, r.type));
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Same(map.startRoom, c.currentRoom));
    Assert.Empty(errors);
  }

  // A distress signal, broadcast and answered by boarders, taken on with the whole crew: the party
  // lands on the own ship in its start room (the bridge) and the boarders wait in the cantine.
  [Fact]
  public void BoardersOfADistressSignalMeetThePartyOnTheOwnShip() {
    var errors = MetaGame();
    // The answer comes after a call of a random length, up to about 24 seconds.
    Program.Execute("click distreassButton");
    for (int i = 0; i < 4 && GameManager.instance.shipEvent == null; i++) Program.Execute("frames 400");
    Assert.Equal("distress_boarders", GameManager.instance.shipEvent.name);
    foreach (string line in new[] { "click teamSelectionButton", "click selectAllPartyMembersButton", "click actualStartButton", "frames 240" })
      Program.Execute(line);

    var map = Assert.IsType<MainShipMap>(MonoSingleton<IMap>.instance);
    Assert.False(GameManager.instance.mapViewMode);
    var bridge = map.rooms.Single(r => ((MainShipRoom)r).mainShipRoomType == MainShipRoomType.commandBridge);
    Assert.Equal(CrewManager.instance.crew.Count, LandingPartyHandler.instance.party.members.Count);
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Same(bridge, c.currentRoom));
    var cantine = map.rooms.Single(r => ((MainShipRoom)r).mainShipRoomType == MainShipRoomType.cantine);
    Assert.Equal("enemy_room", cantine.randomEvent.eventData.name);
    Assert.Equal(2, cantine.randomEvent.entities.Count);
    Assert.Empty(errors);
  }

  // The story's event aboard: a crew grown to level 5 (set, the one prerequisite) gets the story's
  // ship event on its next return to the meta game, here from a visit to the ship. Taken on, it
  // lands the party on the bridge; each room's signal is found once the whole party stands in the
  // room, so the party walks through every room, each door opened by the panel in its own room,
  // and the return button ends the event.
  [Fact]
  public void TheStoryEventAboardIsClearedThroughTheShipsDoorsAndReturned() {
    var errors = MetaGame();
    foreach (var member in CrewManager.instance.crew) member.stats.level = 5;
    foreach (string line in new[] { "click shipButton", "frames 120", "click UI Root/Skill Bar/returnToShipButton/button", "frames 60" })
      Program.Execute(line);
    Assert.Equal("story_abyss_signal", GameManager.instance.shipEvent.name);
    foreach (string line in new[] { "click teamSelectionButton", "click selectAllPartyMembersButton", "click actualStartButton", "frames 240", "key Keypad1" })
      Program.Execute(line);
    var map = Assert.IsType<MainShipMap>(MonoSingleton<IMap>.instance);
    Assert.True(ProgressManager.instance.IsEventAcquired(StoryLineEvent.finalBossActive));
    Assert.False(map.MapClaimed());

    WalkTo(map, map.rooms[0]);
    WalkTo(map, map.rooms[4]);
    Assert.True(map.MapClaimed());
    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 300");
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.False(GameManager.instance.shipEventSet);
    Assert.Empty(errors);
  }
}
