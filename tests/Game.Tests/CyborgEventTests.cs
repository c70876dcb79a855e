using System.Linq;
using UnityEngine;
using Xunit;

public class CyborgEventTests : System.IDisposable {
  // The landing saves the game: its save goes, so that the next new game may take the name again.
  public void Dispose() => Singleton<SaveManager>.instance?.DeleteSave("Star Crew");

  // An encounter on the way (the distress handler's answer to a random encounter of the flying ship,
  // again until it is the cyborg ship), taken on with the whole crew from its window: the party lands
  // in the cyborg ship's start room, each of whose rooms holds the encounter's event; the start room's
  // cyborgs killed (the game's own damage call, for the fight), the transmutor's top is handed out to
  // the research lab.
  [Fact]
  public void ACyborgShipEncounterLandsThePartyAndItsClearedRoomHandsOutTheTransmutorsTop() {
    NetTests.FreePort();
    var errors = NewGameTests.NewGame(false, 60);
    foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2", "frames 30" })
      Program.Execute(line);
    for (int i = 0; i < 50 && GameManager.instance.shipEvent?.name != "encounter_cyborg_ship"; i++)
      DistressHandler.instance.ResolveDistress(true);
    Assert.Equal(MapType.cyborgShip_0, MapManager.instance.map.mapType);
    foreach (string line in new[] { "click teamSelectionButton", "click selectAllPartyMembersButton", "click actualStartButton", "frames 240" })
      Program.Execute(line);

    var map = Assert.IsType<CyborgShipMap>(MonoSingleton<IMap>.instance);
    var party = LandingPartyHandler.instance.party.members;
    Assert.Equal(2, party.Count);
    Assert.All(party, c => Assert.Same(map.startRoom, c.currentRoom));
    Assert.All(map.rooms, r => Assert.Equal("cyborg_ship_transmutor_top", r.randomEvent.eventData.name));
    var cyborgs = map.startRoom.randomEvent.entities.Cast<GameEntity>().ToList();
    Assert.Equal(2, cyborgs.Count);
    foreach (var cyborg in cyborgs)
      cyborg.OnDamage(party[0], null, 1e6f, DamageType.physical);
    Program.Execute("frames 60");
    Assert.True(map.startRoom.randomEvent.completed);
    var found = InventoryManager.instance.researchLabContainers.SelectMany(c => c.GetAllItems());
    Assert.Equal("Quantum Dissonance Transmutor Top", Assert.Single(found).baseName);
    Assert.Empty(errors);
  }
}
