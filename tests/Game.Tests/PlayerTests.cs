using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

public class PlayerTests {
  // The lobbies that a new game's meta game hosts go on a free port of this machine, not on the
  // stand-in's default, which other game processes may hold.
  static PlayerTests() { NetTests.FreePort(); }

  // The Player behind the Steam check, signed in as the given Steam user: scene 0 loaded, its
  // settings, data and splash run, the splash skipped; log hears what the game logs once its logger
  // has taken the log. The engine's random numbers start from one seed, so that each run deals the
  // same maps and rolls.
  internal static void StartBehindSteam(Application.LogCallback log = null, ulong steamID = 76561190000000001, string name = "Tester") {
    SteamStandIn.SignInOwner(steamID, name);
    EngineHost.Reset();
    Random.seed = 4;
    SettingsManager.DestroyInstance();
    Program.RegisterScenes();
    EngineHost.LoadScene(0);
    EngineHost.RunFrame();
    Application.RegisterLogCallback(log);
    EngineHost.RunFrames(70);
    Program.Execute("key Escape");
    Program.Execute("key Escape");
  }

  // Behind the Steam check, the Player's scene 0 runs the main menu: settings, data, splash, then
  // the new-game button opens the crew-name panel, which refuses an empty name.
  [Fact]
  public void MainMenuOpensTheCrewNamePanelAndRefusesAnEmptyName() {
    StartBehindSteam();

    Assert.True(File.Exists(SettingsManager.userPath + "config.xml"));
    Assert.True(SettingsManager.instance.splashScreenDisplayed);
    Assert.Null(GameObject.Find("Black"));
    Assert.Equal(MusicPiece.mainThemeStartup, AudioHandler.instance.musicCurrentlyPlaying);

    Program.Execute("click New Game");
    Assert.True(NameCrewPanelHandler.instance.gameObject.activeInHierarchy);
    Assert.Null(GameObject.Find("Main Panel"));
    Program.Execute("key Return");
    Assert.Equal("That's not a proper name!", GameObject.Find("Error Label").GetComponent<UILabel>().text);
    Assert.Null(GameObject.Find("Questions Panel"));
  }

  // The menu's GameDataManager loads the shipped data through its handlers, each with its checksum:
  // the items, loot tables, event tables and ship templates that a new game and its tutorial use.
  [Fact]
  public void TheMenuLoadsTheDataThatANewGameUses() {
    StartBehindSteam();

    Assert.All(GameDataManager.instance.handlers, h => Assert.NotEqual(0u, ((IDataHandler)h).checksum));
    Assert.Equal("QDT Research Report #1", LootHandler.instance.GetItemTemplate("QDT Research Report #1").lootName);
    // The meta game parses the loot tables again for its crew's level (at the menu's level 0 they
    // offer no item).
    LootTableHandler.instance.ParseLootTables(1);
    Assert.Equal(LootType.weapon, LootTableHandler.instance.GetLootTable("weapons").GetRandomItem().type);
    Assert.NotEmpty(EventTableHandler.instance.GetTable("tut_room1").entries);
    Assert.Equal("Sparrow", ShipLayoutManager.instance.GetShipTemplate(-1).modelName);
  }
}
