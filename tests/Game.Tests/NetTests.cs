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
  static readonly System.Type steamManager = typeof(NetworkManager).Assembly.GetType("SteamManager");

  // Steam signed in, lobbies on a free port of this machine, and the managers the network code uses.
  static void Steam() {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656119, "Hoster");
    var port = new TcpListener(IPAddress.Loopback, 0);
    port.Start();
    Steamworks.SteamStandIn.LobbyPort = ((IPEndPoint)port.LocalEndpoint).Port;
    port.Stop();
    new GameObject("steam").AddComponent(steamManager);
    new GameObject("network").AddComponent<NetworkManager>();
  }

  static bool RunUntil(System.Func<bool> done) {
    for (int i = 0; i < 300 && !done(); i++) { EngineHost.RunFrame(); Thread.Sleep(5); }
    return done();
  }

  // The meta game's objects that hosting reads, and the chat window with its line prefab.
  static ChatWindow Host() {
    Steam();
    var game = new GameObject("game");
    game.SetActive(false);
    game.AddComponent<GameManager>().enabled = false;
    game.AddComponent<StartGameDialogData>();
    game.SetActive(true);
    var ui = new GameObject("chat");
    var chat = ui.AddComponent<ChatWindow>();
    chat.uiCamera = ui.AddComponent<Camera>();
    chat.ScrollViewRect = ui.AddComponent<UIPanel>();
    ui.AddComponent<UIScrollView>();
    chat.chatInput = new GameObject("input").AddComponent<UIInput>();
    chat.chatInput.onSubmit.Add(new EventDelegate(chat.OnChatMessageSubmit));
    chat.chatMessagesTable = new GameObject("lines").AddComponent<UITable>();
    chat.chatLabelPrefab = EngineHost.NewPrefab("line");
    chat.chatLabelPrefab.AddComponent<UILabel>();
    chat.chatLabelPrefab.AddComponent<BoxCollider>();
    var line = chat.chatLabelPrefab.AddComponent<ChatMessage>();
    line.label = chat.chatLabelPrefab.GetComponent<UILabel>();
    line.alphaTweener = chat.chatLabelPrefab.AddComponent<TweenAlpha>();
    chat.itemPopupPrefab = EngineHost.NewPrefab("popup");
    chat.itemPopupPrefab.AddComponent<UIItemInfoWindow>().icon = chat.itemPopupPrefab.AddComponent<SpriteRenderer>();
    chat.uiRoot = ui;
    chat.dragResizeWidget = chat.ChatWindowWidget = ui.AddComponent<UIWidget>();
    chat.windowBackground = chat.chatBackground = ui.AddComponent<UISprite>();
    NetworkManager.instance.HostGame();
    Assert.True(RunUntil(() => NetworkManager.instance.isHost));
    return chat;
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

  static void Say(UIInput input, string text) {
    input.isSelected = true;
    EngineHost.TypeText(text);
    EngineHost.PressKey(KeyCode.Return);
    EngineHost.RunFrame();
    EngineHost.ReleaseKey(KeyCode.Return);
  }

  [Fact]
  public void ChatTypedByTheHostComesBackAsChatLines() {
    var chat = Host();
    // A second lobby member, as the member-entered callback adds it, makes it a multiplayer game.
    NetworkManager.instance.host.AddPlayer(7656120);
    Say(chat.chatInput, "hello crew");
    Say(chat.chatInput, "/me waves");

    var lines = chat.chatMessageQueue.Select(m => m.GetComponent<UILabel>().text).ToArray();
    Assert.Equal(2, lines.Length);
    Assert.EndsWith("]Hoster:[ffffff] hello crew", lines[0]);
    Assert.EndsWith("] * Hoster waves", lines[1]);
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
    Steam();
    bool listed = false;
    LobbyManager.instance.GetLobbyData(4242, () => listed = true);
    EngineHost.RunFrames(100);
    Assert.False(listed);
    EngineHost.RunFrames(40);
    Assert.True(listed);
    Assert.Empty(LobbyManager.instance.lobbyList);
  }

  // A second copy of the game (its own engine, Steam user and managers) in this process, as a
  // second player's machine.
  class Machine : AssemblyLoadContext {
    static readonly string dir = Path.GetDirectoryName(typeof(NetTests).Assembly.Location);
    protected override Assembly Load(AssemblyName name) {
      string file = Path.Combine(dir, name.Name + ".dll");
      return new[] { "Assembly-CSharp", "UnityEngine", "Game.Tests" }.Contains(name.Name) ? LoadFromAssemblyPath(file) : null;
    }
    public MethodInfo Method(string name) { return Load(typeof(NetTests).Assembly.GetName()).GetType("NetTests").GetMethod(name); }
  }

  static string failure;

  // The joining machine: a crew picked in the join panel, then a join of the host's lobby.
  public static void Join(int port, ulong lobby) {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656120, "Joiner");
    Steamworks.SteamStandIn.LobbyPort = port;
    new GameObject("steam").AddComponent(steamManager);
    new GameObject("network").AddComponent<NetworkManager>();
    new GameObject("data").AddComponent<GameDataManager>().handlers = new MonoBehaviour[0];
    Singleton<SettingsManager>.CreateInstance();
    var ui = new GameObject("join");
    ui.SetActive(false);
    var join = ui.AddComponent<JoinGamePanelHandler>();
    join.visibilityList = ui.AddComponent<UIPopupList>();
    join.difficultyList = join.levelRangeList = ui.AddComponent<UIPopupList>();
    join.noPasswordCheckbox = ui.AddComponent<UIToggle>();
    join.NoTeamSelectedLabel = ui.AddComponent<UILabel>();
    join.joinGameButton = ui.AddComponent<UIButton>();
    join.enabled = false;
    ui.SetActive(true);
    var slot = ui.AddComponent<UICrewSlot>();
    slot.nameLabel = slot.levelLabel = join.NoTeamSelectedLabel;
    slot.button = ui.AddComponent<UIToggleableButton>();
    var save = new SaveFile<PrivateersSaveHeader>("crew", false);
    save.header.saveName = "Joiners";
    slot.SetFile(save);
    join.OnSelectCrewSlot(slot);
    NetworkManager.instance.JoinGame(new Lobby(new Steamworks.CSteamID(lobby), 1, 4), null, reason => failure = reason);
  }

  public static string Frame() {
    EngineHost.RunFrame();
    return failure;
  }

  [Fact]
  public void HostTurnsAwayAClientWithoutTheLobbyPassword() {
    Host();
    NetworkManager.instance.host.lobby.SetPassword("secret");
    var joiner = new Machine();
    joiner.Method("Join").Invoke(null, new object[] { Steamworks.SteamStandIn.LobbyPort, NetworkManager.instance.host.lobby.steamID.m_SteamID });
    var frame = joiner.Method("Frame");
    string reason = null;
    Assert.True(RunUntil(() => (reason = (string)frame.Invoke(null, null)) != null));
    Assert.Equal("Disconnected - password was incorrect", reason);
    Assert.True(NetworkManager.instance.host.playerList.Single(p => !p.local).disconnected);
  }

  [Fact]
  public void SteamManagerQuitsTheGameWhenNotStartedThroughSteam() {
    EngineHost.Reset();
    // Back to a start not through Steam, whatever an earlier test of this process signed in.
    Steamworks.SteamStandIn.SignOut();
    new GameObject("steam").AddComponent(steamManager);
    EngineHost.RunFrame();
    Assert.True(EngineHost.QuitRequested);
  }
}
