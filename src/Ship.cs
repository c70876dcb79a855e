/*
 * Holds the player ship's credits, matter and fuel, its faction reputation and its galaxy-map
 * position, and moves the ship sprite along a pathfinding Path. SetPath primes the segment and
 * calls SetMoving, which sets the fuel budget. Update then moves the sprite each frame, burning
 * fuel down to a floor. At each node it asks ProcessNodeChange whether to go on, which may roll a
 * random encounter or honour a stop request, and StopMoving tears the trip down. In multiplayer
 * the host pushes changes out through HostSend, while clients seed from NetState, use their own
 * reputation table and wait at node ends for the host's next segment.
 */
using Pathfinding;
using System.Collections;
using UnityEngine;

public class Ship : MonoBehaviour
{
    /// <summary>
    /// Start copies these into position and fuel when running as a client, so they must be filled
    /// before Start runs there.
    /// </summary>
    public static class NetState
    {
        public static float x;
        public static float y;
        public static float fuel;
    }

    /// <summary>
    /// ProcessNodeChange never rolls an encounter while the distance since the last one is below
    /// this; its chance ramp also starts at the literal 6.
    /// </summary>
    private const float MinSafeDistance = 6f;

    public GameObject shipPrefab;
    public GameObject shipGOInstance;
    public MenuMoveCameraInSpace cameraMovement;

    private ShipData playerShipData;

    /// <summary>
    /// Set by SetMoving from GetTravelDistance; trips under 0.5 skip encounter logic entirely.
    /// </summary>
    private float currentTravelDistance;
    private int shipJumpsSinceLastEncounter = 0;
    /// <summary>
    /// Grows per reached node in ProcessNodeChange and is reset through SetRandomEncounterValues.
    /// </summary>
    private float shipDistanceTravelledSinceLastEncounter = 0f;

    /// <summary>
    /// Clients read and write multiplayerReputationTable unless a caller passes originalTable,
    /// while host and single player use reputationTable.
    /// </summary>
    private ReputationTable reputationTable;
    private ReputationTable multiplayerReputationTable;

    /// <summary>
    /// Position in map node units; Update writes it back each frame from the sprite's local
    /// position.
    /// </summary>
    private float galaxyMapX;
    private float galaxyMapY;
    private float origGalaxyMapX;
    private float origGalaxyMapY;
    /// <summary>
    /// oldShipPosition and nextShipPosition are set by MoveShip and fed to the warp audio in
    /// Update.
    /// </summary>
    private Vector3 oldShipPosition;
    private Vector3 nextShipPosition;
    /// <summary>
    /// Seconds since leaving lastNodePos; Update derives the sprite position from it rather than
    /// stepping incrementally.
    /// </summary>
    private float movementTime;
    private float totalFuelConsumed;

    /// <summary>
    /// Halves fuel cost in MoveShip and Update; set in SetPath, cleared in StopMoving.
    /// </summary>
    private bool trajectorySolving;

    /// <summary>
    /// Null whenever the ship is stationary, because StopMoving clears it.
    /// </summary>
    private Path path;
    private bool shipMoving;
    private int creditAdds = 0;
    /// <summary>
    /// Set by input in Update but only acted on at the next node, inside ProcessNodeChange.
    /// </summary>
    private bool playerWantsToStopShipMovement = false;

    /// <summary>
    /// totalNeededFuel is the trip's converted budget; targetFuelAmount is the floor that per-frame
    /// burning never drops fuel below.
    /// </summary>
    private float totalNeededFuel;
    private float targetFuelAmount;

    private Vector3 nextNodePos;
    private Vector3 lastNodePos;
    /// <summary>
    /// Index in path.vectorPath of the node currently being flown toward; it starts at 0 because
    /// the first target is vectorPath[0].
    /// </summary>
    private int curPathNode;

    private int shipCredits = 1000;
    private float shipMatter = 50f;
    private float shipFuelConsumptionFactor = 2.5f;
    private float shipFuel = 30f;
    private float origShipFuel = 30f;
    private float shipMovementSpeed = 48f;
    private float randomEncounterMaxChance = 0.45f;
    private float maxChanceDistance = 20f;

    /// <summary>
    /// Every resource event passes the old value first, then the new one.
    /// </summary>
    public event OnResourceChangeCB OnCreditsChange;
    public event OnResourceChangeFloatCB OnMatterChange;
    public event OnResourceChangeFloatCB OnFuelChange;
    public event OnFactionStanceChangeCB OnFactionStanceChange;

