using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests {
  // A new game's meta game, its three start questions answered; returns the errors logged.
  internal static System.Collections.Generic.List<string> MetaGame() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2" })
      Program.Execute(line);
    return errors;
  }

  // The forest planet nearest the ship that it reaches, picked by the pointer and flown to by a
  // double click (the ship stays where it is when the planet is in reach); missions requested
  // beside it give it one (given to other planets near, a forest among them is flown to); its team
  // tab refuses a start without a party, takes one crew member clicked and then all, an ASS level
  // from its dropdown, and the start saves, pays the teleport and lands the party in the planet's map.
  [Fact]
  public void MissionsRequestedAtAForestPlanetLaunchWithThePartyPickedByClicks() {
    var errors = MetaGame();
    try {
      var galaxy = GalaxyMap.instance;
      MapTarget forest;
      while ((forest = RewardsTests.ForestWithMissions()) == null) errors = MetaGame();
      Assert.Same(forest, galaxy.inspected);
      Assert.True(QuestScreen.instance.selectLocButton.isEnabled);
      Assert.Contains(forest, galaxy.GetQuestMapTargets(QuestGiverType.theCompany));
      Assert.Contains(forest.targetName, forest.quest.questName);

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

      var ship = GameManager.instance.ship;
      float matter = ship.matter;
      foreach (string line in new[] { "click actualStartButton", "frames 300" })
        Program.Execute(line);
      Assert.Equal((int)GameManager.Scene.combatMode, Application.loadedLevel);
      Assert.Same(forest, MapManager.instance.map);
      Assert.True(ship.matter < matter);
      Assert.True(SaveManager.instance.SaveExists("Star Crew"));
      var map = Assert.IsType<OutsideMap>(MonoSingleton<IMap>.instance);
      var landed = LandingPartyHandler.instance.party.members;
      Assert.Equal(crew, landed.Select(c => c.crewMember.name));
      Assert.All(landed, c => Assert.Same(map.startRoom, c.currentRoom));
      Assert.Empty(errors);
    }
    finally {
      // The crew's name is free again for the next new game.
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // Missions requested from the Company go to the three planets nearest the ship; the map dragged
  // off them (toward the galaxy's wider half), each has its own marker on the map area's edge, and a
  // click on each centres the map (its middle at 960 540) on its planet.
  [Fact]
  public void EachMissionPlanetOutOfViewHasItsOwnMarkerThatCentresTheMapOnIt() {
    var errors = MetaGame();
    var galaxy = GalaxyMap.instance;
    Program.Execute("click rqstMssnBttn");
    var planets = galaxy.GetQuestMapTargets(QuestGiverType.theCompany).Select(t => galaxy.targets[t]).ToList();
    Assert.Equal(3, planets.Count);
    var (from, to) = galaxy.GetShipGridPosition().y < 30 ? (760, 80) : (330, 1000);
    var centred = new System.Collections.Generic.List<GalaxyMapItemController>();
    for (int n = 1; n <= planets.Count; n++) {
      foreach (string line in new[] { "click focusShipButton", $"point 960 {from}", "press Mouse0", $"point 960 {to}", "release Mouse0", "frames 60" })
        Program.Execute(line);
      Assert.Equal(planets.Count, Object.FindObjectsOfType<GalaxyMapLocationIndicator>().Count(m => m.trackLocation == GalaxyMapLocationIndicator.Locations.CompanyQuestPlanet && m.icon.enabled));
      Program.Execute($"click CompanyQuestPlanet Indicator#{n}");
      centred.Add(planets.Single(p => Vector2.Distance(galaxy.uiCamera.WorldToScreenPoint(p.transform.position), new Vector2(960, 540)) < 1));
    }
    Assert.Equal(planets.Count, centred.Distinct().Count());
    Assert.Empty(errors);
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

    // The call lasts a random 0.2 to 23.7 seconds (RandomizeDistressCallLength).
    Program.Execute("click distreassButton");
    for (int i = 0; i < 25 && distress.titleLabel.text == "Broadcasting Distress Signal"; i++)
      Program.Execute("frames 60");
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

  // The team tab takes three members of one class (a medic's tool makes a medic) clicked in turn
  // and refuses the fourth with the class limit's banner, while a member of another class joins.
  [Fact]
  public void TheTeamTabRefusesAFourthMemberOfOneClass() {
    var errors = MetaGame();
    try {
      var medics = Enumerable.Range(0, 4).Select(i => CrewManager.instance.CreateRandom(1, true, CrewManager.CrewMemberTypes.TutorialMedic)).ToList();
      var vanguard = CrewManager.instance.CreateRandom(1, true, CrewManager.CrewMemberTypes.TutorialVanguard);
      Program.Execute("click tabTeam");
      foreach (CrewMember member in medics.Append(vanguard))
        Program.Execute("click Crew Member(Clone)#" + ScreensTests.Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == member));
      Assert.Equal(medics.Take(3).Append(vanguard), QuestScreen.instance.teamGrid.GetComponentsInChildren<UICharacterGridListItem>().Select(c => c.crewMember));
      Assert.Equal("Class limit for landing party is full!", MonoSingletonMultiScene<SystemMessageDisplay>.instance.messageLabel.text);
      Assert.Empty(errors);
    }
    finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // The team tab, opened beside the nearest planet with all picked: a fourth medic's card dragged by
  // the pointer from the crew list onto the landing party list is refused by the class limit; a
  // medic's card dragged back leaves the party, and then the fourth joins it by the same drag. The
  // medics join the crew once there: a crew over the ship's capacity can't fly.
  [Fact]
  public void CrewCardsDraggedByThePointerJoinAndLeaveTheLandingParty() {
    var errors = MetaGame();
    try {
      var galaxy = GalaxyMap.instance;
      Assert.True(RewardsTests.FlyTo(galaxy.planetObjects.Select(p => p.target).Where(p => galaxy.targets[p].gameObject.activeInHierarchy)
        .OrderBy(p => Vector2.Distance(new Vector2(p.x, p.y), galaxy.GetShipGridPosition())).First()));
      var medics = Enumerable.Range(0, 4).Select(i => CrewManager.instance.CreateRandom(1, true, CrewManager.CrewMemberTypes.TutorialMedic)).ToList();
      foreach (string line in new[] { "click tabTeam", "click selectAllPartyMembersButton" })
        Program.Execute(line);
      Assert.True(QuestScreen.instance.teamPanel.gameObject.activeInHierarchy);
      UICharacterGridListItem Card(UISortableGrid grid) => grid.GetComponentsInChildren<UICharacterGridListItem>().First(c => medics.Contains(c.crewMember));
      void Drag(UICharacterGridListItem card, string list) {
        foreach (string line in new[] { "point Crew Member(Clone)#" + ScreensTests.Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c == card), "press Mouse0", "point " + list, "release Mouse0" })
          Program.Execute(line);
      }
      UICharacterGridListItem fourth = Card(QuestScreen.instance.crewGrid), back = Card(QuestScreen.instance.teamGrid);
      Drag(fourth, "Landing Party List");
      Assert.Same(QuestScreen.instance.crewGrid.transform, fourth.transform.parent);
      Drag(back, "Crew List");
      Assert.Same(QuestScreen.instance.crewGrid.transform, back.transform.parent);
      Drag(fourth, "Landing Party List");
      Assert.Same(QuestScreen.instance.teamGrid.transform, fourth.transform.parent);
      Assert.Empty(errors);
    }
    finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }
}
