/*
 * Singleton that holds the galaxy map data and the map selections. On clients, the galaxy property
 * returns an override galaxy taken from NetState when the manager is built; otherwise it returns
 * the original. The manager also tracks the current, virtual and inspected maps and the inspected
 * market. SetInspectedMarket notifies listeners, has the host broadcast the selection, and updates
 * the market highlight icons on the galaxy map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapManager : Singleton<MapManager>
{
	private GalaxyMapData galaxyMap;
	/// <summary>
	/// Galaxy received on clients. While it is set, galaxy returns it instead of galaxyMap.
	/// </summary>
	private GalaxyMapData overrideGalaxyMap;
	private MapTarget currentMap;
	private MapTarget inspectedMap;//show the map item being examined from the captains panel or wallet
	private MarketStationTarget inspectedMarketStation;//show market station info from the market item panel
	private MapTarget currentVirtualMap;
    public Action<MarketStationTarget> OnMarketChange;

    /// <summary>
    /// A client takes the galaxy held in NetState and then clears that slot, so a later instance
    /// does not reuse it.
    /// </summary>
    public MapManager()
    {
        if (!isInstance)
        {
            return;
        }
		galaxyMap = new GalaxyMapData ();
		overrideGalaxyMap = null;
		if (NetworkManager.instance.isClient) {
			overrideGalaxyMap = NetState.overrideGalaxy;
			NetState.overrideGalaxy = null;
		}
	}

	public GalaxyMapData galaxy {
		get {
			return overrideGalaxyMap != null ? overrideGalaxyMap : galaxyMap;
		}
	}

	public GalaxyMapData originalGalaxy {
		get {
			return galaxyMap;
		}
	}

	public MapTarget map {
		get {
			return currentMap;
		}
	}

	public MapTarget inspected {
		get {
			return inspectedMap;
		}
	}

	public MarketStationTarget inspectedMarket {
		get {
			return inspectedMarketStation;
		}
	}

	public MapTarget virtualMap {
		get {
			return currentVirtualMap;
		}
	}

	/// <summary>
	/// virtualMap follows the current map only in multiplayer; otherwise it keeps its old value.
	/// </summary>
	public void SetCurrentMap (MapTarget target)
	{
		currentMap = target; 
		if (NetworkManager.instance.isInMultiplayer) {
			currentVirtualMap = target;
		}
	}

	public void SetInspectedMap (MapTarget target)
	{
		inspectedMap = target;
	}

	/// <summary>
	/// When not a client and the ship has access, a null market falls back to the ship market.
	/// Listeners get the resulting market even when it is null, but the host broadcasts only a
	/// non-null one. The new market's icon is shown by a coroutine run on NetworkManager, and the
	/// previous market's icon is hidden.
	/// </summary>
	public void SetInspectedMarket (MarketStationTarget market)
	{
		var prevMarket = inspectedMarketStation;
		if (market == null && !NetworkManager.instance.isClient) {
			if (GameManager.instance.ship.HasAccessToShipMarket ()) {
				market = galaxy.shipMarket;
			} 
		}
		inspectedMarketStation = market;
        if (market != null)
        {
            market.OnInspected();
        }
        if (OnMarketChange != null)
        {
            OnMarketChange(market);
        }
		if (NetworkManager.instance.isHost && market != null) {
			HostSend.GameState.SelectMapTarget (null, market, true);
		}
		var map = GalaxyMap.instance;
		if (map != null) {
			if (market != null) {
				NetworkManager.instance.StartCoroutine (HighlightSelectedMarketSometimeInTheFuture (market));
			}
			if (prevMarket != null) {
				var controller = map.GetItemController (prevMarket);
				if (controller != null) {
					NGUITools.SetActive (controller.marketSelectedIcon.gameObject, false);
				}
			}
			if (MonoSingleton<GalaxyMapPlayerShip>.instance != null) {
				MonoSingleton<GalaxyMapPlayerShip>.instance.SetNearMarket (market != null);
			}
		}
	}

	/// <summary>
	/// Checks again on each frame until the map is ready, then looks up the controller. If no
	/// controller is found, no icon is shown.
	/// </summary>
	private IEnumerator HighlightSelectedMarketSometimeInTheFuture (MapTarget market)
	{
		while (!GalaxyMap.instance.galaxyMapReady) {	//Wait for map ready upon selecting a system in the wallet and selecting the Market from the captain details.
			yield return null;
		}
		var controller = GalaxyMap.instance.GetItemController (market);
		if (controller != null) {
			
			NGUITools.SetActive (controller.marketSelectedIcon.gameObject, true);
		}
	}

	public void SetCurrentGalaxy (GalaxyMapData galaxy)
	{
		galaxyMap = galaxy;
	}

	public void SetOverrideGalaxy (GalaxyMapData galaxy)
	{
		overrideGalaxyMap = galaxy;
	}

	/// <summary>
	/// Linear scan of the strongholds. Passing true for originalGalaxy skips any override galaxy.
	/// </summary>
	public StrongholdTarget GetStronghold (int id, bool originalGalaxy)
	{
		var g = originalGalaxy ? galaxyMap : galaxy;
		foreach (StrongholdTarget s in g.strongholds) {
			if (s.ID == id) {
				return s;
			}
		}
		return null;
	}

	/// <summary>
	/// Checks the ID dictionary first, then the ship market, because AddTarget never registers the
	/// ship market.
	/// </summary>
	public MapTarget GetMapTarget (int id, bool originalGalaxy)
	{
		var g = originalGalaxy ? galaxyMap : galaxy;
		if (g.mapTargetList.ContainsKey (id)) {
			return g.mapTargetList [id];
		}
		if (g.shipMarket.ID == id) {
			return g.shipMarket;
		}
		return null;
	}

	/// <summary>
	/// The MapManager constructor reads this slot on clients and then clears it.
	/// </summary>
	public static class NetState
	{
		public static GalaxyMapData overrideGalaxy;
	}
}
