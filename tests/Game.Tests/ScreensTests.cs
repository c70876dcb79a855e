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
  internal static int Nth<T>(string name, Func<T, bool> match) where T : Component =>
    1 + UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToList().FindIndex(t => t.GetComponent<T>() != null && match(t.GetComponent<T>()));

  // The main screen's fuel readout shows the ship's fuel, and again after some is spent.
  [Fact]
  public void TheMainScreenShowsTheShipsFuel() {
    var errors = MetaGame();
    Assert.Equal("30.0", MainScreenHandler.instance.fuelLabel.text);
    GameManager.instance.ship.RemoveFuel(2.55f);
    Assert.Equal("27.4", MainScreenHandler.instance.fuelLabel.text);
    Assert.Empty(errors);
  }

  // The crew tab shows the crew screen with the first crew member; a click picks the second; the
  // pointer resting on a helmet of the inventory shows its popup, and T puts the helmet on; the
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
    foreach (string line in new[] { "point Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == helmet), "frames 70" })
      Program.Execute(line);
    Assert.True(CrewScreen.instance.IsItemPopupVisible);
    Assert.Same(helmet, CrewScreen.instance.itemInfoWindow1.item);
    Program.Execute("key T");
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
    // The rename box gone, the keys reach the crew screen again: W favourites the hovered item.
    var weapon = UnityEngine.Object.FindObjectsOfType<UIInventoryItem>().Select(i => i.item).First(i => i.type == InventoryItem.Type.weapon && !i.unidentified && !i.favourite);
    foreach (string line in new[] { "point Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == weapon), "key W" })
      Program.Execute(line);
    Assert.True(weapon.favourite);
    Assert.Empty(errors);
  }

  // On the crew screen, what the first crew member wears dragged by the pointer from its slot onto
  // an empty inventory slot comes off into that slot; an alt-click on a stack opens the split
  // window, whose slider, stepped down to the middle, splits the stack in two halves.
  [Fact]
  public void TheCrewScreenTakesGearOffByDragAndSplitsAStack() {
    var errors = MetaGame();
    Program.Execute("click crewScreenButton");
    var panel = UICharacterInfoPanel.instance;
    var worn = new[] { panel.toolSurface, panel.helmetSurface, panel.armourSurface }.First(s => s.hasItem);
    var gear = worn.item.item;
    var grid = CrewScreen.instance.inventoryGrid;
    var empty = grid.GetSlot(grid.Container.GetFirstEmptySlotIndex());
    foreach (string line in new[] { "point " + worn.name, "press Mouse0", "point Slot(Clone)#" + Nth<UIInventoryGridSlot>("Slot(Clone)", s => s == empty), "release Mouse0" })
      Program.Execute(line);
    Assert.False(gear.IsEquipped());
    Assert.False(worn.hasItem);
    Assert.Same(gear, empty.itemButton.item);
    Assert.Same(gear, grid.Container[empty.inventoryItemContainerSlot]);

    var stack = UnityEngine.Object.FindObjectsOfType<UIInventoryItem>().Select(i => i.item).First(i => i.stackable && i.stack == 4);
    foreach (string line in new[] { "press LeftAlt", "point Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == stack), "key Mouse0", "release LeftAlt",
        "click Slider", "key LeftArrow", "key LeftArrow", "key LeftArrow", "key LeftArrow", "click UI Root/Crew Screen/Stack Split Window/OK" })
      Program.Execute(line);
    Assert.Equal(new[] { 2, 2 }, InventoryManager.instance.GetItemsByName(stack.name).Select(i => (int)i.stack));
    Assert.Empty(errors);
  }

  // On the crew screen the second member's card, dragged by the pointer and let go above the middle
  // of the first one's, moves them to the top of the crew's order and of the grid; the save made on
  // the way to the main menu keeps the order.
  [Fact]
  public void ACrewCardDraggedAboveAnotherMovesItsMemberUpTheCrewsOrder() {
    var errors = MetaGame();
    var (first, second) = (CrewManager.instance.crew[0], CrewManager.instance.crew[1]);
    foreach (string line in new[] { "click crewScreenButton", "point Crew Member(Clone)#" + Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == first) })
      Program.Execute(line);
    var above = Input.mousePosition + new Vector3(0, 20);
    foreach (string line in new[] { "point Crew Member(Clone)#" + Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == second), "press Mouse0", $"point {above.x} {above.y}", "release Mouse0" })
      Program.Execute(line);
    Assert.Equal(new[] { second, first }, CrewManager.instance.crew);
    Assert.Same(second, CrewScreen.instance.crewGrid.GetChildList()[0].GetComponent<UICharacterGridListItem>().crewMember);
    try {
      MenuTests.LoadAgain();
      Assert.Equal(new[] { second.name, first.name }, CrewManager.instance.crew.ConvertAll(c => c.name));
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
  }

  // In the cloning lab a crew member picked and cloned takes the matter that the lab asks, and
  // after the cloning time a copy of them joins the crew. Codex points beyond what the member's
  // five primary stats can lose (and no free points) bring the clone's five stats down to 1, and
  // the click returns (within a minute).
  [Fact]
  public void TheCloningLabClonesACrewMemberForItsMatter() {
    var errors = MetaGame();
    var member = CrewManager.instance.crew[0];
    member.stats.SetTPFromCodexes(250);
    Program.Execute("click cloningLabButton");
    Program.Execute("click Crew Member(Clone)#" + Nth<UICharacterGridListItem>("Crew Member(Clone)", c => c.crewMember == member));
    float matter = GameManager.instance.ship.matter, cost = CloningLabManager.instance.GetCloneMatterCost(member);
    Assert.Equal(cost.ToString("N1") + " KG", CloningLabScreen.instance.cloneCostValue.text);
    Assert.True(System.Threading.Tasks.Task.Run(() => Program.Execute("click cloneButton")).Wait(TimeSpan.FromMinutes(1)));
    Program.Execute("frames 300");
    Assert.Equal(matter - cost, GameManager.instance.ship.matter);
    Assert.Equal(3, CrewManager.instance.crew.Count);
    Assert.Equal(1, CrewManager.instance.crew[2].cloneGeneration);
    Assert.Equal(member.baseName, CrewManager.instance.crew[2].baseName);
    var stats = CrewManager.instance.crew[2].stats;
    Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, new[] { stats.strength, stats.agility, stats.speed, stats.intelligence, stats.stamina });
    Assert.Empty(errors);
  }

  // The ship flown, as the galaxy map sends it, to the nearest free tile beside a market station
  // (one with a shipyard if asked) that the seeker finds a path to (planets may wall a free tile
  // in), where it stops and inspects the market; if it is not already beside one.
  static MarketStationTarget FlyToAMarket(bool shipyard = false) {
    var market = MapManager.instance.inspectedMarket;
    if (market != null && (!shipyard || market.ShipyardAvailable()))
      return market;
    var map = GalaxyMap.instance;
    var ship = GameManager.instance.ship;
    Vector2 from = map.GetShipGridPosition();
    Pathfinding.Path path = null;
    foreach (Vector2 to in MapManager.instance.galaxy.marketStations.Cast<MarketStationTarget>().Where(m => !shipyard || m.ShipyardAvailable())
      .SelectMany(m => new[] { new Vector2(m.x + 1, m.y), new Vector2(m.x - 1, m.y), new Vector2(m.x, m.y + 1), new Vector2(m.x, m.y - 1) })
      .Where(map.PointWalkable).OrderBy(t => (t - from).sqrMagnitude)) {
      map.pathSeeker.StartPath(map.GridToPathCoords(from), map.GridToPathCoords(to), p => path = p);
      EngineHost.RunFrames(2);
      if (!path.error) break;
    }
    ship.SetPath(path);
    Time.timeScale = 10;
    for (int i = 0; i < 3000 && !ship.shipStationary; i++)
      EngineHost.RunFrame();
    Time.timeScale = 1;
    return MapManager.instance.inspectedMarket;
  }

  // At a market the market tab opens its screen: a row the credits don't cover is refused; on the
  // sell tab a row of the inventory sells for half its price; back on the buy tab two rows picked
  // and bought go to the inventory for their price.
  [Fact]
  public void TheMarketScreenSellsAndBuysItems() {
    var errors = MetaGame();
    Assert.NotNull(FlyToAMarket());
    Program.Execute("click marketButton");
    Assert.Same(MarketScreen.instance, MetaGameHandler.instance.visibleScreen);
    var ship = GameManager.instance.ship;
    int credits = ship.credits;
    var dear = UnityEngine.Object.FindObjectsOfType<UIMarketItem>().First(r => r.price > credits).item;
    Buy(dear);
    Assert.Equal(credits, ship.credits);

    Program.Execute("click sellTab");
    var sold = UnityEngine.Object.FindObjectsOfType<UIMarketItem>().OrderBy(r => r.price).Last().item;
    Program.Execute("click Sell Item(Clone)#" + Nth<UIMarketItem>("Sell Item(Clone)", r => r.item == sold));
    Program.Execute("click sellButton");
    Assert.Equal(credits + (int)(0.5f * sold.ActualPrice()), ship.credits);

    credits = ship.credits;
    Program.Execute("click buyTab");
    var cheap = UnityEngine.Object.FindObjectsOfType<UIMarketItem>().OrderBy(r => r.price).Take(2).ToList();
    int price = cheap.Sum(r => r.price);
    foreach (var item in cheap.Select(r => r.item).ToList())
      Buy(item);
    Assert.Equal(credits - price, ship.credits);
    var inventory = InventoryManager.instance.GetAllItems(ItemQuality.ultimate, false);
    Assert.All(cheap, r => Assert.Contains(r.item, inventory));
    Assert.DoesNotContain(dear, inventory);
    Assert.DoesNotContain(sold, inventory);
    Program.Execute("frames 120");
    Assert.Equal("$" + ship.credits.ToString("N0"), MainScreenHandler.instance.creditsLabel.text);
    Assert.Empty(errors);
  }

  static void Buy(InventoryItem item) {
    Program.Execute("click Market Item(Clone)#" + Nth<UIMarketItem>("Market Item(Clone)", r => r.item == item));
    Program.Execute("click buyButton");
  }

  // A pistol found unidentified waits in the research storage, beside an alien sample whose
  // research starts by itself and earns the points that identifying the pistol spends. A click
  // starts the pistol's research, which runs to its end: the pistol is identified and goes to the
  // ship's storage.
  [Fact]
  public void ItemResearchIdentifiesAnItemToItsEnd() {
    var errors = MetaGame();
    var inventory = InventoryManager.instance;
    var pistol = inventory.CreateRandomFromModel("Impact Pistol", 1);
    var sample = inventory.CreateRandomFromModel("Alien Tissue Sample", 1);
    foreach (var found in new[] { pistol, sample }) {
      found.unidentified = true;
      inventory.AddToUnidentifiedItems(found);
    }
    Program.Execute("click itemResearchButton");
    Program.Execute("click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == pistol));
    Assert.NotNull(pistol.research);
    Assert.Single(UnityEngine.Object.FindObjectsOfType<UIResearchItem>());
    for (int i = 0; i < 3000 && pistol.unidentified; i++)
      EngineHost.RunFrame();
    Assert.False(pistol.unidentified);
    Assert.Contains(pistol, inventory.GetAllItems(ItemQuality.ultimate, false));
    Assert.DoesNotContain(pistol, inventory.GetAllItems(ItemQuality.ultimate, true));
    Assert.Empty(errors);
  }

  // In the replicator an item picked from the inventory is replicated for the matter it costs: a
  // copy of it joins the inventory. The copy of an item below epic quality may fail by a roll:
  // the next random numbers here (from seed 64509) are all above 0.92, so it succeeds. From seed
  // 1216 the next is below 0.001: the run fails and its error label says so. With the tech for
  // copies, a click on the copies + button during a run leaves it making and charging one copy.
  [Fact]
  public void TheReplicatorReplicatesAnItemForItsMatter() {
    var errors = MetaGame();
    Program.Execute("click replicatorButton");
    var original = UnityEngine.Object.FindObjectsOfType<UIInventoryItem>().Select(i => i.item)
      .First(i => i.IsReplicable && i.type == InventoryItem.Type.tool && ReplicatorManager.instance.GetReplicaFailureRate(i) < 0.9f);
    Program.Execute("click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == original));
    float matter = GameManager.instance.ship.matter, cost = ReplicatorManager.instance.GetReplicaMatterCost(original);
    Assert.Equal(cost.ToString("N1") + " KG", ReplicatorScreen.instance.costLabel.text);
    int copies = InventoryManager.instance.GetItemsByName(original.name).Count;
    UnityEngine.Random.seed = 64509;
    foreach (string line in new[] { "click replicateButton", "frames 300" })
      Program.Execute(line);
    Assert.Equal(copies + 1, InventoryManager.instance.GetItemsByName(original.name).Count);
    Assert.Equal(matter - cost, GameManager.instance.ship.matter, 3);
    UnityEngine.Random.seed = 1216;
    foreach (string line in new[] { "click replicateButton", "frames 300" })
      Program.Execute(line);
    Assert.True(ReplicatorScreen.instance.errorLabel.enabled && ReplicatorScreen.instance.errorLabel.text == "Replication failed!");
    TechTree.local.multCrysGrowCham.SetAchieved(true);
    (matter, copies) = (GameManager.instance.ship.matter, InventoryManager.instance.GetItemsByName(original.name).Count);
    UnityEngine.Random.seed = 64509;
    foreach (string line in new[] { "click replicateButton", "click incCopiesButton", "frames 300" })
      Program.Execute(line);
    Assert.Equal(copies + 1, InventoryManager.instance.GetItemsByName(original.name).Count);
    Assert.Equal(matter - cost, GameManager.instance.ship.matter, 3);
    Assert.Empty(errors);
  }

  // In the science lab the tier one major tech is open: picked, it costs the first level's points
  // (reset gives them back); picked again and confirmed, it is researched for them.
  [Fact]
  public void TheScienceLabResearchesATechForItsPoints() {
    var errors = MetaGame();
    ResearchManager.instance.AddResearchPoints(500);
    var tech = TechTree.local.sciTechSoc;
    int cost = TechTree.local.GetTechCost(1);
    foreach (string line in new[] { "click scienceLabButton", "click Science, Technology and Society", "click resetButton", "click Science, Technology and Society" })
      Program.Execute(line);
    Assert.False(tech.achieved);
    Assert.Contains("RP LEFT: [[000000]" + (500 - cost) + "[", ScienceLabScreen.instance.researchPoints.text);
    foreach (string line in new[] { "click confirmButton", "click galaxyMapTab" })
      Program.Execute(line);
    Assert.True(tech.achieved);
    Assert.Equal(500 - cost, ResearchManager.instance.researchPoints);
    Assert.Empty(errors);
  }

  // The fuel converter's cluster in the science lab, researched by clicks with the research points of
  // the first start question's bonus: its major tech, then (as they open) its two minor ones,
  // confirmed. The galaxy map shows the matter and research point conversion buttons (the matter one
  // switches its conversion on), and the crew screen its fuel conversion button.
  [Fact]
  public void TheScienceLabsConverterTechsShowTheFuelConversionButtons() {
    NetTests.FreePort();
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#5", "click Button#2", "click Button#2", "frames 30", "click scienceLabButton",
        "click High-energy Molecule Rearrangement", "frames 30", "click Matter Conversion Injectors", "frames 30", "click Fuel Consumption Optimization", "frames 30",
        "click confirmButton", "click galaxyMapTab" })
      Program.Execute(line);
    Assert.Equal(1500 - Enumerable.Range(1, 3).Sum(TechTree.local.GetTechCost), ResearchManager.instance.researchPoints);
    var converter = FuelConverter.instance;
    Assert.True(converter.matterConversionButton.gameObject.activeInHierarchy);
    Assert.True(converter.rpConversionButton.gameObject.activeInHierarchy);
    Program.Execute("click matterConversionButton");
    Assert.True(converter.matterConversionEnabled);
    Program.Execute("click crewScreenButton");
    Assert.True(CrewScreen.instance.fuelConversionButton.gameObject.activeInHierarchy);
    Assert.Empty(errors);
  }

  // The transmutor's two halves in the ship's storage: the equip key on the crew screen, pointed at
  // the top, joins them into the transmutor, whose equip key opens the crafting cube.
  [Fact]
  public void TheTransmutorsTwoHalvesJoinedByTheEquipKeyOpenTheCraftingCube() {
    var errors = MetaGame();
    var inventory = InventoryManager.instance;
    foreach (string half in new[] { "Top", "Base" })
      inventory.AddToInventory(inventory.CreateRandomFromModel("Quantum Dissonance Transmutor " + half, 1));
    Program.Execute("click crewScreenButton");
    Program.Execute("click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item.baseName == "Quantum Dissonance Transmutor Top"));
    Program.Execute("key T");
    var transmutor = Assert.Single(inventory.GetItemsByName("Quantum Dissonance Transmutor"));
    Assert.Empty(inventory.GetItemsByName("Quantum Dissonance Transmutor Top"));
    Assert.Empty(inventory.GetItemsByName("Quantum Dissonance Transmutor Base"));
    foreach (string line in new[] { "click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == transmutor), "key T" })
      Program.Execute(line);
    Assert.True(CraftingCube.instance.isVisible);
    Assert.Empty(errors);
  }

  // The transmutor, pointed at with the equip key on the crew screen, opens the crafting cube with
  // the new game's four research reports in it; activated, the cube turns them into a research
  // paper, which the equip key takes out to the ship's storage.
  [Fact]
  public void TheCraftingCubeTurnsTheFourReportsIntoAPaper() {
    var errors = MetaGame();
    var inventory = InventoryManager.instance;
    var transmutor = inventory.CreateRandomFromModel("Quantum Dissonance Transmutor", 1);
    inventory.AddToInventory(transmutor);
    Program.Execute("click crewScreenButton");
    foreach (string line in new[] { "click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == transmutor), "key T", "click Activate", "frames 90" })
      Program.Execute(line);
    Assert.True(CraftingCube.instance.isVisible);
    var paper = inventory.CraftingCube.GetAllItems().Single();
    Assert.Equal("Ultra-fine quality research paper", paper.baseName);
    foreach (string line in new[] { "click Item(Clone)#" + Nth<UIInventoryItem>("Item(Clone)", i => i.item == paper), "key T" })
      Program.Execute(line);
    Assert.Empty(inventory.CraftingCube.GetAllItems());
    Assert.Contains(paper, inventory.GetItemsByName(paper.name));
    Assert.Empty(errors);
  }
}
