using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PointerTests {
  // The tutorial mission of a new game, its opening conversation answered; returns the errors
  // logged from the start.
  internal static List<string> Tutorial() {
    var errors = NewGameTests.NewGame(true, 240);
    foreach (string line in new[] { "key I", "click Answer(Clone)", "frames 60", "key I" })
      Program.Execute(line);
    return errors;
  }

  // The pointer at a world position, as the main camera shows it.
  static void Point(float x, float y) {
    Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(x, y));
    Program.Execute($"point {screen.x} {screen.y}");
  }

  // After the tutorial's opening conversation, a right click under the rooms orders nothing; a
  // right click on the door's button walks the party there, which opens the door to the second
  // room; a right click on that room's floor walks the selected crew member into it.
  [Fact]
  public void ARightClickOnTheSecondRoomsFloorWalksTheCrewMemberThere() {
    var errors = Tutorial();
    var map = (GameMap)MonoSingleton<IMap>.instance;
    Character member = LandingPartyHandler.instance.party.GetControlledCharacter();
    Vector3 start = member.transform.position;

    Point(start.x, -1);
    Program.Execute("key Mouse1");
    Program.Execute("frames 60");
    Assert.True(LandingPartyControlUI.instance.IsMouseOverGameArea);
    Assert.Equal(start.x, member.transform.position.x, 2);

    Program.Execute("point DoorButton company training facility room 1");
    Program.Execute("key Mouse1");
    Program.Execute("frames 400");
    Assert.True(map.rooms[0].GetDoorLeadingTo(map.rooms[1]).automatic.open);

    Point(map.rooms[1].boundaries.x + 0.5f, 0.3f);
    Program.Execute("key Mouse1");
    Program.Execute("frames 240");
    Assert.Same(map.rooms[1], member.currentRoom);
    Assert.Empty(errors);
  }
}
