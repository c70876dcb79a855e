/*
 * Keeps a registry of the targets on a galaxy map. AddTarget sorts each target into a list for its
 * category using targetType. It also adds the target to the all-targets list, the boss list and
 * the ID dictionary. The single wormhole and the ship market are each held in their own field.
 * RemoveTarget takes a target back out of each of those collections. ActivateClosestBossOfType
 * picks one target from the boss list and activates it, using the player ship's map position.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class GalaxyMapData
{
	/// <summary>
	/// Lookup by target ID. It keeps the first target registered under each ID.
	/// </summary>
	private Dictionary<int, MapTarget> mapTargetDictionary;
	/// <summary>
	/// Every target that reached AddTargetToLists, including the wormhole and targets whose ID was
	/// already taken.
	/// </summary>
	private List<MapTarget> mapTargets;
	private List<MapTarget> planetTargets;
	private List<MapTarget> strongholdTargets;
	private List<MapTarget> marketStationTargets;
	private List<MapTarget> shipTargets;
	/// <summary>
	/// Targets whose bossType is not invalid. They come from AddTargetToLists or MarkAsBossTarget,
	/// and ActivateClosestBossOfType chooses among them.
	/// </summary>
	private List<MapTarget> bossTargets;
	private WormholeTarget wormholeTarget;
	public MapTarget abyssMapTarget;
	/// <summary>
	/// AddTarget never fills this; only SetShipMarket sets it.
	/// </summary>
	private MarketStationTarget shipMarketTarget;

	public GalaxyMapData ()
	{
		mapTargetDictionary = new Dictionary<int, MapTarget> ();
		mapTargets = new List<MapTarget> ();
		planetTargets = new List<MapTarget> ();
		shipTargets = new List<MapTarget> ();
		strongholdTargets = new List<MapTarget> ();
		marketStationTargets = new List<MapTarget> ();
		bossTargets = new List<MapTarget> ();
	}

	public WormholeTarget wormhole {
		get {
			return wormholeTarget;
		}
	}

	/// <summary>
	/// Returns the live dictionary itself, so callers can change it.
	/// </summary>
	public Dictionary<int, MapTarget> mapTargetList {
		get {
			return mapTargetDictionary;
		}
	}

	/// <summary>
	/// AsReadOnly wraps the live list, so later adds and removes show through, but callers cannot
	/// modify the list through it.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<MapTarget> targets {
		get {
			return mapTargets.AsReadOnly ();
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<MapTarget> planets {
		get {
			return planetTargets.AsReadOnly ();
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<MapTarget> marketStations {
		get {
			return marketStationTargets.AsReadOnly ();
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<MapTarget> strongholds {
		get {
			return strongholdTargets.AsReadOnly ();
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<MapTarget> ships {
		get {
			return shipTargets.AsReadOnly ();
		}
	}

	public MarketStationTarget shipMarket {
		get {
			return shipMarketTarget;
		}
	}

	/// <summary>
	/// The as cast gives null when targetType does not match the object's class. In that case
	/// nothing is stored and AddTargetToLists logs an error. A wormhole replaces any earlier one.
	/// An unknown type is logged and dropped.
	/// </summary>
	public void AddTarget (MapTarget target)
	{
		switch (target.targetType) {
		case MapTargetType.planet:
			var planetTarget = target as PlanetTarget;
			if (planetTarget != null) {
				planetTargets.Add (planetTarget);
			}
			AddTargetToLists (planetTarget);
			break;
		case MapTargetType.strongHold:
			var strongHold = target as StrongholdTarget;
			if (strongHold != null) {
				strongholdTargets.Add (strongHold);
			}
			AddTargetToLists (strongHold);
			break;
		case MapTargetType.wormhole:
			var wormhole = target as WormholeTarget;
			if (wormhole != null) {
				wormholeTarget = wormhole;
			}
			AddTargetToLists (wormhole);
			break;
		case MapTargetType.enemyShip:
			var patrol = target as EnemyShipTarget;
			if (patrol != null) {
				shipTargets.Add (patrol);
			}
			AddTargetToLists (patrol);
			break;
		case MapTargetType.marketStation:
			var hq = target as MarketStationTarget;
			if (hq != null) {
				marketStationTargets.Add (hq);
			}
			AddTargetToLists (hq);
			break;
		default:
			Debug.LogError ("Unknown map target type " + target.targetType);
			break;
		}
	}

	/// <summary>
	/// Each collection is checked before removal, so a target missing from some of them is skipped
	/// quietly. The dictionary entry is removed by ID, so it goes even if a different object was
	/// registered under that ID.
	/// </summary>
	public void RemoveTarget (MapTarget target)
	{
		switch (target.targetType) {
		case MapTargetType.planet:
			if (planetTargets.Contains (target)) {
				planetTargets.Remove (target);
			}
			break;
		case MapTargetType.strongHold:
			if (strongholdTargets.Contains (target)) {
				strongholdTargets.Remove (target);
			}
			break;
		case MapTargetType.enemyShip:
			if (shipTargets.Contains (target)) {
				shipTargets.Remove (target);
			}
			break;
		case MapTargetType.marketStation:
			if (marketStationTargets.Contains (target)) {
				marketStationTargets.Remove (target);
			}
			break;
		default:
			break;
		}
		if (mapTargets.Contains (target)) {
			mapTargets.Remove (target);
		}
		if (target.bossType != BossType.invalid && bossTargets.Contains (target)) {
			bossTargets.Remove (target);
        }
        if (mapTargetDictionary.ContainsKey(target.ID))
        {
            mapTargetDictionary.Remove(target.ID);
        }
	}

	/// <summary>
	/// When the ID is a duplicate, the target still joins mapTargets and bossTargets. The
	/// dictionary keeps the earlier target and an error is logged.
	/// </summary>
	private void AddTargetToLists (MapTarget target)
	{
		if (target == null) {
			Debug.LogError ("A map target is not what it claims to be!");
			return;
		}
		mapTargets.Add (target);
		if (target.bossType != BossType.invalid) {
			bossTargets.Add (target);
		}

		if (!mapTargetDictionary.ContainsKey (target.ID)) {
			mapTargetDictionary.Add (target.ID, target);
		} else {
			Debug.LogError ("Target ID " + target.ID + " has already been added to the galaxy!");
		}
	}

	/// <summary>
	/// Returns false when no wormhole has been registered.
	/// </summary>
	public bool HasStableWormhole ()
	{
		return wormholeTarget != null && wormholeTarget.stable;
	}

	/// <summary>
	/// Tries unvisited targets of this boss type first, then falls back to visited ones. It logs an
	/// error and stops if neither exists. FindBestMatch scores each candidate by straight-line
	/// distance from the ship's map position, and the chosen target gets ActivateBoss.
	/// </summary>
	public void ActivateClosestBossOfType (BossType boss)
	{
		List<MapTarget> targets;
		targets = bossTargets.FindAll (t => t.bossType == boss && !t.previouslyVisited);
		if (targets.Count == 0) {
			Debug.LogWarning ("[MapManager] Could not find an unvisited planet for boss " + boss + ", falling back to visited ones...");
			targets = bossTargets.FindAll (t => t.bossType == boss);
		}
		if (targets.Count == 0) {
			Debug.LogError ("[MapManager] No valid planets found, unable to activate boss " + boss + "!");
			return;
		}
		var shipPos = new Vector2 (GameManager.instance.ship.mapX, GameManager.instance.ship.mapY);
		var target = targets.FindBestMatch (t => Vector2.Distance (shipPos, new Vector2 (t.x, t.y)));
		target.ActivateBoss ();
		Debug.Log ("[MapManager] Selected planet " + target.targetName + " for boss " + boss 
			+ ", distance from ship: " + Vector2.Distance (shipPos, new Vector2 (target.x, target.y)) + ", previously visited: " + target.previouslyVisited);
	}

	/// <summary>
	/// Returns null for an unknown ID instead of throwing.
	/// </summary>
	public MapTarget FindTarget (int id)
	{
		if (mapTargetDictionary.ContainsKey (id)) {
			return mapTargetDictionary [id];
		}
		return null;
	}

	/// <summary>
	/// Used for targets whose boss type is set after AddTarget. An invalid type, or a target
	/// already in the list, is ignored.
	/// </summary>
	public void MarkAsBossTarget (MapTarget target)
	{
		if (target.bossType != BossType.invalid && !bossTargets.Contains (target)) {
			bossTargets.Add (target);
		}
	}

	/// <summary>
	/// The market is stored before SetAsShipMarket is called on it. A null market throws at that
	/// call.
	/// </summary>
	public void SetShipMarket (MarketStationTarget market)
	{
		shipMarketTarget = market;
		shipMarketTarget.SetAsShipMarket ();
	}
}
