using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EndTests {
  // The whole crew lands on the target, as the quest screen sends it, spends a second there once
  // the mission is ready, does what is asked there and comes back to the meta game.
  static void Land(MapTarget target, System.Action there = null) {
    QuestScreen.instance.SelectAllMembers();
    MapManager.instance.SetCurrentMap(target);
    GameManager.instance.LoadScene(GameManager.Scene.combatMode);
    for (int i = 0; i < 2000 && !(InitGame.instance != null && InitGame.instance.gameReady); i++)
      EngineHost.RunFrame();
    EngineHost.RunFrames(60);
    there?.Invoke();
    GameManager.instance.LoadScene(GameManager.Scene.metaGame);
    Until(() => Application.loadedLevel == (int)GameManager.Scene.metaGame && GalaxyMap.instance.galaxyMapReady);
  }

  // Frames run until the state checked next is reached (at most ten seconds of game time).
  static void Until(System.Func<bool> done) {
    for (int i = 0; i < 600 && !done(); i++)
      EngineHost.RunFrame();
  }

  // A new game whose wormhole the pointer shows in reach in under five tiles: one among planets may be
  // reached only round them, and past six tiles flown an encounter may stop the ship on its way
  // (Ship.ProcessNodeChange); such a galaxy is dealt again.
  static void NewGame() {
    float cost;
    do {
      NewGameTests.NewGame(false, 60);
      foreach (string line in new[] { "point Wormhole(Clone)", "frames 5" })
        Program.Execute(line);
      cost = GalaxyMap.instance.GetFuelNeededForHoverPath();
    } while (cost == 0 ? Vector2.Distance(GalaxyMap.instance.GetShipGridPosition(), new Vector2(MapManager.instance.galaxy.wormhole.x, MapManager.instance.galaxy.wormhole.y)) > 1.5f : cost >= 5 * GameManager.instance.ship.fuelConsumptionFactor);
  }

  // The story's end: a crew grown to level 5 gets the story's ship event on its next return to the
  // meta game; its signal aboard switches the final boss on. On the next landing in the abyss the
  // final boss appears in the start room, and its death (the game's own damage call, for the fight
  // that the mission's controls make) ends the abyss's quest, which stabilizes the wormhole. Through
  // the wormhole the credits roll, then New Game+ begins in a new galaxy with the same crew.
  [Fact]
  public void TheStoryStabilizesTheWormholeWhoseCreditsLeadIntoNewGamePlus() {
    NewGame();
    var crew = CrewManager.instance.crew.ConvertAll(c => c.name);
    foreach (var member in CrewManager.instance.crew) member.stats.level = 5;
    var galaxy = MapManager.instance.galaxy;
    var abyss = galaxy.abyssMapTarget;
    Assert.Equal("final_destination", abyss.quest.data.name);
    Land(abyss);
    Assert.Equal("story_abyss_signal", GameManager.instance.shipEvent.name);
    Assert.False(galaxy.wormhole.stable);
    Land(abyss, () => {
      var map = Assert.IsType<OutsideMap>(MonoSingleton<IMap>.instance);
      var boss = Assert.IsType<FinalBoss>(Assert.Single(map.questEvent.entities));
      Assert.Same(map.startRoom, boss.currentRoom);
      Assert.False(map.questEvent.completed);
      // It strikes back: its fight starts by laying heat or cold on the crew.
      System.Func<bool> struck = () => LandingPartyHandler.instance.crew.Any(c => c.actualStatics.HasDebuffOfType(StatusEffectType.heatVibrations) || c.actualStatics.HasDebuffOfType(StatusEffectType.subzeroChill));
      Until(struck);
      Assert.True(struck());
      boss.OnDamage(LandingPartyHandler.instance.party.members[0], null, 1e6f, DamageType.physical);
      Until(() => map.questEvent.completed);
      Assert.True(boss.dead);
      Assert.True(map.questEvent.completed);
    });
    Assert.True(ProgressManager.instance.IsEventCompleted(StoryLineEvent.finalBossActive));
    Assert.True(galaxy.wormhole.stable);

    var errors = new List<string>();
    Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
    // The wormhole picked by the pointer, and the ship flown beside it by a double click (where it
    // is not beside it already); the flight, round any planets in the way, is waited out.
    foreach (string line in new[] { "point Wormhole(Clone)", "key Mouse0", "doubleclick" })
      Program.Execute(line);
    for (int i = 0; i < 1800 && !GalaxyMap.instance.ValidateTransportLocation(); i++)
      EngineHost.RunFrame();
    Assert.True(GalaxyMap.instance.ValidateTransportLocation());
    Assert.Same(galaxy.wormhole, GalaxyMap.instance.inspected);
    Assert.Equal("USE WORMHOLE", QuestScreen.instance.selectLocationButtonText.text);
    Program.Execute("click selectLocButton");
    Until(() => Application.loadedLevel == (int)GameManager.Scene.endCredits);
    Assert.Equal((int)GameManager.Scene.endCredits, Application.loadedLevel);
    var lines = GameObject.Find("Credits Scroll View").GetComponentsInChildren<UILabel>().Select(l => l.text);
    Assert.Equal(new[] { "Credits", "The development team", "Thanks", "Everyone who played" }, lines);
    Until(() => Application.loadedLevel == (int)GameManager.Scene.metaGame && !GameManager.instance.loadingNGPlus);
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.Equal(2, GameManager.instance.playthrough);
    Assert.Equal(5, GameManager.instance.playthroughStartLevel);
    Assert.False(GameManager.instance.loadingNGPlus);
    Assert.NotSame(galaxy, MapManager.instance.galaxy);
    Assert.NotEmpty(MapManager.instance.galaxy.planets);
    Assert.False(MapManager.instance.galaxy.wormhole.stable);
    Assert.False(ProgressManager.instance.IsEventCompleted(StoryLineEvent.finalBossActive));
    Assert.Equal(crew, CrewManager.instance.crew.ConvertAll(c => c.name));
    Assert.Empty(errors);
  }
}
