using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : System.IDisposable {
  // The beam-out and the galaxy's change save the game: its save goes, so that the next new game may
  // take the name again.
  public void Dispose() => Singleton<SaveManager>.instance?.DeleteSave("Star Crew");

  // The hint window on the screen: its text, once it has shown up (it hides for a moment as it
  // opens).
  static string Hint() {
    Program.Execute("frames 10");
    return Object.FindObjectsOfType<TutorialWindowController>().Single().messageLabel.text;
  }

  // The whole crew ordered into a room, again until the room's hint shows up (the one behind may
  // stop short of the door), by a right click over the loot on its floor (a click on loot orders
  // nothing).
  static void WalkInto(Room room) {
    Vector3 floor = new Vector3(room.boundaries.x + 2f, 0.8f);
    for (int i = 0; i < 8 && Object.FindObjectsOfType<TutorialWindowController>().Length == 0; i++) {
      MissionTests.ScrollTo(floor);
      MissionTests.PointAt(floor);
      foreach (string line in new[] { "key Keypad1", "key Mouse1", "frames 200" })
        Program.Execute(line);
    }
  }

  // A new game's tutorial from the main menu: the welcome room's conversation and hint (hidden to
  // its icon, opened again and closed, the next hint waiting as an icon), no meta game hint in the
  // mission; the door's button opens the enemy room, whose hint pauses the fight against its two
  // Spiky; once they are dead its door opens to the loot room, whose hint tells of the beam-out;
  // the beam lands the crew on the own ship.
  [Fact]
  public void TheTutorialLeadsThroughItsThreeRoomsToTheBeamOutAndTheOwnShip() {
    var errors = NewGameTests.NewGame(true, 240);
    var map = (GameMap)MonoSingleton<IMap>.instance;
    Assert.True(TutorialManager.instance.hasTutorialStarted);
    Assert.StartsWith("Alright recruits, listen up.", Hint());
    foreach (string line in new[] { "key I", "click Answer(Clone)", "frames 60", "key I", "click tutorialHideButton" })
      Program.Execute(line);
    Assert.Empty(Object.FindObjectsOfType<TutorialWindowController>());
    Program.Execute("click Tutorial Icon(Clone)");
    Assert.StartsWith("Alright recruits, listen up.", Hint());
    Program.Execute("click tutorialCloseButton");
    Assert.True(TutorialManager.instance.tutorialConfirmed[(int)TutorialMessage.intro]);
    Assert.Empty(Object.FindObjectsOfType<TutorialWindowController>());
    Assert.Single(Object.FindObjectsOfType<TutorialIconController>());

    foreach (string line in new[] { "point DoorButton company training facility room 1", "key Mouse1", "frames 400" })
      Program.Execute(line);
    WalkInto(map.rooms[1]);
    Assert.EndsWith("FRAG THOSE ABOMINATIONS! (Left click to attack, space to toggle the tactical mode)", Hint());
    Assert.True(GameManager.instance.paused);
    Program.Execute("click tutorialCloseButton");
    Program.Execute("key Space");
    var spiky = Object.FindObjectsOfType<Enemy>();
    Assert.Equal(2, spiky.Length);
    for (int i = 0; i < 10 && spiky.Any(e => !e.dead); i++) {
      Vector3 at = spiky.First(e => !e.dead).transform.position + new Vector3(0, 0.07f);
      MissionTests.ScrollTo(at);
      MissionTests.PointAt(at);
      Program.Execute("key Mouse1");
      Program.Execute("frames 300");
    }
    Assert.All(spiky, e => Assert.True(e.dead));
    Assert.True(map.rooms[1].GetDoorLeadingTo(map.rooms[2]).open);

    WalkInto(map.rooms[2]);
    Assert.StartsWith("By the way, if you ever need to go back to the ship", Hint());
    Assert.True(map.rooms[2].randomEvent.completed);
    Program.Execute("click tutorialCloseButton");

    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 200");
    Assert.Equal((int)GameManager.Scene.combatMode, Application.loadedLevel);
    var ship = Assert.IsType<MainShipMap>(MonoSingleton<IMap>.instance);
    Assert.True(TutorialManager.instance.hasVisitedShipForTheFirstTime);
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.Contains(c.currentRoom, ship.rooms));
    Assert.Empty(errors);
  }

  // Back from the own ship the meta game shows the tutorial galaxy, a planet and a wormhole beside
  // the ship, and the galaxy map's six hints, each closed in turn. The wormhole, picked, leads into
  // a new galaxy, where the start questions come; their answers bring the first of five hints.
  [Fact]
  public void TheTutorialGalaxysWormholeLeadsIntoANewGalaxyWithItsStartQuestions() {
    var errors = NewGameTests.NewGame(true, 240);
    foreach (string line in new[] { "key I", "click Answer(Clone)", "frames 60", "key I", "click tutorialCloseButton",
        "click UI Root/Skill Bar/returnToShipButton/button", "frames 200", "click UI Root/Skill Bar/returnToShipButton/button", "frames 60" })
      Program.Execute(line);
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    var galaxy = MapManager.instance.galaxy;
    Assert.True(GameManager.instance.currentlyInTutorialGalaxy);
    Assert.Equal(MapType.tutorialForest, Assert.Single(galaxy.planets).mapType);
    Assert.False(MainScreenHandler.instance.crewScreenButton.gameObject.activeSelf);
    Assert.StartsWith("Welcome to the ship's management screen.", Hint());
    foreach (string next in new[] { "This part of the interface is the galaxy map.", "You can travel to empty grid points", "You can select locations",
        "Now that you've completed basic training", "If you feel you are ready to start exploring" }) {
      Program.Execute("click tutorialCloseButton");
      Assert.StartsWith(next, Hint());
    }
    Program.Execute("click tutorialCloseButton");
    Assert.True(TutorialManager.instance.shipManagementTutorial.isGalaxyMapIntroduced);

    // Picked on the map by the pointer; the ship starts beside it.
    foreach (string line in new[] { "point Wormhole(Clone)", "key Mouse0" })
      Program.Execute(line);
    Assert.Equal("USE WORMHOLE", QuestScreen.instance.selectLocationButtonText.text);
    Program.Execute("click selectLocButton");
    Program.Execute("frames 60");
    Assert.False(GameManager.instance.currentlyInTutorialGalaxy);
    Assert.NotSame(galaxy, MapManager.instance.galaxy);
    Assert.True(MapManager.instance.galaxy.planets.Count > 1);
    Assert.True(GameManager.instance.ship.credits >= 1000);
    Assert.True(MetaGameHandler.instance.startGameQuestions.activeInHierarchy);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 150" })
      Program.Execute(line);
    Assert.True(GameManager.instance.answeredStartQuestions);
    Assert.Equal("Hello? Can you read me? Please respond.", Hint());
    Assert.Empty(errors);
  }

  // A model with a death dissolve (a weapon, say) destroyed while it builds its dissolve materials
  // lets the next model build its own: a dissolve started on that one finishes.
  [Fact]
  public void AModelDestroyedWhileBuildingItsDissolveLetsTheNextOneDissolve() {
    var errors = NewGameTests.NewGame(true, 240);
    var first = Dissolving("Gun");
    // Its first frame: it holds the gate that lets one model build at a time.
    EngineHost.RunFrame();
    Assert.Equal(1, DeathDissolve.numModelsInitializing);
    Object.Destroy(first.gameObject);
    Assert.True(TheNextOneDissolves());
    Assert.Empty(errors);
  }

  // The dissolve materials cleaned up while a model of two parts generates its noise: the model
  // quits its build and lets go of the gate, so a model after it still dissolves.
  [Fact]
  public void ACleanUpWhileAModelGeneratesItsNoiseLetsTheNextOneDissolve() {
    var errors = NewGameTests.NewGame(true, 240);
    var first = Dissolving("Gun");
    var barrel = new GameObject("Barrel").AddComponent<SpriteRenderer>();
    barrel.sprite = first.dissolveRenderers[0].sprite;
    first.dissolveRenderers.Add(barrel);
    EngineHost.RunFrames(2);
    DeathDissolve.CleanUp();
    Program.Execute("frames 10");
    Assert.True(TheNextOneDissolves());
    Assert.Empty(errors);
  }

  // A model whose renderer list holds an empty entry, which its build skips, still dissolves.
  [Fact]
  public void AModelWithAnEmptyRendererEntryDissolves() {
    var errors = NewGameTests.NewGame(true, 240);
    Assert.True(TheNextOneDissolves(true));
    Assert.Empty(errors);
  }

  // A model dissolved after another (with an empty entry in its renderer list, if asked): true
  // once its dissolve finishes.
  static bool TheNextOneDissolves(bool emptyEntry = false) {
    var next = Dissolving("Rifle");
    if (emptyEntry)
      next.dissolveRenderers.Add(null);
    bool finished = false;
    next.OnDissolveFinish += () => finished = true;
    next.StartDissolve();
    Program.Execute("frames 600");
    return finished;
  }

  // A dissolving model of one 8x8 sprite, started with the next frame.
  static DeathDissolve Dissolving(string name) {
    var renderer = new GameObject(name).AddComponent<SpriteRenderer>();
    renderer.sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
    var dissolve = renderer.gameObject.AddComponent<DeathDissolve>();
    dissolve.dissolveRenderers = new List<SpriteRenderer> { renderer };
    return dissolve;
  }

  // The first hint of a new game's meta game comes 2 s after the start questions: the main menu
  // reached before then gets none, and nothing is thrown.
  [Fact]
  public void LeavingBeforeTheFirstHintThrowsNothing() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "click Main Menu", "click Accept", "frames 200" })
      Program.Execute(line);
    Assert.Equal((int)GameManager.Scene.mainMenu, Application.loadedLevel);
    Assert.Empty(Object.FindObjectsOfType<TutorialIconController>());
    Assert.Empty(errors);
  }
}
