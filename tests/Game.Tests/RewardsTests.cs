using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RewardsTests {
  // A new game's crew on a forest planet's mission, requested and launched from the quest screen by
  // clicks, as QuestTests does; returns the errors logged.
  internal static List<string> ForestMission() {
    var errors = QuestTests.MetaGame();
    MapTarget forest;
    // A galaxy with no forest in reach that gets a mission is dealt again.
    while ((forest = ForestWithMissions()) == null) errors = QuestTests.MetaGame();
    // Its map is the same each run (the galaxy comes from the clock); the quest is dealt again for
    // that map, as its enemy group follows the map's bunker (one of another bunker has no carriers).
    forest.SetValues(forest.targetName, 1, forest.population, 1, false, MapTargetType.planet, (byte)MapType.forestZone, 0);
    forest.SetQuest(forest.quest.data, forest.quest.questGiver);
    foreach (string line in new[] { "click selectLocButton", "click selectAllPartyMembersButton", "click actualStartButton", "frames 300" })
      Program.Execute(line);
    return errors;
  }

  // The nearest forest planet in view that the ship reaches (one in the fog is not flown to), where
  // missions are requested; they go to the three planets nearest the ship, which need not hold the
  // one beside it: a forest among them is flown to then.
  internal static MapTarget ForestWithMissions() {
    var galaxy = GalaxyMap.instance;
    var forest = galaxy.planetObjects.Select(p => p.target).Where(p => p.mapType == MapType.forestZone && !p.HasPotentialBoss() && galaxy.targets[p].gameObject.activeInHierarchy)
      .OrderBy(p => Vector2.Distance(new Vector2(p.x, p.y), galaxy.GetShipGridPosition())).ToList().FirstOrDefault(FlyTo);
    Program.Execute("click rqstMssnBttn");
    if (forest?.quest == null)
      forest = galaxy.GetQuestMapTargets(QuestGiverType.theCompany).Where(p => p.mapType == MapType.forestZone).ToList().FirstOrDefault(FlyTo);
    return forest;
  }

  // The planet flown to by the pointer and a double click, the flight waited for however far; true
  // when the ship stops with the planet in reach as the quest screen judges it.
  internal static bool FlyTo(MapTarget planet) {
    var galaxy = GalaxyMap.instance;
    Vector3 screen = galaxy.uiCamera.WorldToScreenPoint(galaxy.targets[planet].transform.position);
    foreach (string line in new[] { $"point {screen.x} {screen.y}", "key Mouse0", "doubleclick", "frames 300" })
      Program.Execute(line);
    for (int i = 0; i < 20 && !GameManager.instance.ship.shipStationary; i++) Program.Execute("frames 60");
    return galaxy.inspected == planet && galaxy.ValidateTransportLocation();
  }

  // The quest's objective done where it lies (a galaxy, its quest and map are new each game): the
  // enemies of its group (the targets to kill, or those that carry the items to collect) die by the
  // game's damage call, as EndTests kills the final boss, and the items they drop in their rooms
  // count as collected by the call that their tags make.
  static void CompleteObjective(GameMap map) {
    Character leader = LandingPartyHandler.instance.leader;
    foreach (var enemy in map.rooms.SelectMany(r => r.entities).OfType<Enemy>().Where(e => !e.dead && e.model?.modelGroups != null && e.model.modelGroups.Contains(map.mapTarget.quest.enemyGroup)).ToList())
      enemy.OnDamage(leader, null, 1e6f, DamageType.physical);
    Program.Execute("frames 120");
    foreach (var item in Object.FindObjectsOfType<LootItem>().Select(l => l.item).OfType<InventoryQuestMiscItem>().Where(i => i.IsQuestCollectible()))
      item.itemHandler.OnItemCollected(item, true);
    Program.Execute("frames 60");
  }

  // The pointer over a thing on the mission's floor, in view: at its foot, where a standing prop's sprite stands.
  static void PointAt(Component thing) {
    Vector3 at = thing.transform.position;
    MissionTests.ScrollTo(at);
    MissionTests.PointAt(at);
  }

  // A forest quest's mission played to its end: its objective done, the company's bot beams in
  // with the reward chest; the return to the ship is refused until the reward is collected. A right
  // click on the bot walks the crew to it and opens the quest window (the quest's message, credits
  // and XP); its matter button pays the credits and beams in the matter crate, which a right click
  // opens: its matter crates drop (loot on the floor, picked up as MissionTests does). The chest
  // opened, the return button beams the party back to the meta game with the credits paid, with no
  // error logged.
  [Fact]
  public void AForestQuestsRewardIsChosenAtTheCompanyBotCollectedAndBroughtBackToTheShip() {
    var errors = ForestMission();
    try {
      var map = (GameMap)MonoSingleton<IMap>.instance;
      var quest = map.mapTarget.quest;
      CompleteObjective(map);
      Assert.True(map.questEvent.completed);
      Program.Execute("frames 180");
      var bot = Object.FindObjectOfType<CompanyBot>();
      var rewards = QuestRewardHandler.instance;
      Assert.True(rewards.rewardAvailable);
      Assert.Same(LandingPartyHandler.instance.leader.currentRoom, bot.roomControl.room);

      Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
      Assert.Equal("Mission rewards have not been collected!", CombatPopupWindow.instance.messageLabel.text);
      Assert.False(LandingPartyHandler.instance.isTeleporting);

      PointAt(bot);
      Program.Execute("key Mouse1");
      Program.Execute("frames 200");
      var window = QuestWindow.instance;
      Assert.True(window.WindowObject.activeInHierarchy);
      Assert.Equal(quest.questCompletionMessage, window.messageLabel.text);
      Assert.Contains(quest.questCompletionCredits.ToString("N0"), window.creditsLabel.text);
      var ship = GameManager.instance.ship;
      int credits = ship.credits;
      var crate = rewards.RewardChest.matterContainer;
      Assert.False(crate.gameObject.activeInHierarchy);
      Program.Execute("click matterButton");
      Assert.False(window.WindowObject.activeInHierarchy);
      Assert.Equal(credits + quest.questCompletionCredits, ship.credits);
      Assert.True(crate.gameObject.activeInHierarchy);
      Assert.False(rewards.RewardChest.fuelContainer.gameObject.activeInHierarchy);

      PointAt(crate);
      Program.Execute("key Mouse1");
      Program.Execute("frames 300");
      Assert.True(crate.opened);
      Assert.Equal(crate.lootCount, Object.FindObjectsOfType<LootItem>().Count(l => l.item.baseName == "Matter Crate"));

      Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
      Program.Execute("frames 400");
      Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
      Assert.Equal(credits + quest.questCompletionCredits, GameManager.instance.ship.credits);
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // The loot reward: the bot's lootButton beams in the company crate, which a right click opens
  // (the hidden matter crate standing in its place is not hovered); the return then beams the
  // party back to the meta game, with no error logged.
  [Fact]
  public void TheCompanyCrateOfTheBotsLootButtonOpensByARightClick() {
    var errors = ForestMission();
    try {
      CompleteObjective((GameMap)MonoSingleton<IMap>.instance);
      Program.Execute("frames 180");
      PointAt(Object.FindObjectOfType<CompanyBot>());
      foreach (string line in new[] { "key Mouse1", "frames 200", "click lootButton" }) Program.Execute(line);
      var crate = QuestRewardHandler.instance.RewardChest.companyContainer;
      Assert.True(crate.gameObject.activeInHierarchy);
      PointAt(crate);
      Program.Execute("key Mouse1");
      Program.Execute("frames 300");
      Assert.True(crate.opened);
      Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
      Program.Execute("frames 400");
      Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }
}
