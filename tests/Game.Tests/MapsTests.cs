using System.Linq;
using UnityEngine;
using Xunit;

public class MapsTests {
  static readonly Color32 RoomColour = new Color32(0, 255, 0, 255), CorridorColour = new Color32(0, 0, 255, 255);

  static void Fill(Texture2D t, int x, int y, int w, int h, Color32 c) {
    for (int i = x; i < x + w; i++)
      for (int j = y; j < y + h; j++)
        t.SetPixel(i, j, c);
  }

  // A node sheet of one vertical tile (20 x 40 pixels after a 3-pixel padding): a corridor at the
  // lower left edge that opens into a room.
  [Fact]
  public void ATileSheetGivesNodesWhoseConnectionsTheConditionsPick() {
    EngineHost.Reset();
    var go = new GameObject("map nodes");
    go.AddComponent<MapNodeColors>().colors = new[] {
      new TileMapRoomColor { type = TileMapRoomType.room, color = RoomColour },
      new TileMapRoomColor { type = TileMapRoomType.corridor, color = CorridorColour } };
    var loader = go.AddComponent<MapNodeLoader>();
    loader.verticalTilesX = loader.verticalTilesY = 1;
    loader.horizTilesX = loader.horizTilesY = 0;
    var sheet = new Texture2D(23, 43);
    Fill(sheet, 3, 13, 2, 2, CorridorColour);
    Fill(sheet, 5, 13, 10, 4, RoomColour);
    loader.LoadNodes(sheet);

    Assert.Equal(2, loader.vertical.Count);
    var node = loader.vertical[0];
    Assert.Equal(new[] { TileMapRoomType.corridor, TileMapRoomType.room }, node.rooms.Select(r => r.type));
    Assert.Single(node.rooms[0].doors);
    Assert.Equal(TileMapConnectionType.vertLeftLower, node.rooms[0].connection);
    Assert.Equal(1, node.connectionCount);
    // The mirrored copy opens to the right instead.
    Assert.Same(loader.vertical[1].rooms[0], loader.vertical[1].connections[TileMapConnectionType.vertRightLower]);

    var any = TileMapNodeCondition.dontCare;
    var leftOnly = new[] { any, any, any, TileMapNodeCondition.connection, any, TileMapNodeCondition.noConnection };
    Assert.Same(node, loader.GetRandomNode(true, leftOnly));
    Assert.Equal(2, loader.GetNodeList(true, new[] { any, any, any, any, any, any }).Count);
    Assert.Null(loader.GetRandomNode(true, Enumerable.Repeat(TileMapNodeCondition.noConnection, 6).ToArray()));
  }

  // The training facility's map of the tutorial mission of a new game (NewGameTests).
  static CTFMap TrainingFacility() => (CTFMap)NewGameTests.Tutorial();

  [Fact]
  public void TheTrainingFacilityIsBuiltFromThreeRoomsWithTheirTutorialEvents() {
    var map = TrainingFacility();
    Assert.True(map.finishedStartup);
    Assert.Equal(3, map.rooms.Count);
    Assert.Equal(new[] { "tutorial_welcome", "tutorial_enemy_room", "tutorial_loot_room" }, map.rooms.Select(r => r.randomEvent.eventData.name));
    for (int i = 0; i < 3; i++) {
      var room = map.rooms[i];
      Assert.True(room.instantiated);
      Assert.Equal(i == 1 ? 2 : 1, room.doors.Count);
      // The floor of each room can be walked from wall to wall.
      Assert.True(room.IsNavGridWalkable());
    }
    Assert.Same(map.rooms[1], map.rooms[0].doors[0].GetOtherRoom(map.rooms[0]));
    Assert.Same(map.rooms[1], map.GetRoom(map.rooms[1].roomID));
  }

  // The second room's event (enemy_room) put its two enemies in the room when it was generated.
  // Once triggered, as the host does when the landing party stands in the room, it stays open
  // while its ending condition (no enemy left) does not hold.
  [Fact]
  public void ATriggeredEnemyRoomEventStaysOpenWhileItsEnemiesLive() {
    var room = TrainingFacility().rooms[1];
    var e = room.randomEvent;
    Assert.Equal(2, e.entities.Count);
    Assert.All(e.entities, x => Assert.Same(room, x.currentRoom));
    Assert.False(e.triggered);
    e.Trigger();
    e.Process();
    EngineHost.RunFrames(3);
    Assert.True(e.triggered);
    Assert.False(e.completed);
  }

  // A group without a line of its own speaks the common pool's quote, in its own colour; a line
  // that neither has stays silent.
  [Fact]
  public void AGroupWithoutALineSpeaksTheCommonQuoteInItsOwnColour() {
    EngineHost.Reset();
    var d = new GameObject("dialogue").AddComponent<DialogueManager>();
    EngineHost.RunFrame();
    Color colour;
    DialogueLine line;
    Assert.Equal("Well done. The company thanks you.", d.GetLine(DialogueClass.forestNative, "company_bot_congratulate", out colour, out line));
    Assert.Equal(d.GetGroupColor(DialogueClass.forestNative), colour);
    Assert.NotEqual(d.GetGroupColor(DialogueClass.common), colour);
    Assert.Null(d.GetLine(DialogueClass.forestNative, "panic", out colour, out line));
    Assert.Equal("We need to get out of here!", d.GetLine(DialogueClass.crew, "panic", out colour, out line));
  }
}
