/*
 * Detects map generation drifting apart between host and clients by recording
 * UnityEngine.Random.seed at fixed points of map loading. Every peer calls MapLoadBegin,
 * MapLoadStep, MapLoadEventStep per room and MapLoadEnd in the same order; a client then sends its
 * list, which the host stores per player through ProcessMapSeeds. The host's Process compares all
 * lists once they are in and the game is ready. On any mismatch it logs both lists and sends
 * everyone back to the main menu.
 */
using Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetDebug : Singleton<NetDebug>
{
    /// <summary>
    /// Set by the first mismatch, so later players in the same round are neither tested nor
    /// reported again.
    /// </summary>
    private bool errorEncountered;
    /// <summary>
    /// True between MapLoadBegin and MapLoadEnd; Process waits while it is set so the host's own
    /// list is complete.
    /// </summary>
    private bool collectingSeeds;
    private MapLoadData mapLoadData;
    /// <summary>
    /// Lists received from other players, keyed by player.
    /// </summary>
    private Dictionary<NetPlayer, MapLoadData> playerData;

    public NetDebug()
        : base()
    {
        this.MapLoadClear();
    }

    public void Process()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance == null || !MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
	    {
		    return;
	    }
	    if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
	    {
		    return;
	    }
	    // Runs once lists from every player except the host have arrived; with 4 players the host
	    // waits for 3. MapLoadClear afterwards empties both the host's list and the received ones
	    // for the next load.
	    if (playerData.Count == MonoSingletonMultiScene<NetworkManager>.instance.host.playerCount - 1 && !collectingSeeds && MonoSingleton<InitGame>.instance != null && MonoSingleton<InitGame>.instance.gameReady)
	    {
		    foreach (KeyValuePair<NetPlayer, MapLoadData> player in playerData)
		    {
			    if (!errorEncountered)
			    {
				    TestMapSeedList(player.Key);
			    }
		    }
		    MapLoadClear();
	    }
    }

    public void MapLoadBegin()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
	    {
		    collectingSeeds = true;
		    // The first entry is the seed before generation starts.
		    mapLoadData.mapSeeds.Add(UnityEngine.Random.seed);
	    }
    }

    public void MapLoadStep()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
	    {
		    mapLoadData.mapSeeds.Add(UnityEngine.Random.seed);
	    }
    }

    public void MapLoadEventStep(Room r)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
	    {
		    // The room id is kept for naming the room in the log; only the seed is compared.
		    mapLoadData.eventSeeds.Add(new Tuple<ushort, int>(r.roomID, UnityEngine.Random.seed));
	    }
    }

    public void MapLoadEnd()
    {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            return;
        }
        mapLoadData.mapSeeds.Add(UnityEngine.Random.seed);
        collectingSeeds = false;
        // Clients report to the host, and the host keeps its own list for comparison.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.NetDebug.MapLoadSeeds(mapLoadData);
        }
    }

    public void MapLoadClear()
    {
        mapLoadData = new MapLoadData();
        playerData = new Dictionary<NetPlayer, MapLoadData>();
        collectingSeeds = false;
        errorEncountered = false;
    }

    public void ProcessMapSeeds(NetPlayer player, MapLoadData data)
    {
        // A second list from the same player before the next clear is ignored.
        if (!playerData.ContainsKey(player))
        {
            playerData.Add(player, data);
        }
    }

    /// <summary>
    /// Requires equal map seed counts with equal values at every index, then equal event counts
    /// with equal seeds in the same order; room ids are not compared. Example: host map seeds 5, 9,
    /// 12 against client 5, 9, 13 fail at index 2, logged as "[Step 3] 12 - 13".
    /// </summary>
    private void TestMapSeedList(NetPlayer player)
    {
	    MapLoadData clientData = playerData[player];
	    bool seedsMatch = false;
	    if (mapLoadData.mapSeeds.Count == clientData.mapSeeds.Count)
	    {
		    seedsMatch = true;
		    for (int i = 0; i < clientData.mapSeeds.Count; i++)
		    {
			    if (clientData.mapSeeds[i] != mapLoadData.mapSeeds[i])
			    {
				    seedsMatch = false;
				    break;
			    }
		    }
	    }
	    if (seedsMatch && mapLoadData.eventSeeds.Count != clientData.eventSeeds.Count)
	    {
		    seedsMatch = false;
	    }
	    if (seedsMatch)
	    {
		    for (int j = 0; j < clientData.eventSeeds.Count; j++)
		    {
			    if (clientData.eventSeeds[j].Item2 != mapLoadData.eventSeeds[j].Item2)
			    {
				    seedsMatch = false;
				    break;
			    }
		    }
	    }
	    if (seedsMatch)
	    {
		    return;
	    }
	    errorEncountered = true;
	    IMap currentMap = MonoSingleton<IMap>.instance;
	    MapTarget map = Singleton<MapManager>.instance.map;
	    Logger.Write("Out of sync detected on map load! Player: (" + player.id + ") " + player.name);
	    Logger.Write(string.Format("Map type: {0}, seed: {1}, level: {2}", map.mapType, map.seed, map.mapGenerationInitialDangerLevel));
	    Logger.Write(string.Format("Seed stack: (Map seed host count: {0}, client: {1})", mapLoadData.mapSeeds.Count, clientData.mapSeeds.Count));
	    // Logs only the indices both lists share, walking the client's count.
	    for (int k = 0; k < clientData.mapSeeds.Count; k++)
	    {
		    if (k < mapLoadData.mapSeeds.Count)
		    {
			    Logger.Write(string.Format("[Step {0}] {1} - {2}", k + 1, mapLoadData.mapSeeds[k], clientData.mapSeeds[k]));
		    }
	    }
	    Logger.Write("Room list:");
	    for (int l = 0; l < clientData.eventSeeds.Count; l++)
	    {
		    if (l < mapLoadData.eventSeeds.Count)
		    {
			    // The room is looked up by the client's room id for the log line.
			    Room room = MonoSingleton<IMap>.instance.GetRoom(clientData.eventSeeds[l].Item1);
			    Logger.Write(string.Format("[{0}] Event: {1}, enemies: {2}, completed: {3}, start room: {4}, host: {5} - client: {6}", room.name, room.randomEvent.eventData.name, room.randomEvent.entities.Count, (!room.IsRandomEventCompleted()) ? "no" : "yes", (room != currentMap.startRoom) ? "no" : "yes", mapLoadData.eventSeeds[l].Item2, clientData.eventSeeds[l].Item2));
		    }
	    }
	    Logger.Write("Returning to main menu...");
	    string outOfSyncText = string.Format(Language.GetTranslationByOriginal("Player {0} went out of sync during map load."), player.name);
	    string reportText = Language.GetTranslationByOriginal("Please report this issue and upload your save file, privmplog.txt and output_log.txt.");
	    string message = string.Format("{0}{2}{2}{1}", outOfSyncText, reportText, System.Environment.NewLine);
        // The error is handled later through a coroutine run on the NetworkManager.
        MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(this.HandleMapLoadErrorSometimeInTheFuture(message));
    }

    /// <summary>
    /// Yields one frame at a time until the game is ready, then notifies the other players, shows
    /// the error locally and loads the main menu scene.
    /// </summary>
    private IEnumerator HandleMapLoadErrorSometimeInTheFuture(string message)
    {
        while (!MonoSingleton<InitGame>.instance.gameReady)
        {
            yield return null;
        }
        HostSend.NetDebug.PlayerOutOfSync(message);
        MonoSingletonMultiScene<NetworkManager>.instance.HandleGenericError(message);
        Application.LoadLevel("testmainmenu");
    }

    /// <summary>
    /// Seeds in recording order; order matters because lists are compared index by index.
    /// </summary>
    public class MapLoadData
    {
        public List<int> mapSeeds;
        public List<Tuple<ushort, int>> eventSeeds;

        public MapLoadData()
        {
            mapSeeds = new List<int>();
            eventSeeds = new List<Tuple<ushort, int>>();
        }
    }
}