    public ShipData playerShip { get { return playerShipData; } }
    public int jumpsSinceLastEncounter {  get { return shipJumpsSinceLastEncounter; } }
    public float distanceTravelledSinceLastEncounter { get { return shipDistanceTravelledSinceLastEncounter; } }
    public int credits { get { return shipCredits; } }
    public float matter { get { return shipMatter; } }
    public float fuelConsumptionFactor { get { return shipFuelConsumptionFactor; } }
    public float fuel { get { return shipFuel; } }
    public float origFuel { get { return origShipFuel; } }
    /// <summary>
    /// The threshold is crew level times the crew count capped at 8; e.g. level 3 with 10 crew
    /// gives 24, so 20 matter counts as low.
    /// </summary>
    public bool IsLowMatter(float amount) { return amount < Singleton<CrewManager>.instance.GetCrewLevel() * Mathf.Min(8, Singleton<CrewManager>.instance.crew.Count); }
    public bool lowMatter { get { return IsLowMatter(matter); } }
    public bool IsLowFuel(float amount) { return amount < 10f; }
    public bool lowFuel { get { return IsLowFuel(fuel); } }
    public float mapX { get { return galaxyMapX; } }
    public float mapY { get { return galaxyMapY; } }
    public float origMapX { get { return origGalaxyMapX; } }
    public float origMapY { get { return origGalaxyMapY; } }
    public bool shipStationary { get { return !shipMoving; } }

    /// <summary>
    /// Zero skips the event; other amounts, negatives included, are added unclamped and the old
    /// value is rebuilt as new minus amount.
    /// </summary>
    public void AddCredits(int amount)
    {
        if (amount == 0)
            return;

        shipCredits += amount;
        if (OnCreditsChange != null)
            OnCreditsChange(shipCredits - amount, shipCredits);
    }
    /// <summary>
    /// Clamped at 0: removing 500 from 300 leaves 0 and fires (300, 0).
    /// </summary>
    public void RemoveCredits(int amount)
    {
        if (amount == 0)
            return;

        int oldCredits = shipCredits;
        shipCredits = Mathf.Clamp(shipCredits - amount, 0, int.MaxValue);
        if (OnCreditsChange != null)
            OnCreditsChange(oldCredits, shipCredits);
    }
    /// <summary>
    /// Fires before assigning, even when the value is unchanged, so listeners reading credits
    /// inside the callback still see the old amount.
    /// </summary>
    public void SetCredits(int amount)
    {
        if (OnCreditsChange != null)
            OnCreditsChange(shipCredits, amount);

        shipCredits = amount;
    }

    public void AddMatter(float amount)
    {
        if (amount == 0f)
            return;

        shipMatter += amount;
        if (OnMatterChange != null)
            OnMatterChange(shipMatter - amount, shipMatter);
    }
    /// <summary>
    /// Clamped to 0..100000, so a removal larger than the stock empties it.
    /// </summary>
    public void RemoveMatter(float amount)
    {
        if (amount == 0f)
            return;

        float oldMatter = shipMatter;
        shipMatter = Mathf.Clamp(shipMatter - amount, 0f, 100000f);
        if (OnMatterChange != null)
            OnMatterChange(oldMatter, shipMatter);
    }
    public void SetMatter(float amount)
    {
        if (OnMatterChange != null)
            OnMatterChange(shipMatter, amount);

        shipMatter = amount;
    }

    /// <summary>
    /// Only the add path notifies clients from the host; RemoveFuel and SetFuel do not.
    /// </summary>
    public void AddFuel(float amount)
    {
        if (amount == 0f)
            return;

        shipFuel += amount;
        if (OnFuelChange != null)
            OnFuelChange(shipFuel - amount, shipFuel);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.GameState.UpdateFuelAmount();
    }
    public void RemoveFuel(float amount)
    {
        if (amount == 0f)
            return;

        float oldFuel = shipFuel;
        // Clamped to 0..100000, like matter.
        shipFuel = Mathf.Clamp(shipFuel - amount, 0f, 100000f);
        if (OnFuelChange != null)
            OnFuelChange(oldFuel, shipFuel);
    }
    public void SetFuel(float amount)
    {
        if (OnFuelChange != null)
            OnFuelChange(shipFuel, amount);

        shipFuel = amount;
    }
    /// <summary>
    /// On clients the live fuel is left alone because it arrives from the host; only the original
    /// value is recorded.
    /// </summary>
    public void SetOriginalFuel(float amount)
    {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (OnFuelChange != null)
                OnFuelChange(shipFuel, amount);

            shipFuel = amount;
        }

