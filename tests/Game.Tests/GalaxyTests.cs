using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GalaxyTests {
  // A new game's meta game, its three start questions answered; returns the errors logged. Each
  // new game has a galaxy of its own, with the ship in the middle of the map's view.
  static List<string> MetaGame() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2" })
      Program.Execute(line);
    return errors;
  }

  // The pointer over a tile or a target of the galaxy map, where the UI camera shows it.
  static void Point(Vector3 world) {
    Vector3 screen = GalaxyMap.instance.uiCamera.WorldToScreenPoint(world);
    Program.Execute($"point {screen.x} {screen.y}");
  }

  internal static void Point(Vector2 tile) => Point(GalaxyMap.instance.GridToWorldCoords(tile));

  // The first free tile at the given numbers of steps from the ship (a ring of tiles for each) to
  // which the pointer shows a path no longer than the way along the rows and columns: a free tile
  // may be walled in, or reached only the long way round, where an encounter may stop the ship.
  // None where planets wall the start in: the test's new game is dealt again, as a player would.
  static Vector2? FreeTile(params int[] rings) {
    Vector2 ship = GalaxyMap.instance.GetShipGridPosition();
    var steps = from n in rings from x in Enumerable.Range(-n, 2 * n + 1) from y in Enumerable.Range(-n, 2 * n + 1)
      where Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) == n select new Vector2(x, y);
    return steps.Where(s => {
      if (!GalaxyMap.instance.PointWalkable(ship + s)) return false;
      Point(ship + s);
      float cost = GalaxyMap.instance.GetFuelNeededForHoverPath();
      return cost > 0 && cost <= GameManager.instance.ship.fuelConsumptionFactor * (Mathf.Abs(s.x) + Mathf.Abs(s.y)) + 0.01f;
    }).Select(s => (Vector2?)(s + ship)).FirstOrDefault();
  }

  static string Panel() => GameObject.Find("GalaxyMapTargetInfo").transform.Find("Text").GetComponent<UILabel>().text;

  // The pointer over the wormhole beside the ship shows its panel and a click picks it; a planet's
  // panel tells its biome and a click picks it; a market station's panel (seen through the fog with
  // the radar) tells its level, but a click leaves it to the ship's arrival.
  [Fact]
  public void APointedTargetShowsItsPanelAndAClickPicksIt() {
    var errors = MetaGame();
    var map = GalaxyMap.instance;
    foreach (string line in new[] { "point Wormhole(Clone)", "key Mouse0" })
      Program.Execute(line);
    Assert.Contains("Wormhole Status: [dd0000]Unstable", Panel());
    Assert.Same(map.wormholeTarget, map.inspected);

    GalaxyMapItemController Nearest(List<GalaxyMapItemController> items) => items.Where(i => i.gameObject.activeInHierarchy)
      .OrderBy(i => Vector3.Distance(i.transform.position, GameManager.instance.ship.shipGOInstance.transform.position)).First();
    var planet = Nearest(map.planetObjects);
    Point(planet.transform.position);
    Program.Execute("key Mouse0");
    Assert.StartsWith("[00d6ff]" + planet.target.targetName + "\n[dddddd]Biome Type: ", Panel());
    Assert.Same(planet.target, map.inspected);
    Assert.Same(planet.target, MapManager.instance.inspected);

    // The radar shows the market stations through the fog.
    TechTree.local.spacTimFollowRadar.SetAchieved(true);
    var market = Nearest(map.marketStationObjects);
    Point(market.transform.position);
    Program.Execute("key Mouse0");
    Assert.Contains("Market Station Level: ", Panel());
    Assert.Same(planet.target, map.inspected);
    Assert.Empty(errors);
  }

  // A drag on the map (pressed, the pointer moved, let go) moves it with the pointer: the planet
  // nearest the ship out of the first view comes into it, where the pointer finds it. Started on the
  // planet in view nearest that one, the drag picks nothing (the pick, which MapManager keeps from
  // an earlier game in the process, stays as it was).
  [Fact]
  public void ADragOnTheMapBringsAPlanetOutOfViewUnderThePointer() {
    var errors = MetaGame();
    var map = GalaxyMap.instance;
    Vector3 ship = GameManager.instance.ship.shipGOInstance.transform.position, centre = map.uiCamera.WorldToScreenPoint(ship);
    var planet = map.planetObjects.Where(p => !p.gameObject.activeSelf).OrderBy(p => Vector3.Distance(p.transform.position, ship)).First();
    var near = map.planetObjects.Where(p => p.gameObject.activeSelf).OrderBy(p => Vector3.Distance(p.transform.position, planet.transform.position)).First();
    Vector3 start = map.uiCamera.WorldToScreenPoint(planet.transform.position), from = map.uiCamera.WorldToScreenPoint(near.transform.position);
    var picked = MapManager.instance.inspected;
    foreach (string line in new[] { $"point {from.x} {from.y}", "press Mouse0", $"point {from.x + centre.x - start.x} {from.y + centre.y - start.y}", "release Mouse0" })
      Program.Execute(line);
    Assert.True(planet.gameObject.activeSelf);
    Assert.Same(picked, MapManager.instance.inspected);
    Point(planet.transform.position);
    Assert.Same(planet.gameObject, UICamera.hoveredObject);
    Assert.Empty(errors);
  }

  // A double click on a free tile in reach flies the ship there along the seeker's path, burning the
  // path's fuel; low on fuel (the game warns), the way back is out of reach: its tile shows the
  // no-fuel mark and a double click leaves the ship where it is.
  [Fact]
  public void ADoubleClickFliesTheShipToATileInReachAndNotToOneOutOfReach() {
    var errors = MetaGame();
    Vector2? free;
    while ((free = FreeTile(2)) == null) errors = MetaGame();
    var map = GalaxyMap.instance;
    var ship = GameManager.instance.ship;
    Vector2 start = map.GetShipGridPosition(), tile = free.Value;
    Point(tile);
    Assert.True(map.tileHoverSpriteGO.activeInHierarchy);
    float cost = map.GetFuelNeededForHoverPath();
    foreach (string line in new[] { "doubleclick", "frames 30" })
      Program.Execute(line);
    Assert.False(ship.shipStationary);
    for (int i = 0; i < 50 && !ship.shipStationary; i++)
      Program.Execute("frames 30");
    Assert.Equal(tile, map.GetShipGridPosition());
    Assert.Equal(30 - cost, ship.fuel, 2);

    ship.SetFuel(1);
    Assert.Equal("LOW RESOURCES", CautionBox.instance.titleLabel.text);
    Program.Execute("click OK");
    Point(start);
    Assert.True(map.tileHoverSpriteNoFuelGO.activeInHierarchy);
    foreach (string line in new[] { "doubleclick", "frames 120" })
      Program.Execute(line);
    Assert.Equal(tile, map.GetShipGridPosition());
    Assert.Equal(1, ship.fuel);
    Assert.Empty(errors);
  }

  // Space on the way stops the ship at the next tile of its path, short of the one clicked.
  [Fact]
  public void SpaceStopsTheFlyingShipAtTheNextTile() {
    var errors = MetaGame();
    Vector2? free;
    while ((free = FreeTile(3)) == null) errors = MetaGame();
    var map = GalaxyMap.instance;
    var ship = GameManager.instance.ship;
    Vector2 start = map.GetShipGridPosition(), tile = free.Value;
    Point(tile);
    float cost = map.GetFuelNeededForHoverPath();
    foreach (string line in new[] { "doubleclick", "frames 20", "key Space", "frames 240" })
      Program.Execute(line);
    Assert.True(ship.shipStationary);
    Assert.Equal(1, Vector2.Distance(start, map.GetShipGridPosition()), 0);
    Assert.True(ship.fuel > 30 - cost);
    Assert.Empty(errors);
  }

  // Once its technology is researched, the fuel converter's matter button makes the ship pay its
  // flights in matter (6.2 for each unit of fuel); a second click switches it off.
  [Fact]
  public void TheFuelConvertersMatterButtonPaysFlightsInMatter() {
    var errors = MetaGame();
    Vector2? free;
    while ((free = FreeTile(1, 2)) == null) errors = MetaGame();
    var map = GalaxyMap.instance;
    var ship = GameManager.instance.ship;
    TechTree.local.highEneMolRe.SetAchieved(true);
    Program.Execute("click matterConversionButton");
    Assert.True(FuelConverter.instance.matterConversionEnabled);
    Vector2 tile = free.Value;
    Point(tile);
    float cost = map.GetFuelNeededForHoverPath();
    foreach (string line in new[] { "doubleclick", "frames 200" })
      Program.Execute(line);
    Assert.Equal(tile, map.GetShipGridPosition());
    Assert.Equal(30, ship.fuel);
    Assert.Equal(50 - cost * FuelConverter.MatterToFuelRatio, ship.matter, 2);
    Program.Execute("click matterConversionButton");
    Assert.False(FuelConverter.instance.matterConversionEnabled);
    Assert.Empty(errors);
  }
}
