/*
 * Builds a minimap for the combat scene from rooms that the map target reports, and keeps it
 * moving with the view. Each room becomes a scaled quad under the container. The quads are tracked
 * in both a dictionary and a list, and their shader materials receive _Size and _CutRect values.
 * Awake creates the collections and Start subscribes to the map events and creates the waypoint;
 * Update then builds the map once, after the GameMap has finished startup, which is when
 * minimapScale is set. The room and icon cameras always move and zoom together, and markers are
 * refreshed every LateUpdate with removals applied in a batch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatMiniMap : MonoBehaviour {
	private static CombatMiniMap myInstance;

	public static CombatMiniMap instance
	{
		get { return myInstance;  }
	}

	public MeshFilter mesh;
	public MeshRenderer mapRenderer;
	public UIWidget containingWidget;
	public UIWidget largeContainingWidget;

	public UILabel mapNameLabel;
	public UILabel completionLabel;

	public Material completedRoomMaterial;
	public Material discoveredRoomMaterial;

	public Material outsideCompletedMaterial;
	public Material outsideMaterial;

	public Material doorMaterial;
	public Material markerMaterial;
	public Material waypointMaterial;

	public GameObject roomPrefab;
	public GameObject roomCompletedPrefab;

	public GameObject outsideRoomPrefab;
	public GameObject outsideRoomCompletedPrefab;

	public float mapScale
	{
		get { return minimapScale; }
	}

	public bool largeMinimap
	{
		get { return largeMinimapView; }
	}

	public GameObject parentObject;
	public GameObject parentObjectLarge;
	public GameObject container;

	public RenderTexture smallRenderTexture;
	public RenderTexture largeRenderTexture;

	public GameObject[] markerPrefabs;

	private Transform cameraTransform;
	private Transform myTransform;

	bool minimapMeshCreated = false;

	Vector2 minimapCentre = Vector2.zero;
	float minimapScale = 0;

	bool largeMinimapView = false;

	bool isDragging = false;
	Vector3 dragOffset = Vector3.zero;

	Vector2 dragStartWorld;
	Vector2 dragOffsetWorld;

	/// <summary>
	/// Holds the same CombatMiniMapRoom objects as minimapRoomList: the dictionary answers "is this
	/// room already drawn", and the list is used for the per-frame loops over materials.
	/// </summary>
	Dictionary<MiniMapRoom, CombatMiniMapRoom> minimapRooms;
	List<CombatMiniMapRoom> minimapRoomList;

	List<MeshRenderer> minimapDoorList;
	List<CombatMiniMapMarker> minimapMarkerList;
	/// <summary>
	/// Markers queued by RemoveMarker wait here until the end of the next LateUpdate.
	/// </summary>
	List<CombatMiniMapMarker> minimapMarkersToBeRemoved;
	/// <summary>
	/// Allows one marker per tracked GameObject; CreateMarker uses this to reject a second request
	/// for the same object.
	/// </summary>
	Dictionary<GameObject, CombatMiniMapMarker> objectToMarkerDict;

	MeshRenderer minimapWaypoint;

    public Camera minimapRoomCamera;
    public Camera minimapIconsCamera;

    /// <summary>
    /// Ortho size captured in Start, before any zoom, and used as the 100% reference by zoomPrc.
    /// </summary>
    float minimapCameraDefaultOrthoSize;

    public UITexture largeMapTextureWidget;

    public Camera mapUICamera;

    public bool DebugMode;

	void Awake()
	{
		myInstance = this;
		minimapRooms = new Dictionary<MiniMapRoom, CombatMiniMapRoom>();
		minimapRoomList = new List<CombatMiniMapRoom>();
		minimapDoorList = new List<MeshRenderer>();
		minimapMarkerList = new List<CombatMiniMapMarker>();
		minimapMarkersToBeRemoved = new List<CombatMiniMapMarker>();
		objectToMarkerDict = new Dictionary<GameObject, CombatMiniMapMarker>();
	}

	void Start()
	{
		// Ties the minimap to the map target's room, door and state events; OnDestroy removes the
		// three map handlers again.
		MapTarget mapTarget = Singleton<MapManager>.instance.map;
		mapTarget.OnMiniMapRoomAdd += OnAddMinimapRoom;
		mapTarget.OnMiniMapDoorAdd += OnAddMinimapDoor;
		mapTarget.OnMiniMapRoomStateChange += OnMiniMapRoomStateChange;

		cameraTransform = Camera.main.transform;
		myTransform = transform;

		mapNameLabel.text = Singleton<MapManager>.instance.map.targetName.ToUpper();

		MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;

        RandomEvent.OnComplete += OnRandomEventComplete;
        MonoSingleton<LandingPartyHandler>.instance.OnRoomChange += OnLandingPartyRoomChange;

		// Runs before CreateMiniMap has set minimapScale, so the waypoint quad starts at zero size
		// until SetWaypoint rescales it.
		CreateWaypoint();

        minimapCameraDefaultOrthoSize = minimapRoomCamera.orthographicSize;
	}

    Vector3 GetMinimapCameraPosition(bool includeDragOffset = true)
    {
        // Multiplying by minimapScale converts a world position into minimap space, because rooms
        // are placed at scale times their map coordinates.
        Vector3 position = cameraTransform.position * minimapScale;
        if (includeDragOffset)
        {
            // The drag offset is in UI-texture units, so it is converted to minimap-camera units
            // before being subtracted.
            Vector2 scale = GetMinimapCameraToTextureScale();
            position.x -= dragOffset.x * scale.x;
            position.y -= dragOffset.y * scale.y;
        }
        return position;
    }

    public void ZoomIn()
    {
        // Both cameras change by the same step so the room layer and the icon layer stay aligned;
        // the result is clamped to 0.1 to 0.6, so 0.12 becomes 0.07 and is then raised to 0.1.
        minimapRoomCamera.orthographicSize -= 0.05f;
        minimapIconsCamera.orthographicSize -= 0.05f;

        minimapRoomCamera.orthographicSize = Mathf.Clamp(minimapRoomCamera.orthographicSize, 0.1f, 0.6f);
        minimapIconsCamera.orthographicSize = Mathf.Clamp(minimapIconsCamera.orthographicSize, 0.1f, 0.6f);
    }

    public void ZoomOut()
    {
        minimapRoomCamera.orthographicSize += 0.05f;
        minimapIconsCamera.orthographicSize += 0.05f;

        minimapRoomCamera.orthographicSize = Mathf.Clamp(minimapRoomCamera.orthographicSize, 0.1f, 0.6f);
        minimapIconsCamera.orthographicSize = Mathf.Clamp(minimapIconsCamera.orthographicSize, 0.1f, 0.6f);
    }


	void OnDestroy()
	{
		// Skips unsubscribing when the GameManager is already gone, which avoids touching map
		// singletons while the scene is tearing down.
		if(MonoSingletonMultiScene<GameManager>.instance == null) return;
		MapTarget mapTarget = Singleton<MapManager>.instance.map;
		mapTarget.OnMiniMapRoomAdd -= OnAddMinimapRoom;
		mapTarget.OnMiniMapDoorAdd -= OnAddMinimapDoor;
		mapTarget.OnMiniMapRoomStateChange -= OnMiniMapRoomStateChange;

		RandomEvent.OnComplete -= OnRandomEventComplete;
	}

	void Update()
	{
		GameMap gameMap = MonoSingleton<IMap>.instance as GameMap;

        //check if map exists, if it doesn't create it
        if (gameMap != null && gameMap.finishedStartup && !minimapMeshCreated && (gameMap.rooms.Count != 0 && MonoSingleton<IMap>.instance.prefabDimensions != null))
        {
            // 0.035 becomes minimapScale for every later size and position, so a room 4 units wide
            // turns into a quad 0.14 wide.
            CreateMiniMap(gameMap.mapTarget, 0.035f);

            // add rooms to the minimap if the map is already revealed
            if(gameMap.mapTarget.mapRevealed)
                foreach(Room room in gameMap.rooms)
                    gameMap.mapTarget.AddRoomToMiniMap( room.roomID, room.boundaries, room.isOutsideRoom);

            UpdateMinimapPosition();

            // Forces one render of the icon camera right after the map is built.
            MonoSingleton<MinimapPanelManager>.instance.minimapIconCamera.Render();
        }

        // Scroll-wheel zoom works only in the large view and only while the pointer is over the
        // scroller's collider.
        if (largeMinimap && CombatMiniMapScroller.instance != null && CombatMiniMapScroller.instance.IsMouseOverCollider)
        {
            if (Input.GetAxis("Mouse ScrollWheel") < 0) // back
            {
                ZoomOut();
            }
            if (Input.GetAxis("Mouse ScrollWheel") > 0) // forward
            {
                ZoomIn();
            }
        }
        // In the small view the cameras follow the main camera every frame; in the large view they
        // stay where dragging left them.
        if (!largeMinimap)
        {
            FocusCameraOnPosition(cameraTransform.position);
        }
	}

	public void LateUpdate()
	{
        // Markers are updated after all Update calls, so they read this frame's object positions.
        for (int i = 0; i < minimapMarkerList.Count; i++)
        {
            minimapMarkerList[i].UpdateMarker();
        }

		// Queued removals are applied only after the update loop, so minimapMarkerList is never
		// changed while it is being walked; each removal also frees the marker's parent object for
		// a new marker.
		if (minimapMarkersToBeRemoved.Count > 0)
		{
			for (int i = 0; i < minimapMarkersToBeRemoved.Count; i++)
			{
				minimapMarkerList.Remove(minimapMarkersToBeRemoved[i]);
				objectToMarkerDict.Remove(minimapMarkersToBeRemoved[i].parent);
				minimapMarkersToBeRemoved[i].Destroy();
			}
			minimapMarkersToBeRemoved.Clear();
		}
	}

	/// <summary>
	/// Switches between the small and large views by redirecting both minimap cameras to the
	/// matching render texture and showing or hiding the small panel.
	/// </summary>
	public void SetLargeMap(bool large)
	{
		largeMinimapView = large;

		// A drag offset from one view would be meaningless in the other, so it is cleared on every
		// switch.
		dragOffset = Vector3.zero;

		if (largeMinimapView)
		{
			MonoSingleton<MinimapPanelManager>.instance.minimapCamera.targetTexture = largeRenderTexture;
			MonoSingleton<MinimapPanelManager>.instance.minimapIconCamera.targetTexture = largeRenderTexture;
			MonoSingleton<MinimapPanelManager>.instance.ToggleVisisble(false);
		}
		else
		{
			MonoSingleton<MinimapPanelManager>.instance.minimapCamera.targetTexture = smallRenderTexture;
			MonoSingleton<MinimapPanelManager>.instance.minimapIconCamera.targetTexture = smallRenderTexture;
			MonoSingleton<MinimapPanelManager>.instance.ToggleVisisble(true);
		}

		UpdateMinimapPosition();

		// In screenshot mode both parents stay hidden; OnScreenshotModeToggle restores them later
		// from largeMinimapView.
		if (!MonoSingleton<CombatUI>.instance.screenshotMode)
		{
			// The small view also stays hidden if the panel manager reports the panel as closed.
			parentObject.SetActive(!largeMinimapView && !MonoSingleton<MinimapPanelManager>.instance.closed);
			parentObjectLarge.SetActive(largeMinimapView);
		}
	}

	public void ToggleVisible()
	{
		// Showing always opens the small view, as SetVisible(true) does; hiding happens whenever
		// either view is active.
		if (!parentObject.activeSelf && !parentObjectLarge.activeSelf)
		{
			SetVisible(true);
		}
		else
		{
			SetVisible(false);
		}
	}

	public void RemoveMarker(CombatMiniMapMarker marker)
	{
		// Deferred: the marker is only destroyed at the end of the next LateUpdate.
		minimapMarkersToBeRemoved.Add(marker);
	}

	public void SetVisible(bool value)
	{
		if (value)
		{
			// Becoming visible always resets to the small view, and sizes are refreshed in case
			// minimapScale has changed.
			gameObject.SetActive(true);
			parentObject.SetActive(!MonoSingleton<MinimapPanelManager>.instance.closed);
			parentObjectLarge.SetActive(false);
			largeMinimapView = false;
			UpdateMinimapPosition();
		}
		else
		{
			parentObject.SetActive(false);
			parentObjectLarge.SetActive(false);
			gameObject.SetActive(false);
			largeMinimapView = false;
		}
	}

    /// <summary>
    /// call back for adding
    /// </summary>
    /// <param name="room"></param>
    void OnAddMinimapRoom(MiniMapRoom room)
    {
        StartCoroutine(ValidateMapBeforeAddingRoom(room));
    }

    /// <summary>
    /// Waits one frame at a time until the GameMap has finished startup, because CreateMiniMapRoom
    /// looks the room up through GameMap.GetRoom.
    /// </summary>
    IEnumerator ValidateMapBeforeAddingRoom(MiniMapRoom room)
    {
        while (!((GameMap)MonoSingleton<IMap>.instance).finishedStartup)
            yield return null;

        CreateMiniMapRoom(room);
    }

	void OnAddMinimapDoor(MiniMapDoor door)
	{
		CreateMiniMapDoor(door);
	}

	void OnMiniMapRoomStateChange(MiniMapRoom room, bool isCompleted)
	{
        // Only transitions to completed are handled; a room that reverts to incomplete keeps its
        // current material.
        if (!isCompleted)
            return;


        // A room that completes before it was ever drawn goes through the normal add path, which
        // picks the completed prefab from room.completed.
        if (!minimapRooms.ContainsKey(room))
        {
            OnAddMinimapRoom(room);
            return;
        }

		CombatMiniMapRoom combatRoom = minimapRooms[room];
        if (combatRoom.completed && isCompleted)
            return;

        // The clip rectangle comes from the visible widget's bottom-left and top-right world
        // corners, padded by 0.4 on every side.
        UIWidget activeWidget = largeMinimapView ? largeContainingWidget : containingWidget;

        Vector3 boundsMin = activeWidget.worldCorners[0];
        Vector3 boundsMax = activeWidget.worldCorners[2];

        Vector4 cutRects = new Vector4(boundsMin.x - 0.4f, boundsMin.y - 0.4f, boundsMax.x + 0.4f, boundsMax.y + 0.4f);

        Room actualRoom = ((GameMap)MonoSingleton<IMap>.instance).GetRoom( room.ID );

        if (actualRoom.type != RoomType.outside)
        {
            combatRoom.completed = isCompleted;
            // Assigning a new material drops the old per-instance shader values, so the scanline
            // parameters are randomised again and the cut rect and size are set again.
            combatRoom.renderer.material = (isCompleted ? completedRoomMaterial : discoveredRoomMaterial);

            // The average of two draws from 0.25 to 0.5 stays in that range but clusters near
            // 0.375.
            combatRoom.renderer.material.SetFloat("_speed", (UnityEngine.Random.Range(0.25f, 0.5f) + UnityEngine.Random.Range(0.25f, 0.5f)) / 2f);
            combatRoom.renderer.material.SetFloat("_numVerScanlines", (float)UnityEngine.Random.Range(0, 4));
            combatRoom.renderer.material.SetFloat("_verScanlineDist", UnityEngine.Random.Range(0.2f, 1.2f));
            combatRoom.renderer.material.SetFloat("_numHorScanlines", (float)UnityEngine.Random.Range(0, 4));
            combatRoom.renderer.material.SetFloat("_horScanlineDist", UnityEngine.Random.Range(0.2f, 1.2f));
            combatRoom.renderer.material.SetFloat("_RightScans", (float)UnityEngine.Random.Range(0, 3));
            combatRoom.renderer.material.SetFloat("_UpScans", (float)UnityEngine.Random.Range(0, 3));
            combatRoom.renderer.material.SetVector("_CutRect", cutRects);
            combatRoom.renderer.material.SetVector("_Size", new Vector4(room.dimensions.width * minimapScale, room.dimensions.height * minimapScale, 0, 0));
        }
        else
        {
            combatRoom.completed = isCompleted;
            combatRoom.renderer.material = (isCompleted ? outsideCompletedMaterial : outsideMaterial);


            // Tiles the outside texture once per 0.96 map units across the width, so a room 4.8
            // wide shows 5 repeats; this matches the value used at creation.
            combatRoom.renderer.material.SetTextureScale("_MainTex", new Vector2(room.dimensions.width / 0.96f, 0.8f));
        }

	}
		
	/// <summary>
	/// Updates all materials with shader size variable
	/// </summary>
    void UpdateMinimapPosition()
    {
        // Sets each room and door material's _Size to its dimensions times minimapScale; doors use
        // a fixed 0.3 by 1 footprint, so at 0.035 a door is 0.0105 by 0.035.
        foreach (CombatMiniMapRoom room in minimapRoomList)
        {
            room.renderer.material.SetVector("_Size", new Vector4(room.room.dimensions.width * minimapScale, room.room.dimensions.height * minimapScale, 0, 0));
        }
		
		foreach(MeshRenderer door in minimapDoorList)
		{
			door.material.SetVector("_Size", new Vector4(0.3f * minimapScale, 1f * minimapScale, 0, 0f));
		}

		minimapWaypoint.material.SetVector("_Size", new Vector4(waypointSize * minimapScale, waypointSize * minimapScale, 0, 0f));
    }

    /// <summary>
    /// Side length of the waypoint in map units, before multiplying by minimapScale.
    /// </summary>
    const float waypointSize = 0.75f;
	
	/// <summary>
	/// Adjusts camera focus to position
	/// </summary>
	void FocusOnPosition(Vector3 position)
	{
		// The offset is built from minimapCentre, the viewport midpoint stored by UpdateCutRects.
		Vector3 scale = myTransform.localScale;
		
        Vector3 pos = new Vector3(minimapCentre.x - position.x * (minimapScale * scale.x ), minimapCentre.y - position.y * (minimapScale * scale.y ), -1);

        if (largeMinimapView)
        {
            pos.x += dragOffset.x;
            pos.y += dragOffset.y;
        }
	}

    Vector2 GetMinimapCameraToTextureScale()
    {
        // Ratio of the camera's world-space view to the large texture widget's world size, used to
        // turn UI drag distances into camera movement; a view 1.2 wide on a widget 0.6 wide gives
        // 2, so a drag of 0.1 moves the camera 0.2.
        Vector3[] sides = NGUITools.GetSides(minimapRoomCamera);
        float camWidth = sides[2].x - sides[0].x;
        float camHeight = sides[1].y - sides[3].y;

        float texWidth = largeMapTextureWidget.worldCorners[2].x - largeMapTextureWidget.worldCorners[0].x;
        float texHeight = largeMapTextureWidget.worldCorners[2].y - largeMapTextureWidget.worldCorners[0].y;

        float scaleX = camWidth / texWidth;
        float scaleY = camHeight / texHeight;

        return new Vector2(scaleX, scaleY);
    }

    void FocusCameraOnPosition(Vector3 worldPosition)
    {
        // Both cameras move to the scaled world position, and the clip rectangles are recomputed
        // because the visible area has moved.
        Vector3 focusPos = (worldPosition) * minimapScale;
        minimapRoomCamera.transform.position = focusPos;
        minimapIconsCamera.transform.position = focusPos;
        UpdateCutRects();
    }


    /// <summary>
    /// sets the minimap scale and creates the doors waiting to be placed on the minimap
    /// </summary>
    /// <param name="target"></param>
    /// <param name="scale"></param>
    void CreateMiniMap(MapTarget target, float scale = 0.05f)
    {
        minimapScale = scale;

        {
            // Doors that were reported before the minimap existed are queued on the map target and
            // created here.
            foreach (MiniMapDoor door in Singleton<MapManager>.instance.map.doorsToInstantiateOnMiniMap)
                CreateMiniMapDoor(door);
        }

        // Stops Update from rebuilding the map.
        this.minimapMeshCreated = true;
    }

    /// <summary>
    /// Updates cutRects for each room using min and max width height
    /// </summary>
    void UpdateCutRects()
    {
        // The camera's visible area at the near clip plane, padded by 0.4, becomes the clip
        // rectangle pushed into every room, door, marker and the waypoint.
        Vector3 min = minimapRoomCamera.ViewportToWorldPoint(new Vector3(0, 0, minimapRoomCamera.nearClipPlane));
        Vector3 max = minimapRoomCamera.ViewportToWorldPoint(new Vector3(1, 1, minimapRoomCamera.nearClipPlane));
        float padding = 0.4f;
        Vector4 cutRect = new Vector4(min.x - padding, min.y - padding, max.x + padding, max.y + padding);

        uiCutRect = cutRect;
        uiRectMin = min;
        uiRectMax = max;

        foreach (CombatMiniMapRoom room in minimapRoomList)
            room.renderer.material.SetVector("_CutRect", cutRect);

        foreach (MeshRenderer door in minimapDoorList)
            door.material.SetVector("_CutRect", cutRect);

        foreach (CombatMiniMapMarker marker in minimapMarkerList)
            marker.UpdateClippingRegion(cutRect);

        minimapWaypoint.material.SetVector("_CutRect", cutRect);

        // Midpoint of the visible area, read by FocusOnPosition.
        this.minimapCentre = new Vector2((max.x + min.x) / 2, (max.y + min.y) / 2);
    }

    /// <summary>
    /// Last clip rectangle and viewport corners computed by UpdateCutRects.
    /// </summary>
    Vector4 uiCutRect;
    Vector3 uiRectMin;
    Vector3 uiRectMax;

    /// <summary>
    /// Creates rooms using the unit plane, scales them using the scale from map 
    /// & dimensions then they're translated relative to the camera
    /// </summary>
    /// <param name="room"></param>
    void CreateMiniMapRoom(MiniMapRoom room)
    {
        // Duplicate add events are ignored, so each MiniMapRoom gets exactly one quad.
        if (minimapRooms.ContainsKey(room))
            return;

        //the dimensions stored automatically in the mapTarget and passed
        //to creation are already scaled
        float xWidth = minimapScale * room.dimensions.width;
        float yHeight = minimapScale * room.dimensions.height;

        Room actualRoom = ((GameMap)MonoSingleton<IMap>.instance).GetRoom(room.ID);

        CombatMiniMapRoom minimapRoom;
        //normal rooms
        if (actualRoom.type != RoomType.outside)
        {
            GameObject instance = (GameObject)Instantiate(room.completed ? roomCompletedPrefab : roomPrefab);
            // The layer puts the quad in the layer named UICombatMiniMap, separate from the main
            // scene view.
            instance.layer = UnityEngine.LayerMask.NameToLayer("UICombatMiniMap");
            instance.transform.parent = this.container.transform;
            // Quads are centred on their pivot, so half the scaled size is added to the corner
            // position; with scale 0.035, x 10 and width 4, the centre is 0.35 + 0.07 = 0.42.
            instance.transform.localPosition = new Vector3(minimapScale * room.dimensions.x + xWidth / 2, minimapScale * room.dimensions.y + yHeight / 2, 0);
            instance.transform.localScale = new Vector3(xWidth, yHeight, 1);

            MeshRenderer renderer = instance.GetComponent<MeshRenderer>();
            renderer.material.SetFloat("_speed", (UnityEngine.Random.Range(0.25f, 0.5f) + UnityEngine.Random.Range(0.25f, 0.5f)) / 2f);
            renderer.material.SetFloat("_numVerScanlines", (float)UnityEngine.Random.Range(0, 4));
            renderer.material.SetFloat("_verScanlineDist", UnityEngine.Random.Range(0.2f, 1.2f));
            renderer.material.SetFloat("_numHorScanlines", (float)UnityEngine.Random.Range(0, 4));
            renderer.material.SetFloat("_horScanlineDist", UnityEngine.Random.Range(0.2f, 1.2f));
            renderer.material.SetFloat("_RightScans", (float)UnityEngine.Random.Range(0, 3));
            renderer.material.SetFloat("_UpScans", (float)UnityEngine.Random.Range(0, 3));
            minimapRoom = new CombatMiniMapRoom(room, renderer);
            minimapRoom.completed = room.completed;
            minimapRoom.renderer.material.SetVector("_Size", new Vector4(room.dimensions.width * minimapScale, room.dimensions.height * minimapScale, 0, 0));
        }

        //outside rooms
        else
        {
            GameObject instance = (GameObject)Instantiate(room.completed ? outsideRoomCompletedPrefab : outsideRoomPrefab);
            instance.layer = UnityEngine.LayerMask.NameToLayer("UICombatMiniMap");
            instance.transform.parent = this.container.transform;
            // Outside rooms have a fixed height of 0.32 × 5 × minimapScale (0.056 at 0.035)
            // whatever their map height, and sit at z -8.1.
            instance.transform.localPosition = new Vector3(minimapScale * room.dimensions.x + xWidth / 2, minimapScale * room.dimensions.y + ((0.32f * minimapScale) * 5) / 2, -8.1f);
            instance.transform.localScale = new Vector3(xWidth, (0.32f * minimapScale) * 5, 1);

            MeshRenderer renderer = instance.GetComponent<MeshRenderer>();
            // xWidth / (0.96 × minimapScale) reduces to width / 0.96, the same tiling that
            // OnMiniMapRoomStateChange applies.
            renderer.material.SetTextureScale("_MainTex", new Vector2(xWidth / (0.96f * minimapScale), 0.8f));
            minimapRoom = new CombatMiniMapRoom(room, renderer);
            minimapRoom.completed = room.completed;
        }
        

		minimapRooms.Add(room, minimapRoom);
		minimapRoomList.Add(minimapRoom);
	}

	void CreateMiniMapDoor( MiniMapDoor door )
	{
	}

	public void OnDragStart()
	{
        isDragging = true;
	}

	public void OnDragEnd()
	{
        isDragging = false;
	}

    /// <summary>
    /// gets zoom percentage based on default camera level
    /// </summary>
    float zoomPrc
    {
        // Current ortho size relative to the size at Start; 0.3 against a default of 0.6 gives
        // 0.5, and smaller values mean zoomed in.
        get { return minimapRoomCamera.orthographicSize / minimapCameraDefaultOrthoSize; }
    }

    void SetMiniMapCameraPosition(Vector3 worldPosition)
    {
        minimapRoomCamera.transform.position = worldPosition;
        minimapIconsCamera.transform.position = worldPosition;
        UpdateCutRects();
    }

    /// <summary>
    /// Drag events are applied only between OnDragStart and OnDragEnd; the scaled delta is
    /// subtracted, so the map content follows the pointer.
    /// </summary>
    public void OnDrag(Vector2 delta)
    {
        if (isDragging)
        {
            Vector2 scale = GetMinimapCameraToTextureScale();
            Vector3 cameraPos = minimapRoomCamera.transform.position;
            cameraPos -= new Vector3(delta.x * scale.x, delta.y * scale.y, 0);
            SetMiniMapCameraPosition(cameraPos);
        }
    }
	
	void OnScreenshotModeToggle(bool enabled)
	{
		// Screenshot mode hides every part of the minimap, including this object.
		if (enabled)
		{
			parentObject.SetActive(false);
			parentObjectLarge.SetActive(false);
			gameObject.SetActive(false);
		}
		else
		{
			// Leaving screenshot mode brings back whichever view was active, still respecting a
			// closed panel.
			if (!MonoSingleton<MinimapPanelManager>.instance.closed)
				parentObject.SetActive(!largeMinimapView);
			else
				parentObject.SetActive(false);
			parentObjectLarge.SetActive(largeMinimapView);

			gameObject.SetActive(true);
		}
	}

    public CombatMiniMapMarker CreateMarker(GameObject parentObject, Color color, CombatMiniMapMarker.MarkerType type)
    {
		// Returns null instead of a second marker when this object already has one, so repeated
		// room visits don't duplicate markers.
		if(objectToMarkerDict.ContainsKey(parentObject))
			return null;
			
		CombatMiniMapMarker marker = new CombatMiniMapMarker(parentObject, type, UnityEngine.Vector3.zero);
		// Updated once before registration, ahead of the next LateUpdate pass.
		marker.UpdateMarker();
		minimapMarkerList.Add(marker);
		objectToMarkerDict.Add(parentObject, marker);

		return marker;
    }

	public void DestroyMarker(CombatMiniMapMarker marker)
	{

	}

    public void SetMarkerColor(CombatMiniMapMarker marker, Color32 color)
    {

    }

    public void OnRandomEventComplete(RandomEvent e)
    {
        // The completion fraction is shown as a whole percent, truncated, so 0.456 reads as 45.
        float percent = MonoSingleton<IMap>.instance.GetCompletionPercentage();
        if (completionLabel != null)
            completionLabel.text = string.Format(Language.GetTranslationByOriginal("Cleared: {0}%"), (int)(100 * percent));
    }

    public void OnLandingPartyRoomChange(Room oldRoom, Room newRoom)
    {
        float percent = MonoSingleton<IMap>.instance.GetCompletionPercentage();
        completionLabel.text = string.Format(Language.GetTranslationByOriginal("Cleared: {0}%"), (int)(100 * percent));
    }

	void CreateWaypoint()
	{
		// Uses the same scaled waypoint size that SetWaypoint and UpdateMinimapPosition apply.
		float xWidth = minimapScale * waypointSize;
		float yHeight = minimapScale * waypointSize;

		// create (not instatiate) for minimap version
		GameObject instance = GameObject.CreatePrimitive(PrimitiveType.Quad);
		instance.layer = UnityEngine.LayerMask.NameToLayer("UICombatMiniMap");
		instance.transform.parent = this.container.transform;
        instance.transform.localPosition = new Vector3(0, 0, 0);
		instance.transform.localScale = new Vector3(xWidth, yHeight, 1);
		MeshRenderer renderer = instance.GetComponent<MeshRenderer>();
		renderer.material = waypointMaterial;

		UIWidget activeWidget = largeMinimapView ? largeContainingWidget : containingWidget;
		
		Vector3 boundsMin = activeWidget.worldCorners[0];
		Vector3 boundsMax = activeWidget.worldCorners[2];
		// Unlike the other clip rectangles, this one is unpadded; UpdateCutRects replaces it with
		// the camera-based rectangle.
		Vector4 cutRects = new Vector4(boundsMin.x, boundsMin.y, boundsMax.x, boundsMax.y);
		renderer.material.SetVector("_CutRect", cutRects);
		renderer.material.SetVector("_Size", new Vector4(waypointSize * minimapScale, waypointSize * minimapScale, 0, 0f));

		minimapWaypoint = renderer;
		// The waypoint starts hidden; SetWaypoint shows it again.
		HideWaypoint();
	}

	public void SetWaypoint(Vector3 pos)
	{
		GameObject waypointObject = minimapWaypoint.gameObject;
		if(!waypointObject.activeSelf)
		{
			waypointObject.SetActive(true);
		}
		float xWidth = minimapScale * waypointSize;
        float yHeight = minimapScale * waypointSize;

		// Converts the world position to minimap space and refreshes the scale, since minimapScale
		// may have changed after CreateWaypoint.
		pos *= minimapScale;
		waypointObject.transform.localPosition = pos;
		waypointObject.transform.localScale = new Vector3(xWidth, yHeight, 1);
	}

	public void HideWaypoint()
	{
		GameObject waypointObject = minimapWaypoint.gameObject;
		if (waypointObject.activeSelf)
		{
			waypointObject.SetActive(false);
		}
	}

	public void OnCrewRoomChange(Entity entity, Room prevRoom, Room currentRoom)
	{
		// Adds markers for loot containers that are active in the room the crew has entered.
		foreach (RoomLootContainer container in currentRoom.lootContainers)
		{
			if (container.gameObject.activeInHierarchy)
			{
				CreateMarker(container.gameObject, Color.white, CombatMiniMapMarker.MarkerType.lootContainer);
			}
		}

		foreach (RoomEventElement element in currentRoom.elementList)
		{
			// Environment samples get a marker only while their quest collectible is still
			// uncollected.
			EnvironmentSample sample = element.gameObject.GetComponent<EnvironmentSample>();
			if (sample != null && IsEnvironmentSamplePresent(sample))
			{
                CreateMarker(sample.gameObject, Color.white, CombatMiniMapMarker.MarkerType.environmentSample);
			}
		}
	}

	bool IsEnvironmentSamplePresent(EnvironmentSample sample)
	{
		MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
		foreach (MapTargetQuest.MapTargetCollectible collectible in quest.RealCollectibles)
		{
			// Matches by the exact instantiated sample, so another sample of the same kind isn't
			// counted.
			if (collectible.instantiatedSample != null && collectible.instantiatedSample == sample && !collectible.Collected)
			{
                return true;
			}
		}
		return false;
	}
}