        origShipFuel = amount;
    }

    /// <summary>
    /// Table choice is repeated in each reputation method; the multiplayer table is used only on a
    /// client without originalTable.
    /// </summary>
    public float GetReputation(Faction faction, bool originalTable = false)
    {
        var table = (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !originalTable)
            ? multiplayerReputationTable
            : reputationTable;

        return table[faction];
    }
    /// <summary>
    /// The stance event fires only when the value crosses zero, since friendly means strictly
    /// positive: 5 to 0 fires (faction, false), 5 to 3 fires nothing.
    /// </summary>
    public void SetReputation(Faction faction, float rep, bool originalTable = false)
    {
        var table = (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !originalTable)
            ? multiplayerReputationTable
            : reputationTable;

        float oldRep = table[faction];
        table[faction] = rep;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.GameState.ReputationTableChanged(faction);

        if (oldRep > 0f && rep <= 0f || oldRep <= 0f && rep > 0f)
        {
            if (OnFactionStanceChange != null)
                OnFactionStanceChange(faction, rep > 0f);
        }
    }
    /// <summary>
    /// E.g. -2 plus 3 gives 1, crossing zero, so the event reports friendly; the host syncs every
    /// change regardless.
    /// </summary>
    public void IncreaseReputation(Faction faction, float amount, bool originalTable = false)
    {
        var table = (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !originalTable)
            ? multiplayerReputationTable
            : reputationTable;

        float oldRep = table[faction];
        float newRep = oldRep + amount;
        table[faction] = newRep;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.GameState.ReputationTableChanged(faction);

        if (oldRep > 0f && newRep <= 0f || oldRep <= 0f && newRep > 0f)
        {
            if (OnFactionStanceChange != null)
                OnFactionStanceChange(faction, newRep > 0f);
        }
    }
    /// <summary>
    /// E.g. 4 minus 6 gives -2, so the event reports unfriendly.
    /// </summary>
    public void DecreaseReputation(Faction faction, float amount, bool originalTable = false)
    {
        var table = (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !originalTable)
            ? multiplayerReputationTable
            : reputationTable;

        float oldRep = table[faction];
        float newRep = oldRep - amount;
        table[faction] = newRep;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.GameState.ReputationTableChanged(faction);

        if (oldRep > 0f && newRep <= 0f || oldRep <= 0f && newRep > 0f)
        {
            if (OnFactionStanceChange != null)
                OnFactionStanceChange(faction, newRep > 0f);
        }
    }
    /// <summary>
    /// Zero counts as unfriendly.
    /// </summary>
    public bool IsFactionFriendly(Faction faction, bool originalTable = false)
    {
        var table = (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !originalTable)
            ? multiplayerReputationTable
            : reputationTable;

        return table[faction] > 0f;
    }

    /// <summary>
    /// Exact, case-sensitive match; any other string gives Faction.none.
    /// </summary>
    public static Faction GetFactionByName(string factionName)
    {
        if (factionName == "cyborg") return Faction.cyborg;
        else if (factionName == "imperium") return Faction.imperium;
        else if (factionName == "pacifier") return Faction.pacifier;
        else if (factionName == "glorious") return Faction.glorious;
        else if (factionName == "trychfilian") return Faction.trychfilian;
        else if (factionName == "primordial") return Faction.primordial;
        else return Faction.none;
    }

    /// <summary>
    /// Picks whole-number coordinates in the middle quarter of the map; integer Random.Range
    /// excludes its max, so width 100 gives Range(37, 62), i.e. 37..61.
    /// </summary>
    public void SetNewRandomSpawnPoint()
    {
        galaxyMapX = UnityEngine.Random.Range((int)(GalaxyMap.instance.mapWidth / 2f - GalaxyMap.instance.mapWidth / 8f), (int)(GalaxyMap.instance.mapWidth / 2f + GalaxyMap.instance.mapWidth / 8f));
        galaxyMapY = UnityEngine.Random.Range((int)(GalaxyMap.instance.mapHeight / 2f - GalaxyMap.instance.mapHeight / 8f), (int)(GalaxyMap.instance.mapHeight / 2f + GalaxyMap.instance.mapHeight / 8f));
    }
    public void SetViableStartingLocation(float x, float y)
    {
        galaxyMapX = x;
        galaxyMapY = y;
    }

    /// <summary>
    /// Converts node coordinates to local space with the map centre at origin: nodeSize 10, width
    /// 100, x 60 gives 600 minus 500, i.e. 100. Depth +3 draws the ship above sprites at
    /// spriteDepth, and the prefab needs a first child for the distress effect. shipGOInstance must
    /// be set before movement methods run.
    /// </summary>
    public GameObject InstantiateShipPrefab(GameObject mapGO, int spriteDepth)
    {
        GameObject shipObject = NGUITools.AddChild(mapGO, shipPrefab);
        shipObject.GetComponent<UI2DSprite>().depth = spriteDepth + 3;
        shipObject.transform.localPosition = new Vector3(galaxyMapX * GalaxyMap.mapNodeSize - (GalaxyMap.instance.mapWidth * GalaxyMap.mapNodeSize / 2f), galaxyMapY * GalaxyMap.mapNodeSize - (GalaxyMap.instance.mapHeight * GalaxyMap.mapNodeSize / 2f), 0f);

        MonoSingleton<DistressHandler>.instance.SetDistressMapEffect(shipObject.transform.GetChild(0).gameObject);

        shipGOInstance = shipObject;
        return shipObject;
    }

    /// <summary>
    /// Straight-line cost is distance in nodes times the consumption factor, then the tech and
    /// trajectory multipliers: 3 nodes times 2.5 is 7.5, then 6 with qThrusters, then 1.98 with
    /// dbraneBendReactors. Too little converted fuel stops the ship instead.
    /// </summary>
    public void MoveShip(Vector3 pos)
    {
        float fuelNeeded = (pos - shipGOInstance.transform.localPosition).magnitude / GalaxyMap.mapNodeSize * fuelConsumptionFactor;
        if (TechTree.host.qThrusters.achieved)
            fuelNeeded *= 0.8f;
        if (TechTree.host.dbraneBendReactors.achieved)
            fuelNeeded *= 0.33f;
        fuelNeeded *= trajectorySolving ? 0.5f : 1f;

        fuelNeeded = MonoSingleton<FuelConverter>.instance.ConvertFuel(fuelNeeded);
        if (MonoSingleton<FuelConverter>.instance.HasEnoughFuel(fuelNeeded) == true)
        {
            SetMoving();

            oldShipPosition = shipGOInstance.transform.localPosition;
            nextShipPosition = pos;
            movementTime = 0f;
            totalFuelConsumed = 0f;
        }
        else
        {
            StopMoving();
        }
    }

    /// <summary>
    /// Caches the meta-game camera; SetMoving and StopMoving call it without a null check.
    /// </summary>
    private void OnSceneChange(GameManager.Scene scene)
    {
        if (scene == GameManager.Scene.metaGame)
        {
            var gameObject = GameObject.Find("Main Camera");
            if (gameObject != null)
                cameraMovement = gameObject.GetComponent<MenuMoveCameraInSpace>();
        }
    }

    /// <summary>
    /// Runs before Start, so the tables exist before any reputation call.
    /// </summary>
    private void Awake()
    {
        ReputationTable.Initialize();
        reputationTable = ReputationTable.player;
        multiplayerReputationTable = ReputationTable.player;
    }

    void Start()
    {
        MonoSingletonMultiScene<GameManager>.instance.OnSceneChange += new GameManager.OnSceneChangeCB(OnSceneChange);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            galaxyMapX = NetState.x;
            galaxyMapY = NetState.y;
            shipFuel = NetState.fuel;
        }

        StartCoroutine(ScaleShipEventChanceSometimeInTheFuture());
    }

    /// <summary>
    /// Waits frame by frame until TechTree.host exists. general_II scales the chance by 0.85 and
    /// sets the ramp end to 25, otherwise 15, overwriting the default 20. Answer 2 to start
    /// question 2 scales by 0.75 more, so 0.45 × 0.85 × 0.75 ≈ 0.287.
    /// </summary>
    IEnumerator ScaleShipEventChanceSometimeInTheFuture()
    {
        while (TechTree.host == null)
            yield return null;

        randomEncounterMaxChance *= (TechTree.host.general_II.achieved ? 0.85f : 1f);
        maxChanceDistance = TechTree.host.general_II.achieved ? 25f : 15f;

        if (MonoSingletonMultiScene<StartGameDialogData>.instance.questions[2].answer == 2)
        {
            randomEncounterMaxChance *= 0.75f;
        }
    }

    /// <summary>
    /// Guards teardown where GameManager is already gone.
    /// </summary>
    void OnDestroy()
    {
        if (MonoSingletonMultiScene<GameManager>.instance == null)
            return;

        MonoSingletonMultiScene<GameManager>.instance.OnSceneChange -= new GameManager.OnSceneChangeCB(OnSceneChange);
    }

    /// <summary>
    /// Sums segment lengths in nodes times 100 times the factor; segments of 2 and 1.5 nodes at 2.5
    /// give 875. The do-while reads index 1 unconditionally, so the path needs at least two points.
    /// No trajectory discount is applied here.
    /// </summary>
    public float FuelNeededForPath(Path p)
    {
        if (p == null)
            return 0f;

        float fuelNeeded = 0f;

        Vector3 prevPos = p.vectorPath[0];
        Vector3 currentPos;
        int index = 1;
        do
        {
            currentPos = p.vectorPath[index];
            fuelNeeded += (currentPos - prevPos).magnitude / GalaxyMap.mapNodeSize * 100 * fuelConsumptionFactor;
            prevPos = currentPos;
            ++index;
        }
        while (index < p.vectorPath.Count);

        if (TechTree.host.qThrusters.achieved)
            fuelNeeded *= 0.8f;
        if (TechTree.host.dbraneBendReactors.achieved)
            fuelNeeded *= 0.33f;

        return fuelNeeded;
    }

    /// <summary>
    /// Same walk as FuelNeededForPath without the consumption factor or tech multipliers, so one
    /// node of travel counts as 100.
    /// </summary>
    float GetTravelDistance(Path p)
    {
        if (p == null)
            return 0f;

        float distLeft = 0f;

        Vector3 currentPos = p.vectorPath[0];
        Vector3 targetPos;
        int index = 1;
        do
        {
            targetPos = p.vectorPath[index];
            distLeft += (targetPos - currentPos).magnitude / GalaxyMap.mapNodeSize * 100;
            currentPos = targetPos;
            ++index;
        }
        while (index < p.vectorPath.Count);

        return distLeft;
    }

    /// <summary>
    /// For curPathNode n this returns the segment from vectorPath[n-2] to vectorPath[n-1], the one
    /// just finished; n of 1 or less, or past Count, gives 0. E.g. n = 3 measures points 1 to 2.
    /// The leg from the ship to vectorPath[0] is never counted.
    /// </summary>
    float GetTravelDistanceToNode(Path p, int currentNode)
    {
        if (p == null)
            return 0f;

        --currentNode;

        if (currentNode <= 0 || currentNode >= p.vectorPath.Count)
            return 0f;

        Vector3 node1 = p.vectorPath[currentNode - 1];
        Vector3 node2 = p.vectorPath[currentNode];

        return (node2 - node1).magnitude / GalaxyMap.mapNodeSize * 100;
    }

    void Update()
    {
        if (shipMoving)
        {
            Vector3 pos;
            bool mouseInArea = GalaxyMap.instance.CursorInsideMapArea(out pos);

            // Stop requests only count on host or single player, with no text input active and
            // chat faded; right-click needs the cursor inside the map.
            if ((Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || (Input.GetMouseButtonUp(1) && mouseInArea))
                && !MonoSingletonMultiScene<NetworkManager>.instance.isClient
                && !Singleton<InputManager>.instance.IsAnyInputBoxActive()
                && MonoSingletonMultiScene<ChatWindow>.instance.ViewState == ChatWindow.ViewStates.FadeMessages)
            {
                playerWantsToStopShipMovement = true;
            }

            Vector3 direction = (nextNodePos - lastNodePos).normalized;
            float travelDistance = (nextNodePos - lastNodePos).magnitude;

            movementTime += Time.deltaTime;
            // alcuDrive raises speed by 1.5, and per-frame fuel scales with distance covered, so
            // faster flight burns proportionally more per second.
            float movementSpeed = shipMovementSpeed * (TechTree.host.alcuDrive.achieved ? 1.5f : 1f);
            float fuelConsumption = movementSpeed / GalaxyMap.mapNodeSize * Time.deltaTime * fuelConsumptionFactor;
            if (TechTree.host.qThrusters.achieved)
                fuelConsumption *= 0.8f;
            if (TechTree.host.dbraneBendReactors.achieved)
                fuelConsumption *= 0.33f;
            fuelConsumption *= trajectorySolving ? 0.5f : 1f;

            fuelConsumption = MonoSingleton<FuelConverter>.instance.ConvertFuel(fuelConsumption);

            float currentFuel = MonoSingleton<FuelConverter>.instance.GetCurrentFuel();
            // Keeps fuel from dropping under the floor: current 12, target 10, planned 3 becomes
            // 2; at or below target nothing is burnt.
            if (currentFuel - fuelConsumption < targetFuelAmount)
            {
                if (currentFuel > targetFuelAmount)
                    fuelConsumption = currentFuel - targetFuelAmount;
                else
                    fuelConsumption = 0f;
            }

            totalFuelConsumed += fuelConsumption;

            // With research-point conversion on, fuel is untouched here and StopMoving deducts
            // research points instead.
            if (MonoSingleton<FuelConverter>.instance.rpConversionEnabled == false)
                MonoSingleton<FuelConverter>.instance.ConsumeFuel(fuelConsumption);

            // Position is recomputed from the segment start each frame, so frame-time errors do
            // not accumulate.
            shipGOInstance.transform.localPosition = lastNodePos + direction * movementTime * movementSpeed;
            AudioHandler.instance.UpdateWarpLoopValues(oldShipPosition, shipGOInstance.transform.localPosition, nextShipPosition);
            // Inverse of the local-coordinate formula in InstantiateShipPrefab, turning the sprite
            // position back into node units.
            MonoSingletonMultiScene<GameManager>.instance.ship.SetPosition(
                (shipGOInstance.transform.localPosition.x + (GalaxyMap.instance.mapWidth * GalaxyMap.mapNodeSize / 2f)) / GalaxyMap.mapNodeSize,
                (shipGOInstance.transform.localPosition.y + (GalaxyMap.instance.mapHeight * GalaxyMap.mapNodeSize / 2f)) / GalaxyMap.mapNodeSize);

            // Converts the heading from radians to degrees and offsets it by 90.
            shipGOInstance.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * 57.29578f + 90f);
            // On arrival any overshoot is discarded: the next segment restarts from the exact node
            // with movementTime reset.
            if (movementTime * movementSpeed > travelDistance)
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient == false)
                {
                    lastNodePos = nextNodePos;
                    movementTime = 0f;
                    ++curPathNode;

                    if (ProcessNodeChange(curPathNode, path.vectorPath.Count))
                    {
                        // Final node: burn whatever remains above the floor so the trip's total
                        // equals the budget, then snap to the end point.
                        if (curPathNode >= path.vectorPath.Count)
                        {
                            currentFuel = MonoSingleton<FuelConverter>.instance.GetCurrentFuel();
                            if (currentFuel > targetFuelAmount)
                            {
                                fuelConsumption = currentFuel - targetFuelAmount;
                                if (MonoSingleton<FuelConverter>.instance.rpConversionEnabled == false)
                                    MonoSingleton<FuelConverter>.instance.ConsumeFuel(fuelConsumption);
                            }

                            shipGOInstance.transform.localPosition = nextNodePos;

                            StopMoving();
                        }
                        else
                        {
                            nextNodePos = GalaxyMap.instance.PathToLocalCoords(path.vectorPath[curPathNode]);

                            // The host announces each new segment so clients can follow.
                            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                                HostSend.WorldSync.ShipMovement(lastNodePos, nextNodePos);
                        }
                    }
                    else
                    {
                        StopMoving();
                    }
                }
                else
                {
                    // Clients hold at the segment end until the host's next SetPath call or
                    // StopShip arrives.
                    movementTime = (travelDistance / movementSpeed);
                }
            }
        }
    }

    /// <summary>
    /// Returns true to keep flying. Order matters: reaching vectorPath[0] (node 1) always
    /// continues, so a stop request waits one node. Tutorial, client and trips under 0.5 skip
    /// encounters before distance is added, and a pending scripted event or too short a distance
    /// skips the roll. E.g. max 0.45, no alcuDrive, 13 travelled, ramp end 20: (13 − 6) / 14 = 0.5
    /// gives 0.225.
    /// </summary>
    private bool ProcessNodeChange(int currentNode, int endNode)
    {
        if (currentNode == 1)
            return true;

        if (playerWantsToStopShipMovement)
        {
            playerWantsToStopShipMovement = false;

            return false;
        }

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy
            || MonoSingletonMultiScene<NetworkManager>.instance.isClient
            || currentTravelDistance < 0.5f)
            return true;

        shipDistanceTravelledSinceLastEncounter += GetTravelDistanceToNode(path, currentNode);

        // there is a predestined event waiting to be randomized instead
        if (MonoSingleton<ProgressManager>.instance.IsShipEventAvailable())
            return true;

        // not safe, do nothing
        if (shipDistanceTravelledSinceLastEncounter < MinSafeDistance)
            return true;

        // higher chance the longer the player has gone
        float chance = randomEncounterMaxChance * (TechTree.local.alcuDrive.achieved ? 0.7f : 1f) * Mathf.Clamp01((shipDistanceTravelledSinceLastEncounter - 6f) / (maxChanceDistance - 6f));
        // An encounter resolves a distress, resets the distance and halts the trip.
        if (Utils.FlipCoin(chance))
        {
            MonoSingleton<DistressHandler>.instance.ResolveDistress(true);
            SetRandomEncounterValues(0f);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Lets other code reset or seed the encounter distance.
    /// </summary>
    public void SetRandomEncounterValues(float distanceTravelled)
    {
        shipDistanceTravelledSinceLastEncounter = distanceTravelled;
    }

    public void SetPosition(float x, float y)
    {
        galaxyMapX = x;
        galaxyMapY = y;
    }

    /// <summary>
    /// Clients record only the original; their live position comes from NetState and host updates.
    /// </summary>
    public void SetOriginalPosition(float x, float y)
    {
        origGalaxyMapX = x;
        origGalaxyMapY = y;

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            galaxyMapX = x;
            galaxyMapY = y;
        }
    }

    /// <summary>
    /// Moves the sprite at once; without a sprite or map only the stored coordinates change.
    /// lastNodePos only gets the sprite's z here.
    /// </summary>
    public void ForcePosition(float x, float y)
    {
        SetPosition(x, y);

        if (shipGOInstance == null || GalaxyMap.instance == null)
            return;

        float zPos = shipGOInstance.transform.localPosition.z;
        lastNodePos.z = zPos;

        shipGOInstance.transform.localPosition = new Vector3(galaxyMapX * GalaxyMap.mapNodeSize - (GalaxyMap.instance.mapWidth * GalaxyMap.mapNodeSize / 2f), galaxyMapY * GalaxyMap.mapNodeSize - (GalaxyMap.instance.mapHeight * GalaxyMap.mapNodeSize / 2f), 0f);
    }

    /// <summary>
    /// path and trajectorySolving must be set before SetMoving, which reads path for the fuel
    /// budget and trip length. The first segment runs from the sprite's current position to
    /// vectorPath[0], so the path must be non-empty.
    /// </summary>
    public void SetPath(Path newPath)
    {
        trajectorySolving = GalaxyMap.instance.IsTrajectorySolvingHappening(shipGOInstance.transform.localPosition, newPath);
        path = newPath;
        nextNodePos = GalaxyMap.instance.PathToLocalCoords(path.vectorPath[0]);
        lastNodePos = shipGOInstance.transform.localPosition;
        movementTime = 0f;
        curPathNode = 0;
        SetMoving();
        GalaxyMap.instance.mapDestinationMarker.transform.localPosition = GalaxyMap.instance.PathToLocalCoords(path.vectorPath[path.vectorPath.Count - 1]);
        GalaxyMap.instance.mapDestinationMarker.SetActive(true);
        Singleton<MapManager>.instance.SetInspectedMarket(null);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.WorldSync.ShipMovement(lastNodePos, nextNodePos);
    }
    /// <summary>
    /// Client side of a host segment update: keeps the sprite's z and applies the host's fuel. It
    /// calls SetMoving only when idle, so the budget is not recomputed mid-trip; with no path,
    /// FuelNeededForPath and GetTravelDistance give 0.
    /// </summary>
    public void SetPath(Vector2 currentNode, Vector2 nextNode, float fuel)
    {
        float zPos = shipGOInstance.transform.localPosition.z;
        lastNodePos = currentNode;
        lastNodePos.z = zPos;

        nextNodePos = nextNode;
        nextNodePos.z = zPos;

        movementTime = 0f;

        SetFuel(fuel);

        Singleton<MapManager>.instance.SetInspectedMarket(null);
        if (!shipMoving)
            SetMoving();
    }

    /// <summary>
    /// Client side of the host's stop: applies position, rotation and fuel, then runs the normal
    /// stop.
    /// </summary>
    public void StopShip(Vector2 position, float x, float y, float rotation, float fuel)
    {
        float zPos = shipGOInstance.transform.localPosition.z;
        lastNodePos = position;
        lastNodePos.z = zPos;

        shipGOInstance.transform.localPosition = lastNodePos;
        shipGOInstance.transform.localRotation = Quaternion.Euler(0f, 0f, rotation);

        SetPosition(x, y);
        SetFuel(fuel);

        StopMoving();
    }

    /// <summary>
    /// The budget is computed from the current path. The tutorial sets no cost and a floor equal to
    /// current fuel, so Update's clamp burns nothing.
    /// </summary>
    public void SetMoving()
    {
        totalNeededFuel = MonoSingleton<FuelConverter>.instance.ConvertFuel(FuelNeededForPath(path));
        targetFuelAmount = MonoSingleton<FuelConverter>.instance.CalculateTargetFuel(totalNeededFuel);

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            totalNeededFuel = 0f;
            targetFuelAmount = fuel;
        }

        totalFuelConsumed = 0f;

        cameraMovement.SetFlying();
        shipMoving = true;
        GalaxyMap.instance.BroadcastShipMoving();
        currentTravelDistance = GetTravelDistance(path);
    }
    /// <summary>
    /// Clearing path ends the trip state. The tutorial flag is set when the ship ends next to node
    /// (27, 25), comparing against coordinates shifted by 0.5. The research deduction truncates, so
    /// a budget of 87.9 removes 87. A pending ship event not yet set is resolved once the ship
    /// stops, and the encounter distance is reset.
    /// </summary>
    public void StopMoving()
    {
        cameraMovement.StopFlying();
        shipMoving = false;
        trajectorySolving = false;
        path = null;
        GalaxyMap.instance.RecalculateHoverPath();
        GalaxyMap.instance.mapDestinationMarker.SetActive(false);

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy &&
            !TutorialManager.instance.shipManagementTutorial.hasMovedNearTheFirstPlanet &&
                GalaxyMap.instance.PositionNextToPosition(new Vector2(27, 25), new Vector2(mapX - 0.5f, mapY - 0.5f)))
        {
            TutorialManager.instance.shipManagementTutorial.hasMovedNearTheFirstPlanet = true;
        }

        GalaxyMap.instance.BroadcastShipStoppedMoving();
        QuestScreen.instance.UpdateSelectLocationButton();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.WorldSync.ShipStopped(shipGOInstance.transform.localPosition);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && MonoSingleton<FuelConverter>.instance.rpConversionEnabled)
            Singleton<ResearchManager>.instance.RemoveResearchPoints((int)totalNeededFuel);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !MonoSingletonMultiScene<GameManager>.instance.shipEventSet && MonoSingleton<ProgressManager>.instance.IsShipEventAvailable())
        {
            MonoSingleton<DistressHandler>.instance.ResolveDistress(true);
            SetRandomEncounterValues(0f);
        }

        AutoSelectMarket();
    }

    /// <summary>
    /// Modules are refunded from the old data before it is replaced; clients report the new data to
    /// the host.
    /// </summary>
    public void SetShipData(ShipData data, bool refundModules = false)
    {
        if (refundModules)
            playerShipData.RefundInstalledShipModules();

        playerShipData = data;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.GameState.ShipData(data);
    }

    /// <summary>
    /// Host or single player only; with no station in range but ship-market access, null is passed
    /// to SetInspectedMarket.
    /// </summary>
    public void AutoSelectMarket()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        MarketStationTarget closestStation = GalaxyMap.instance.GetMarketInRange();

        if (closestStation != null || MonoSingletonMultiScene<GameManager>.instance.ship.HasAccessToShipMarket())
            Singleton<MapManager>.instance.SetInspectedMarket(closestStation);
    }

    /// <summary>
    /// In multiplayer any player's ship with a merchant room counts, skipping players without a
    /// ship.
    /// </summary>
    public bool HasAccessToShipMarket()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
            {
                if (player.ship != null && player.ship.HasModuleOfType(MainShipRoomType.merchantRoom))
                    return true;
            }

            return false;
        }
        else
            return playerShipData.HasModuleOfType(MainShipRoomType.merchantRoom);
    }

    /// <summary>
    /// Handlers receive the old value first, then the new one.
    /// </summary>
    public delegate void OnResourceChangeCB(int oldValue, int newValue);
    public delegate void OnResourceChangeFloatCB(float oldValue, float newValue);
    public delegate void OnFactionStanceChangeCB(Faction faction, bool friendly);
}
