using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreensTests {
  // The meta game of a new game (NewGameTests), hosting its lobby on a free port, its three start
  // questions answered, so that the main screen and its tabs show. Returns the errors logged on the
  // way and after.
  static List<string> MetaGame() {
    NetTests.FreePort();
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 30" })
      Program.Execute(line);
    return errors;
  }

  // The number n of "name#n" that picks the shown object matching what the player looks for, in
  // the order in which the Player counts them.
  static int Nth<T>(string name, Func<T, bool> match) where T : Component =>
    1 + UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToList().FindIndex(t => t.GetComponent<T>() != null && match(t.GetComponent<T>()));

  // The crew tab shows the crew screen with the first crew member; a click picks the second, a
  // helmet from the inventory goes on with the equip key while the pointer is on it, and the
  // rename box takes a new name (and refuses an empty one).
  [Fact]
  public void TheCrewTabOpensTheCrewScreenWhereACrewMemberIsEquippedAndRenamed() {
    var errors = MetaGame();
    Program.Execute("click crewScreenButton");
    Assert.Same(CrewScreen.instance, MetaGameHandler.instance.visibleScreen);
    Assert.True(MainScreenHandler.instance.crewScreenButton.toggled);
    var member = CrewManager.instance.crew[1];
    Program.Execute("click Crew Member(Clone)#" + Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == member));
    Assert.Same(member, CrewScreen.instance.GetSelectedCharacter());

    var helmet = InventoryManager.instance.GetAllItems(ItemQuality.ultimate, false).First(i => i.type == InventoryItem.Type.helmet && i.itemLevel <= member.stats.level);
    foreach (string line in new[] { "click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == helmet), "key T" })
      Program.Execute(line);
    Assert.Same(helmet, member.helmet);
    Assert.Same(helmet, UICharacterInfoPanel.instance.helmetSurface.item.item);

    foreach (string line in new[] { "click renameButton", "key Backspace", "key Return" })
      Program.Execute(line);
    Assert.True(CrewScreen.instance.renameBoxWidget.gameObject.activeSelf);
    foreach (string line in new[] { "type Bob", "key Return" })
      Program.Execute(line);
    Assert.Equal("Bob", member.name);
    Assert.False(CrewScreen.instance.renameBoxWidget.gameObject.activeSelf);
    Assert.Equal("BOB", UICharacterInfoPanel.instance.nameLabel.text);
    Assert.Empty(errors);
  }

  // In the cloning lab a crew member picked and cloned takes the matter that the lab asks, and
  // after the cloning time a copy of them joins the crew.
  [Fact]
  public void TheCloningLabClonesACrewMemberForItsMatter() {
    var errors = MetaGame();
    var member = CrewManager.instance.crew[0];
    Program.Execute("click cloningLabButton");
    Program.Execute("click Crew Member(Clone)#" + Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == member));
    float matter = GameManager.instance.ship.matter, cost = CloningLabManager.instance.GetCloneMatterCost(member);
    Assert.Equal(cost.ToString("N1") + " KG", CloningLabScreen.instance.cloneCostValue.text);
    foreach (string line in new[] { "click cloneButton", "frames 300" })
      Program.Execute(line);
    Assert.Equal(matter - cost, GameManager.instance.ship.matter);
    Assert.Equal(3, CrewManager.instance.crew.Count);
    Assert.Equal(1, CrewManager.instance.crew[2].cloneGeneration);
    Assert.Equal(member.baseName, CrewManager.instance.crew[2].baseName);
    Assert.Empty(errors);
  }
}
