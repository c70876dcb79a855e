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
    for (int i = 0; i < 300 && !done(); i++) { EngineHost.RunFrame(); Thread.Sleep(5); }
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

  // A line typed into the meta game's chat window, as a player does: a click on its input, the
  // text, Return.
  static void Say(string text) {
    foreach (string line in new[] { "click chatInput", "type " + text, "key Return" }) Program.Execute(line);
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
    Steamworks.SteamStandIn.LobbyPort = port;
    PlayerTests.StartBehindSteam(null, 7656120, "Joiner");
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
    RunUntil(() => JoinGamePanelHandler.instance.joinGameButton.isEnabled);
  }

  public static void Execute(string line) { Program.Execute(line); }

  // A frame of the joining machine; then what its message box shows.
  public static string Frame() {
    EngineHost.RunFrame();
    var box = MainMenuMessageBox.instance;
    return box.gameObject.activeInHierarchy ? box.messageLabel.text : null;
  }

  [Fact]
  public void HostTurnsAwayAClientWithoutTheLobbyPassword() {
    Host();
    NetworkManager.instance.host.lobby.SetPassword("secret");
    var joiner = new Machine();
    joiner.Method("Join").Invoke(null, new object[] { Steamworks.SteamStandIn.LobbyPort, NetworkManager.instance.host.lobby.steamID.m_SteamID });
    // The join button clicked, and the password box answered with none.
    foreach (string line in new[] { "click joinGameButton", "click buttonOK" }) joiner.Method("Execute").Invoke(null, new object[] { line });
    var frame = joiner.Method("Frame");
    string reason = null;
    Assert.True(RunUntil(() => (reason = (string)frame.Invoke(null, null))?.StartsWith("Connection failed") == true));
    Assert.Equal("Connection failed (Disconnected - password was incorrect)", reason);
    Assert.True(NetworkManager.instance.host.playerList.Single(p => !p.local).disconnected);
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
