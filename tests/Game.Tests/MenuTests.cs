using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class MenuTests {
  static List<string> errors = new List<string>();

  static void Start() {
    errors.Clear();
    PlayerTests.StartBehindSteam((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
  }

  static void Play(params string[] lines) { foreach (string line in lines) Program.Execute(line); }

  // The meta game saved and left by the main menu, and its "Star Crew" save loaded again.
  internal static void LoadAgain() {
    Play("click Main Menu", "click Accept", "frames 200", "click Load Game");
    var slots = Object.FindObjectsOfType<UISaveGameSlot>().Where(s => s.name == "Save Slot(Clone)").ToList();
    Play("click Save Slot(Clone)#" + (slots.FindIndex(s => s.saveFile.header.saveName == "Star Crew") + 1), "click loadGameButton", "frames 60");
  }

  // A free port of this machine.
  static int FreePort() {
    var port = new TcpListener(IPAddress.Loopback, 0);
    port.Start();
    int free = ((IPEndPoint)port.LocalEndpoint).Port;
    port.Stop();
    return free;
  }

  // The options panel: a checkbox clicked and a key bound by its button while the options are
  // open (after the half second in which they ignore their widgets), then Apply writes both to
  // config.xml. The config of the earlier tests is put back afterwards.
  [Fact]
  public void ToggleAndKeyBindingChangedByClicksAreAppliedToConfigXml() {
    Start();
    string config = SettingsManager.userPath + "config.xml";
    byte[] before = File.ReadAllBytes(config);
    bool autoRun = SettingsManager.instance.autoRun;
    try {
      // The second key bind row is the pause action's.
      Play("click Options", "frames 40", "click autoRunCheckbox", "click KeyBindsTabButton", "frames 40", "click bindButton#2", "key P");
      Assert.Equal("P", Object.FindObjectsOfType<UIKeyBindLabel>().Single(row => row.action == InputAction.pause).buttonName.text);
      Play("click applyButton");

      XElement root = XDocument.Load(config).Root;
      Assert.Equal(autoRun ? "0" : "1", root.Element("game").Element("autoRun").Value);
      Assert.Equal(((int)KeyCode.P).ToString(), root.Element("controls").Elements("binding").Single(b => (string)b.Attribute("action") == InputManager.instance.GetActionShortName(InputAction.pause)).Value);
      Assert.False(MainMenuOptionsHandler.instance.applyButton.gameObject.activeSelf);
      // Back, with nothing left to apply, shows the main panel and its logo again.
      Play("click Back");
      Assert.NotNull(GameObject.Find("Logo"));
      Assert.Empty(errors);
    } finally {
      File.WriteAllBytes(config, before);
    }
  }

  // In the meta game the main screen's options open the same options, hidden until then; a
  // checkbox clicked there is applied, and Back hides them again.
  [Fact]
  public void MetaGameOptionsOpenFromTheMainScreenAndApply() {
    // The meta game hosts its lobby, on a port of its own.
    Steamworks.SteamStandIn.LobbyPort = FreePort();
    errors = NewGameTests.NewGame(false, 60);
    var options = MainScreenHandler.instance.OptionsPanel;
    Assert.False(options.activeSelf);
    string config = SettingsManager.userPath + "config.xml";
    byte[] before = File.ReadAllBytes(config);
    bool autoRun = SettingsManager.instance.autoRun;
    try {
      Play("click Button#2", "click Button#2", "click Button#2", "click Options", "frames 40", "click autoRunCheckbox", "click applyButton", "click UI Root/Options Panel/Back");
      Assert.Equal(!autoRun, SettingsManager.instance.autoRun);
      Assert.False(options.activeSelf);
      Assert.Empty(errors);
    } finally {
      File.WriteAllBytes(config, before);
    }
  }

  // The news panel reads the news site of the stand-in server on this machine: three news items
  // with their dates, and the patch notes, whose previous page a click shows. Clicked before the
  // notes have come, the patch label opens the panel empty.
  [Fact]
  public void NewsPanelShowsTheItemsAndPatchNotesOfTheNewsSite() {
    NewsServer.Address = "http://127.0.0.1:" + FreePort() + "/";
    Start();
    var news = Object.FindObjectOfType<UINews>();
    Assert.Empty(news.notes);
    Play("click patch");
    Assert.Equal(0.78f, news.patchnotesobject.alpha);
    for (int i = 0; i < 900 && news.notes.Count == 0; i++) { EngineHost.RunFrame(); Thread.Sleep(10); }

    string Label(string path) => news.transform.Find(path).GetComponent<UILabel>().text;
    Assert.Equal(new[] { "Update 1.3: a new shipyard", "Update 1.2: multiplayer fixes", "Out now" }, new[] { Label("0"), Label("1"), Label("2") });
    Assert.Equal("20 Feb", Label("0/DATE"));
    Assert.Equal("/news/3", news.transform.Find("0").GetComponent<CreditsLink>().URL);
    Assert.Equal(2, news.notes.Count);
    Assert.StartsWith("1.3", Label("patchnotes/scroll/notes"));
    Play("click patch", "click previous");
    Assert.StartsWith("1.2", Label("patchnotes/scroll/notes"));
    Assert.Contains("Enemy shields regenerate more slowly.", Label("patchnotes/scroll/notes"));
    Assert.Empty(errors);
  }

  // A main menu question whose answer shows a further message in the same box: the box stays
  // open with that message until it is acknowledged.
  [Fact]
  public void AMessageShownByTheAnswerOfTheMessageBoxStaysShown() {
    Start();
    var box = MainMenuMessageBox.instance;
    box.ShowMessage("Delete?", () => box.ShowMessage("Deleted.", () => { }), () => { });
    Play("click buttonYes");
    Assert.True(box.panel.gameObject.activeSelf);
    Assert.Equal("Deleted.", box.messageLabel.text);
    Play("click buttonOK");
    Assert.False(box.panel.gameObject.activeSelf);
    Assert.Empty(errors);
  }

  // The same in the options' message box: a further message shown by the answer stays shown.
  [Fact]
  public void AMessageShownByTheAnswerOfTheOptionsMessageBoxStaysShown() {
    Start();
    Play("click Options", "frames 40");
    var box = MainMenuOptionsHandler.instance.messageBox;
    box.ShowMessage("Reset?", () => box.ShowMessage("Done.", () => { }), () => { });
    Play("click buttonYes");
    Assert.True(box.panel.gameObject.activeSelf);
    Assert.Equal("Done.", box.messageLabel.text);
    Assert.Empty(errors);
  }

  // Back at the main menu from a new game's meta game, its save loaded in the same process: a cyborg
  // ship's landing builds its map and lands the whole party in its start room.
  [Fact]
  public void AfterTheMainMenuALoadedGameBuildsACyborgShipsMap() {
    Steamworks.SteamStandIn.LobbyPort = FreePort();
    errors = ShipsTests.MetaGame();
    try {
      LoadAgain();
      var map = ShipsTests.Board(MapType.cyborgShip_0);
      Assert.Empty(errors);
      Assert.Equal(CrewManager.instance.crew.Count, LandingPartyHandler.instance.party.members.Count(c => c.currentRoom == map.startRoom));
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }
}
