using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ShipsTests : System.IDisposable {
  // The visit saves the game: its save goes, so that the next new game may take the name again.
  public void Dispose() => Singleton<SaveManager>.instance?.DeleteSave("Star Crew");

  readonly ITestOutputHelper output;
  public ShipsTests(ITestOutputHelper output) { this.output = output; }

  [Fact]
  public void Explore() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 20" }) Program.Execute(line);
    var yard = (MarketStationTarget)MapManager.instance.galaxy.marketStations.First(m => ((MarketStationTarget)m).shipyardAvailable);
    GameManager.instance.ship.SetPosition(yard.x + 0.5f, yard.y + 0.5f);
    GameManager.instance.ship.AutoSelectMarket();
    InventoryManager.instance.GiveItem("Medical Bay Module");
    output.WriteLine("stationary " + GameManager.instance.ship.shipStationary + " market " + MapManager.instance.inspectedMarket + " range " + GalaxyMap.instance.ShipInTradeRange() + " yard " + MapManager.instance.inspectedMarket?.ShipyardAvailable());
    Program.Execute("click shipButton");
    Program.Execute("frames 300");
    output.WriteLine("level " + Application.loadedLevel + " builder " + GameManager.instance.shipBuilder + " view " + GameManager.instance.mapViewMode);
    var map = MonoSingleton<IMap>.instance as GameMap;
    output.WriteLine("crew " + LandingPartyHandler.instance.crew.Count + " " + string.Join(",", LandingPartyHandler.instance.crew.Select(c => c.currentRoom?.name)));
    output.WriteLine("map " + map + " rooms " + map?.rooms.Count + " ready " + InitGame.instance?.gameReady);
    if (map != null) foreach (var r in map.rooms) output.WriteLine(" room " + r.name + " " + r.boundaries + " " + (r as MainShipRoom)?.mainShipRoomType);
    output.WriteLine("buttons " + string.Join(",", Object.FindObjectsOfType<ShipBuilderButton>().Select(b => b.name + ":" + b.room?.name)));
    Program.Execute("click Ship Builder Button(Clone)");
    Program.Execute("frames 3");
    output.WriteLine("menu " + string.Join(",", Object.FindObjectsOfType<UILabel>().Where(l => l.transform.parent?.name == "Menu Item(Clone)").Select(l => l.text)));
    Program.Execute("click Menu Item(Clone)");
    Program.Execute("frames 30");
    output.WriteLine("types " + string.Join(",", GameManager.instance.ship.playerShip.rooms.Select(r => r.roomType)));
    Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
    Program.Execute("frames 100");
    output.WriteLine("level " + Application.loadedLevel);
    foreach (var e in errors.Distinct()) output.WriteLine("ERR " + e);
  }
}
public class ShipsExplore2 : System.IDisposable {
  readonly ITestOutputHelper output;
  public ShipsExplore2(ITestOutputHelper output) { this.output = output; }
  public void Dispose() => Singleton<SaveManager>.instance?.DeleteSave("Star Crew");
  [Fact]
  public void Cyborg() {
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 20" }) Program.Execute(line);
    var target = MapTarget.CreateRandom("Cyborg Ship", MapType.cyborgShip_0, 2, 5);
    var cm = GameManager.instance.mapPrefabs[0].GetComponent<GameMap>();
    output.WriteLine("el31 children " + cm.roomElementPrefabs[31].transform.childCount + " same " + (cm.roomElementPrefabs == MapPrefabManager.instance.roomElementPrefabs) + " " + cm.roomElementPrefabs[31].GetComponentsInChildren<SpriteRenderer>(true).Length);
    output.WriteLine("target " + target.mapType + " " + target.targetName);
    MapManager.instance.SetCurrentMap(target);
    var lpi = System.Type.GetType("LandingPartyInstantiator, Assembly-CSharp");
    lpi.GetMethod("SelectAll").Invoke(Object.FindObjectOfType(lpi), null);
    GameManager.instance.SetShipMode(GameManager.ShipMode.combat);
    GameManager.instance.LoadScene(GameManager.Scene.combatMode);
    Program.Execute("frames 300");
    var map = MonoSingleton<IMap>.instance as GameMap;
    output.WriteLine("map " + map + " rooms " + map?.rooms.Count + " ready " + InitGame.instance?.gameReady);
    if (map != null) foreach (var r in map.rooms) output.WriteLine(" room " + r.name + " " + r.boundaries + " " + r.randomEvent?.eventData?.name + " ents " + r.entities.Count + " walk " + r.IsNavGridWalkable());
    output.WriteLine("party " + string.Join(",", LandingPartyHandler.instance.party.members.Select(c => c.currentRoom?.name)) + " start " + map?.startRoom?.name);
    foreach (var e in errors.Distinct()) output.WriteLine("ERR " + e);
  }
}
