using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests {
  // The view scrolled (keys A and D) until a world position is well on the screen, then at rest.
  internal static void ScrollTo(Vector3 world) {
    for (int i = 0; i < 40; i++) {
      float x = Camera.main.WorldToScreenPoint(world).x;
      if (x > 200 && x < Screen.width - 200) break;
      string key = x < 200 ? "A" : "D";
      foreach (string line in new[] { "press " + key, "frames 5", "release " + key, "frames 30" }) Program.Execute(line);
    }
  }

  // The pointer over a world position in view, or over a widget through its UI camera.
  internal static void PointAt(Vector3 world, Camera camera = null) {
    Vector3 screen = (camera ?? Camera.main).WorldToScreenPoint(world);
    Assert.InRange(screen.x, 0, Screen.width);
    Program.Execute($"point {screen.x} {screen.y}");
  }

  // The item's tag once it has shown up and zipped into its place, as a player clicks it: shown,
  // full size and where it was 10 frames before.
  static ItemTag ShownTag(LootItem item) {
    Vector3 last = Vector3.zero;
    for (int i = 0; i < 40; i++) {
      ItemTag tag = Object.FindObjectsOfType<ItemTag>().SingleOrDefault(t => t.parentItem == item);
      if (tag != null && tag.transform.localScale == Vector3.one && tag.transform.position == last) return tag;
      last = tag == null ? Vector3.zero : tag.transform.position;
      Program.Execute("frames 10");
    }
    return null;
  }

  // How many of the item's kind the ship's storage and research lab hold: a stackable item tops up
  // the stacks of its name there.
  static int Held(InventoryItem item) {
    var inventory = Singleton<InventoryManager>.instance;
    return inventory.shipStorageContainers.Concat(inventory.researchLabContainers).SelectMany(c => c.GetAllItems())
      .Where(i => i.baseName == item.baseName).Sum(i => i.stackable ? i.stack : 1);
  }

  // The tutorial's second room: the door's button opens it, the party walks in and fights its two
  // Spiky, each ordered by a right click on it, until they die (what they drop is left to chance);
  // the whole party walks on into the loot room (a right click above its loot, a click on loot
  // orders nothing); loot on the floor is picked up by its tag; the return-to-ship button beams
  // the party out (TutorialTests follows it to the own ship).
  [Fact]
  public void TheCrewKillsTheSecondRoomsSpikyPicksUpTheLootAndBeamsOut() {
    var errors = PointerTests.Tutorial();
    var map = (GameMap)MonoSingleton<IMap>.instance;
    Program.Execute("point DoorButton company training facility room 1");
    Program.Execute("key Mouse1");
    Program.Execute("frames 400");
    PointAt(new Vector3(map.rooms[1].boundaries.x + 0.5f, 0.3f));
    Program.Execute("key Mouse1");
    Program.Execute("frames 240");

    var spiky = Object.FindObjectsOfType<Enemy>();
    Assert.Equal(2, spiky.Length);
    for (int i = 0; i < 10 && spiky.Any(e => !e.dead); i++) {
      // Once the whole party is in the room, its hint pauses the fight: closed, Space resumes.
      if (GameManager.instance.paused)
        foreach (string line in new[] { "click tutorialCloseButton", "key Space" })
          Program.Execute(line);
      Vector3 at = spiky.First(e => !e.dead).transform.position + new Vector3(0, 0.07f);
      ScrollTo(at);
      PointAt(at);
      Program.Execute("key Mouse1");
      Program.Execute("frames 300");
    }
    Assert.All(spiky, e => Assert.True(e.dead));
    // The door to the loot room opens; the party walks in, its hints are closed, and its loot lands
    // and shows its tags.
    Vector3 above = new Vector3(map.rooms[2].boundaries.x + 2f, 0.8f);
    for (int i = 0; i < 8 && !map.rooms[2].visited; i++) {
      ScrollTo(above);
      PointAt(above);
      foreach (string line in new[] { "key Keypad1", "key Mouse1", "frames 200" })
        Program.Execute(line);
    }
    for (int i = 0; i < 5 && Object.FindObjectsOfType<TutorialWindowController>().Length > 0; i++)
      foreach (string line in new[] { "frames 10", "click tutorialCloseButton" })
        Program.Execute(line);
    for (int i = 0; i < 20 && !Object.FindObjectsOfType<LootItem>().Any(l => l.IsReadyToBePickedUp()); i++)
      Program.Execute("frames 30");

    // The loot on the floor, items first, then money: once in view its tag shows, and a left
    // click on the tag sends an item to the ship's storage (an unidentified one to the research
    // lab, a stackable one onto the stacks of its kind), money to its credits.
    var ship = GameManager.instance.ship;
    var storage = Singleton<InventoryManager>.instance.shipStorageContainers;
    var loot = Object.FindObjectsOfType<LootItem>().Where(l => l.IsReadyToBePickedUp()).OrderBy(l => l.credits).Take(2).ToList();
    Assert.NotEmpty(loot);
    foreach (LootItem item in loot) {
      InventoryItem picked = item.item;
      int credits = ship.credits, held = Held(picked);
      ScrollTo(item.transform.position);
      UISprite tag = Assert.IsType<ItemTag>(ShownTag(item)).sprite;
      PointAt(tag.worldCenter, NGUITools.FindCameraForLayer(tag.gameObject.layer));
      Program.Execute("key Mouse0");
      Assert.True(item.destroyed);
      if (item.credits) Assert.True(ship.credits > credits);
      else if (picked.stackable) Assert.True(Held(picked) > held);
      else Assert.Contains(picked.unidentified ? Singleton<InventoryManager>.instance.researchLabContainers : storage, c => c.GetAllItems().Contains(picked));
    }

    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 90");
    Assert.True(LandingPartyHandler.instance.isTeleporting);
    Assert.All(LandingPartyHandler.instance.party.members, c => Assert.False(c.gameObject.activeSelf));
    Assert.Empty(errors);
  }

  // Escape opens the combat menu; its main menu button asks first (during the tutorial, that its
  // progress is lost), then saves the game and goes to the main menu, whose load list has it.
  [Fact]
  public void EscapeOpensTheCombatMenuWhichSavesAndExitsToTheMainMenu() {
    var errors = PointerTests.Tutorial();
    Program.Execute("key Escape");
    Assert.True(CombatMenuPanel.instance.visible);
    Program.Execute("click Main Menu");
    Assert.True(CautionBox.instance.visible);
    Program.Execute("click Accept");
    Program.Execute("frames 120");
    try {
      Assert.Equal((int)GameManager.Scene.mainMenu, Application.loadedLevel);
      Program.Execute("click Load Game");
      Assert.Equal("Star Crew", GameObject.Find("Save Slot(Clone)").GetComponent<UISaveGameSlot>().saveFile.header.saveName);
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // The whole crew dead in a mission (each member killed by the game's damage call), the return
  // brings the meta game's "ENTIRE CREW IS DEAD" box; its OK opens the cloning lab, whose free
  // emergency cloning brings a member back without the matter it costs.
  [Fact]
  public void AfterAnAllDeadReturnTheBoxsOKClonesAMemberForFree() {
    var errors = RewardsTests.ForestMission();
    try {
      var enemy = Object.FindObjectsOfType<Enemy>().First();
      foreach (Character member in LandingPartyHandler.instance.party.members.ToList())
        member.OnDamage(enemy, null, 1e6f, DamageType.physical);
      for (int i = 0; i < 20 && !LandingPartyHandler.instance.landingPartyDead; i++) Program.Execute("frames 30");
      Assert.True(CrewManager.instance.IsCrewDead);
      float matter = GameManager.instance.ship.matter;

      Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
      for (int i = 0; i < 20 && !(Application.loadedLevel == (int)GameManager.Scene.metaGame && MetaGameHandler.instance.metaGameReady); i++) Program.Execute("frames 30");
      Assert.True(CautionBox.instance.visible);
      Assert.Equal("ENTIRE CREW IS DEAD", CautionBox.instance.titleLabel.text);
      Program.Execute("click OK");
      Assert.True(CloningLabScreen.instance.gameObject.activeInHierarchy);
      for (int i = 0; i < 40 && CrewManager.instance.IsCrewDead; i++) Program.Execute("frames 30");
      Assert.Single(CrewManager.instance.crew, c => !c.dead);
      Assert.Equal(matter, GameManager.instance.ship.matter);
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }
}
