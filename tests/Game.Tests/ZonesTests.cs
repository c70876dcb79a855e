using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ZonesTests {
  // The planet types that the galaxy offers, outdoor zones all (OutsideMap). A new game's galaxy
  // holds the abyss (its planet nearest the ship's start) and planets of the six other zones; the
  // tutorial forest (the tutorial galaxy's) and the asteroid (no galaxy's) are given to one of them.
  static readonly MapType[] types = { MapType.forestZone, MapType.palmDesertZone, MapType.snowZone, MapType.ruinedCity, MapType.mushroomForest,
    MapType.tutorialForest, MapType.trychForest, MapType.abyss, MapType.asteroid };

  // A new game's crew, all selected on the quest screen, goes on a mission to a planet of each type
  // in turn, launched as the quest screen's start launches one: the planet set as the current map
  // (with a quest requested for it, but for the abyss and the asteroid, where no quest giver sends
  // the crew) and the mission scene loaded. InitGame generates the map from the type's prefab: its
  // rooms built, enemies in some (but on the asteroid), the quest placed, and the crew landed in the start room, with no
  // error logged from the scene's load on (the last mission's end is the mission scene's job).
  [Fact]
  public void AMissionOnEachPlanetTypeGeneratesItsMapAndLandsTheCrew() {
    var errors = NewGameTests.NewGame(false, 30);
    QuestScreen.instance.SelectAllMembers();
    var planets = MapManager.instance.originalGalaxy.planets;
    foreach (MapType type in types) {
      var planet = planets.Where(p => p.mapType == type && !p.HasPotentialBoss()).OrderBy(p => p.dangerLevel).FirstOrDefault();
      if (planet == null) {
        planet = planets.First(p => p.mapType == MapType.forestZone && p.quest == null && !p.HasPotentialBoss());
        planet.SetValues(planet.targetName, planet.seed, planet.population, planet.dangerLevel, false, MapTargetType.planet, (byte)type, 0);
      }
      if (type != MapType.abyss && type != MapType.asteroid)
        planet.GenerateRandomQuest(QuestGiverType.theCompany);
      Launch(planet, errors);

      var map = Assert.IsType<OutsideMap>(MonoSingleton<IMap>.instance);
      Assert.Same(planet, map.mapTarget);
      Assert.Equal(planet.GetDeterministicZoneType(), map.zoneType);
      Assert.NotEmpty(map.rooms);
      Assert.All(map.rooms, r => Assert.True(r.instantiated));
      // The asteroid is one room, the start room, where nothing waits.
      Assert.Equal(type != MapType.asteroid, map.rooms.Any(r => r.randomEvent.entities.Any(e => e is Enemy)));
      Assert.Equal(planet.quest?.data, map.questEvent?.eventData);
      var party = LandingPartyHandler.instance.party.members;
      Assert.Equal(2, party.Count);
      Assert.All(party, c => Assert.Same(map.startRoom, c.currentRoom));
      Assert.Empty(errors);
    }
  }

  // A boss planet's mission, here the drone hive's: past the map's rooms its boss room, a bunker room
  // of the pacifiers, holds the boss that the boss's event spawns (the hive, of its own class), and
  // the crew lands in the start room, with no error logged.
  [Fact]
  public void AMissionOnABossPlanetHoldsItsBossInTheBossRoom() {
    var errors = NewGameTests.NewGame(false, 30);
    QuestScreen.instance.SelectAllMembers();
    var planet = MapManager.instance.originalGalaxy.planets.Where(p => p.bossType == BossType.pacifierDrones).OrderBy(p => p.dangerLevel).First();
    Launch(planet, errors);

    var map = Assert.IsType<OutsideMap>(MonoSingleton<IMap>.instance);
    var room = Assert.Single(map.rooms, r => r.hasBoss);
    Assert.Equal(BossType.pacifierDrones, room.boss);
    Assert.Equal(InsideRoomType.pacifierBunker, Assert.IsType<InsideRoom>(room).insideRoomType);
    var boss = Assert.IsType<BossDroneHive>(Assert.Single(room.randomEvent.entities));
    Assert.Equal(BossType.pacifierDrones, boss.bossType);
    Assert.Same(room, boss.currentRoom);
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Same(map.startRoom, c.currentRoom));
    Assert.Empty(errors);
  }

  // A boss fights with the abilities its data gives it, here the colossus: the crew lands in its
  // room (the room a mission resumes in, as the map target keeps it) and walks up to it by a right
  // click, where the colossus picks and uses its abilities by its AI profile, and below half its
  // health (the game's damage call) its enraged stage raises its shield, with no error logged.
  [Fact]
  public void TheColossusStrikesBackWithItsAbilities() {
    var errors = NewGameTests.NewGame(false, 30);
    QuestScreen.instance.SelectAllMembers();
    var planet = MapManager.instance.originalGalaxy.planets.Where(p => p.bossType == BossType.pacifierColossus).OrderBy(p => p.dangerLevel).First();
    // The boss room is the last the map makes; a room to resume in past the others is the last.
    planet.SetCurrentRoom(int.MaxValue);
    Launch(planet, errors);

    var room = Assert.Single(MonoSingleton<IMap>.instance.rooms, r => r.hasBoss);
    var boss = Assert.IsType<Boss>(Assert.Single(room.randomEvent.entities));
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Same(room, c.currentRoom));
    var abilities = new[] { BossAbility.cannon, BossAbility.mortar, BossAbility.jump, BossAbility.stomp, BossAbility.frontalShield }.Select(boss.GetAbility).ToList();
    Assert.All(abilities, Assert.NotNull);
    // The colossus turns on the crew once one is in its range: a right click on the floor beside it.
    float side = LandingPartyHandler.instance.party.members[0].transform.position.x < boss.transform.position.x ? -1 : 1;
    Vector3 at = new Vector3(boss.transform.position.x + side, room.boundaries.y + 0.3f);
    MissionTests.ScrollTo(at);
    MissionTests.PointAt(at);
    Program.Execute("key Keypad1");
    Program.Execute("key Mouse1");
    for (int i = 0; i < 60 && !abilities.Any(a => a.beingUsed || a.IsInCooldown()); i++) EngineHost.RunFrames(30);
    Assert.Contains(abilities, a => a.beingUsed || a.IsInCooldown());
    boss.OnDamage(LandingPartyHandler.instance.party.members[0], null, 0.6f * boss.actualStatics.TotalMaxHealth(), DamageType.physical);
    EngineHost.RunFrames(60);
    Assert.Equal("enraged", boss.stage.name);
    Assert.True(boss.actualStatics.HasStatusEffectsFrom(StatusEffectType.bossShield, boss));
    Assert.Empty(errors);
  }

  // A forest mission launched from the quest screen (as RewardsTests does), played by the pointer
  // through the outside rooms to the first bunker (or cave) on the way and into the rooms behind
  // it: a right click on the panel beside each closed door walks the leader there and opens it,
  // the door slides open and lets the party through, and a right click on the floor behind walks
  // the party in; a supply cache's question on the way is answered by its buttons. The enemies on
  // the way die by the game's damage call (the fight is MissionTests' job), with no error logged.
  [Fact]
  public void AForestMissionIsPlayedThroughABunkerDoorIntoTheRoomsBehindIt() {
    var errors = RewardsTests.ForestMission();
    try {
      var map = Assert.IsType<OutsideMap>(MonoSingleton<IMap>.instance);
      Program.Execute("key Keypad1");
      bool right = map.startRoom.boundaries.x < map.rooms.Max(r => r.boundaries.x);
      var way = map.rooms.Where(r => right ? r.boundaries.x >= map.startRoom.boundaries.x : r.boundaries.x <= map.startRoom.boundaries.x)
        .OrderBy(r => Mathf.Abs(r.boundaries.x - map.startRoom.boundaries.x)).ToList();
      int bunker = way.FindIndex(r => r is InsideRoom);
      Assert.True(bunker > 0);
      // The first two rooms of the bunker, e.g. a room and its corridor.
      foreach (var room in way.Skip(1).Take(bunker + 1)) {
        var leader = LandingPartyHandler.instance.leader;
        foreach (var enemy in leader.currentRoom.entities.Concat(room.entities).OfType<Enemy>().ToList()) enemy.OnDamage(leader, null, 1e6f, DamageType.physical);
        Program.Execute("frames 60");
        var door = leader.currentRoom.GetDoorLeadingTo(room);
        if (!door.open) {
          var panel = door.doorButtons.Single(b => b.roomControl.room == leader.currentRoom);
          PointAt(panel.GetComponent<Renderer>().bounds.center);
          Program.Execute("key Mouse1");
          Walk(() => door.open && !door.moving);
          Assert.True(door.open && !door.moving);
        }
        // The spot of the room farthest from the loot on the floor (the drops of the enemies
        // killed): a right click over loot or its tag gives no walk order.
        var loot = Object.FindObjectsOfType<LootItem>().Select(l => l.transform.position.x).ToList();
        float x = new[] { 0.5f, 0.3f, 0.7f, 0.2f, 0.8f }.Select(f => room.boundaries.x + f * room.boundaries.width)
          .OrderByDescending(c => loot.Select(l => Mathf.Min(Mathf.Abs(l - c), 1f)).DefaultIfEmpty(1f).Min()).First();
        // Once the party has landed.
        Walk(() => !LandingPartyHandler.instance.isTeleporting);
        PointAt(new Vector3(x, room.FloorHeight(x, 0f, false) + 0.2f));
        Program.Execute("key Mouse1");
        Walk(() => LandingPartyHandler.instance.party.members.All(m => m.currentRoom == room));
        Assert.Same(room, leader.currentRoom);
        // A supply cache's question opens once the whole party stands well inside its room and
        // holds the orders until it is answered: left alone.
        if (room.randomEvent.eventData.name == "choice_cache") {
          Walk(() => !LandingPartyControlUI.instance.controlsActive);
          foreach (string line in new[] { "key I", "click Answer(Clone)#2", "frames 30", "key I", "frames 30", "key I", "frames 60" }) Program.Execute(line);
        }
      }
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // The reward bot beams into the middle of the crew's room, 0.3 up its floor (QuestRewardHandler),
  // clear of every door and elevator panel there (a panel's box over it wins its hover, and a
  // right click on the bot would use the panel instead): each room of a forest's and a snow
  // planet's map, bunkers and caves.
  [Fact]
  public void TheRewardBotBeamsInClearOfTheDoorPanels() {
    var errors = NewGameTests.NewGame(false, 30);
    QuestScreen.instance.SelectAllMembers();
    foreach (MapType type in new[] { MapType.forestZone, MapType.snowZone }) {
      Launch(MapManager.instance.originalGalaxy.planets.First(p => p.mapType == type && !p.HasPotentialBoss()), errors);
      var panels = Object.FindObjectsOfType<DoorControl>().Select(c => c.gameObject).Concat(Object.FindObjectsOfType<ElevatorControl>().Select(c => c.gameObject))
        .Select(p => p.GetComponent<BoxCollider>().bounds).ToList();
      Assert.NotEmpty(panels);
      foreach (var room in MonoSingleton<IMap>.instance.rooms) {
        Vector3 at = room.GetFloorPosition(new Vector2(0.5f, 0.3f));
        Assert.DoesNotContain(panels, b => b.Contains(new Vector3(at.x, at.y, b.center.z)));
      }
    }
  }

  // The view scrolled to a spot of the map and the pointer over it.
  static void PointAt(Vector3 at) {
    MissionTests.ScrollTo(at);
    MissionTests.PointAt(at);
  }

  // Frames run until the party is where it was sent (at most 30 seconds).
  static void Walk(System.Func<bool> there) {
    for (int i = 0; i < 60 && !there(); i++) Program.Execute("frames 30");
  }

  // The planet set as the current map and the mission scene loaded, as the quest screen's start
  // does; the errors from the scene's load on are kept (the last mission's end is the mission
  // scene's job).
  static void Launch(MapTarget planet, List<string> errors) {
    MapManager.instance.SetCurrentMap(planet);
    var last = InitGame.instance;
    GameManager.instance.LoadScene(GameManager.Scene.combatMode);
    while (InitGame.instance == last || InitGame.instance == null)
      EngineHost.RunFrame();
    errors.Clear();
    for (int i = 0; i < 300 && !InitGame.instance.gameReady; i++)
      EngineHost.RunFrame();
  }
}
