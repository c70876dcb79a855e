using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetTests {
  // Lobbies on a free port of this machine.
  internal static void FreePort() {
    var port = new TcpListener(IPAddress.Loopback, 0);
    port.Start();
    Steamworks.SteamStandIn.LobbyPort = ((IPEndPoint)port.LocalEndpoint).Port;
    port.Stop();
  }

  static bool RunUntil(System.Func<bool> done) {
    for (int i = 0; i < 1200 && !done(); i++) { EngineHost.RunFrame(); Thread.Sleep(5); }
    return done();
  }

  // A new game's meta game, whose game manager starts hosting its lobby once the scene is loaded.
  static void Host() {
    FreePort();
    NewGameTests.NewGame(false, 60);
    Assert.True(RunUntil(() => NetworkManager.instance.isHost));
  }

  [Fact]
  public void PacketIsReadBackInTheOrderAndTypesWritten() {
    var techs = new BitField(20);
    techs[3] = techs[19] = true;
    var p = NetPacket.Create(PacketGroup.gameState, GameStatePacket.technologyTree);
    p.Write(true);
    p.Write((byte)7);
    p.Write("Crew Ünd");
    p.Write(false);
    p.Write(-2.5f);
    p.Write(techs);
    p.Write((ISyncObject)null);
    // Positions are packed in the range of the map last loaded (a ship's is small); this packet's map spans -100 to 100.
    NetCompression.Position = new NetCompression.FloatToUshortCompressor(-100f, 100f);
    p.Write(NetCompression.Position.Compress(12.34f));
    p.Write(NetUtils.CompressFloatToByte(0.5f, 0f, 1f));
    uint size;
    var r = new NetPacket(p.GetBuffer(out size).Take((int)size).ToArray());

    Assert.Equal(PacketGroup.gameState, (PacketGroup)r.ReadByte());
    Assert.Equal(GameStatePacket.technologyTree, (GameStatePacket)r.ReadByte());
    Assert.True(r.ReadBool());
    Assert.Equal(7, r.ReadByte());
    Assert.Equal("Crew Ünd", r.ReadString());
    Assert.False(r.ReadBool());
    Assert.Equal(-2.5f, r.ReadFloat());
    var back = r.ReadBitField();
    Assert.Equal(20u, back.size);
    Assert.True(back[3] && back[19] && !back[4]);
    ushort id;
    Assert.Null(r.ReadEntity(out id));
    Assert.Equal(ushort.MaxValue, id);
    Assert.Equal(12.34f, NetCompression.Position.Decompress(r.ReadUShort()), 2);
    Assert.Equal(0.5f, NetUtils.DecompressFloatFromByte(r.ReadByte(), 0f, 1f), 2);

    var cut = new NetPacket();
    cut.Write(4000u);
    Assert.Throws<EndOfStreamException>(() => new NetPacket(cut.GetBuffer(out size)).ReadBitField());
  }

  // A line typed into the meta game's chat window, as a player does: Return opens it, the text,
  // Return sends it.
  static void Say(string text) {
    foreach (string line in new[] { "key Return", "type " + text, "key Return" }) Program.Execute(line);
  }

  [Fact]
  public void ChatTypedByTheHostComesBackAsChatLines() {
    Host();
    var chat = ChatWindow.instance;
    // A second lobby member, as the member-entered callback adds it, makes it a multiplayer game.
    NetworkManager.instance.host.AddPlayer(7656120);
    Say("hello crew");
    Say("/me waves");

    var lines = chat.chatMessageQueue.Select(m => m.GetComponent<UILabel>().text).ToArray();
    Assert.Equal(2, lines.Length);
    Assert.EndsWith("]Tester:[ffffff] hello crew", lines[0]);
    Assert.EndsWith("] * Tester waves", lines[1]);
    Assert.Equal("", chat.chatInput.value);
  }

  [Fact]
  public void HostWaitsUntilEveryPlayerReachedAState() {
    Host();
    var host = NetworkManager.instance.host;
    int done = 0;
    host.WaitForPlayersToReachState(NetPlayer.State.loadedMap, () => done++);
    host.localPlayer.SetState(NetPlayer.State.readyForCombat, true);
    EngineHost.RunFrames(2);
    Assert.Equal(0, done);
    host.localPlayer.SetState(NetPlayer.State.loadedMap, true);
    EngineHost.RunFrames(2);
    Assert.Equal(1, done);
    Assert.False(host.localPlayer.HasReachedState(NetPlayer.State.loadedMap));
    Assert.True(host.localPlayer.HasReachedState(NetPlayer.State.readyForCombat));
    host.ResetStateFromEveryone(NetPlayer.State.readyForCombat);
    Assert.False(host.localPlayer.HasReachedState(NetPlayer.State.readyForCombat));
  }

  [Fact]
  public void LobbyLookupGivesUpAfterTwoSecondsWithoutAnswer() {
    FreePort();
    PlayerTests.StartBehindSteam();
    bool listed = false;
    LobbyManager.instance.GetLobbyData(4242, () => listed = true);
    EngineHost.RunFrames(100);
    Assert.False(listed);
    EngineHost.RunFrames(40);
    Assert.True(listed);
    Assert.Empty(LobbyManager.instance.lobbyList);
  }

  // A second copy of the game (its own engine, Steam user and Player) in this process, as a
  // second player's machine.
  class Machine : AssemblyLoadContext {
    static readonly string dir = Path.GetDirectoryName(typeof(NetTests).Assembly.Location);
    protected override Assembly Load(AssemblyName name) {
      string file = Path.Combine(dir, name.Name + ".dll");
      return new[] { "Assembly-CSharp", "UnityEngine", "Player", "Game.Tests" }.Contains(name.Name) ? LoadFromAssemblyPath(file) : null;
    }
    public MethodInfo Method(string name) { return Load(typeof(NetTests).Assembly.GetName()).GetType("NetTests").GetMethod(name); }
  }

  // The joining machine: the Player behind the Steam check, signed in as another user, whose crew
  // comes from a new game of its own (its start questions answered, saved as the game quits).
  // Started again, an invite to the host's lobby opens the multiplayer panel, which looks the
  // lobby up and picks it; the crew is picked there.
  public static void Join(int port, ulong lobby) {
    PlayerTests.StartBehindSteam(null, 7656120, "Joiner");
    Steamworks.SteamStandIn.LobbyPort = port;
    // The crew of an earlier run goes, so that the new game may take its name.
    Singleton<SaveManager>.instance.DeleteSave("Joiners");
    foreach (string line in new[] { "click New Game", "click Crew Name", "type Joiners", "key Return", "click Button#2", "click Button#3", "frames 60",
        "click Button#2", "click Button#2", "click Button#2", "quit" })
      Program.Execute(line);
    EngineHost.RunFrame();
    PlayerTests.StartBehindSteam(null, 7656120, "Joiner");
    NetworkManager.instance.inviteLobby = lobby;
    foreach (string line in new[] { "click Multiplayer", "click Crew Slot(Clone)" }) Program.Execute(line);
    // The lookup is answered through Steam's callbacks; the lobby picked, the join button is enabled.
    RunUntil(CanJoin);
  }

  public static bool CanJoin() { return JoinGamePanelHandler.instance.joinGameButton.isEnabled; }

  public static void Execute(string line) { Program.Execute(line); }

  // A frame of the joining machine; then what its message box shows.
  public static string Frame() {
    EngineHost.RunFrame();
    var box = MainMenuMessageBox.instance;
    return box != null && box.gameObject.activeInHierarchy ? box.messageLabel.text : null;
  }

  // The joiner lists the public lobbies and picks the host's; turned away, it lists them again, where
  // the host's lobby counts only the host.
  [Fact]
  public void HostTurnsAwayAClientWithoutTheLobbyPassword() {
    Host();
    NetworkManager.instance.host.lobby.SetPassword("secret");
    NetworkManager.instance.host.lobby.SetVisibility(NetworkVisibility.publicGame);
    var joiner = new Machine();
    joiner.Method("Join").Invoke(null, new object[] { Steamworks.SteamStandIn.LobbyPort, NetworkManager.instance.host.lobby.steamID.m_SteamID });
    foreach (string line in new[] { "click visibilityList", "click Public" }) joiner.Method("Execute").Invoke(null, new object[] { line });
    var frame = joiner.Method("Frame");
    // The public list has come once it has replaced the invited lobby's slot, which was picked.
    Assert.True(RunUntil(() => { frame.Invoke(null, null); return (bool)joiner.Method("Shown").Invoke(null, new object[] { "Lobby Slot(Clone)" }) && !(bool)joiner.Method("CanJoin").Invoke(null, null); }));
    // The join button clicked, and the password box answered with none.
    foreach (string line in new[] { "click Lobby Slot(Clone)", "click joinGameButton", "click buttonOK" }) joiner.Method("Execute").Invoke(null, new object[] { line });
    string reason = null;
    // The host drops the player it turned away from its list a frame after marking it disconnected,
    // which may come before the joiner hears why: the player is taken while the joiner waits.
    NetPlayer turnedAway = null;
    Assert.True(RunUntil(() => {
      turnedAway = NetworkManager.instance.host.playerList.SingleOrDefault(p => !p.local) ?? turnedAway;
      return (reason = (string)frame.Invoke(null, null))?.StartsWith("Connection failed") == true;
    }));
    Assert.Equal("Connection failed (Disconnected - password was incorrect)", reason);
    Assert.True(turnedAway.disconnected);
    // The lobby list asked for again after the failure, as the lobby host answers it.
    RunUntil(() => { frame.Invoke(null, null); return (bool)joiner.Method("Shown").Invoke(null, new object[] { "playerCountLabel" }) && (string)joiner.Method("Text").Invoke(null, new object[] { "playerCountLabel" }) == "1/4"; });
    Assert.Equal("1/4", joiner.Method("Text").Invoke(null, new object[] { "playerCountLabel" }));
  }

  // Frames of both machines until done.
  static bool BothUntil(Machine joiner, System.Func<bool> done, int frames = 600) {
    var frame = joiner.Method("Tick");
    for (int i = 0; i < frames && !done(); i++) { EngineHost.RunFrame(); frame.Invoke(null, null); Thread.Sleep(5); }
    return done();
  }

  // The joining machine's side: whether its meta game runs as a client of the host, its credits,
  // how many items of a name its ship's storage holds, whether an object is shown, and the errors
  // it logged since Listen.
  public static void Tick() { EngineHost.RunFrame(); }
  public static bool Joined() { return NetworkManager.instance.isClient && MetaGameHandler.instance != null && MetaGameHandler.instance.metaGameReady; }
  public static int Credits() { return GameManager.instance.ship.credits; }
  public static int Stored(string name) { return InventoryManager.instance.GetItemsByName(name).Count; }
  static List<string> errors = new List<string>();
  public static void Listen() { errors.Clear(); Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); }); }
  public static string[] Errors() { return errors.ToArray(); }
  public static bool Shown(string name) { return GameObject.Find(name) != null; }
  public static string Text(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

  // The host and a joined client: the joiner, as in HostTurnsAwayAClientWithoutTheLobbyPassword,
  // joins the host's lobby, loads its meta game as a client, and the host sees it join.
  static Machine HostAndJoiner() {
    Host();
    var joiner = new Machine();
    joiner.Method("Join").Invoke(null, new object[] { Steamworks.SteamStandIn.LobbyPort, NetworkManager.instance.host.lobby.steamID.m_SteamID });
    joiner.Method("Execute").Invoke(null, new object[] { "click joinGameButton" });
    Assert.True(BothUntil(joiner, () => (bool)joiner.Method("Joined").Invoke(null, null) && NetworkManager.instance.host.playerList.Count(p => p.joined) == 2, 1500));
    // What the host sends a client that has loaded (its map selection and lists) has come once the
    // host's ping after it has come back.
    BothUntil(joiner, () => NetworkManager.instance.host.playerList.All(p => p.local || p.ping > 0));
    return joiner;
  }

  // A trade through the player list and the trade window: the host, its start questions answered
  // and its crew screen open, picks the joiner's row and Trade, the joiner accepts the request; the
  // host offers a rifle from its storage (dragged by the pointer from the crew screen's inventory
  // into its first offer slot) and 100 credits typed into its money input, both click ready, and
  // after the countdown the rifle and the credits have moved to the joiner.
  [Fact]
  public void HostAndJoinerTradeAnItemAndCreditsThroughTheTradeWindow() {
    var joiner = HostAndJoiner();
    joiner.Method("Listen").Invoke(null, null);
    Listen();
    var rifle = InventoryManager.instance.CreateRandomFromModel("Sniper Rifle", 1, new QualityTable(ItemQuality.poor), true, true, true, true);
    InventoryManager.instance.AddToInventory(rifle);
    int credits = Credits(), rifles = Stored("Sniper Rifle");
    int theirCredits = (int)joiner.Method("Credits").Invoke(null, null), theirRifles = (int)joiner.Method("Stored").Invoke(null, new object[] { "Sniper Rifle" });

    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "click crewScreenButton", "key LeftShift", "click Player 2", "click Menu Item(Clone)" })
      Program.Execute(line);
    Assert.True(BothUntil(joiner, () => (bool)joiner.Method("Shown").Invoke(null, new object[] { "Accept" })));
    joiner.Method("Execute").Invoke(null, new object[] { "click Accept" });
    Assert.True(BothUntil(joiner, () => TradeWindow.instance.visible));
    foreach (string line in new[] { "point Item(Clone)#" + ScreensTests.Nth<UIInventoryItem>("Item(Clone)", i => i.item == rifle), "press Mouse0", "point Offer Slot 1", "release Mouse0",
        "click player1MoneyInput", "type 100", "click Accept Trade" })
      Program.Execute(line);
    Assert.True(BothUntil(joiner, () => (bool)joiner.Method("Shown").Invoke(null, new object[] { "UI Root/Trade Window/Window/Their Slot 1/Item(Clone)" })));
    joiner.Method("Execute").Invoke(null, new object[] { "click Accept Trade" });
    // The trade done on both sides: both windows close.
    Assert.True(BothUntil(joiner, () => !TradeWindow.instance.visible && !(bool)joiner.Method("Shown").Invoke(null, new object[] { "UI Root/Trade Window/Window" }), 900));

    Assert.Equal(credits - 100, Credits());
    Assert.Equal(rifles - 1, Stored("Sniper Rifle"));
    Assert.Equal(theirCredits + 100, (int)joiner.Method("Credits").Invoke(null, null));
    Assert.Equal(theirRifles + 1, (int)joiner.Method("Stored").Invoke(null, new object[] { "Sniper Rifle" }));

    // A second trade, opened the same way from the player list still open: the host offers all
    // its credits and then spends one, which lowers its offer but readies nobody; both click ready,
    // and the countdown shows again.
    foreach (string line in new[] { "click Player 2", "click Menu Item(Clone)" })
      Program.Execute(line);
    Assert.True(BothUntil(joiner, () => (bool)joiner.Method("Shown").Invoke(null, new object[] { "Accept" })));
    joiner.Method("Execute").Invoke(null, new object[] { "click Accept" });
    Assert.True(BothUntil(joiner, () => TradeWindow.instance.visible));
    foreach (string line in new[] { "click player1MoneyInput", "type " + Credits() })
      Program.Execute(line);
    GameManager.instance.ship.RemoveCredits(1);
    Assert.False(TradeWindow.instance.readyForTrade);
    Program.Execute("click Accept Trade");
    joiner.Method("Execute").Invoke(null, new object[] { "click Accept Trade" });
    Assert.True(BothUntil(joiner, () => TradeWindow.instance.tradeTimerLabel.enabled));
    Assert.Empty(Errors());
    Assert.Empty((string[])joiner.Method("Errors").Invoke(null, null));
  }

  // The host, its start questions answered, kicks the joiner from its player list while the
  // joiner's crew screen is open: the joiner leaves the meta game for the main menu, told so.
  [Fact]
  public void KickedJoinerLeavesTheMetaGameForTheMainMenu() {
    var joiner = HostAndJoiner();
    joiner.Method("Execute").Invoke(null, new object[] { "click crewScreenButton" });
    joiner.Method("Listen").Invoke(null, null);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "key LeftShift", "click Player 2", "click Menu Item(Clone)#2" })
      Program.Execute(line);
    var frame = joiner.Method("Frame");
    string told = null;
    Assert.True(RunUntil(() => (told = (string)frame.Invoke(null, null)) != null));
    Assert.Equal("You were kicked from the game", told);
    Assert.Empty((string[])joiner.Method("Errors").Invoke(null, null));
  }

  // The host's game quits, and with its process the lobby host goes: the joiner hears that the
  // host left, as Steam tells the members that stay, and is back in the main menu, told so.
  [Fact]
  public void JoinerIsToldWhenTheHostLeaves() {
    var joiner = HostAndJoiner();
    joiner.Method("Listen").Invoke(null, null);
    // The host quits and its process ends: its objects go, and Steam shuts down with them. The
    // save it leaves goes too, so that the next new game may take its crew's name.
    Program.Execute("quit");
    EngineHost.Reset();
    Singleton<SaveManager>.instance.DeleteSave("Star Crew");
    var frame = joiner.Method("Frame");
    string told = null;
    Assert.True(RunUntil(() => (told = (string)frame.Invoke(null, null)) != null));
    Assert.Equal("Host disconnected", told);
    Assert.Empty((string[])joiner.Method("Errors").Invoke(null, null));
  }

  [Fact]
  public void SteamManagerQuitsTheGameWhenNotStartedThroughSteam() {
    EngineHost.Reset();
    // Back to a start not through Steam, whatever an earlier test of this process signed in.
    Steamworks.SteamStandIn.SignOut();
    Program.RegisterScenes();
    EngineHost.LoadScene(0);
    EngineHost.RunFrame();
    Assert.True(EngineHost.QuitRequested);
  }
}
