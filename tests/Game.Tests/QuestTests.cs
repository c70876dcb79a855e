using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests {
  // A new game's meta game, its three start questions answered; returns the errors logged.
  static System.Collections.Generic.List<string> MetaGame() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2" })
      Program.Execute(line);
    return errors;
  }

  // Missions requested beside a forest planet give it one; picked, its team tab refuses a start
  // without a party, takes one crew member clicked and then all, an ASS level from its dropdown,
  // and the start saves, pays the teleport and loads the mission at the planet.
  [Fact]
  public void MissionsRequestedAtAForestPlanetLaunchWithThePartyPickedByClicks() {
    var errors = MetaGame();
    try {
      // Until the galaxy map takes the pointer (issue 20), the ship is put below a forest planet as
      // the host's position sync puts it, and the planet is picked by the map's own selection.
      var galaxy = MapManager.instance.originalGalaxy;
      var forest = galaxy.planets.First(p => p.mapType == MapType.forestZone && p.y > 0 && !p.HasPotentialBoss() && !galaxy.targets.Any(t => t.x == p.x && t.y == p.y - 1));
      var ship = GameManager.instance.ship;
      ship.ForcePosition(forest.x + 0.5f, forest.y - 0.5f);
      Program.Execute("click rqstMssnBttn");
      Assert.Contains(forest, GalaxyMap.instance.GetQuestMapTargets(QuestGiverType.theCompany));
      Assert.Contains(forest.targetName, forest.quest.questName);
      // The nearest planet's quest comes first; until the other outdoor zones have their maps
      // (issue 22), a planet of another type next to it throws at MapTarget.cs:1105.
      errors.Clear();
      GalaxyMap.instance.targets[forest].SelectThis();

      foreach (string line in new[] { "click selectLocButton", "click actualStartButton" })
        Program.Execute(line);
      Assert.True(QuestScreen.instance.teamPanel.gameObject.activeInHierarchy);
      Assert.Equal("NO TEAM SELECTED", CautionBox.instance.titleLabel.text);
      var crew = CrewManager.instance.crew.Select(c => c.name).ToList();
      foreach (string line in new[] { "click OK", "click Crew Member(Clone)" })
        Program.Execute(line);
      var party = QuestScreen.instance.teamGrid.GetComponentsInChildren<UICharacterGridListItem>();
      Assert.Equal(crew[0], Assert.Single(party).crewMember.name);
      foreach (string line in new[] { "click selectAllPartyMembersButton", "click assLevelDropdownList", "click Concerning (+10% enemy HP, loot quality +1)" })
        Program.Execute(line);
      Assert.Equal(crew, QuestScreen.instance.teamGrid.GetComponentsInChildren<UICharacterGridListItem>().Select(c => c.crewMember.name));
      Assert.Empty(QuestScreen.instance.crewGrid.GetComponentsInChildren<UICharacterGridListItem>());
      Assert.Equal(ASSLevel.yourMamaJokes, SettingsManager.instance.ASSLevel);
      Assert.Empty(errors);

      float matter = ship.matter;
      Program.Execute("click actualStartButton");
      // The forest's mission map generates once the zones have their map parts (issue 22).
      Assert.Equal((int)GameManager.Scene.combatMode, Application.loadedLevel);
      Assert.Same(forest, MapManager.instance.map);
      Assert.True(ship.matter < matter);
      Assert.True(SaveManager.instance.SaveExists("Star Crew"));
    }
    finally {
      // The crew's name is free again for the next new game.
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // The distress signal switched on broadcasts, switched off stops; on again, after a while an
  // answer comes (the boarders, which can't be ignored) and accepting it opens the team tab for the
  // own ship.
  [Fact]
  public void TheDistressSignalGetsItsEventWhoseTeamTabOpens() {
    var errors = MetaGame();
    var distress = DistressHandler.instance;
    Program.Execute("click distreassButton");
    Assert.Equal("Broadcasting Distress Signal", distress.titleLabel.text);
    foreach (string line in new[] { "click deactivateButton", "frames 60" })
      Program.Execute(line);
    Assert.False(distress.distress);
    Assert.False(distress.distressBox.activeSelf);

    foreach (string line in new[] { "click distreassButton", "frames 800" })
      Program.Execute(line);
    Assert.Equal("Boarders", distress.titleLabel.text);
    Assert.Equal("distress_boarders", GameManager.instance.shipEvent.name);
    Assert.True(distress.teamSelectionButton.activeInHierarchy);
    Assert.False(distress.denyButton.activeInHierarchy);
    Assert.False(QuestScreen.instance.distreassButton.isEnabled);

    Program.Execute("click teamSelectionButton");
    Assert.False(distress.distressBox.activeSelf);
    Assert.True(QuestScreen.instance.teamPanel.gameObject.activeInHierarchy);
    Assert.Equal("Boarders", distress.distressTitleLabel.text);
    Assert.Equal(MapType.mainShip, MapManager.instance.map.mapType);
    Assert.Empty(errors);
  }
}
