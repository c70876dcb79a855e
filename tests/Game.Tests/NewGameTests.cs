using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests {
  // Behind the Steam check, a new game from the main menu (a crew name; the first question answered
  // "normal", the tutorial question "no") loads the meta game: the default ship, the two crew
  // members and the start items of StartNewGame, and no error logged on the way.
  [Fact]
  public void NewGameFromTheMainMenuStartsTheMetaGame() {
    var errors = new List<string>();
    PlayerTests.StartBehindSteam((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
    // An answer's button follows the question's own (disabled) one, Button#1.
    foreach (string line in new[] { "click New Game", "click Crew Name", "type Star Crew", "key Return", "click Button#2", "click Button#3", "frames 60" })
      Program.Execute(line);

    Assert.Empty(errors);
    Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
    Assert.True(MetaGameHandler.instance.metaGameReady);
    Assert.Equal("Star Crew", StartGameDialogData.instance.crewName);
    Assert.Equal(Difficulty.normal, GameManager.instance.difficulty);
    Assert.False(GameManager.instance.currentlyInTutorialGalaxy);
    ShipTemplateData layout = GameManager.instance.ship.playerShip.layout;
    Assert.Equal("Sparrow", layout.modelName);
    Assert.Single(layout.layout.rooms);
    Assert.Equal(2, CrewManager.instance.crew.Count);
    Assert.Equal(Enumerable.Range(1, 4).Select(i => "QDT Research Report #" + i), InventoryManager.instance.CraftingCube.GetAllItems().Select(i => i.baseName));
  }
}
