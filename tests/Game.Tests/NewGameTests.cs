using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests {
  // Behind the Steam check, a new game from the main menu: a crew name, the first question answered
  // "normal", the tutorial question "yes" or "no" (an answer's button follows the question's own,
  // disabled one, Button#1), then frames run. Returns the errors logged on the way.
  internal static List<string> NewGame(bool tutorial, int frames) {
    var errors = new List<string>();
    PlayerTests.StartBehindSteam((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
    foreach (string line in new[] { "click New Game", "click Crew Name", "type Star Crew", "key Return", "click Button#2", tutorial ? "click Button#2" : "click Button#3", "frames " + frames })
      Program.Execute(line);
    return errors;
  }

  // The tutorial mission of a new game, its landing party placed; the game's own map.
  internal static GameMap Tutorial() {
    NewGame(true, 240);
    return (GameMap)MonoSingleton<IMap>.instance;
  }

  // A new game without the tutorial loads the meta game: the default ship, the two crew members
  // and the start items of StartNewGame, and no error logged on the way.
  [Fact]
  public void NewGameFromTheMainMenuStartsTheMetaGame() {
    Assert.Empty(NewGame(false, 60));
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.True(MetaGameHandler.instance.metaGameReady);
    Assert.Equal("Star Crew", StartGameDialogData.instance.crewName);
    Assert.Equal(Difficulty.normal, GameManager.instance.difficulty);
    Assert.False(GameManager.instance.currentlyInTutorialGalaxy);
    ShipTemplateData layout = GameManager.instance.ship.playerShip.layout;
    Assert.Equal("Sparrow", layout.modelName);
    Assert.Equal(5, layout.layout.rooms.Count);
    Assert.Equal(2, CrewManager.instance.crew.Count);
    Assert.Equal(Enumerable.Range(1, 4).Select(i => "QDT Research Report #" + i), InventoryManager.instance.CraftingCube.GetAllItems().Select(i => i.baseName));
  }

  // With the tutorial, the meta game goes straight on to the training mission: its map generated
  // and the two crew members landed in its start room, with no error logged on the way.
  [Fact]
  public void NewGameWithTheTutorialLandsTheCrewInTheTrainingFacility() {
    Assert.Empty(NewGame(true, 240));
    Assert.Equal((int)GameManager.Scene.combatMode, Application.loadedLevel);
    Assert.True(InitGame.instance.gameReady);
    var map = (GameMap)MonoSingleton<IMap>.instance;
    Assert.True(map.finishedStartup);
    var party = LandingPartyHandler.instance.party.members;
    Assert.Equal(2, party.Count);
    Assert.All(party, c => Assert.Same(map.startRoom, c.currentRoom));
  }
}
