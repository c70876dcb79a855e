/*
 * Builds an NGUI minimap of rooms and doors as child widgets of a grid object, in a combat mode
 * and a non-combat mode chosen each frame from the game scene. Update drops its cached UI
 * references whenever the mode changes or refreshThis is set, and outside combat it looks the
 * grid, scroll view and label up by name until all four are found. It also waits for a map spawned
 * by CreateFullMinimap to be revealed, records that map's rooms on the target and builds the
 * minimap once. Both builders find the bounding-box center of the rooms and place each widget at
 * (map pos - center) * scale. CreateMiniMap first clears old children; inactive ones are destroyed
 * later by a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.SceneManagement;
using System.Linq;

//Handles minimaps when OUTSIDE
//Minimap instance can be accessed anywhere.
public class MiniMap : MonoSingletonMultiScene<MiniMap>
{
    /// <summary>
    /// This holds the mode seen on the previous frame. It starts true, so a first frame outside
    /// combat counts as a change and clears the cached references.
    /// </summary>
    private bool previousState = true;
    private UILabel miniMapGalaxyMapLabel;
    public GameObject miniMapRoomPrefab;
    public GameObject miniMapDoorPrefab;
    public GameObject miniMapOutsideRoomPrefab;

    private GameObject miniMapGrid;
    private GameObject miniMapScrollView;
    private UIScrollView miniMapScrollViewComp;


    private GameObject labelGO;

    //This is the parent GO
    GameObject miniMapParentGO;

    /// <summary>
    /// Setting this makes the next Update clear its cached references; Update then resets it to
    /// false.
    /// </summary>
    public bool refreshThis;

    /// <summary>
    /// These convert map units to UI units; at 8, a room 10 units wide becomes an 80-unit sprite.
    /// </summary>
    private float combatMiniMapScale = 8f;
    private float galaxyMiniMapScale = 8f;
    private bool gameStateCombat;

    /// <summary>
    /// Counts the lookups that Update has resolved outside combat: grid, scroll view, label object
    /// and label component. The search stops at 4.
    /// </summary>
    private int numComponentsFound = 0;

    /// <summary>
    /// Grid children that were inactive during a rebuild are held here until the coroutine destroys
    /// them.
    /// </summary>
    List<GameObject> mapObjectsToBeDestroyed = new List<GameObject>();

    public float doorWidth = 2.75f;
    /// <summary>
    /// doorHeight is used as a vertical offset on door positions.
    /// </summary>
    public float doorHeight = 2.1f;
    #region Conversions between game coordinates and ui coordinates
    /// <summary>
    /// This is the clip-region center of the scroll view. Only ScaleBigMap sets it, so it stays at
    /// (0,0,0) until that runs.
    /// </summary>
    private Vector3 scrollViewCenter;
    /// <summary>
    /// Center of the current rooms' bounding box in map units. It is subtracted before scaling by
    /// both builders and by FocusOnLeader.
    /// </summary>
    private Vector3 center;
    #endregion

    bool bigMapToggled;

    /// <summary>
    /// Map spawned by CreateFullMinimap; Update watches it until it is revealed.
    /// </summary>
    private GameMap gameMap;
    private bool minimapCreatedAfterReveal;

    void Start()
    {

    }

    void Update()
    {

        // This runs once per spawned map. When the target is revealed and the map has rooms, each
        // room is recorded on the target and the minimap is built. The flag then stops repeats
        // until CreateFullMinimap spawns another map.
        if (gameMap != null && gameMap.mapTarget.mapRevealed && !minimapCreatedAfterReveal && gameMap.rooms.Count > 0)
        {

            foreach (var room in gameMap.rooms)
            {
                gameMap.mapTarget.AddRoomToMiniMap(room.roomID, room.boundaries, room.isOutsideRoom);
            }

            CreateMiniMap(gameMap.mapTarget);
            minimapCreatedAfterReveal = true;

            // In the meta game, the spawned rooms are destroyed once their data has been recorded
            // on the target.
            if (GameManager.instance.scene == GameManager.Scene.metaGame)
            {
                foreach (var room in gameMap.rooms)
                {
                    room.toBeDestroyed = true;
                    Destroy(room.gameObject);
                }
                // Unity's Destroy takes effect at the end of the frame, so the flagged rooms are
                // removed from the list separately here.
                gameMap.rooms.RemoveAll(x => x.toBeDestroyed);
            }
        }


        // A missing GameManager is treated as combat.
        if (GameManager.instance == null)
        {
            gameStateCombat = true;
        }
        else if (GameManager.instance.scene == GameManager.Scene.combatMode)
        {
            gameStateCombat = true;
        }
        else
            gameStateCombat = false;

        //Ifpade om heittaa aina ku siirrytääs
        if (gameStateCombat != previousState || refreshThis)
        {
            //Clearing the component references because they dont exist anymore
            if (gameStateCombat)
            {
                // On a switch into combat, the grid and scroll view references are cleared;
                // UpdateCombatMiniMap finds the combat grid itself.
                numComponentsFound = 0;
                miniMapParentGO = null;
                miniMapGrid = null;
                miniMapScrollView = null;
                miniMapScrollViewComp = null;
                refreshThis = false;
            }
            else
            {
                // Outside combat, the references the search below re-finds are cleared, and the
                // counter restarts from 0.
                numComponentsFound = 0;
                miniMapGrid = null;
                miniMapScrollView = null;
                labelGO = null;
                miniMapGalaxyMapLabel = null;
                refreshThis = false;
            }
        }

        if (!gameStateCombat)
        {
            // Each Find runs only while its reference is null, so UI objects that appear in later
            // frames are still picked up. The label component is tried right after its object is
            // found. The scroll view component is not counted; ScaleToFit fetches it.
            if (numComponentsFound < 4)
            {
                if (miniMapGrid == null)
                {
                    miniMapGrid = GameObject.Find("MiniMapGrid");
                    if (miniMapGrid != null) numComponentsFound++;
                }
                if (miniMapScrollView == null)
                {
                    miniMapScrollView = GameObject.Find("Minimap Scroll View");
                    if (miniMapScrollView != null) numComponentsFound++;
                }
                if (labelGO == null)
                {
                    labelGO = GameObject.Find("MiniMap Label");
                    if (labelGO != null) numComponentsFound++;
                }
                if (labelGO != null && miniMapGalaxyMapLabel == null)
                {
                    miniMapGalaxyMapLabel = labelGO.GetComponent<UILabel>();
                    if (miniMapGalaxyMapLabel != null) numComponentsFound++;
                }

            }
        }
        previousState = gameStateCombat;
    }

    /// <summary>
    /// When bigMapToggled is true, the parent widget's left and bottom edges move out by 500;
    /// otherwise they move back in by 500. The scroll view center is then re-read from the new clip
    /// region. Both miniMapParentGO and miniMapScrollViewComp must be set.
    /// </summary>
    void ScaleBigMap()
    {
        if (bigMapToggled)
            NGUIMath.AdjustWidget(miniMapParentGO.GetComponent<UIWidget>(), -500, -500, 0, 0);
        else
            NGUIMath.AdjustWidget(miniMapParentGO.GetComponent<UIWidget>(), 500, 500, 0, 0);

        scrollViewCenter = new Vector3(miniMapScrollViewComp.panel.finalClipRegion.x, miniMapScrollViewComp.panel.finalClipRegion.y);
    }



    /// <summary>
    /// Finds the center of the bounding box of IMap's rooms. Rooms spanning x 0 to 20 and y 5 to 15
    /// give a center of (10,10). With no rooms, the starting bounds of ±1000 give (0,0).
    /// </summary>
    void ComputeCenter()
    {
        float minX = 1000;
        float minY = 1000;
        float maxX = -1000;
        float maxY = -1000;

        foreach (Room room in MonoSingleton<IMap>.instance.rooms)
        {
            if (room.boundaries.x < minX)
                minX = room.boundaries.x;
            if (room.boundaries.y < minY)
                minY = room.boundaries.y;
            if (room.boundaries.x + room.boundaries.width > maxX)
                maxX = room.boundaries.x + room.boundaries.width;
            if (room.boundaries.y + room.boundaries.height > maxY)
                maxY = room.boundaries.y + room.boundaries.height;
        }

        center = new Vector3(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2, 0);
    }

    /// <summary>
    /// Turns the map's pending room and door queues into widgets, then clears both queues so the
    /// next call adds only new entries. Finally it recenters the grid on the leader.
    /// </summary>
    public void UpdateCombatMiniMap()
    {
        if (MapManager.instance != null)
        {
            GameObject instance;
            ComputeCenter();

            // Update clears the grid reference in combat and only looks it up outside combat, so
            // the combat grid is found here.
            if (miniMapGrid == null)
                miniMapGrid = GameObject.Find("MiniMapGrid");

            foreach (MiniMapRoom room in MapManager.instance.map.roomsToInstantiateOnMiniMap)
            {
                instance = NGUITools.AddChild(miniMapGrid, miniMapRoomPrefab);

                // ui pos = (map pos - center) * scale
                Vector3 uiPos = (new Vector3(room.dimensions.x + room.dimensions.width / 2, room.dimensions.y + room.dimensions.height / 2, 0) - center) * combatMiniMapScale;
                uiPos.z = -8f;
                instance.transform.localPosition = uiPos;
                UISprite mapRoomSprite = instance.GetComponent<UISprite>();

                if (miniMapGrid == null)
                {
                    Debug.Log("MINIMAPPI GRIDI OLI NULLI");
                }

                // Sizes are cut to whole numbers, so a width of 6.3 times 8 = 50.4 gives 50.
                mapRoomSprite.SetDimensions((int)(room.dimensions.width * combatMiniMapScale), (int)(room.dimensions.height * combatMiniMapScale));
                mapRoomSprite.CalculateBounds();
            }
            if (MapManager.instance.map.roomsToInstantiateOnMiniMap.Count > 0)
                MapManager.instance.map.roomsToInstantiateOnMiniMap.Clear();

            foreach (MiniMapDoor door in MapManager.instance.map.doorsToInstantiateOnMiniMap)
            {
                instance = NGUITools.AddChild(miniMapGrid, miniMapDoorPrefab);

                // ui pos = (map pos - center) * scale
                Vector3 uiPos = (new Vector3(door.pos.x, door.pos.y + doorHeight * combatMiniMapScale, 0) - center) * combatMiniMapScale;
                uiPos.z = -8.2f; //doors get rendered above the rooms
                instance.transform.localPosition = uiPos;
                UISprite mapDoorSprite = instance.GetComponent<UISprite>();

                if (miniMapGrid == null)
                {
                    Debug.Log("MINIMAPPI GRIDI OLI NULLI");
                }

                // Widens the door widget by 3 on the left and right and by 4 on the bottom and
                // top.
                NGUIMath.AdjustWidget(instance.GetComponent<UIWidget>(), -3, -4, 3, 4);

                mapDoorSprite.depth = 100; //make sure that doors get rendered above rooms (even absolute sprites)
            }
            if (MapManager.instance.map.doorsToInstantiateOnMiniMap.Count > 0)
                MapManager.instance.map.doorsToInstantiateOnMiniMap.Clear();

            FocusOnLeader();
        }
        else
            Debug.LogError("MapManager.instance == NULL!");
    }

    /// <summary>
    /// Moves the grid so the leader's UI position lands on scrollViewCenter, using the same (pos -
    /// center) * scale mapping as the room widgets. Nothing happens when there is no leader or
    /// grid.
    /// </summary>
    public void FocusOnLeader()
    {
        if (LandingPartyHandler.instance != null && LandingPartyHandler.instance.leader != null)
        {
            Vector3 leaderUIPos = (new Vector3(LandingPartyHandler.instance.leader.transform.position.x, LandingPartyHandler.instance.leader.transform.position.y, 0) - center) * combatMiniMapScale;
            if (miniMapGrid != null)
                miniMapGrid.transform.localPosition = scrollViewCenter - leaderUIPos;
        }
    }

    /// <summary>
    /// Rebuilds the minimap for a target: it removes the old widgets, centers on the bounding box
    /// of the target's rooms, adds room and door widgets and labels the map with the upper-cased
    /// target name. It then fits the map to the view, or hides it when there are no rooms. It
    /// depends on the grid and label that Update found outside combat.
    /// </summary>
    public void CreateMiniMap(MapTarget target)
    {
        GameObject instance;
        float minX = 1000;
        float minY = 1000;
        float maxX = -1000;
        float maxY = -1000;
        GalaxyMapMinimapHandler.instance.ActivateMinimap();

        if (miniMapGrid != null)
        {
            //remove old linked rooms
            for (int i = miniMapGrid.transform.childCount, j = 0; j < i; j++)
            {
                GameObject go = miniMapGrid.transform.GetChild(i - 1 - j).gameObject;

                if (go.activeInHierarchy)
                {
                    NGUITools.Destroy(go);
                }
                else
                {
                    mapObjectsToBeDestroyed.Add(go);
                }
            }
            if (mapObjectsToBeDestroyed.Count != 0)
            {
                StartCoroutine(DestroyObjectsWhenTheyreActiveBecauseOtherwiseShitBreaks());

            }
        }

        foreach (MiniMapRoom room in target.miniMapRooms)
        {
            if (room.dimensions.x < minX)
                minX = room.dimensions.x;
            if (room.dimensions.y < minY)
                minY = room.dimensions.y;
            if (room.dimensions.x + room.dimensions.width > maxX)
                maxX = room.dimensions.x + room.dimensions.width;
            if (room.dimensions.y + room.dimensions.height > maxY)
                maxY = room.dimensions.y + room.dimensions.height;
        }

        center = new Vector3(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2, 0);

        foreach (MiniMapRoom room in target.miniMapRooms)
        {
            // Outside rooms use their own prefab and skip the edge adjustment below.
            instance = NGUITools.AddChild(miniMapGrid, room.OutsideRoom ? miniMapOutsideRoomPrefab : miniMapRoomPrefab);


            // ui pos = (map pos - center) * scale
            Vector3 uiPos = (new Vector3(room.dimensions.x + room.dimensions.width / 2, room.dimensions.y + room.dimensions.height / 2, 0) - center) * galaxyMiniMapScale;
            uiPos.z = -8f;
            instance.transform.localPosition = uiPos;
            // Room widgets have their UIButton enabled once the host's basic teleport tech is
            // achieved. Otherwise the prefab's own button state is left unchanged.
            if (TechTree.host.basicTele.achieved)
                instance.GetComponent<UIButton>().enabled = true;

            MiniMapRoomController mapRoom = instance.GetComponent<MiniMapRoomController>();
            UI2DSprite mapRoomSprite = mapRoom.sprite;
            mapRoom.SetParentRoom(room);

            if (miniMapGrid == null)
            {
                Debug.Log("MINIMAPPI GRIDI OLI NULLI");
            }

            mapRoomSprite.SetDimensions((int)(room.dimensions.width * galaxyMiniMapScale), (int)(room.dimensions.height * galaxyMiniMapScale));
            mapRoomSprite.CalculateBounds();
            mapRoomSprite.depth = 100;
            if (!room.OutsideRoom)
            {
                // Indoor rooms are widened by 2 on each side and extended 5 downward.
                NGUIMath.AdjustWidget(instance.GetComponent<UIWidget>(), -2, -5, 2, 0);
            }
        }

        foreach (MiniMapDoor door in target.miniMapDoors)
        {
            // Doors marked Virtual get no widget.
            if (door.Virtual)
                continue;
            instance = NGUITools.AddChild(miniMapGrid, miniMapDoorPrefab);

            // ui pos = (map pos - center) * scale
            Vector3 uiPos = (new Vector3(door.pos.x, door.pos.y + doorHeight * combatMiniMapScale, 0) - center) * combatMiniMapScale;
            uiPos.z = -8.2f; //doors get rendered above the rooms
            instance.transform.localPosition = uiPos;
            UI2DSprite mapDoorSprite = instance.GetComponent<UI2DSprite>();

            if (miniMapGrid == null)
            {
                Debug.Log("MINIMAPPI GRIDI OLI NULLI");
            }

            NGUIMath.AdjustWidget(instance.GetComponent<UIWidget>(), -1, -6, 1, 0);
            mapDoorSprite.depth = 100; //make sure that doors get rendered above rooms (even absolute sprites)
        }
        if (miniMapGalaxyMapLabel != null)
        {
            miniMapGalaxyMapLabel.text = target.targetName.ToUpper();
        }
        else
        {
            Debug.LogError("miniMapGalaxyMapLabel was null or destroyed!");
        }
        // ScaleToFit receives the bounding box worked out above. With no rooms, the minimap is
        // deactivated instead.
        if (target.miniMapRooms.Count > 0)
        {
            GalaxyMapMinimapHandler.instance.ActivateMinimap();
            

            ScaleToFit(minX, minY, maxX, maxY);
        }
        else
        {
            GalaxyMapMinimapHandler.instance.DeactivateMinimap();

        }
    }

    /// <summary>
    /// Picks a zoom that fits the room bounding box inside the clip region with 20 units to spare,
    /// clamped to 0.5 through 3, and moves the grid to the clip center. For a 300 by 200 clip and a
    /// 30 by 20 map, (300-20)/240 = 1.17 and (200-20)/160 = 1.125, so the scale is 1.125. A map
    /// with zero width and height divides to infinity, which clamps to 3.
    /// </summary>
    public void ScaleToFit(float minX, float minY, float maxX, float maxY)
    {
        if (miniMapScrollViewComp == null)
        {
            miniMapScrollViewComp = miniMapScrollView.GetComponent<UIScrollView>();
        }

        //Control window
        float viewWidth = miniMapScrollViewComp.panel.finalClipRegion.z;
        float viewHeight = miniMapScrollViewComp.panel.finalClipRegion.w;

        float scale = Mathf.Min((viewWidth - 20) / ((maxX - minX) * galaxyMiniMapScale), (viewHeight - 20) / ((maxY - minY) * galaxyMiniMapScale));
        scale = Mathf.Clamp(scale, 0.5f, 3f);

        miniMapGrid.transform.localScale = new Vector3(scale, scale, 1);

        miniMapGrid.transform.localPosition = new Vector3(miniMapScrollViewComp.panel.finalClipRegion.x, miniMapScrollViewComp.panel.finalClipRegion.y, miniMapGrid.transform.localPosition.z);
    }
    /// <summary>
    /// Checks labelGO each frame until it is active in the hierarchy, then destroys every queued
    /// child and empties the list.
    /// </summary>
    IEnumerator DestroyObjectsWhenTheyreActiveBecauseOtherwiseShitBreaks()
    {
        while (!labelGO.activeInHierarchy)
        {
            yield return null;
        }
        foreach (var go in mapObjectsToBeDestroyed)
        {
            NGUITools.Destroy(go);
        }
        mapObjectsToBeDestroyed.Clear();
    }

    /// <summary>
    /// When the target has no recorded rooms or is not yet revealed, this spawns the map prefab for
    /// the target's map type and leaves the build to Update once the map is revealed. Otherwise it
    /// builds directly from the recorded rooms.
    /// </summary>
    public void CreateFullMinimap(MapTarget target)
    {
        if (target.miniMapRooms.Count == 0 || !target.mapRevealed)
        {
            Debug.Log("creatoin full minimapin");

            GameObject mapPrefab = (GameObject)Instantiate(GameManager.instance.mapPrefabs[(int)target.mapType], Vector3.zero, Quaternion.identity);
            gameMap = mapPrefab.GetComponent<GameMap>();
            gameMap.mapTarget = target;
            minimapCreatedAfterReveal = false;
        }
        else
        {
            CreateMiniMap(target);
        }
    }



}
