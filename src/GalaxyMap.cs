/*
 * Builds, shows and drives the galaxy map: a 60 by 60 tile grid drawn on a sprite with a 20-tile
 * margin. Planets, enemy ships, market stations, strongholds and a wormhole each exist as a
 * MapTarget paired with a GalaxyMapItemController sprite in mapTargets. A new galaxy is generated
 * from a seed through noise bands, Poisson-disk markets, ring searches for free tiles and boss
 * distribution; a saved galaxy is rebuilt over several frames by InstantiateThis once a flag read
 * in Update is set. Each frame Update maps the cursor onto a tile, checks it against a 2048-pixel
 * fog-of-war texture, asks the A* seeker for a hover path and starts a ship move on a double
 * click. Three coordinate spaces must stay in step: grid cells, sprite-local units of 48 per tile
 * centred on the map, and A* path space of 0.48 per node centred at x = 100.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using AwesomeNamespace;
using System.Linq;
using MeltaRa.Effects.Trails;
using System.IO;
using Extensions;

/// <summary>
/// Reached through the static instance property, which Awake fills with the first GalaxyMap to
/// wake. The grids, lists and dictionary used throughout exist only after Initialize has run.
/// </summary>
public class GalaxyMap : MonoBehaviour
{
	/// <summary>
	/// Fog radii are fractions of the fog texture width. DrawCircle multiplies them by 2048, so
	/// 0.025 clears a circle of 51 pixels and 0.0125 one of 25 pixels, truncated from 51.2 and
	/// 25.6.
	/// </summary>
	private const float claimedTargetFogRadius = 25f / 1000f;
	private const float strongEnergyTargetFogRadius = 12.5f / 1000f;
	/// <summary>
	/// This is about 20 pixels around quest planets.
	/// </summary>
	private const float planetQuestFogRadius = 10 / 1000f;

	/// <summary>
	/// Set in Awake only while still null, and cleared in OnDestroy only by the object that holds
	/// it, so a second GalaxyMap never replaces the first.
	/// </summary>
	private static GalaxyMap myInstance;

	//// Supplied objects
	public GameObject tileHoverSpriteGO;
	public GameObject tileHoverSpriteNoFuelGO;
	public GameObject lineRendererPrefab;
	public GameObject lineRendererInstance;
	/// <summary>
	/// Cached from lineRendererInstance in Initialize. ActivateLineRenderer(Vector3, MapTarget) and
	/// UpdateLineRenderer draw their straight dotted line with it.
	/// </summary>
	private LineRenderer lineRenderer;
	public GameObject lineRendererInstance2;
	private LineRenderer lineRenderer2;

	public UI2DSprite mapSprite;			// The visual background of the galaxy map
	public UITexture fogSprite;				// The fog of war overlay of the galaxy map

	private Vector2 originalSize;
	private bool hasFocusedOnStart = false;

	public UICenterOnChild instantFocuser;
	public UIDragScrollView scrollDragger;

	public Camera uiCamera;
	public Camera galaxyMapCamera;
	public RenderTexture galaxyMapRenderTexture;
	public Collider renderTextureCollider;
	public UITexture galaxyMapRenderTextureUITexture;

	public UICamera firstCamera;
	public MouseCameraPan uiCameraPanner;
	
	public UIScrollView gridScrollView;

	// Static data
	public static float mapNodeSize = 48f;

	//Planet Spawning (constant)
	private MapTarget[,] planetTargetGrid;
	/// <summary>
	/// Content type of each tile, indexed [x, y]. Any tile other than noPlanet and noPlanet2 blocks
	/// movement in PointWalkable and in CreateAStarGrid.
	/// </summary>
	private GalaxyMapGridTile[,] galaxyMap;
	/// <summary>
	/// Enemy ship type of each tile, where no_enemy_ship marks a free tile. MoveShipOnMap shifts
	/// entries and LocationOccupied reads them.
	/// </summary>
	private EnemyShipTypes[,] enemyShips;
	private StrongholdTypes[,] strongholds;
	/// <summary>
	/// True on tiles that hold a market station. CreateMarketStations and InstantiateThis set it,
	/// and it is treated as blocked for movement, the A* grid and placement searches.
	/// </summary>
	private bool[,] markets;
	private bool initialized;
	/// <summary>
	/// Request flag read by Update, which starts InstantiateThis and clears the flag in the same
	/// frame, so one request starts one rebuild.
	/// </summary>
	private bool instantiateThis;
	/// <summary>
	/// Becomes true at the end of CreateRandomGalaxyMap or InstantiateThis and is exposed as
	/// galaxyMapReady. Once it is set, InstantiateGalaxyMap does nothing.
	/// </summary>
	private bool hasBeenInstantiated;
	/// <summary>
	/// Count of placed planets per type, indexed by tile value minus one. Initialize sizes it for
	/// six planet types and numShips for fourteen ship types.
	/// </summary>
	private int[] numPlanets;
	private int[] numShips;

	//// Pathfinding
	public Seeker pathSeeker;
	/// <summary>
	/// Latest path from the ship to the hovered tile, set by OnHoverPathComplete and null when
	/// there is none. It drives the trail animation, the tooltip, the fuel cost and the
	/// double-click move.
	/// </summary>
	Pathfinding.Path hoverPath;

	//Hover tooltip
	public UIPlayTween horverTweenPlayer;
	public GameObject gridHoverInfo;
	public UISprite gridHoverBG;
	public UILabel gridHoverLabel;
	public UI2DSprite hoverPlanetBG;
	public UI2DSprite hoverPlanetClouds;
	public UIScrollView scrollView;
	private Vector3 scrollViewCenter;
	private Rect scrollViewRectangle;

	// Mark the map marks
	public List<GalaxyMapItemController> planetObjects;
	public List<GalaxyMapItemController> enemyShipObjects;
	public List<GalaxyMapItemController> strongholdObjects;
	public List<GalaxyMapItemController> marketStationObjects;
	public GalaxyMapItemController wormholeController;
	public MapTarget wormholeTarget;
	public MapTarget bossTarget;
	public MapTarget abyssMapTarget;
	/// <summary>
	/// Maps each placed MapTarget to its on-map controller. Dictionary.Add throws on a duplicate
	/// key, so each target can be placed only once between CleanUp calls.
	/// </summary>
	private Dictionary<MapTarget, GalaxyMapItemController> mapTargets;
	private bool isMapHovered;
	private bool isVisibleSpotHovered;
	/// <summary>
	/// Set once the fog texture exists. Update does not treat the map as hovered before then,
	/// because its hover checks read fog pixels.
	/// </summary>
	private bool isFogTextureCreated;

	/// <summary>
	/// One list per quest giver, indexed by (int)QuestGiverType, so index 0 and 1. Each holds
	/// targets whose latest quests are still outstanding. The counts gate RequestMissions and
	/// appear as "n / 3" in the dropdown.
	/// </summary>
	private List<MapTarget>[] recentlyRequestedQuestTargets;

	//TOOLTIP
	public Vector2 mapHoverTooltipOffset;
	public GameObject uiBlocker;
	public GameObject debugSprite;
	//PREFABS
	public GameObject planetPrefab;
	public GameObject abyssPrefab;
	public GameObject mapDestinationMarkerPrefab;
	public GameObject mapDestinationMarker;
	public GameObject[] enemyShipPrefabs;
	public GameObject[] strongholdPrefabs;
	public GameObject[] wormholePrefabs;
	public GameObject marketStationPrefab;
	public GameObject marketAvailablePrefab;
	public List<GameObject> marketAvailableTags;

	public bool somethingHovered;
	/// <summary>
	/// Time of the last mouse-up on the map, used to detect double clicks. Update zeroes it when
	/// the cursor moves more than 4 pixels between frames, so a drag between two clicks never
	/// counts as a double click.
	/// </summary>
	private float lastHoverClick;
	private Vector3 lastMousePos;
	private Vector3 mousePos;

	//ZOOM
	public GalaxyMapUICenterOnChild shipCenterer;
	/// <summary>
	/// The mouse wheel moves zoomTargetAmount, clamped to 0.9..1.8. ZoomLerp eases zoomAmount
	/// toward it and applies zoomAmount as the map sprite scale.
	/// </summary>
	private float zoomTargetAmount = 1.0f;
	private float zoomAmount = 1.0f;
	public float mouseWheelZoomFactor = 2.5f;

	public GameObject onHoveredSprite;
	public GameObject onSelectedSpriteBottom;
	public GameObject onSelectedSpriteTop;

	public GameObject galaxyMapTargeInfo;
	public GameObject enmShpDstrPrtclPrefab;

	//QUESTS
	public UIButton rqstMssnBttn;
	public UIButton qstGvrBttn;
	public UILabel qstGvrLbl;
	private QuestGiverType questGiver = QuestGiverType.theCompany;
	public UIPopupList QuestGiversDropdown;
	/// <summary>
	/// Display names indexed by (int)QuestGiverType. GetQuestGiverName returns an empty string for
	/// any value of 2 or more.
	/// </summary>
	private readonly string[] questGiverNames = new string[]{"The Company", "Voidseeker Baydar"};

	public Material previousFogMaterialPropertyContainer;
	private MapTarget inspectedTarget;
	private MapTarget shipCurrentLocation;
	/// <summary>
	/// Clearing this makes Update rebuild the whole fog texture on the next frame;
	/// OnMapTargetClaimedChange does so when a target becomes unclaimed.
	/// </summary>
	private bool fogofWarInitialized;
	private SmoothTrail smoothTrail;
	private Vector3 lastFocusPosition;
	private Transform lastFocusTransform;
	/// <summary>
	/// Created lazily in Update from the fog shader. It receives the ship position and fog radius
	/// every frame and is destroyed in OnDestroy.
	/// </summary>
	private Material dynamicMaterial;
	/// <summary>
	/// Rounded grid cell under the cursor from the last hovered frame. GetMapTargetAtGridPoint
	/// bounds-checks these values.
	/// </summary>
	private int curHoverGridX;
	private int curHoverGridY;
	/// <summary>
	/// Computed at the end of Update as mapHovered &amp;&amp; visibleSpotHovere, so checks early in
	/// the next Update read the previous frame's value.
	/// </summary>
	private bool isHoverAllowed;
	private GalaxyMapItemController hoveredMapItem;
	/// <summary>
	/// Makes the market tag reveal in Update run once, after the tradFrequSign technology is
	/// achieved.
	/// </summary>
	private bool marketsRevealed;
	
	/// <summary>
	/// Raised with the new location, or with null when the ship is at no target. SetCurrentTarget
	/// also raises it, passing the inspected target.
	/// </summary>
	public delegate void OnShipLocationChangeCB(MapTarget newTarget);  
	public event GalaxyMap.OnShipLocationChangeCB OnShipLocationChange;
	public static GalaxyMap instance
	{
		get
		{
			return GalaxyMap.myInstance;
		}
	}
	
	public delegate void DelegateDragGM();
	public event GalaxyMap.DelegateDragGM OnDragGalaxyMap;

	public delegate void DelegateMarketLevelChange(int lvl);
	public event GalaxyMap.DelegateMarketLevelChange OnMarketLevelChange;

	public delegate void DelegateShipMove(bool moving);
	public event GalaxyMap.DelegateShipMove OnShipMove;

	public float currentZoomAmount
    {
		get{return this.zoomAmount;}
    }

	/// <summary>
	/// The grid is 60 by 60 tiles. Initialize sizes mapSprite with 20 extra tiles on every side, so
	/// at 48 units per tile the sprite is 100 * 48 = 4800 units wide and the playable area is 2880.
	/// </summary>
	private int galaxyMapWidth = 60;
	private int galaxyMapHeight = 60;
	private int extraTilesOutsideMapArea = 20;

	public int mapWidth
	{
		get{return this.galaxyMapWidth;}
	}

	public int mapHeight
	{
		get{return this.galaxyMapHeight;}
	}

	public bool galaxyMapReady
	{
		get{return this.hasBeenInstantiated;}
	}

	public Dictionary<MapTarget, GalaxyMapItemController> targets 
	{
		get{return this.mapTargets;}
	}

	public bool mapHovered
	{
		get{return this.isMapHovered;}
	}

	public bool visibleSpotHovere
	{
		get{return this.isVisibleSpotHovered;}
	}

	public bool fogTextureCreated
	{
		get{return this.isFogTextureCreated;}
	}

	public void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Returns the cursor's hit point on the z = 0 plane. When CursorInsideMapArea fails early this
	/// is Vector3.zero; when the point only falls outside the panel rectangle, the computed point
	/// is still returned.
	/// </summary>
	public Vector3 GetGalaxyMapHoverTooltipPosition()
	{
		Vector3 hitPoint;
		CursorInsideMapArea(out hitPoint);
		return hitPoint;
	}

	/// <summary>
	/// Empties the controller lists and the target dictionary without destroying their GameObjects.
	/// The grid arrays and the wormholeTarget field keep their contents.
	/// </summary>
	public void CleanUp()
	{
		planetObjects.Clear();
		enemyShipObjects.Clear();
		strongholdObjects.Clear();
		marketStationObjects.Clear();
		mapTargets.Clear();
		wormholeController = null;
	}

	public MapTarget inspected
	{
		get{return inspectedTarget;}
	}
	/// <summary>
	/// Target to select once InstantiateThis has placed all controllers. InstantiateThis consumes
	/// it and sets it to null when mapTargets contains it.
	/// </summary>
	public MapTarget toBeInspected { get; set; }

	/// <summary>
	/// Returned by GetTransportDistance on network clients instead of a locally computed range.
	/// </summary>
	public float transportationDistance { get; set; }

	public MapTarget hovered
	{
		get{return hoveredTarget;}
	}

	public MapTarget shipDestination
    {
		get{return shipDestinationTarget;}
    }

	public MapTarget currentLocation
    {
		get{return shipCurrentLocation;}
    }

	private void Awake()
	{
		if(myInstance == null)
		{
			myInstance = this;
		}
	}

	// Use this for initialization
	void Start()
	{
		// The quest-giver coroutine starts before Initialize. Its first check sees initialized as
		// false and yields, so the UI refresh cannot run before the lists exist.
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;
		UpdateQuestGiverUIViaCoroutine();
		Initialize();
	}

	void OnDestroy()
	{
        // With no MapManager instance the method returns at once, before myInstance is cleared or
        // any handler or texture is released.
        if (Singleton<MapManager>.instance == null)
        {
            return;
        }

        if (this == myInstance)
		{
			myInstance = null;
		}

		// Unhooks the claimed-change handler that CreatePlanets, SpawnAdditionalPlanet and
		// InstantiateThis attach to each planet.
		foreach (var planet in Singleton<MapManager>.instance.galaxy.planets)
		{
			planet.OnClaimedChange -= OnMapTargetClaimedChange;
		}

		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;

		Destroy(fogOfWarTexture);
		fogOfWarTexture = null;
		Destroy(dynamicMaterial);
		dynamicMaterial = null;

		// The render texture, the fog texture and the dynamic material are all created in code, so
		// they are destroyed here explicitly.
		Destroy(galaxyMapRenderTexture);
		galaxyMapRenderTexture = null;
		NGUITools.Destroy(galaxyMapRenderTextureUITexture);
	}

	/// <summary>
	/// Ignored while the ship is moving, so a new move cannot interrupt one already in progress.
	/// </summary>
	public void MoveShipToLocation(Vector3 pos)
	{
		if(MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary)
		{
			MonoSingletonMultiScene<GameManager>.instance.ship.MoveShip(pos);
		}
	}

	public void InstantiateShipDestructionParticles()
	{
		// Tile-centre formula used throughout: x * 48 + 24 - 60 * 48 / 2. Tile 0 lands at -1416
		// and tile 59 at 1416 in sprite-local units.
		Vector3 doorPos = new Vector3(Singleton<MapManager>.instance.map.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2,
			                              Singleton<MapManager>.instance.map.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2,
			                              0);
		
		GameObject obj = NGUITools.AddChild(this.gameObject, enmShpDstrPrtclPrefab);
		obj.transform.localPosition = doorPos;
	}

	/// <summary>
	/// Deselects the inspected target's controller if it has one. inspectedTarget itself stays set.
	/// </summary>
	public void DeselectCurrentInspected()
	{
		if(inspected != null)
		{
			if(mapTargets.ContainsKey(inspected))
			{
				mapTargets[inspected].DeselectThis();
			}
		}
	}

	/// <summary>
	/// Stops any running trail animation and turns emission off before starting a new one. The
	/// coroutine is started and stopped by name, so only one copy runs.
	/// </summary>
	public void ActivateLineRenderer()
	{
		StopCoroutine("MoveLineRenderer");
		if (smoothTrail != null)
			smoothTrail.Emit = false;
		StartCoroutine("MoveLineRenderer");
	}

	/// <summary>
	/// Animates a trail head along hoverPath in an endless loop. It places the head at the first
	/// vertex, waits out any zoom and lets the old trail fade for 1.2 trail lifetimes. It then
	/// moves vertex to vertex at two world units per second, stops emitting, waits again and
	/// restarts. DeactivateLineRenderer and ActivateLineRenderer stop it by name.
	/// </summary>
	IEnumerator MoveLineRenderer()
	{
		if(hoverPath == null)
		{
			yield break;
		}
		if(hoverPath.vectorPath == null || hoverPath.vectorPath.Count == 0)
        {
			yield break;
        }
		// The first child is the arrow head. It stays hidden until the head starts moving.
		GameObject arrow = lineRendererInstance.transform.GetChild(0).gameObject;
		arrow.SetActive(false);
		lineRendererInstance.SetActive(true);
		if (smoothTrail == null)
			smoothTrail = lineRendererInstance.GetComponent<SmoothTrail>();
		smoothTrail.ClearSystem(false);
		float t = smoothTrail.TrailData.Lifetime;
		lineRendererInstance.transform.position = PathToWorldCoords(hoverPath.vectorPath[0]) + new Vector3(0, 0, -0.01f);
		// Path positions go through mapSprite's transform, whose scale ZoomLerp changes, so the
		// animation holds here while zooming is true.
		while(zooming)
			yield return null;
		smoothTrail.Emit = true;
		lineRendererInstance.SetActive(false);
		yield return new WaitForSeconds(t * 1.2f);
		int curVert = 1;
		while (true)
        {
			Vector3 lastPos = PathToWorldCoords(hoverPath.vectorPath[0]) + new Vector3(0, 0, -0.01f);
			curVert = 1;
			smoothTrail.Emit = true;
			do
            {
				Vector3 nextPos = PathToWorldCoords(hoverPath.vectorPath[curVert]);
				Vector3 dir = nextPos - lastPos;
				dir.Normalize();
				float distance = (nextPos - lastPos).magnitude;
				float moveamount = 0f;
				do
                {
					moveamount += Time.deltaTime * 2f;
					// On the last segment the head stops at 75% of the distance. Once moveamount
					// passes 0.75 * d it is clamped and d shrinks to 0.74 * d, so the loop test
					// moveamount < distance fails. With d = 1, moveamount becomes 0.75, distance
					// becomes 0.74, and the segment ends.
					if (curVert == hoverPath.vectorPath.Count - 1)
					{
						if (moveamount > distance * 0.75f)
						{
							moveamount = distance * 0.75f;
							distance *= 0.74f;
						}
					}
					else
					{
						if (moveamount > distance)
							moveamount = distance;
					}
					Vector3 nextlinepos = lastPos + dir * moveamount + new Vector3(0, 0, -0.01f);
					lineRendererInstance.SetActive(true);
					arrow.SetActive(true);
					nextlinepos.z = 1.47f;
					lineRendererInstance.transform.position = nextlinepos;
					// Points the arrow along the segment: atan2 gives the direction angle,
					// converted to degrees, with a fixed 135-degree offset.
					arrow.transform.rotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 135));
					yield return null;
					// Breaking out on zoom skips to the outer wait, which holds until zooming ends
					// and then restarts from the first vertex.
					if (zooming)
						break;
				}
				while (moveamount < distance);
				// Continues from where the head actually stopped, which is the segment end unless
				// zoom interrupted it.
				lastPos = lineRendererInstance.transform.position;
				curVert++;
				if (zooming)
					break;
            }
			while (curVert < hoverPath.vectorPath.Count);
			smoothTrail.Emit = false;
			while (zooming)
				yield return null;
			yield return new WaitForSeconds(t * 1.2f);
			lineRendererInstance.transform.position = PathToWorldCoords(hoverPath.vectorPath[0]) + new Vector3(0, 0, -0.01f);
			lineRendererInstance.SetActive(false);
			
		}
	}
	Vector3 selectedItemPosition;

	/// <summary>
	/// Draws a straight dotted line from the ship to screenPos1, with a vertex every 0.03 units and
	/// the texture tiled once per vertex. Both ends are first shifted by the world point at the
	/// screen centre.
	/// </summary>
	public void ActivateLineRenderer(Vector3 screenPos1, MapTarget target)
	{
		selectedItemPosition = screenPos1;
		Vector3 screenPos2 = MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position;

		lineRendererInstance.SetActive(true);

		if(TechTree.host.ekyprUniv.achieved)
		{
			lineRendererInstance2.SetActive(true);
			lineRenderer2.SetVertexCount(0);
		}

        Vector3 world1 = screenPos1 + uiCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));

        Vector3 world2 = screenPos2 + uiCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));

        world1.z = 0f;
		world2.z = 0f;

		Vector3 dir = world1 - world2;
		float distance = dir.magnitude;
		dir.Normalize();

		int curPos = 0;
		world1.z = -2;
		world2.z = -2;
		lineRenderer.SetVertexCount(curPos + 1);
		lineRenderer.SetPosition(curPos, world2);
		curPos++;
		// Places vertices at 0.03 steps until the next step would reach the distance. For a
		// distance of 0.1 it writes vertices at 0, 0.03, 0.06 and 0.09, leaving curPos = 4 and a
		// texture scale of 4.
		do
		{
			lineRenderer.SetVertexCount(curPos + 1);
			lineRenderer.SetPosition(curPos, world2 + dir * (curPos * 0.03f));
			curPos++;
		}
		while (curPos * 0.03f < distance);
		
		lineRenderer.material.SetTextureScale("_MainTex", new Vector2(curPos, 1));
	}

	/// <summary>
	/// Redraws the same dotted line from the ship to the stored selectedItemPosition. Here both
	/// ends are used directly as world positions, without the screen-centre shift. It also
	/// refreshes scrollViewRectangle from the panel corners in the panel's local space.
	/// </summary>
	public void UpdateLineRenderer()
	{
		Vector3 screenPos1 = selectedItemPosition;

		Vector3 screenPos2 = MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position;
		
		lineRendererInstance.SetActive(true);

		Vector3 world1 = screenPos1;

		Vector3 world2 = screenPos2;

		world1.z = 0f;
		world2.z = 0f;

		bool shortite = false;
		Vector3 shortlol = Vector3.zero;

		Vector3[] worldCorners = scrollView.panel.worldCorners;
		Vector3 min = worldCorners[0];
		Vector3 max = worldCorners[2];
		Transform t = scrollView.panel.cachedTransform;
		Vector3 borderPosInRP;

		if (shortite)
        {
			borderPosInRP = t.InverseTransformPoint(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position + shortlol);
		}
        else
        {
			borderPosInRP = t.InverseTransformPoint(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position);
		}
		Vector3 pos = t.InverseTransformPoint(selectedItemPosition); 
		min = t.InverseTransformPoint(min);
		max = t.InverseTransformPoint(max);
		scrollViewRectangle = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		if(shortite)
        {
			Debug.Log("SHORTERR border: " + shortlol + " cp:" + borderPosInRP + " cp2:" + pos + " shiGO:" + MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position);
		}

		Vector3 dir = world1 - world2;
		float distance = dir.magnitude;
		dir.Normalize();

		int curPos = 0;
		world1.z = -0.002f;
		world2.z = -0.002f;
		lineRenderer.SetVertexCount(curPos + 1);
		lineRenderer.SetPosition(curPos, world2);
		curPos++;
		do
		{
			lineRenderer.SetVertexCount(curPos + 1);
			lineRenderer.SetPosition(curPos, world2 + dir * (curPos * 0.03f));
			curPos++;
		}
		while (curPos * 0.03f < distance);

		lineRenderer.material.SetTextureScale("_MainTex", new Vector2(curPos, 1));
	}

	/// <summary>
	/// Update calls this every frame while the ship moves or the cursor is off the map. The second
	/// renderer is only touched when the ekyprUniv technology is achieved.
	/// </summary>
	public void DeactivateLineRenderer()
	{
		StopCoroutine("MoveLineRenderer");
		lineRendererInstance.SetActive(false);
		if(TechTree.host != null && TechTree.host.ekyprUniv.achieved)
			lineRendererInstance2.SetActive(false);
	}

	/// <summary>
	/// Does nothing before Initialize has created mapTargets, or for a target without a controller.
	/// </summary>
	public void FocusMapOnTarget(MapTarget target)
	{
        if (mapTargets == null)
        {
			return;
        }
		if (target != null && mapTargets.ContainsKey(target))
		{
			FocusMapOnController(mapTargets[target]);
		}
	}

	/// <summary>
	/// A null target, a map not yet initialized and a target without a controller all return null.
	/// </summary>
	public GalaxyMapItemController GetTargetController(MapTarget target)
	{
		if (target != null && mapTargets != null && mapTargets.ContainsKey(target))
        {
			return mapTargets[target];
        }
		return null;
	}

	/// <summary>
	/// Moves this transform so that the target's tile centre lands on scrollViewCenter, then
	/// selects the target.
	/// </summary>
	private void FocusMapOnController(GalaxyMapItemController controller)
	{
		transform.localPosition = scrollViewCenter - new Vector3(controller.target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2,
			                                        				controller.target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2,
			                                        				0);
		controller.SelectThis();
	}
	
	/// <summary>
	/// Records the position and the transform for DebugDraw, then lets shipCenterer scroll the view
	/// onto the transform.
	/// </summary>
	public void FocusMapOnLocation(Transform targetTransform)
	{
		lastFocusPosition = targetTransform.position;
		lastFocusTransform = targetTransform;
		shipCenterer.CenterOn(targetTransform);
	}

	/// <summary>
	/// Creates a render texture the size of the panel's clip region and routes galaxyMapCamera into
	/// it. The UITexture displays that render texture.
	/// </summary>
	private void SetupMapRendering()
	{
		Vector3 camPos = new Vector3(scrollView.panel.worldCorners[0].x + (scrollView.panel.worldCorners[2].x - scrollView.panel.worldCorners[0].x) / 2f, scrollView.panel.worldCorners[0].y + (scrollView.panel.worldCorners[2].y - scrollView.panel.worldCorners[0].y) / 2f, -100);

		galaxyMapRenderTexture = new RenderTexture((int)scrollView.panel.finalClipRegion.z, (int)scrollView.panel.finalClipRegion.w, 16, RenderTextureFormat.ARGB32);
		galaxyMapRenderTexture.Create();
		galaxyMapCamera.targetTexture = galaxyMapRenderTexture;
		galaxyMapRenderTextureUITexture.mainTexture = galaxyMapRenderTexture;
		
		UICamera cam = galaxyMapCamera.GetComponent(typeof(UICamera)) as UICamera;
	}

	/// <summary>
	/// Runs once per component: the initialized flag makes later calls, such as the one from
	/// CreateShipIcon, return at once. It sizes the map sprite with its margin, allocates every
	/// per-tile grid at 60 by 60, creates the controller lists and the target dictionary, and
	/// instantiates the two line renderers from the prefab.
	/// </summary>
	public void Initialize()
	{
		if (initialized)
			return;
		
		// (60 + 2 * 20) * 48 = 4800 by 4800 units. The fog UV maths in Update and
		// ClearForOfWarAroundTarget rely on this margin.
		mapSprite.SetDimensions((int)((mapWidth + extraTilesOutsideMapArea * 2) * mapNodeSize), (int)((mapHeight + extraTilesOutsideMapArea * 2) * mapNodeSize));
		mapSprite.CalculateBounds();
		mapSprite.ResizeCollider();
		scrollView.InvalidateBounds();
		scrollView.RestrictWithinBounds(true);
		scrollView.UpdatePosition();
		
		galaxyMap = new GalaxyMapGridTile[galaxyMapWidth, galaxyMapHeight];
		enemyShips = new EnemyShipTypes[galaxyMapWidth, galaxyMapHeight];
		strongholds = new StrongholdTypes[galaxyMapWidth, galaxyMapHeight];
		markets = new bool[galaxyMapWidth, galaxyMapHeight];
		planetTargetGrid = new MapTarget[galaxyMapWidth, galaxyMapHeight];

		planetObjects = new List<GalaxyMapItemController>();
		enemyShipObjects = new List<GalaxyMapItemController>();
		strongholdObjects = new List<GalaxyMapItemController>();

		mapTargets = new Dictionary<MapTarget, GalaxyMapItemController>();
		// Six planet types and fourteen enemy ship types, indexed by icon or tile value minus one.
		numPlanets = new int[6];
		numShips = new int[14];

		marketAvailableTags = new List<GameObject>();

		recentlyRequestedQuestTargets = new List<MapTarget>[2];
		for (int i = 0; i < recentlyRequestedQuestTargets.Length; i++)
		{
			recentlyRequestedQuestTargets[i] = new List<MapTarget>();
		}

		// Centre of the panel's clip region. FocusMapOnController moves a focused target to this
		// point, and ZoomLerp recomputes it from the panel's world corners.
		scrollViewCenter = new Vector3(scrollView.panel.finalClipRegion.x, scrollView.panel.finalClipRegion.y);

		SetupMapRendering();

		galaxyMapRenderTexture = new RenderTexture((int)scrollView.panel.finalClipRegion.z, (int)scrollView.panel.finalClipRegion.w, 16, RenderTextureFormat.ARGB32);
		galaxyMapRenderTexture.Create();
		galaxyMapCamera.transform.position = new Vector3(scrollViewCenter.x, scrollViewCenter.y, -100);

		lineRendererInstance = (GameObject)Instantiate(lineRendererPrefab, transform.position, Quaternion.identity);
		lineRenderer = lineRendererInstance.GetComponent<LineRenderer>();

		lineRendererInstance2 = (GameObject)Instantiate(lineRendererPrefab, transform.position, Quaternion.identity);
		lineRenderer2 = lineRendererInstance2.GetComponent<LineRenderer>();

		lineRendererInstance2.SetActive(false);

		NGUITools.SetActive(onHoveredSprite, false);

		initialized = true;

		zoomAmount = 1.0f;

		hasFocusedOnStart = false;

		lineRendererInstance.transform.GetChild(0).gameObject.SetActive(false);
	}

	public void UpdateQuestGiverUIViaCoroutine()
    {
		StartCoroutine(UpdateQuestGiverUISometimeInTheFutureLol());
    }

	/// <summary>
	/// Waits until GameManager has loaded and Initialize has run. A non-client selects the first
	/// giver and builds the dropdown. A client hides the request button, the giver button's parent
	/// and the dropdown.
	/// </summary>
	private IEnumerator UpdateQuestGiverUISometimeInTheFutureLol()
    {
		while (!MonoSingletonMultiScene<GameManager>.instance.loaded || !initialized)
			yield return null;
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			OnSelectQuestGiver(0);
			RefreshQuestGiverDropdownMenu();
			RefreshQuestGiverDropdownLabel();
		}
		else
        {
			rqstMssnBttn.gameObject.SetActive(false);
			qstGvrBttn.transform.parent.gameObject.SetActive(false);
			QuestGiversDropdown.gameObject.SetActive(false);
		}
	}

	private void OnSelectQuestGiver(int questGiverType)
	{
		questGiver = (QuestGiverType)questGiverType;
		RefreshQuestGiverDropdownLabel();
	}

	/// <summary>
	/// Matches the selected text against each item label and reads the giver value from the
	/// parallel itemData list; if the two lists differ in length it does nothing. Labels include
	/// the quest count, so the match is against the full "name - n / 3" text.
	/// </summary>
	public void OnQuestGiverDropdownValueChanged(string newValue)
	{
		if (QuestGiversDropdown.itemData.Count != QuestGiversDropdown.items.Count)
		{
			return;
		}

		for (int i = 0; i < QuestGiversDropdown.items.Count; i++)
		{
			if (QuestGiversDropdown.items[i] == newValue)
			{
				questGiver = (QuestGiverType)(int)QuestGiversDropdown.itemData[i];
				Debug.Log("Set questGiver to " + questGiver);
			}
		}
	}

	/// <summary>
	/// Rebuilds the dropdown with one entry per usable giver; the second appears only when the ship
	/// has the numBarPatrons NPC. Each label reads like "name - 2 / 3", where 2 is the size of that
	/// giver's recent-quest list. The current selection is the item whose index equals the current
	/// giver's value.
	/// </summary>
	public void RefreshQuestGiverDropdownMenu()
	{
		QuestGiversDropdown.Clear();
		QuestGiversDropdown.AddItem(string.Format("{0} - {1} / 3", questGiverNames[0], GetNumActiveQuests(QuestGiverType.theCompany)), 0);
		if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasNPC(ShipNPC.numBarPatrons))
		{
			QuestGiversDropdown.AddItem(string.Format("{0} - {1} / 3", questGiverNames[1], GetNumActiveQuests(QuestGiverType.primordialAgent)), 1);
		}

		QuestGiversDropdown.value = QuestGiversDropdown.items[(int)questGiver];
	}

	public void RefreshQuestGiverDropdownLabel()
	{
		string labelText = string.Format("{0} - {1} / 3", questGiverNames[(int)questGiver], GetNumActiveQuests(questGiver));
		qstGvrLbl.text = labelText;
	}

	/// <summary>
	/// Counts only the recently requested targets still in the list. RemoveQuestFromRecentList
	/// shrinks that list as quests are dealt with.
	/// </summary>
	private int GetNumActiveQuests(QuestGiverType giverType)
	{
		return recentlyRequestedQuestTargets[(int)giverType].Count;
	}

	/// <summary>
	/// Returns the live list, not a copy, so a caller that changes it changes the quest state held
	/// here.
	/// </summary>
	public List<MapTarget> GetQuestMapTargets(QuestGiverType giverType)
	{
		return recentlyRequestedQuestTargets[(int)giverType];
	}

	/// <summary>
	/// Builds a single-triangle mesh 0.4 wide and 0.3 tall, pointing up the y axis, at z = -0.01.
	/// </summary>
	private Mesh CreateArrowHead()
	{
		Mesh arrowHead = new Mesh();
		Vector3[] vertices = new Vector3[]
		{
			new Vector3(-0.2f, 0f, -0.01f),
			new Vector3(0f, 0.3f, -0.01f),
			new Vector3(0.2f, 0f, -0.01f)
		};
		
		Vector2[] uvs = new Vector2[]
		{
			new Vector2(1,1),
			new Vector2(1,0),
			new Vector2(0,1)
		};
		int[] triangles = new int[]
		{
			0,1,2
		};
		arrowHead.vertices = vertices;
		arrowHead.uv = uvs;
		arrowHead.triangles = triangles;
		return arrowHead;
	}

	/// <summary>
	/// Runs one extra Update pass outside the normal frame loop.
	/// </summary>
	public void ForceUpdate()
	{
		Update();
	}

	public bool hoverAllowed
	{
		get{return this.isHoverAllowed;}
	}

	/// <summary>
	/// Returns the walkable members of the eight cells around the rounded point. Update uses them
	/// as alternative goals when the hovered cell is blocked, for example by a planet. Removal runs
	/// from the end, so RemoveAt never shifts an index that has not been visited yet.
	/// </summary>
	public List<Vector2> GetGridPointsAround(Vector2 gridPoint)
	{
		List<Vector2> points = new List<Vector2>(8);

		int x = (int)Mathf.Round(gridPoint.x);
		int y = (int)Mathf.Round(gridPoint.y);

		points.Add(new Vector2(x - 1, y - 1));
		points.Add(new Vector2(x, y - 1));
		points.Add(new Vector2(x + 1, y - 1));
		points.Add(new Vector2(x - 1, y));
		points.Add(new Vector2(x + 1, y));
		points.Add(new Vector2(x - 1, y + 1));
		points.Add(new Vector2(x, y + 1));
		points.Add(new Vector2(x + 1, y + 1));

		for (int i = points.Count - 1; i >= 0; i--)
		{
			if (!PointWalkable(points[i]))
			{
				points.RemoveAt(i);
			}
		}

		return points;
	}

	/// <summary>
	/// Converts grid cells to A* path space with the same formula as GridToPathCoords: node size
	/// 0.48, grid centred at x = 100. Cell (0, 0) becomes (85.84, 0, -14.16).
	/// </summary>
	public List<Vector3> Get3DGridPoints(List<Vector2> gridPoints)
	{
		List<Vector3> gridPointsLocal = new List<Vector3>();

		foreach (Vector2 vec in gridPoints)
		{
			Vector3 sv3 = new Vector3(100, 0, 0) 
				- new Vector3((float)mapWidth * ((float)mapNodeSize/100f) / 2, 0, (float)mapHeight * ((float)mapNodeSize/100f) / 2) 
				+ new Vector3(vec.x * ((float)mapNodeSize/100f) + ((float)mapNodeSize/100f) / 2, 0, vec.y * ((float)mapNodeSize/100f) + ((float)mapNodeSize/100f) / 2);

			gridPointsLocal.Add(sv3);
		}
		return gridPointsLocal; 
	}

	/// <summary>
	/// Resetting the cached goal makes the next hovered frame request a new path, because Update
	/// only asks the seeker when the hovered cell differs from lastPathGoalPos.
	/// </summary>
	public void RecalculateHoverPath()
	{
		lastPathGoalPos = Vector3.zero;
	}

	/// <summary>
	/// Grid cell of the last path request. A request is made only when the hovered cell changes,
	/// not every frame.
	/// </summary>
	private Vector2 lastPathGoalPos = Vector2.zero;
	private int lastHoverGridX = -1;
	private int lastHoverGridY = -1;

	/// <summary>
	/// Per-frame driver, skipped until GameManager has loaded and while a level load runs. In order
	/// it starts a pending rebuild, tracks mouse movement for double clicks, and pushes the ship
	/// position and fog radius to the fog material. It then handles hover (highlight, fog
	/// visibility, hovered item, path request, tooltip, double-click move) or clears it. Finally it
	/// applies wheel zoom, focuses the ship once, reveals market tags, rebuilds the fog when
	/// flagged and culls off-screen items.
	/// </summary>
	void Update()
	{

		if(MonoSingletonMultiScene<GameManager>.instance == null || !MonoSingletonMultiScene<GameManager>.instance.loaded)
        {
			return;
		}

		if(LoadingScreenHandler.instance.LevelLoadInProgress)
        {
			return;
        }

		if(inspectedTarget == null)
        {
			GalaxyMapMinimapHandler.instance.DeactivateMinimap();
        }

		// The flag is cleared right after the coroutine starts, so the rebuild starts only once.
		// InstantiateThis clears it again when it finishes.
		if(instantiateThis)
		{
			
			GalaxyMapMinimapHandler.instance.DeactivateMinimap();
			StartCoroutine(InstantiateThis());
			instantiateThis = false;
		}

		lastMousePos = mousePos;
		mousePos = Input.mousePosition;

		// A move of more than 4 pixels between frames zeroes lastHoverClick, so the next click is
		// treated as a first click.
		if (lastMousePos != mousePos)
		{
			float dist = Vector2.Distance(lastMousePos, mousePos);

			if (dist > 4.0f)
			{
				lastHoverClick = 0.0f;
			}
		}

		if(MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.ship != null)
		{
			var ship = MonoSingletonMultiScene<GameManager>.instance.ship;

			// Converts the ship's grid position to a UV over the whole sprite, margin included.
			// With the sprite 4800 wide and the map 2880, x = 0.2 + (mapX / 60) * 0.6, so mapX =
			// 30 gives 0.5.
			Vector3 localPos = new Vector3(ship.mapX / galaxyMapWidth, ship.mapY / galaxyMapHeight, 0);
			float mapWidth = galaxyMapWidth * mapNodeSize;
			float mapHeight = galaxyMapHeight * mapNodeSize;
			localPos.x = 0.5f * (mapSprite.width - mapWidth) / mapSprite.width + (localPos.x * mapWidth) / mapSprite.width;
			localPos.y = 0.5f * (mapSprite.height - mapHeight) / mapSprite.height + (localPos.y * mapHeight) / mapSprite.height;

			if(fogSprite.drawCall != null)
			{
				// The material is created once, copies the properties of the sprite's existing
				// material if there is one, and is assigned to the sprite. Every frame the ship
				// position and radius are set on it and copied onto the draw call's dynamic
				// material.
				if(dynamicMaterial == null)
				{
					dynamicMaterial = new Material(Shader.Find("PixelMarines/GalaxyMapFog 0"));
					if (fogSprite.material != null)
					{
						dynamicMaterial.CopyPropertiesFromMaterial(fogSprite.material);
					}
					fogSprite.material = dynamicMaterial;
				}
				
				dynamicMaterial.SetTexture("_MainTex", fogOfWarTexture);
				dynamicMaterial.SetVector("_ShipPosition", localPos);
				dynamicMaterial.SetVector("_TheOtherSide", localPos);
				// The base radius 24 / 10000 = 0.0024 is doubled by radNoisRedu and doubled again
				// by spacTimFollowRadar, up to 0.0096. visibleRadius below takes the square root
				// of the same value.
				dynamicMaterial.SetFloat("_FogRadius", 24f / 10000f * (TechTree.host.radNoisRedu.achieved ? 2f : 1f) * (TechTree.host.spacTimFollowRadar.achieved ? 2f : 1f));
				if(fogSprite.drawCall != null)
				{
					fogSprite.drawCall.dynamicMaterial.CopyPropertiesFromMaterial(dynamicMaterial);
				}
			}
		}


		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary == false)
		{
			DeactivateLineRenderer();
		}


		// Safety measure --> If NGUI detects a mouse hovering on top of an object. This is not true during normal mouse-hover --> Therefore we check this
		isVisibleSpotHovered = false;
		Vector3 hitPoint;

		// Hover handling needs every blocking state off: no salvaging, ship removal or distress;
		// the quest screen open on its map tab; the cursor over the panel; the fog texture
		// present; the chat window and options panel not under the mouse; and NGUI's hit object on
		// this map's layer.
		if (!SalvageManager.instance.salvagingActive && !SalvageManager.instance.shipBeingRemoved && !MonoSingleton<DistressHandler>.instance.distress && QuestScreen.instance.visible
			&& QuestScreen.instance.curTab == QuestScreen.Tab.map && CursorInsideMapArea(out hitPoint)
			&& fogTextureCreated && !MonoSingletonMultiScene<ChatWindow>.instance.IsMouseOverActiveWindow && !MainScreenHandler.instance.OptionsPanel.activeInHierarchy
			&& UICamera.hitObject.layer == gameObject.layer)
		{
			isMapHovered = true;
			Vector3 worldCorner0 = scrollView.panel.worldCorners[0];
			Vector3 worldCorner2 = scrollView.panel.worldCorners[2];
			Rect worldRect = new Rect(worldCorner0.x, worldCorner0.y, worldCorner2.x - worldCorner0.x, worldCorner2.y - worldCorner0.y);
			
			// The cursor's position within the panel, 0 to 1 on each axis, is mapped through the
			// render camera's viewport to a world point on the map.
			float xRel = ((hitPoint.x - worldCorner0.x) / worldRect.width);
			float yRel = ((hitPoint.y - worldCorner0.y) / worldRect.height);
			if(GalaxyMapCameraController.instance == null)
            {
				Debug.Log("instance nulli");
            }
			if (GalaxyMapCameraController.instance.renderCameraCam == null)
            {
				Debug.Log("camcam null");
            }
			var temppos = GalaxyMapCameraController.instance.renderCameraCam.ViewportToWorldPoint(new Vector3(xRel, yRel, 0f));
			temppos.z = 1.49f;
			tileHoverSpriteGO.transform.position = temppos;

			// Utils.FloorFloatToPrecision with a precision of one tile (48), plus half a tile,
			// gives the tile-centre position that the highlight and the grid conversion below use.
			Vector3 tempLocalPos = tileHoverSpriteGO.transform.localPosition;
			tempLocalPos.x = Utils.FloorFloatToPrecision((tempLocalPos.x), mapNodeSize) + mapNodeSize / 2;
			tempLocalPos.y = Utils.FloorFloatToPrecision((tempLocalPos.y), mapNodeSize) + mapNodeSize / 2;


			// Fog pixel under the snapped tile centre, using the same margin-aware mapping as the
			// shader. The local x is shifted by 1440 + 960 = 2400, divided by 4800 and scaled to
			// 2048, so tile 0's centre at -1416 gives pixel 419.
			Vector2 diserableTexturePosition = new Vector2((int)(((tempLocalPos.x + mapWidth * mapNodeSize / 2 + (mapSprite.width - mapWidth * mapNodeSize) / 2) / (mapSprite.width)) * fogOfWarTexture.width),
				(int)(((tempLocalPos.y + mapHeight * mapNodeSize / 2 + (mapSprite.height - mapHeight * mapNodeSize) / 2) / (mapSprite.height)) * fogOfWarTexture.height));
			// Radius around the ship that counts as visible, in sprite-local units. It is the
			// square root of the fog radius, scaled by 1 / 0.6 to go from whole-sprite UV to
			// map-only UV, times the 2880-unit map width, plus a third of a tile. With no
			// technology: sqrt(0.0024) = 0.049, then * 1.667 * 2880 = 235, then + 16 = 251, a
			// little over five tiles.
			float visibleRadius = Mathf.Sqrt(24f / 10000f * (TechTree.host.radNoisRedu.achieved ? 2f : 1f) * (TechTree.host.spacTimFollowRadar.achieved ? 2f : 1f)) * fogOfWarTexture.width / (fogOfWarTexture.width - fogOfWarTexture.width *
																																((mapSprite.width - mapWidth * mapNodeSize) / (mapSprite.width))) * mapWidth * mapNodeSize + mapNodeSize / 3;
			Vector2 shipPos = new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX * mapNodeSize, MonoSingletonMultiScene<GameManager>.instance.ship.mapY * mapNodeSize);
			Vector2 mousePos = new Vector2(tempLocalPos.x + mapWidth * mapNodeSize / 2, tempLocalPos.y + mapHeight * mapNodeSize / 2);
			if (diserableTexturePosition.x >= 0 && diserableTexturePosition.x < fogOfWarTexture.width &&
				diserableTexturePosition.y >= 0 && diserableTexturePosition.y < fogOfWarTexture.height)
			{
				// A cell counts as visible when its fog pixel has been cleared at least in part
				// (alpha below 253) or when it lies within the visible radius of the ship.
				if (fogOfWarPixels[(int)(diserableTexturePosition.y * fogOfWarTexture.width + diserableTexturePosition.x)].a < 253 ||
					(Vector2.Distance(mousePos, shipPos) < visibleRadius))
				{
					
					isVisibleSpotHovered = true;
				}
			}

			Vector2 mouseGridPos = LocalToGridCoords(tempLocalPos);
			Vector2 shipGridPos = GetShipGridPosition();

			bool pointWalkable = PointWalkable(mouseGridPos);

			curHoverGridX = (int)Mathf.Round(mouseGridPos.x);
			curHoverGridY = (int)Mathf.Round(mouseGridPos.y);

			// Tracks the item under the cursor. When the cursor moves to another item or to an
			// empty cell, the previous item is told its hover has ended.
			MapTarget hovertarget = GetMapTargetAtGridPoint(curHoverGridX, curHoverGridY);
			if (hovertarget != null)
			{
				GalaxyMapItemController hoverController = GetTargetController(hovertarget);
				if (hoveredMapItem != null && hoverController != hoveredMapItem)
				{
					hoveredMapItem.OnMouseHover(false);
				}
				hoveredMapItem = hoverController;
			}
			else if (hoveredMapItem != null)
			{
				hoveredMapItem.OnMouseHover(false);
				hoveredMapItem = null;
			}

			// Path requests, tooltips, highlights and moves run only when this instance is not a
			// network client.
			if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
				// Check if we can calculate a path based on the current mouse position.
				// We do not want to calculate a path based on the tile the ship is standing on.
				if (shipGridPos == mouseGridPos && hoverPath != null && MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary && isHoverAllowed)
				{
					DeactivateLineRenderer();
					hoverPath = null;
					lastPathGoalPos = Vector2.zero;
				}

				// A new path is requested once per newly hovered cell, and only while the ship is
				// stationary, hovering is allowed, no docked player locks the fleet and no caution
				// box is open. The ship's start uses mapX and mapY without the half-node offset;
				// the goal uses the cell centre.
				if (mouseGridPos != lastPathGoalPos && shipGridPos != mouseGridPos && MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary && isHoverAllowed && !IsLockedToCurrentPosition() && !CautionBox.instance.visible)
				{

					Vector3 mousePosLocal = new Vector3(100, 0, 0)
						- new Vector3((float)mapWidth * ((float)mapNodeSize/100f) / 2, 0, (float)mapHeight * ((float)mapNodeSize / 100f) / 2)
						+ new Vector3(mouseGridPos.x * ((float)mapNodeSize / 100f) + ((float)mapNodeSize / 100f) / 2, 0, mouseGridPos.y * ((float)mapNodeSize / 100f) + ((float)mapNodeSize / 100f) / 2);

					Vector3 shipPosLocal = new Vector3(100, 0, 0)
						- new Vector3((float)mapWidth * ((float)mapNodeSize/100f) / 2, 0, (float)mapHeight * ((float)mapNodeSize/100f) / 2)
						+ new Vector3(MonoSingletonMultiScene<GameManager>.instance.ship.mapX * ((float)mapNodeSize/100f), 0, MonoSingletonMultiScene<GameManager>.instance.ship.mapY * ((float)mapNodeSize/100f));

					// A walkable goal gets a direct path. A blocked goal gets a multi-target path
					// to its walkable neighbours, with pathsForAll set to false. Both requests
					// finish in OnHoverPathComplete.
					if (pointWalkable)
					{
						pathSeeker.StartPath(shipPosLocal, mousePosLocal, OnHoverPathComplete);
						lastPathGoalPos = mouseGridPos;
					}
					else
					{
						List<Vector2> gridPoints = GetGridPointsAround(mouseGridPos);
						List<Vector3> gridPointsLocal = Get3DGridPoints(gridPoints);

						pathSeeker.StartMultiTargetPath(shipPosLocal, gridPointsLocal.ToArray(), false, OnHoverPathComplete);
						lastPathGoalPos = mouseGridPos;
					}
				}

				// Never allow a hover if we're currently hovering over a tile our ship occupies.
				if ((int)shipGridPos.x == curHoverGridX && (int)shipGridPos.y == curHoverGridY)
				{
					// Affects only the rest of this frame; the flag is recomputed at the end of
					// Update.
					isHoverAllowed = false;
				}

				// Toggle ToolTips if the parameters say so
				if (hoverAllowed)
				{
					// An item under the cursor shows its own hover instead of the path tooltip.
					// The path tooltip appears only for a walkable cell that has a path.
					if(hoveredMapItem != null)
                    {
						ToggleHoverToolTip(false);
						hoveredMapItem.OnMouseHover(true);
					}
					else if (hoverPath != null && pointWalkable)
					{
						ToggleHoverToolTip(true);
					}
				}
				else
				{
					ToggleHoverToolTip(false);
					if (hoveredMapItem != null)
					{
						hoveredMapItem.OnMouseHover(false);
					}

					if (IsLockedToCurrentPosition())
					{
						// Moving the cached goal to (-1, -1) makes the next allowed frame see a
						// different cell, so a fresh path is requested once the lock clears.
						mouseGridPos = new Vector2(-1, -1);
						lastPathGoalPos = mouseGridPos;
						DeactivateLineRenderer();
					}
				}

				// Toggle player tile sprite visibility
				if (MonoSingletonMultiScene<GameManager>.instance.ship.fuel >= MonoSingletonMultiScene<GameManager>.instance.ship.FuelNeededForPath(hoverPath))
				{
					// Shows the normal highlight when fuel covers the hover path and the no-fuel
					// highlight otherwise, toggling objects only when the state changes. The (1,
					// -1) offset nudges the sprite relative to the tile centre.
					if (!tileHoverSpriteGO.activeInHierarchy)
					{
						NGUITools.SetActive(tileHoverSpriteGO, true);
						if (tileHoverSpriteNoFuelGO.activeInHierarchy)
						{
							NGUITools.SetActive(tileHoverSpriteNoFuelGO, false);
						}
					}
					tileHoverSpriteGO.transform.localPosition = tempLocalPos - new Vector3(1, -1, 0);
				}
				else
				{
					if (!tileHoverSpriteNoFuelGO.activeInHierarchy)
					{
						NGUITools.SetActive(tileHoverSpriteNoFuelGO, true);
						if (tileHoverSpriteGO.activeInHierarchy)
						{
							NGUITools.SetActive(tileHoverSpriteGO, false);
						}
					}
					tileHoverSpriteNoFuelGO.transform.localPosition = tempLocalPos - new Vector3(1, -1, 0);
				}

				// Allow for destinations only if the mouse double clicked.
				if (Input.GetKeyUp(KeyCode.Mouse0))
				{
					// A mouse-up within 0.5 s of the previous one counts as a double click if the
					// ship is stationary, the hover path is longer than 0.1 and no UI blocker is
					// active. Any other mouse-up only records the time for the next click.
					if (Time.time - lastHoverClick < 0.5f &&
						MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.ship != null &&
						hoverPath != null &&
						MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary &&
						hoverPath.GetTotalLength() > 0.1f &&
						!uiBlocker.activeInHierarchy)	// Show NGUI uiblockers is used to turn off button processing on the main screen.
					{
						// Overburdened cargo or crew blocks the move and shows an explanation
						// instead of setting the path.
						if (Singleton<InventoryManager>.instance.IsInventoryOverburdened)
						{
							CautionBox.instance.Display("SHIP OVERBURDENED", "The ship's cargo space is too full. To be able to move again, you must clear out the offending inventory tabs or install a ship module that increases your inventory capacity.", null, "OK");
						}
						else if (Singleton<CrewManager>.instance.IsOverburdened)
						{
							string text = string.Format("The ship houses too many privateers ({0} / {1}). To be able to move again, you must disintegrate all the excess crew members or install a ship module that increases your crew capacity.", Singleton<CrewManager>.instance.crew.Count, Singleton<CrewManager>.instance.CrewMaxCapacity);

							CautionBox.instance.Display("SHIP OVERBURDENED", text, null, "OK");
						}
						else 
						{
							if (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
							{
								horverTweenPlayer.Play(true);

								// Outside the tutorial, a move needs enough fuel according to
								// FuelConverter, hover allowed and no docked-player lock.
								// Otherwise only a click sound plays, plus a dialog when the lock
								// is the cause.
								if (MonoSingleton<FuelConverter>.instance.HasEnoughFuel(MonoSingletonMultiScene<GameManager>.instance.ship.FuelNeededForPath(hoverPath)) && hoverAllowed && !IsLockedToCurrentPosition())
								{
									MonoSingletonMultiScene<GameManager>.instance.ship.SetPath(hoverPath);
								}
								else
								{
									if(IsLockedToCurrentPosition())
                                    {
										CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO MOVE"), Language.GetTranslationByOriginal("Can't move the fleet while a player is still docked with the market station."), null, Language.GetTranslationByOriginal("OK"));
									}

									AudioHandler.instance.UIPlayButtonClickSound(MetagameSound.click09);
								}
							}
							else
							{
								// In the tutorial galaxy a move is accepted only when the clicked
								// cell is next to (25, 26) or (27, 25), where
								// GenerateTutorialGalaxy places the wormhole and the planet, and
								// the galaxy map has been introduced.
								bool nextToTarget = PositionNextToPosition(new Vector2(25, 26), mouseGridPos) || PositionNextToPosition(new Vector2(27, 25), mouseGridPos);

								Debug.Log(nextToTarget);

								if (nextToTarget && TutorialManager.instance.shipManagementTutorial.isGalaxyMapIntroduced)
								{
									MonoSingletonMultiScene<GameManager>.instance.ship.SetPath(hoverPath);
								}
								else
								{
									AudioHandler.instance.UIPlayButtonClickSound(MetagameSound.click09);
								}
							}
						}
					}
					else
					{
						lastHoverClick = Time.time;
					}
				}
			}
		}
		else
		{
			if (hoveredMapItem != null)
			{
				hoveredMapItem.OnMouseHover(false);
				hoveredMapItem = null;
			}

			if (tileHoverSpriteGO.activeInHierarchy)
			{
				NGUITools.SetActive(tileHoverSpriteGO, false);
			}

			
			DeactivateLineRenderer(); 
			ToggleHoverToolTip(false);

			isMapHovered = false;
		}

		// Derived after the hover block from this frame's hover and fog checks; the hover block of
		// the next frame reads it.
		isHoverAllowed = mapHovered && visibleSpotHovere;

		lastHoverGridX = curHoverGridX;
		lastHoverGridY = curHoverGridY;

		// Zoom follows the wheel only while the cursor is over the map on the world-map screen and
		// the quest screen's map border is visible. The wheel axis times 2.5 moves the target, so
		// an axis value of 0.1 adds 0.25, before clamping to 0.9..1.8.
		if(!SalvageManager.instance.salvagingActive && !SalvageManager.instance.shipBeingRemoved && !MonoSingleton<DistressHandler>.instance.distress &&
			CursorInsideMapArea(out hitPoint) && MonoSingleton<MetaGameHandler>.instance.visibleScreen.screen == MetaGameScreen.Screen.worldMap && QuestScreen.instance.mapBorder.activeInHierarchy)
		{
			zoomTargetAmount += mouseWheelZoomFactor * Input.GetAxis("Mouse ScrollWheel");

			if (zoomTargetAmount > 1.8f)
			{
				zoomTargetAmount = 1.8f;
			}

			if (zoomTargetAmount < 0.9f)
			{
				zoomTargetAmount = 0.9f;
			}

			if (zoomTargetAmount != zoomAmount)
			{
				// ZoomLerp is restarted by name so only one copy runs. Update restarts it every
				// frame in which the current and target amounts differ.
				StopCoroutine("ZoomLerp");
				StartCoroutine("ZoomLerp");
			}
		}

		// Focuses on the ship once, on the first frame its sprite exists. Initialize resets the
		// flag.
		if(!hasFocusedOnStart && MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance != null)
		{
			FocusMapOnLocation(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform);
			hasFocusedOnStart = true;
		}

		if(TechTree.host != null && TechTree.host.tradFrequSign.achieved && !marketsRevealed)
        {
			foreach(var tag in marketAvailableTags)
			{
				NGUITools.SetActive(tag, true);
			}
			marketsRevealed = true;
		}

		// Builds the fog texture on the first loaded frame, and rebuilds it whenever
		// fogofWarInitialized has been cleared.
		if(!fogofWarInitialized)
        {
			InitializeFogOfWar();
		}	

		// Visibility culling runs every frame over all four item lists.
		ToggleVisibleObjects();


		DebugDraw();
	}

	/// <summary>
	/// The range check and the planet lookup read curHoverGridX and curHoverGridY, while the market
	/// and wormhole scans compare with x and y; Update passes those same values. Planets come
	/// first, then markets, then the wormhole, and the result is null when nothing is there.
	/// </summary>
	public MapTarget GetMapTargetAtGridPoint(int x, int y)
	{
		if (curHoverGridX < 0 || curHoverGridY < 0 || curHoverGridX >= galaxyMapWidth || curHoverGridY >= galaxyMapHeight)
		{
			return null;
		}

		MapTarget target = planetTargetGrid[curHoverGridX, curHoverGridY];
		if (target == null)
		{
			foreach (GalaxyMapItemController market in marketStationObjects)
			{
				if (market.target != null && market.target.x == x && market.target.y == y)
				{
					return market.target;
				}
			}

			if (wormholeController != null && wormholeController.target != null && wormholeController.target.x == x && wormholeController.target.y == y)
			{
				return wormholeController.target;
			}
		}
		return target;
	}

	/// <summary>
	/// Draws scene-view debug lines: magenta at the stored focus position and green at the focus
	/// transform's current position.
	/// </summary>
	private void DebugDraw()
	{
		UnityEngine.Debug.DrawLine(lastFocusPosition, lastFocusPosition + new Vector3(0.5f, 0.5f, 0) * 0.5f, Color.magenta);
		if (lastFocusTransform != null)
		{
			UnityEngine.Debug.DrawLine(lastFocusTransform.position, lastFocusTransform.position + new Vector3(0.5f, 0.5f, 0) * 0.5f, Color.green);
		}
	}

	public void FocusMapOnShip()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance != null)
		{
			FocusMapOnLocation(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform);
		}
	}

	/// <summary>
	/// bossTarget is set by InstantiateThis. Nothing happens before that, or when the boss target
	/// has no controller.
	/// </summary>
	public void FocusMapOnBossPlanet()
	{
		if (bossTarget != null)
		{
			GalaxyMapItemController mapFocusalTarget = GetItemController(bossTarget);
			if (mapFocusalTarget != null)
			{
				FocusMapOnLocation(mapFocusalTarget.transform);
			}
		}
	}

	/// <summary>
	/// Hides every item whose sprite lies outside the render camera's viewport and shows it again
	/// when it comes back. ToggleVisibility calls NGUITools.SetActive only when the state changes.
	/// </summary>
	private void ToggleVisibleObjects()
	{
		foreach (GalaxyMapItemController item in planetObjects)
		{
			ToggleVisibility(item);
		}
		foreach (GalaxyMapItemController item in enemyShipObjects)
		{
			ToggleVisibility(item);
		}
		foreach (GalaxyMapItemController item in strongholdObjects)
		{
			ToggleVisibility(item);
		}
		foreach (GalaxyMapItemController item in marketStationObjects)
		{
			ToggleVisibility(item);
		}
	}

	private void ToggleVisibility(GalaxyMapItemController item)
	{
		bool visible = IsItemVisible(item);
		if (visible != item.gameObject.activeSelf)
		{
			NGUITools.SetActive(item.gameObject, visible, false);
		}
	}

	/// <summary>
	/// Inside means a viewport position between 0 and 1 on both axes, checked only at the item's
	/// transform position.
	/// </summary>
	private bool IsItemVisible(GalaxyMapItemController item)
	{
		Vector3 pos = GalaxyMapCameraController.instance.renderCameraCam.WorldToViewportPoint(item.transform.position);
		return pos.x >= 0f && pos.x <= 1f && pos.y >= 0f && pos.y <= 1f;
	}

	//Optimization note: fog of war could use some optimization.
	Texture2D fogOfWarTexture = null;
	/// <summary>
	/// CPU copy of the fog texture's pixels, in rows with index y * 2048 + x. DrawCircle edits this
	/// copy; callers must call SetPixels32 and Apply before the change shows.
	/// </summary>
	Color32[] fogOfWarPixels;

	/// <summary>
	/// Creates the 2048-pixel square fog texture on first use. It then resets every pixel to opaque
	/// black and clears circles around claimed or visited planets (51 px), planets with a quest (20
	/// px) and unclaimed boss planets (25 px); only the first matching case applies to each planet.
	/// Markets are cleared again when the radar technology is already owned, since the full reset
	/// erased the circles OnAchieveNewTechnology drew.
	/// </summary>
	private void InitializeFogOfWar()
    {
		if (fogOfWarTexture == null)
		{
			fogOfWarTexture = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
			fogOfWarTexture.filterMode = FilterMode.Trilinear;
			fogOfWarPixels = fogOfWarTexture.GetPixels32();
			isFogTextureCreated = true;
		}

		int texWidth = fogOfWarTexture.width;
		int texHeight = fogOfWarTexture.height;
		for (int y = 0; y < texHeight; y++)
		{
			for (int x = 0; x < texWidth; x++)
			{
				fogOfWarPixels[y * texWidth + x] = new Color32(0, 0, 0, 255);
			}
		}

		foreach (PlanetTarget target in Singleton<MapManager>.instance.galaxy.planets)
		{
			if (target.claimed || target.previouslyVisited)
			{
				ClearForOfWarAroundTarget(target, claimedTargetFogRadius);
			}
			else if (target.quest != null)
			{
				ClearForOfWarAroundTarget(target, planetQuestFogRadius);
			}
			else if (target.HasBoss(true) && !target.claimed)
			{
				ClearForOfWarAroundTarget(target, strongEnergyTargetFogRadius);
			}
		}

		if(TechTree.host.spacTimFollowRadar.achieved)
		{
			this.OnAchieveNewTechnology(TechTree.host, TechTree.host.spacTimFollowRadar);
        }

		// One upload after all circles are drawn, rather than one per target.
		fogOfWarTexture.SetPixels32(fogOfWarPixels);
		fogOfWarTexture.Apply();
		
		fogSprite.mainTexture = fogOfWarTexture;
		fogofWarInitialized = true;
	}

	/// <summary>
	/// Converts the target's tile centre to a UV over the whole sprite, margin included. Tile 0
	/// gives 0.2 + (0.5 / 60) * 0.6 = 0.205, which is pixel 419 of 2048.
	/// </summary>
	private void ClearForOfWarAroundTarget(MapTarget target, float radius)
	{
		Vector2 targetPos = new Vector2((float) (target.x + 0.5f) / galaxyMapWidth, (float) (target.y + 0.5f) / galaxyMapHeight);
		float mapWidth = galaxyMapWidth * mapNodeSize;
		float mapHeight = galaxyMapHeight * mapNodeSize;
		targetPos.x = 0.5f * (mapSprite.width - mapWidth) / mapSprite.width + (targetPos.x * mapWidth) / mapSprite.width;
		targetPos.y = 0.5f * (mapSprite.height - mapHeight) / mapSprite.height + (targetPos.y * mapHeight) / mapSprite.height;
		DrawCircle(targetPos, radius);
	}

	/// <summary>
	/// Clears a disc of radius * 2048 pixels around pos, inside a bounding box clamped to the
	/// texture. Pixels more than 10 inside the rim become fully transparent, and the outer 10 fade:
	/// with a 51-pixel radius, a pixel at distance 45 keeps 0.4 of its old alpha. Alpha only ever
	/// decreases, so overlapping circles never bring fog back.
	/// </summary>
	private void DrawCircle(Vector2 pos, float radius)
	{
		int newpixx = (int)(fogOfWarTexture.width * pos.x);
		int newpixy = (int)(fogOfWarTexture.height * pos.y);

		int newpixsize = (int)(fogOfWarTexture.width * radius);
		int startX = Mathf.Max(0, newpixx - newpixsize);
		int startY = Mathf.Max(0, newpixy - newpixsize);
		int endX = Mathf.Min(fogOfWarTexture.width, newpixx + newpixsize);
		int endY = Mathf.Min(fogOfWarTexture.height, newpixy + newpixsize);

		for (int y = startY; y < endY; y++)
		{
			for (int x = startX; x < endX; x++)
			{
				float dist = Vector2.Distance(new Vector2((float)x, (float)y), new Vector2((float)newpixx, (float)newpixy));
				if (dist < newpixsize)
				{
					float olda = fogOfWarPixels[y * fogOfWarTexture.width + x].a / 255f;
					fogOfWarPixels[y * fogOfWarTexture.width + x].a = (byte)(dist > newpixsize - 10 ? olda * 255f * (10f - newpixsize + (float)dist) / 10f : 0f);
				}
			}
		}
	}

	/// <summary>
	/// A newly claimed target gets its 51-pixel circle drawn in place and uploaded. DrawCircle can
	/// only lower alpha, so an unclaimed target is handled by flagging a full rebuild in Update on
	/// the next frame.
	/// </summary>
	public void OnMapTargetClaimedChange(MapTarget target, bool claimed)
	{
		if (claimed)
		{
			ClearForOfWarAroundTarget(target, claimedTargetFogRadius);
			fogOfWarTexture.SetPixels32(fogOfWarPixels);
			fogOfWarTexture.Apply(false);
		}
		else
		{
			fogofWarInitialized = false;
		}
	}

	/// <summary>
	/// Shrinks the sprite bounds by the 20-tile margin on each side, 1920 units in total, scaled by
	/// the sprite's local scale. A 4800 size gives 2880 at scale 1, with the centre unchanged.
	/// </summary>
	public Bounds GetMapBounds()
	{
		Bounds bounds = mapSprite.CalculateBounds();
		Vector3 inset = new Vector3((bounds.size.x - extraTilesOutsideMapArea * 2 * mapNodeSize) * mapSprite.transform.localScale.x,
			                        (bounds.size.y - extraTilesOutsideMapArea * 2 * mapNodeSize) * mapSprite.transform.localScale.y,
			                        bounds.size.z * mapSprite.transform.localScale.z);

		Vector3 min = bounds.center - inset/2;
		Vector3 max = bounds.center + inset/2;

		bounds.SetMinMax(min, max);
		return bounds;
	}

	/// <summary>
	/// True while ZoomLerp runs; MoveLineRenderer pauses while it is set.
	/// </summary>
	bool zooming = false;
	/// <summary>
	/// Moves zoomAmount toward the target by 0.3 * 2.5 = 0.75 per second without overshooting. Each
	/// step applies it as the scale of the map sprite and the trail, and sets the grid clip region
	/// to 7000 by 7200 times the amount. The loop repeats only while zoomAmount is below the
	/// target; a zoom-out step runs once per start, and Update starts the coroutine again each
	/// frame until the amounts meet.
	/// </summary>
	IEnumerator ZoomLerp()
	{
		lineRendererInstance.gameObject.SetActive(false);
		zooming = true;
		do
        {
			((UIGalaxyScrollView)scrollView).ForceCalculateBounds();

			if (zoomTargetAmount < zoomAmount)
			{
                zoomAmount -= 0.3f * Time.deltaTime * mouseWheelZoomFactor;
				if (zoomAmount < zoomTargetAmount)
				{
					zoomAmount = zoomTargetAmount;
				}
			}
			else
			{
				zoomAmount += 0.3f * Time.deltaTime * mouseWheelZoomFactor;
				if (zoomAmount > zoomTargetAmount)
				{
					zoomAmount = zoomTargetAmount;
				}
			}

			// Re-centres scrollViewCenter on the panel's current world corners on every step.
			scrollViewCenter = new Vector3(scrollView.panel.worldCorners[0].x + (scrollView.panel.worldCorners[2].x - scrollView.panel.worldCorners[0].x) / 2f,
				scrollView.panel.worldCorners[0].y + (scrollView.panel.worldCorners[2].y - scrollView.panel.worldCorners[0].y) / 2f, 
				scrollView.panel.worldCorners[0].z + (scrollView.panel.worldCorners[2].z - scrollView.panel.worldCorners[0].z) / 2f);
			
			Vector3 localCenter1 = mapSprite.transform.InverseTransformPoint(scrollViewCenter);

			mapSprite.transform.localScale = new Vector3(zoomAmount, zoomAmount, zoomAmount);

			lineRendererInstance.transform.localScale = new Vector3(zoomAmount, zoomAmount, zoomAmount);
			gridScrollView.panel.baseClipRegion = new Vector4(gridScrollView.panel.baseClipRegion.x, gridScrollView.panel.baseClipRegion.y, 7000 * zoomAmount, 7200 * zoomAmount);

			Vector3 localCenter2 = mapSprite.transform.InverseTransformPoint(scrollViewCenter);
			fogSprite.UpdateAnchors();
			yield return null;
		}
		while (zoomAmount < zoomTargetAmount);
		zooming = false;
	}

	/// <summary>
	/// Floors the ship's fractional map position, so a ship at (30.5, 12.5) is on cell (30, 12).
	/// </summary>
	public Vector2 GetShipGridPosition()
	{
		return new Vector2(Mathf.FloorToInt(MonoSingletonMultiScene<GameManager>.instance.ship.mapX), Mathf.FloorToInt(MonoSingletonMultiScene<GameManager>.instance.ship.mapY));
	}

	/// <summary>
	/// Grid cell of the path's final vertex, rounded. A null or empty path gives (0, 0).
	/// </summary>
	public Vector2 GetLastPathNodeGridPosition(Pathfinding.Path p)
	{
		if (p == null || p.vectorPath == null)
        {
			return Vector2.zero;
        }
		if (p.vectorPath.Count > 0)
		{
			Vector2 pathPos = PathToGridCoords(p.vectorPath[p.vectorPath.Count - 1]);
			return new Vector2(Mathf.RoundToInt(pathPos.x), Mathf.RoundToInt(pathPos.y));
		}

		return Vector2.zero;
	}

	/// <summary>
	/// Seeker callback. The path is accepted only if it has no error and ends on a cell other than
	/// the ship's; then the trail and tooltip start. Otherwise the path is cleared and both are
	/// hidden.
	/// </summary>
	public void OnHoverPathComplete(Pathfinding.Path p)
	{
		Vector2 shipGridPos = GetShipGridPosition();
		Vector2 lastNodePos = GetLastPathNodeGridPosition(p);

		if (!p.error && shipGridPos != lastNodePos)
		{
			// Update the hover path.
			hoverPath = p;
			ActivateLineRenderer();
			ToggleHoverToolTip(true);
		}
		else
		{
			hoverPath = null;
			DeactivateLineRenderer();
			ToggleHoverToolTip(false);
		}
	}

	/// <summary>
	/// Fuel needed for the hover path from the ship, halved when trajectory solving applies, and 0
	/// when there is no path.
	/// </summary>
	public float GetFuelNeededForHoverPath()
    {
		if (hoverPath == null)
		{
			return 0;
		}

		float extraFuelCost = MonoSingletonMultiScene<GameManager>.instance.ship.FuelNeededForPath(hoverPath);

		if (IsTrajectorySolvingHappening(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition, hoverPath))
		{
			extraFuelCost *= 0.5f;
		}

		return extraFuelCost;
	}

	/// <summary>
	/// Builds the tooltip cost text with NGUI colour codes: grey labels, red amounts the ship
	/// cannot cover and green amounts it can. Fuel and matter are rounded up to one decimal, so
	/// fuel 2.31 shows 2.4. Matter costs 6.2 times the fuel and research points 50 times,
	/// truncated, so 2.31 fuel means 14.4 matter and 115 RP. Returns null with no path, a path
	/// shorter than 0.1, or a missing ship or tech tree.
	/// </summary>
	public string GetHoverPathResourceCostText()
	{
		if (hoverPath == null)
		{
			return null;
		}

		if (hoverPath.GetTotalLength() < 0.1f)
		{
			return null;
		}

		if(MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.ship == null || 
			MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance == null || TechTree.local == null)
        {
			return null;
        }

		string text = null;
		float extraFuelCost = MonoSingletonMultiScene<GameManager>.instance.ship.FuelNeededForPath(hoverPath);
		
		if(IsTrajectorySolvingHappening(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition, hoverPath))
		{
			extraFuelCost *= 0.5f;
		}

		float fuelCost;

		text = string.Format("[dddddd]{0}: ", Language.GetTranslationByOriginal("Fuel Required"));

		fuelCost = extraFuelCost;
		if (fuelCost > MonoSingletonMultiScene<GameManager>.instance.ship.fuel)
		{
			text += "[ff0300]" + (Mathf.Ceil((fuelCost * 10f)) / 10f).ToString("N1");
		}
		else
		{
			text += "[6aff00]" + (Mathf.Ceil((fuelCost * 10f)) / 10f).ToString("N1");
		}
		
		if (TechTree.local.highEneMolRe.achieved || TechTree.local.mattConvFueInj.achieved)
		{
			text += string.Format("[dddddd]{0}: ", Language.GetTranslationByOriginal("Matter Required"));

			fuelCost = extraFuelCost * 6.2f;
			if (fuelCost > MonoSingletonMultiScene<GameManager>.instance.ship.matter)
			{
				text += "[ff0300]" + (Mathf.Ceil((fuelCost * 10f)) / 10f).ToString("N1");
			}
			else
			{
				text += "[6aff00]" + (Mathf.Ceil((fuelCost * 10f)) / 10f).ToString("N1");
			}
		}

		if (TechTree.local.fuelConsumpOptimiza.achieved)
		{
			text += string.Format("[dddddd]{0}: ", Language.GetTranslationByOriginal("RP Required"));

			fuelCost = extraFuelCost * 50f;
			if (fuelCost > Singleton<ResearchManager>.instance.researchPoints)
			{
				text += "[ff0300]" + ((int) fuelCost).ToString();
 			}
			else
			{
				text += "[6aff00]" + ((int) fuelCost).ToString();
			}
		}

		return text;
	}


	/// <summary>
	/// Toggle visibility of the hover tooltip.
	/// </summary>
	public void ToggleHoverToolTip(bool active)
	{
		
		// Paths shorter than 0.1 and an open target-info panel always hide the tooltip. The object
		// is toggled only when its state would change, and while active its text and position are
		// refreshed on every call.
		if (hoverPath != null && hoverPath.GetTotalLength() < 0.1f)
		{
			active = false;
		}

		if(galaxyMapTargeInfo.activeInHierarchy)
        {
			active = false;
        }

		if (gridHoverInfo.activeInHierarchy)
		{
			if (!active)
				NGUITools.SetActive(gridHoverInfo, active);
		}
		else
		{
			if (active)
				NGUITools.SetActive(gridHoverInfo, active);
		}
		
        if (active)
		{
			if(gridHoverInfo != null && gridHoverBG != null)
			{
				gridHoverInfo.transform.position = GetGalaxyMapHoverTooltipPosition();
			}
			gridHoverLabel.text = GetHoverPathResourceCostText();
			string doubleClickText = "Double-click to fly here.";
			// "[-]" closes the last colour code before the blank line and the blue hint text.
			gridHoverLabel.text += string.Format("[-]{0}{0}[00d6ff]{1}[-]", System.Environment.NewLine, doubleClickText);
		}
	}

	/// <summary>
	/// Check for the edges of the grid
	/// </summary>
	public bool CursorInsideMapArea(out Vector3 hitPoint)
	{
		// Intersects the UI camera's mouse ray with the z = 0 plane: denom is -dir.z, and the
		// distance works out to -origin.z / dir.z. It fails for a ray parallel to the plane or one
		// starting on it, then checks the hit against the panel's world rectangle. hitPoint is set
		// before that last check, so it holds the plane point even when false is returned.
		hitPoint = Vector3.zero;
		Ray ray = uiCamera.ScreenPointToRay(Input.mousePosition);
		float distanceOut;
		float denom = Vector3.Dot(new Vector3(0, 0, -1), ray.direction);
		if (Mathf.Abs(denom) > 0.000001f)
		{
			distanceOut = Vector3.Dot(Vector3.zero - ray.origin, new Vector3(0, 0, -1)) / denom;
			if (Mathf.Abs(distanceOut) < 0.000001f)
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		
		hitPoint = ray.origin + (distanceOut * ray.direction);

		Vector3 worldCorner0 = scrollView.panel.worldCorners[0];
		Vector3 worldCorner2 = scrollView.panel.worldCorners[2];

		Rect worldRect = new Rect(worldCorner0.x, worldCorner0.y, worldCorner2.x - worldCorner0.x, worldCorner2.y - worldCorner0.y);

		if (worldRect.Contains(hitPoint))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Check walkability of a position on the map
	/// </summary>
	public bool PointWalkable(Vector2 point)
	{
		// Rounds to the nearest cell. Cells outside the grid, planet tiles, markets, the wormhole
		// cell and strongholds are unwalkable. Enemy ships are not checked here; LocationOccupied
		// covers them.
		int x = (int)Mathf.Round(point.x);
		int y = (int)Mathf.Round(point.y);

		if(x < 0 || y < 0 || x > (mapWidth - 1) || y > (mapHeight - 1))
        {
			return false;
        }

		if (galaxyMap[x, y] != GalaxyMapGridTile.noPlanet && galaxyMap[x, y] != GalaxyMapGridTile.noPlanet2)
		{
			return false;
		}
		if (markets[x, y])
		{
			return false;
		}
		if (wormholeTarget != null && wormholeTarget.x == x && wormholeTarget.y == y)
		{
			return false;
		}
		if (strongholds[x, y] != StrongholdTypes.no_stronghold)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The same panel-rectangle test as CursorInsideMapArea, applied to the x and y of a given
	/// world point.
	/// </summary>
	public bool PointInsideMapArea(Vector3 point)
	{
		Vector3 worldCorner0 = scrollView.panel.worldCorners[0];
		Vector3 worldCorner2 = scrollView.panel.worldCorners[2];

		Rect worldRect = new Rect(worldCorner0.x, worldCorner0.y, worldCorner2.x - worldCorner0.x, worldCorner2.y - worldCorner0.y);

		if (worldRect.Contains(new Vector2(point.x, point.y)))
		{
			return true;
		}
		return false;
	}


	private void OnProcessDrag()
	{
		if(OnDragGalaxyMap != null)
		{
			OnDragGalaxyMap();
		}
	}

	/// <summary>
	/// Dragging hides the trail and notifies OnDragGalaxyMap listeners.
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if (lineRendererInstance.activeInHierarchy)
		{
			DeactivateLineRenderer();
		}
		OnProcessDrag();
	}

	/// <summary>
	/// Inverse of GridToLocalCoords, without rounding. A tile-centre local x of -1416 gives (-1416
	/// - 24 + 1440) / 48 = 0; callers do the rounding.
	/// </summary>
	public Vector2 LocalToGridCoords(Vector3 pos)
	{
		return new Vector2((pos.x - mapNodeSize / 2 + ((mapWidth * mapNodeSize) / 2)) / mapNodeSize, (pos.y - mapNodeSize / 2 + ((mapHeight * mapNodeSize) / 2.0f)) / mapNodeSize);
	}

	/// <summary>
	/// Tile centre in sprite-local units with the origin at the map centre: cell 0 maps to -1416
	/// and cell 59 to 1416.
	/// </summary>
	public Vector3 GridToLocalCoords(Vector2 pos)
	{
		return new Vector3(pos.x * mapNodeSize + mapNodeSize / 2 - (mapWidth * mapNodeSize) / 2, pos.y * mapNodeSize + mapNodeSize / 2 - (mapHeight * mapNodeSize) / 2, 0);
	}

	/// <summary>
	/// Goes through mapSprite's transform, so the result follows the current zoom scale and scroll
	/// position.
	/// </summary>
	public Vector3 GridToWorldCoords(Vector2 pos)
	{
		Vector3 vec = GridToLocalCoords(pos);
		return mapSprite.cachedTransform.TransformPoint(vec);
	}

	/// <summary>
	/// Convert a vector3 path coordinate to a grid coordinate.
	/// </summary>
	public Vector2 PathToGridCoords(Vector3 pos)
	{
		// Inverse of GridToPathCoords on x and z: path x 85.84 gives (85.84 - 100 - 0.24 + 14.4) /
		// 0.48 = 0. The result's y comes from the path's z, because the A* grid lies in the x-z
		// plane.
		Vector2 v = new Vector2((pos.x - 100 - ((float)mapNodeSize/100f) / 2 + ((float)mapWidth * ((float)mapNodeSize/100f) / 2)) / (mapNodeSize/100f), (pos.z - ((float)mapNodeSize/100f) / 2 + ((float)mapHeight * ((float)mapNodeSize/100f) / 2.0f)) / (mapNodeSize/100f));
		return v;
	}

	public Vector3 GridToPathCoords(Vector2 pos)
	{
		// Cell to A* path space: 0.48 per node, with the grid centred at (100, 0, 0) as
		// CreateAStarGrid sets it, and cell centres offset by half a node.
		Vector3 v = new Vector3(pos.x * ((float)mapNodeSize/100f) + 100 + ((float) mapNodeSize/100f) / 2 - ((float)mapWidth * ((float)mapNodeSize/100f) / 2), 0, pos.y * ((float)mapNodeSize/100f) + ((float) mapNodeSize/100f) / 2 - ((float)mapHeight * ((float)mapNodeSize/100f) / 2));
		return v;
	}

	/// <summary>
	/// Convert a vectr3 path coordinate to a worldspace coordinate.
	/// </summary>
	public Vector3 PathToWorldCoords(Vector3 pos)
	{
		// Goes from path space to grid, then to sprite-local, then to world, so path vertices can
		// be drawn on the zoomed, scrolled map.
		Vector2 gridPos = PathToGridCoords(pos);
		Vector3 locPos = GridToLocalCoords(gridPos);
		Vector3 worldPos = mapSprite.cachedTransform.TransformPoint(locPos);
		return worldPos;
	}

	public Vector3 PathToLocalCoords(Vector3 pos)
	{
		Vector2 gridPos = PathToGridCoords(pos);
		Vector3 locPos = GridToLocalCoords(gridPos);
		return locPos;
	}

	public Vector3 LocalToWorldCoords(Vector3 pos)
	{
		Vector3 worldPos = mapSprite.cachedTransform.TransformPoint(pos);
		return worldPos;
	}

	private bool TooCloseToAnotherPlanet(Vector3 pos)
	{
		// Don't add planets too close together
		foreach(GalaxyMapItemController planet in planetObjects)
		{
			// The 1.01-tile limit rejects only orthogonal neighbours: one tile away is 48 units,
			// while a diagonal neighbour is 67.9 units and passes.
			if(Vector3.Distance(planet.transform.localPosition, pos) < mapNodeSize * 1.01f)
			{
				return true;
			}
		}
		return false;
	}

	private bool TooCloseToAnotherShip(Vector3 pos)
	{
		foreach(GalaxyMapItemController ship in enemyShipObjects)
		{
			if(Vector3.Distance(ship.transform.localPosition, pos) < mapNodeSize * 1.01f)
			{
				return true;
			}
		}
		return false;
	}

	public bool PositionNextToPosition(Vector2 pos1, Vector2 pos2)
	{
		// sqrt(2.1) ≈ 1.449 covers the cell itself and the eight around it (a diagonal is √2 ≈
		// 1.414), but nothing two cells away.
		if(Vector2.Distance(pos1, pos2) < Mathf.Sqrt(2.1f))
		{
			return true;
		}
		return false;
	}

	void CreatePlanets()
	{
		// Fills every cell from 3D simplex noise sampled at (x, 0, z). Low noise leaves the cell
		// empty; higher bands pick random tile values, each band mixing two adjacent values.
		// Random.Range with int arguments excludes its upper bound, so Range(5, 7) yields 5 or 6.
		Noise noisechannel = new Noise();
		noisechannel.addChannel(new Channel("Color", Algorithm.Simplex3d, 60f/mapNodeSize, NoiseStyle.Second, 0, 1, Edge.Smooth).setFractal(4, 2f, 0.5f));
		
		for(int x = 0; x < galaxyMapWidth; x++)
		{
			for(int z = 0; z < galaxyMapHeight; z++)
			{
				Vector3 pos = new Vector3(x, 0, z);
				float color = noisechannel.getNoise(pos, "Color");
				if(color < 0.370f)
				{
					galaxyMap[x,z] = GalaxyMapGridTile.noPlanet;
				}
				else if(color < 0.385f)
				{
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(0, 2);
				}
				else if(color < 0.400f)
				{
					//Starter planets, adjust the ratio.
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(1, 3);
				}
				else if(color < 0.4125f)
				{
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(2, 4);
				}
				else if(color < 0.435f)
				{
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(3, 5);
				}
				else if(color < 0.449f)
				{
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(4, 6);
				}
				else if(color <= 1.000f)
				{
					galaxyMap[x,z] = (GalaxyMapGridTile) UnityEngine.Random.Range(5, 7);
				}
			}
		}

		// Add some random planets, clamped by difficulty
		for(int x = 0; x < galaxyMapWidth; x++)
		{
			// The second pass turns each planet tile into a MapTarget: it adds the target to the
			// galaxy, records it in planetTargetGrid and hooks it for fog updates, or reverts the
			// tile to noPlanet when TooCloseToAnotherPlanet rejects it. That check compares
			// against the controllers in planetObjects, which CreatePlanetControllers fills later.
			for(int z = 0; z < galaxyMapHeight; z++)
			{
				switch(galaxyMap[x,z])
				{
					case GalaxyMapGridTile.planet1:
					case GalaxyMapGridTile.planet2:
					case GalaxyMapGridTile.planet3:
					case GalaxyMapGridTile.planet4:
					case GalaxyMapGridTile.planet5:
					case GalaxyMapGridTile.planet6:
					{
						Vector3 pos = new Vector3(x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, z * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
						// Check for target proximity
						if(!TooCloseToAnotherPlanet(pos))
						{
							// Tile value minus one indexes the six-entry numPlanets.
							int type = (int)galaxyMap[x,z] - 1;
							MapTarget tar = MapTarget.Create((int)galaxyMap[x,z], x, z, MapTargetType.planet);
							tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.planet, false);
							Singleton<MapManager>.instance.galaxy.AddTarget(tar);

							planetTargetGrid[tar.x, tar.y] = tar;

							numPlanets[type]++;

							tar.OnClaimedChange += OnMapTargetClaimedChange;
						}
						else
						{
							galaxyMap[x,z] = GalaxyMapGridTile.noPlanet;
						}
						break;
					}
				}
			}
		}
	}

	private void CreatePlanetControllers()
	{
		// Creates one sprite per planet in the galaxy, using the abyss prefab for abyss-type
		// targets, and registers it in planetObjects and mapTargets. A second call would hit the
		// duplicate-key rule of mapTargets.Add.
		foreach (MapTarget target in Singleton<MapManager>.instance.galaxy.planets)
		{
			Vector3 pos = new Vector3(target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);

			GameObject obj = null;

			if (target.mapType == MapType.abyss)
			{
				obj = NGUITools.AddChild(mapSprite.gameObject, abyssPrefab);
			}
			else
			{
				obj = NGUITools.AddChild(mapSprite.gameObject, planetPrefab);
			}

			obj.transform.localPosition = pos;
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = target;
			planetObjects.Add(controller);
			mapTargets.Add(target, controller);
		}
	}

	private void VerifyGalaxyMap()
	{
		Debug.Log("verifioin");
		// Counts planets at danger levels 1 to 10 and spawns one extra planet for each level that
		// has none, at level playthroughStartLevel + i + 1.
		int[] numPlanetsAtLevel = new int[10];
		for (int i = 0; i < numPlanetsAtLevel.Length; i++)
		{
			numPlanetsAtLevel[i] = 0;
			foreach (GalaxyMapItemController planet in planetObjects)
			{
				if (planet.target.dangerLevel == i + 1)
				{
					numPlanetsAtLevel[i]++;
				}
			}
		}

		for (int i = 0; i < numPlanetsAtLevel.Length; i++)
		{
			if (numPlanetsAtLevel[i] == 0)
			{
				SpawnAdditionalPlanet(MonoSingletonMultiScene<GameManager>.instance.playthroughStartLevel + i + 1);
			}
		}
	}

	private void SpawnAdditionalPlanet(int level)
	{
		int x;
		int z;
		// Places a planet with a random tile value of 1 to 6 on the spot found near the ship.
		// Unlike CreatePlanets, it creates the target and the controller together.
		if (FindValidLocationForPlanet(level, out x, out z))
		{
			galaxyMap[x, z] = (GalaxyMapGridTile)UnityEngine.Random.Range(1, 7);

			Vector3 pos = new Vector3(x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, z * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			int type = (int)galaxyMap[x, z] - 1;

			GameObject obj = NGUITools.AddChild(mapSprite.gameObject, planetPrefab);
			obj.transform.localPosition = pos;
			obj.GetComponent<UISprite>().depth = mapSprite.depth + 2;

			MapTarget tar = MapTarget.Create((int)galaxyMap[x, z], x, z, MapTargetType.planet);
			tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.planet, level, false);
			Singleton<MapManager>.instance.galaxy.AddTarget(tar);

			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = tar;
			planetObjects.Add(controller);
			mapTargets.Add(tar, controller);

			numPlanets[type]++;

			tar.OnClaimedChange += OnMapTargetClaimedChange;
		}
	}

	private bool FindValidLocationForPlanet(int level, out int x, out int z)
	{
		// Walks a circle around the ship in 20-degree steps from a random start angle, with radius
		// 1.5 * level. When the index passes 18 it wraps to 0 and the radius grows by one.
		// Positions are clamped into the grid, and the first one not orthogonally next to a planet
		// controller wins; level 4 starts at radius 6. After 100 attempts it reports failure.
		float radius = level * 1.5f;
		int hax = 0;
		int startptval = UnityEngine.Random.Range(0, 360 / 20);
		Vector3 pos = Vector3.zero;
		bool success = false;
		do
		{
			if (startptval > 360 / 20)
			{
				startptval = 0;
				radius++;
			}
			float randora = 20 * startptval;

			x = (int)MonoSingletonMultiScene<GameManager>.instance.ship.mapX + (int)(Mathf.Cos(Mathf.Deg2Rad * randora) * radius);
			z = (int)MonoSingletonMultiScene<GameManager>.instance.ship.mapY + (int)(Mathf.Sin(Mathf.Deg2Rad * randora) * radius);
			x = Mathf.Clamp(x, 0, mapWidth - 1);
			z = Mathf.Clamp(z, 0, mapHeight - 1);
			pos = new Vector3(x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, z * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			startptval++;
			hax++;
		} while (TooCloseToAnotherPlanet(pos) && hax < 100);

		if (hax < 100)
		{
			success = true;
		}

		return success;
	}

	void CreateEnemyShips()
	{
		// Uses the same noise-band scheme as CreatePlanets with a frequency of 7, mapping narrow
		// bands between 0.4 and 0.4625 to ship types 1 to 14; every other value leaves the cell
		// empty. Each ship's controller is created at once, so TooCloseToAnotherShip sees ships
		// placed earlier in the scan.
		Noise noisechannel = new Noise();
		noisechannel.addChannel(new Channel("Color", Algorithm.Simplex3d, 7f, NoiseStyle.Second, 0, 1, Edge.Smooth).setFractal(4, 2f, 0.5f));
		
		for(int x = 0; x < galaxyMapWidth; x++)
		{
			for(int z = 0; z < galaxyMapHeight; z++)
			{
				Vector3 pos = new Vector3(x, 0, z);
				float color = noisechannel.getNoise(pos, "Color");
				if(color < 0.400f)
				{
					enemyShips[x,z] = EnemyShipTypes.no_enemy_ship;
				}
				else if(color < 0.4025f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship1;
				}
				else if(color < 0.4075f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship2;
				}
				else if(color < 0.4175f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship3;
				}
				else if(color < 0.4200f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship4;
				}
				else if(color < 0.4225f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship5;
				}
				else if(color < 0.4250f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship6;
				}
				else if(color < 0.4275f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship7;
				}
				else if(color < 0.4300f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship8;
				}
				else if(color < 0.4325f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship9;
				}
				else if(color < 0.43500f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship10;
				}
				else if(color < 0.4375f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship11;
				}
				else if(color < 0.4400f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship12;
				}
				else if(color < 0.4425f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship11;
				}
				else if(color < 0.4450f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship12;
				}
				else if(color < 0.4500f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship13;
				}
				else if(color < 0.4625f)
				{
					enemyShips[x,z] = EnemyShipTypes.enemy_ship14;
				}
				else
				{
					enemyShips[x,z] = EnemyShipTypes.no_enemy_ship;
				}
			}
		}
		
		// Add some random enemy ships, clamped by difficulty
		for(int x = 0; x < galaxyMapWidth; x++)
		{
			for(int z = 0; z < galaxyMapHeight; z++)
			{
				switch(enemyShips[x,z])
				{
					case EnemyShipTypes.enemy_ship1:
					case EnemyShipTypes.enemy_ship2:
					case EnemyShipTypes.enemy_ship3:
					case EnemyShipTypes.enemy_ship4:
					case EnemyShipTypes.enemy_ship5:
					case EnemyShipTypes.enemy_ship6:
					case EnemyShipTypes.enemy_ship7:
					case EnemyShipTypes.enemy_ship8:
					case EnemyShipTypes.enemy_ship9:
					case EnemyShipTypes.enemy_ship10:
					case EnemyShipTypes.enemy_ship11:
					case EnemyShipTypes.enemy_ship12:
					case EnemyShipTypes.enemy_ship13:
					case EnemyShipTypes.enemy_ship14:
					{
						Vector3 pos = new Vector3(x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, z * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
						// Check for target proximity
						if(!TooCloseToAnotherPlanet(pos) && !TooCloseToAnotherShip(pos))
						{
							// Tile value minus one indexes both enemyShipPrefabs and the
							// fourteen-entry numShips.
							int type = (int)enemyShips[x,z] - 1;
							GameObject obj = NGUITools.AddChild(mapSprite.gameObject, enemyShipPrefabs[type]);
							obj.transform.localPosition = pos;
							obj.GetComponent<UISprite>().depth = mapSprite.depth + 2;

							MapTarget tar = MapTarget.Create((int)enemyShips[x,z], x, z, MapTargetType.enemyShip);
							tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.enemyShip, false);
							Singleton<MapManager>.instance.galaxy.AddTarget(tar);

							GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
							controller.target = tar;
							enemyShipObjects.Add(controller);
							mapTargets.Add(tar, controller);

							numShips[type]++;
						}
						else
						{
							enemyShips[x,z] = EnemyShipTypes.no_enemy_ship;
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// The sprite and controller are made only in the metaGame scene, while the target is always
	/// added to the galaxy and to the stronghold. The target's icon is drawn at random from 1 to
	/// 14; type only chooses the prefab.
	/// </summary>
	public void SpawnEnemyShipToLocation(int x, int y, EnemyShipTypes type, StrongholdTarget strongholdTarget)
	{

		GameObject obj = null;
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
		{
			Vector3 pos = new Vector3(x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			int itype = (int)type - 1;
			obj = NGUITools.AddChild(mapSprite.gameObject, enemyShipPrefabs[itype]);
			obj.transform.localPosition = pos;
			obj.GetComponent<UISprite>().depth = mapSprite.depth + 2;
		}
		
		MapTarget tar = MapTarget.Create(UnityEngine.Random.Range(1,15), x, y, MapTargetType.enemyShip);
		tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.enemyShip, false);

		Singleton<MapManager>.instance.galaxy.AddTarget(tar);
		
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
		{
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = tar;
			enemyShipObjects.Add(controller);
			mapTargets.Add(tar, controller);
		}
		
		strongholdTarget.AddShip((EnemyShipTarget)tar);
	}

	/// <summary>
	/// Does nothing for a ship without a controller. Otherwise it removes the ship from both
	/// lookups and destroys its sprite, leaving the galaxy's own target list unchanged.
	/// </summary>
	public void RemoveEnemyShip(EnemyShipTarget ship)
	{
		if (!mapTargets.ContainsKey(ship))
		{
			return;
		}

		GalaxyMapItemController found = mapTargets[ship];
		mapTargets.Remove(ship);
		enemyShipObjects.Remove(found);
		NGUITools.Destroy(found.gameObject);
	}

	private Vector2 GetValidStrongholdPosition(Vector2 pos, int range)
	{
		// Picks random cells in the square around pos. The first that lies inside the circle of
		// the given range, inside the grid, and has no planet and no enemy ship is kept. After 51
		// failed tries it returns (-1, -1).
		bool valid = false;
		int x, z, valx, valz;
		valx = 0;
		valz = 0;
		int hax = 0;
		do
		{
			if(hax > 50)
			{
				x = -1;
				z = -1;
				break;
			}
			hax++;
			x = (int) Mathf.Round(pos.x) + UnityEngine.Random.Range(-range, range + 1);
			z = (int) Mathf.Round(pos.y) + UnityEngine.Random.Range(-range, range + 1);
			valx = x - ((int)Mathf.Round(pos.x));
			valz = z - ((int)Mathf.Round(pos.y));
			if(Mathf.Sqrt((valx*valx) + (valz*valz)) <= range)
			{
				if(x >= 0 && z >= 0 && x <= (mapWidth - 1) && z <= (mapHeight - 1))
				{
					if(galaxyMap[x, z] == GalaxyMapGridTile.noPlanet || galaxyMap[x, z] == GalaxyMapGridTile.noPlanet2)
					{
						if(enemyShips[x, z] == EnemyShipTypes.no_enemy_ship)
						{
							valid = true;
						}
					}
				}
			}
		}while(!valid);
		return new Vector2(x, z);
	}

	void CreateStrongholds()
	{
	}

	void CreateMarketStations()
	{
		// Poisson-disk samples the 60 by 60 area with a minimum spacing of 6.5 tiles and moves
		// each sample to a free cell nearby. It then marks that cell in markets and creates its
		// target and controller. The cell index is the truncated float from
		// GetValidMapPointFromPoissonPoint.
		Vector2 min = new Vector2(0f, 0f);
		Vector2 max = new Vector2(mapWidth, mapHeight);
		List<Vector2> points = UniformPoissonDiskSampler.SampleRectangle(min, max, 6.5f);

		foreach (Vector2 poissonPoint in points)
		{
			Vector2 x;
			GetValidMapPointFromPoissonPoint(poissonPoint, out x);
			int whatsroundX = (int)x.x;
			int whatsroundY = (int)x.y;
			markets[whatsroundX, whatsroundY] = true;

			Vector3 pos = new Vector3(whatsroundX * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, whatsroundY * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			GameObject tmpobj = NGUITools.AddChild(mapSprite.gameObject, marketStationPrefab);
			tmpobj.transform.localPosition = pos;
			tmpobj.GetComponent<UI2DSprite>().depth = mapSprite.depth + 2;

			MapTarget tar = MapTarget.Create(0, whatsroundX, whatsroundY, MapTargetType.marketStation);
			tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.marketStation, false);
			Singleton<MapManager>.instance.galaxy.AddTarget(tar);

			GalaxyMapItemController controller = tmpobj.GetComponent<GalaxyMapItemController>();
			controller.target = tar;
			marketStationObjects.Add(controller);

			mapTargets.Add(tar, controller);
		}
	}

	private bool GetValidMapPointFromPoissonPoint(Vector2 poissonPoint, out Vector2 mapPoint)
    {
		// Keeps the sample if its own cell is viable. Otherwise it checks square rings of growing
		// radius and returns a random viable cell from the first ring that has any. Each ring is
		// the left column, top row, right column and bottom row, with ranges set so corners are
		// visited once; for ptx = 1 that is the 8 surrounding offsets. Always returns true.
		bool foundOne = false;
		float xval = poissonPoint.x;
		float yval = poissonPoint.y;


		if (PositionViable((int)poissonPoint.x, (int)poissonPoint.y))
		{
			foundOne = true;
		}

		float ptx = 1;
		float ptoffsx3, ptoffsy3;
		List<Vector2> goodOnes = new List<Vector2>();
		while (!foundOne)
		{
			ptoffsx3 = -ptx;
			ptoffsy3 = -ptx;
			for (; ptoffsy3 < ptx + 1; ptoffsy3++)
			{
				// Both bounds are checked here. The cast to int rounds towards zero, so a position
				// less than one tile below zero still reads tile 0.
				if ((int)(poissonPoint.x + ptoffsx3) >= 0 && (int)(poissonPoint.x + ptoffsx3) < (mapWidth) && (int)(poissonPoint.y + ptoffsy3) >= 0 && (int)(poissonPoint.y + ptoffsy3) < (mapHeight) &&
					PositionViable((int)(poissonPoint.x + ptoffsx3), (int)(poissonPoint.y + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(poissonPoint.x + ptoffsx3, poissonPoint.y + ptoffsy3));
					foundOne = true;
				}
			}

			ptoffsy3 = ptx;
			ptoffsx3 = -ptx + 1;
			for (; ptoffsx3 < ptx + 1; ptoffsx3++)
			{
				if ((int)(poissonPoint.x + ptoffsx3) >= 0 && (int)(poissonPoint.x + ptoffsx3) < (mapWidth) && (int)(poissonPoint.y + ptoffsy3) >= 0 && (int)(poissonPoint.y + ptoffsy3) < (mapHeight) &&
					PositionViable((int)(poissonPoint.x + ptoffsx3), (int)(poissonPoint.y + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(poissonPoint.x + ptoffsx3, poissonPoint.y + ptoffsy3));
					foundOne = true;
				}
			}

			ptoffsx3 = ptx;
			ptoffsy3 = -ptx;
			for (; ptoffsy3 < ptx; ptoffsy3++)
			{
				if ((int)(poissonPoint.x + ptoffsx3) >= 0 && (int)(poissonPoint.x + ptoffsx3) < (mapWidth) && (int)(poissonPoint.y + ptoffsy3) >= 0 && (int)(poissonPoint.y + ptoffsy3) < (mapHeight) &&
					PositionViable((int)(poissonPoint.x + ptoffsx3), (int)(poissonPoint.y + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(poissonPoint.x + ptoffsx3, poissonPoint.y + ptoffsy3));
					foundOne = true;
				}
			}

			ptoffsy3 = -ptx;
			ptoffsx3 = -ptx + 1;
			for (; ptoffsx3 < ptx; ptoffsx3++)
			{
				if ((int)(poissonPoint.x + ptoffsx3) >= 0 && (int)(poissonPoint.x + ptoffsx3) < (mapWidth) && (int)(poissonPoint.y + ptoffsy3) >= 0 && (int)(poissonPoint.y + ptoffsy3) < (mapHeight) &&
					PositionViable((int)(poissonPoint.x + ptoffsx3), (int)(poissonPoint.y + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(poissonPoint.x + ptoffsx3, poissonPoint.y + ptoffsy3));
					foundOne = true;
				}
			}
			ptx++;
		}
		if (goodOnes.Count > 0)
		{
			Vector2 gv = goodOnes[UnityEngine.Random.Range(0, goodOnes.Count)];
			xval = gv.x;
			yval = gv.y;
		}

		mapPoint.x = xval;
		mapPoint.y = yval;
		return true;
	}

	/// <summary>
	/// Generates a new galaxy from the seed, and the call order matters. Planets and markets must
	/// exist before FindNewStartingLocation searches free cells and places the wormhole.
	/// CreateShipIcon then builds the A* grid from those tiles, and CreatePlanetControllers fills
	/// planetObjects, which DistributeBosses draws its second phase from. Seeding Unity's global
	/// random state makes the result repeat for the same seed and call order.
	/// </summary>
	public void CreateRandomGalaxyMap(int seed)
	{
		MapTarget.ResetIDCounter();
		MapTarget.ClearAbyss();

		UnityEngine.Random.seed = seed;

		MonoSingletonMultiScene<GameManager>.instance.ship.SetNewRandomSpawnPoint();

		mapSprite.transform.localPosition -= new Vector3(6, 6, 0);	// Place the galaxy map properly
		CreatePlanets();
		CreateStrongholds();

		CreateMarketStations();

		FindNewStartingLocation();

		CreateShipIcon();

		ChooseFinalDestination();

		CreatePlanetControllers();

		DistributeBosses();

		Debug.Log("has been instantiated = true");
		instantiateThis = false;
		hasBeenInstantiated = true;
	}

	void ChooseFinalDestination()
	{
		MapTarget.ChooseAbyss();
	}

	void ExportGalaxymapContentComposition()
	{
		// Counts planets per danger level and writes one line per level from 1 to 100, with 0 for
		// levels that have none, replacing any earlier file.
		Dictionary<int, int> levelCounter = new Dictionary<int, int>();
		foreach (GalaxyMapItemController planet in planetObjects)
		{
			if (!levelCounter.ContainsKey(planet.target.dangerLevel))
			{
				levelCounter.Add(planet.target.dangerLevel, 0);
			}
			levelCounter[planet.target.dangerLevel]++;
		}
		List<string> results = new List<string>();
		for (int i = 1; i < 101; i++)
		{
			if (levelCounter.ContainsKey(i))
			{
				string result = string.Empty;
				result = levelCounter[i].ToString();

				results.Add(result);
			}
			else
			{
				string result = string.Empty;
				result = "0";
				results.Add(result);
			}
		}

		File.Delete("d:\\galaxymapcomposition.txt");
		File.WriteAllLines("d:\\galaxymapcomposition.txt", results.ToArray());
	}

	void DistributeBosses()
	{
		//As for which level these bosses should be located, there has to be some level of clever balancing. 
		//For the sake of simple programming, we could say that every boss area should be a certain distance from the center of the map.

		List<BossDataContainer> bosses = new List<BossDataContainer>();
		// Unique bosses among the first ten BossType values each get an equal pie slice of the map
		// around its centre; four bosses get 90-degree slices. Only planets at least 0.6 * 30 = 18
		// tiles from the centre qualify.
		for (int i = 0; i < 10; i++)
		{
			BossDataContainer b = MonoSingleton<BossData>.instance.Get((BossType)i);
			if (b.unique)
			{
				bosses.Add(b);
			}
		}

		float minDist = Mathf.Min((mapWidth) / 2.0f, (mapHeight) / 2.0f) * 0.6f;
		float[] angleFrom, angleTo;
		angleFrom = new float[bosses.Count];
		angleTo = new float[bosses.Count];
		for (int i = 0; i < bosses.Count; i++)
		{
			angleFrom[i] = i * 2.0f * Mathf.PI / bosses.Count;
			angleTo[i] = (i + 1) * 2.0f * Mathf.PI / bosses.Count;
		}

		List<MapTarget>[] valids = new List<MapTarget>[bosses.Count];
		foreach (MapTarget planet in Singleton<MapManager>.instance.galaxy.planets)
		{
			Vector2 diffvec = new Vector2(planet.x, planet.y) - new Vector2(mapWidth / 2.0f, mapHeight / 2.0f);
			float dist = diffvec.magnitude;
			if (dist < minDist)
				continue;
			// Adding π moves atan2's range from -π..π to 0..2π, matching the slice bounds.
			float ang = Mathf.Atan2(diffvec.y, diffvec.x) + Mathf.PI;
			for (int i = 0; i < bosses.Count; i++)
			{
				if (ang >= angleFrom[i] && ang < angleTo[i])
				{
					if (valids[i] == null)
						valids[i] = new List<MapTarget>();
					valids[i].Add(planet);
				}
			}
		}

		for (int i = 0; i < bosses.Count; i++)
		{
			BossDataContainer boss = bosses[i];
			MapTarget plan = null;
			int count = 0;
			// Up to 20 random picks look for a planet meeting the boss's biome and background
			// needs. Failing that, a random planet in the slice gets the boss, and if the boss
			// needs a biome, that biome is forced onto the planet.
			while (true)
			{
				MapTarget tmpPlan = valids[i][UnityEngine.Random.Range(0, valids[i].Count)];
				if ((boss.biomeRequirement == MapType.any || boss.biomeRequirement == tmpPlan.mapType)
					&& (boss.backgroundRequirement == InsideRoomType.any || boss.backgroundRequirement == tmpPlan.GetDeterministicBunkerType()))
				{
					plan = tmpPlan;
				}
				if (plan != null)
					break;
				count++;
				if (count >= 20)
					break;
			}
			if (plan != null)
			{
				plan.SetBoss(boss.type);
				Singleton<MapManager>.instance.galaxy.MarkAsBossTarget(plan);
			}
			else
			{
				plan = valids[i][UnityEngine.Random.Range(0, valids[i].Count)];
				plan.SetBoss(boss.type);
				Singleton<MapManager>.instance.galaxy.MarkAsBossTarget(plan);
				if (boss.biomeRequirement != MapType.any)
				{
					plan.SetMapType(boss.biomeRequirement);
				}
			}
		}


		List<BossDataContainer> bosses2 = new List<BossDataContainer>();
		for (int i = 0; i < 10; i++)
		{
			BossDataContainer b = MonoSingleton<BossData>.instance.Get((BossType)i);
			if (!b.unique)
			{
				bosses2.Add(b);
			}
		}

		// Non-unique bosses share a quarter of all planets, split evenly by integer division: 200
		// planets and 3 such bosses give 50 / 3 = 16 each, 48 in total. Candidates must have no
		// boss yet and lie at least 3 tiles from the centre.
		int cnt = (planetObjects.Count / 4);
		int[] ncnt = new int[bosses2.Count];
		for (int i = 0; i < bosses2.Count; i++)
		{
			ncnt[i] = cnt / bosses2.Count;
		}
		cnt = 0;
		for (int i = 0; i < bosses2.Count; i++)
		{
			cnt += ncnt[i];
		}
		minDist = Mathf.Min((mapWidth) / 2.0f, (mapHeight) / 2.0f) * 0.1f;
		while (cnt > 0)
		{
			MapTarget tmpPlan = planetObjects[UnityEngine.Random.Range(0, planetObjects.Count)].target;
			if (tmpPlan.bossType != BossType.invalid)
				continue;
			Vector2 diffvec = new Vector2(tmpPlan.x, tmpPlan.y) - new Vector2(mapWidth / 2.0f, mapHeight / 2.0f);
			float dist = diffvec.magnitude;
			if (dist < minDist)
				continue;
			int cnt2 = 0;
			BossDataContainer boss = null;
			int go;
			// Chooses a boss type with quota left, with up to 20 tries for a biome match. Without
			// a match this planet is skipped and another is drawn.
			while (true)
			{
				go = UnityEngine.Random.Range(0, bosses2.Count);
				if (ncnt[go] <= 0)
					continue;
				boss = bosses2[go];
				if (!(boss.biomeRequirement == MapType.any || boss.biomeRequirement == tmpPlan.mapType))
				{
					boss = null;
				}
				cnt2++;
				if (boss != null || cnt2 >= 20)
					break;
			}
			if (boss == null)
				continue;
			tmpPlan.SetBoss(boss.type);
			Singleton<MapManager>.instance.galaxy.MarkAsBossTarget(tmpPlan);
			ncnt[go]--;
			cnt--;
		}
	}


	/// <summary>
	/// Makes sure Initialize has run and the A* grid exists, creates the ship sprite on the map and
	/// focuses on it, and places a hidden destination marker at the ship. Both generation and
	/// InstantiateThis call it after the tiles are filled, because the A* grid reads galaxyMap,
	/// strongholds and markets.
	/// </summary>
	public void CreateShipIcon()
	{
		Initialize();
		CreateAStarGrid();

		MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance = MonoSingletonMultiScene<GameManager>.instance.ship.InstantiateShipPrefab(mapSprite.gameObject, mapSprite.depth);
		FocusMapOnLocation(MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform);

		mapDestinationMarker = NGUITools.AddChild(mapSprite.gameObject, mapDestinationMarkerPrefab);
		mapDestinationMarker.transform.position = MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.position;
		mapDestinationMarker.SetActive(false);
	}

	/// <summary>
	/// Requests a rebuild from saved data on the next Update, but only if the map has not been
	/// built yet. ForceInstantiateGalaxyMap skips that check.
	/// </summary>
	public void InstantiateGalaxyMap()
	{
		if (!hasBeenInstantiated)
			instantiateThis = true;
	}

	public void ForceInstantiateGalaxyMap()
	{
		instantiateThis = true;
	}

	/// <summary>
	/// Removes graph 0 so that CreateAStarGrid, which returns early while a graph exists, builds a
	/// fresh one from the current tiles.
	/// </summary>
	public void RefreshAStarGrid()
	{
		if (MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.graphs.Length != 0 && MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.graphs[0] != null)
		{
			MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.RemoveGraph(MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.graphs[0]);
		}
		CreateAStarGrid();
	}

	private void CreateAStarGrid()
	{
		// Builds a 60 by 60 grid graph with 0.48-unit nodes centred at (100, 0, 0), the path space
		// used by GridToPathCoords. It scans the graph, then sets each node walkable unless its
		// tile holds a planet, stronghold or market.
		if (MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.graphs.Length != 0 && MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.graphs[0] != null)
		{
			return;
		}

		GridGraph grid = (GridGraph)MonoSingletonMultiScene<GameManager>.instance.aStar.astarData.AddGraph(typeof(GridGraph));

		grid.width = mapWidth;
		grid.depth = mapHeight;
		grid.nodeSize = (mapNodeSize * 0.01f);
		grid.center = new Vector3(100, 0, 0);

		grid.UpdateSizeFromWidthDepth();
		MonoSingletonMultiScene<GameManager>.instance.aStar.Scan();

		for (int x = 0; x < mapWidth; x++)
		{
			for (int z = 0; z < mapHeight; z++)
			{
				// Make nodes unwalkable on all planets
				if (galaxyMap[x, z] != GalaxyMapGridTile.noPlanet && galaxyMap[x, z] != GalaxyMapGridTile.noPlanet2 || strongholds[x, z] != StrongholdTypes.no_stronghold || markets[x, z])
				{
					Utils.SetGridNodeAttributes(grid, x, z, false, 0);
				}
				//Make nodes walkable everywhere else.
				else
				{
					Utils.SetGridNodeAttributes(grid, x, z, true, 0);
				}
			}
		}
	}

	void Cubers(Color cl)
	{
		// Places a coloured cube at each planet cell's path-space position, scaled to 0.75 of a
		// node and named by its tile value.
		for (int x = 0; x < mapWidth; x++)
		{
			for (int z = 0; z < mapHeight; z++)
			{

				switch (galaxyMap[x, z])
				{
					case GalaxyMapGridTile.planet1:
					case GalaxyMapGridTile.planet2:
					case GalaxyMapGridTile.planet3:
					case GalaxyMapGridTile.planet4:
					case GalaxyMapGridTile.planet5:
					case GalaxyMapGridTile.planet6:

						GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
						g.transform.position = new Vector3(100, 0, 0) - new Vector3((float)mapWidth * ((float)mapNodeSize / 100f) / 2, 0, (float)mapHeight * ((float)mapNodeSize / 100f) / 2) + new Vector3(x * ((float)mapNodeSize / 100f) + ((float)mapNodeSize / 100f) / 2, 0, z * ((float)mapNodeSize / 100f) + ((float)mapNodeSize / 100f) / 2);
						g.transform.localScale = new Vector3((mapNodeSize / 100f * 0.75f), (mapNodeSize / 100f * 0.75f), (mapNodeSize / 100f * 0.75f));
						g.renderer.material.color = cl;
						g.name = ((int)galaxyMap[x, z]).ToString();

						break;
					default:
						break;
				}
			}
		}
	}

	IEnumerator InstantiateThis()
	{
		// Rebuilds the map from the galaxy's stored targets over several frames, clearing the
		// recent-quest lists first. Planets are placed with their tiles and planetTargetGrid
		// entries, outstanding recently requested quests are collected again and bossTarget is
		// found. Ships, strongholds, markets and the wormhole follow. It yields on every 50th
		// planet ID, every ship, every stronghold, every 20th market ID and after the wormhole.
		Debug.Log("Calling instantiate this.");
		foreach (List<MapTarget> questTargets in recentlyRequestedQuestTargets)
		{
			questTargets.Clear();
		}

		// Instantiate planets
		foreach (MapTarget target in Singleton<MapManager>.instance.galaxy.planets)
		{
			// Targets outside the grid are skipped, so the grid arrays are only indexed in range.
			if (target.x < 0 || target.y < 0 || target.x > (mapWidth - 1) || target.y > (mapHeight - 1))
				continue;
			int type = target.icon - 1;
			galaxyMap[target.x, target.y] = (GalaxyMapGridTile) target.icon;

			GameObject obj; 
			if(target.mapType == MapType.abyss)
            {
				obj = NGUITools.AddChild(mapSprite.gameObject, abyssPrefab);
			}
            else
            {
				obj = NGUITools.AddChild(mapSprite.gameObject, planetPrefab);
			}

			Vector3 pos = new Vector3(target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			obj.transform.localPosition = pos;
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = target;
			planetObjects.Add(controller);
			mapTargets.Add(target, controller);

			planetTargetGrid[target.x, target.y] = target;	//Remember that planet for AStar purposes

			if (target.quest != null && !target.quest.completed && target.quest.recentlyRequested)
			{
				recentlyRequestedQuestTargets[(int)target.quest.questGiver].Add(target);
			}

			numPlanets[type]++;
			target.OnClaimedChange += OnMapTargetClaimedChange;

			if (target.bossType != BossType.invalid && target.spawnsBoss)
			{
				bossTarget = target;
            }

			// The abyss becomes bossTarget while the final-boss event is acquired but not
			// completed; the last matching target in the loop wins.
			if(target.mapType == MapType.abyss && MonoSingleton<ProgressManager>.instance.IsEventAcquired(StoryLineEvent.finalBossActive) && !MonoSingleton<ProgressManager>.instance.IsEventCompleted(StoryLineEvent.finalBossActive))
            {
				bossTarget = target;
            }
			if (target.ID % 50 == 0)
				yield return null;
		}


		Debug.Log("planets instantiated");

		// Instantiate ships
		foreach(MapTarget target in Singleton<MapManager>.instance.galaxy.ships)
		{
			int type = target.icon - 1;
			GameObject obj = NGUITools.AddChild(mapSprite.gameObject, enemyShipPrefabs[type]);
			
			Vector3 pos = new Vector3(target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			obj.transform.localPosition = pos;
			obj.GetComponent<UISprite>().depth = mapSprite.depth + 2;
			
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = target;
			enemyShipObjects.Add(controller);
			mapTargets.Add(target, controller);

			yield return null;		// Only process a single ship per frame because it hurts if you do otherwise.
			numShips[type]++;
		}

		//Instantiate strongholds
		foreach(MapTarget target in Singleton<MapManager>.instance.galaxy.strongholds)
		{
			int type = target.icon - 1;
			GameObject obj = NGUITools.AddChild(mapSprite.gameObject, strongholdPrefabs[type]);
			
			Vector3 pos = new Vector3(target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			obj.transform.localPosition = pos;
			obj.GetComponent<UISprite>().depth = mapSprite.depth + 2;
			
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = target;
			strongholdObjects.Add(controller);
			mapTargets.Add(target, controller);

			yield return null;
		}

		foreach(MapTarget target in Singleton<MapManager>.instance.galaxy.marketStations)
		{
			if (target.x < 0 || target.y < 0 || target.x > (mapWidth - 1) || target.y > (mapHeight - 1))
				continue;
			int type = target.icon - 1;
			markets[target.x, target.y] = true;
			GameObject obj = NGUITools.AddChild(mapSprite.gameObject, marketStationPrefab);
			
			Vector3 pos = new Vector3(target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			obj.transform.localPosition = pos;
			obj.GetComponent<UI2DSprite>().depth = mapSprite.depth + 2;
			
			GalaxyMapItemController controller = obj.GetComponent<GalaxyMapItemController>();
			controller.target = target;
			marketStationObjects.Add(controller);

			mapTargets.Add(target, controller);

			if (target.ID % 20 == 0)
				yield return null;
		}

		//Wormhole
		if (Singleton<MapManager>.instance.galaxy.wormhole != null)
		{
			MapTarget whtarget = Singleton<MapManager>.instance.galaxy.wormhole;
			int wormholeType = whtarget.icon;
			GameObject whobj = NGUITools.AddChild(mapSprite.gameObject, wormholePrefabs[wormholeType]);
			Vector3 whpos = new Vector3(whtarget.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, whtarget.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			whobj.transform.localPosition = whpos;
			whobj.GetComponent<UISprite>().depth = mapSprite.depth + 2;
			GalaxyMapItemController whcontroller = whobj.GetComponent<GalaxyMapItemController>();
			whcontroller.target = whtarget;
			wormholeController = whcontroller;
			wormholeTarget = (WormholeTarget)whtarget;
			mapTargets.Add(whtarget, whcontroller);
			yield return null;
		}

		Debug.Log("has been instantiated = true");
		instantiateThis = false;
		hasBeenInstantiated = true;

		// A target queued through toBeInspected is selected now that its controller exists.
		if (toBeInspected != null && toBeInspected != null)
		{
			if (mapTargets != null)
			{
				if (mapTargets.ContainsKey(toBeInspected))
				{
					mapTargets[toBeInspected].SelectThis();
					inspectedTarget = toBeInspected;
					toBeInspected = null;
				}
			}
		}

		CreateShipIcon();

		// Falls back to the MapManager's inspected target when none was queued. If that target has
		// a controller and no ship event is set, it becomes the current map and location and
		// listeners are told; otherwise listeners receive null.
		inspectedTarget = (inspectedTarget == null) ? Singleton<MapManager>.instance.inspected : inspectedTarget; //This will happen if the map is created for this client but is not necessarily inspected. 

		GalaxyMapItemController cont = inspected == null ? null : mapTargets.ContainsKey(inspected) ? mapTargets[inspected] : null;
		if (cont != null && !MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
		{
			GalaxyMapMinimapHandler.instance.DeactivateMinimap();
			Singleton<MapManager>.instance.SetCurrentMap(cont.target);

			SetCurrentTarget(cont.target);
			cont.SelectThis();
			shipCurrentLocation = cont.target;
			if (OnShipLocationChange != null)
			{
				OnShipLocationChange(shipCurrentLocation);
			}
		}
		else
        {
			shipCurrentLocation = null;
			if (OnShipLocationChange != null)
			{
				OnShipLocationChange(shipCurrentLocation);
			}
		}
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			OnSelectQuestGiver(0);
			RefreshQuestGiverDropdownMenu();
			RefreshQuestGiverDropdownLabel();
		}
	}

	/// <summary>
	/// Finds the planet, or failing that the enemy ship, whose tile centre is within 0.01
	/// sprite-local units of the ship sprite on both axes. Returns null when the ship is between
	/// tiles or on a tile with neither.
	/// </summary>
	public GalaxyMapItemController GetShipCurrentLocation()
	{
		foreach (GalaxyMapItemController planetController in planetObjects)
		{
			if (planetController.target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2 + 0.01f > MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.x)
			{
				if (planetController.target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2 - 0.01f < MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.x)
				{
					if (planetController.target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2 + 0.01f > MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.y)
					{
						if (planetController.target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2 - 0.01f < MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.y)
						{
							return planetController;
						}
					}
				}
			}
		}

		foreach (GalaxyMapItemController shipController in enemyShipObjects)
		{
			if (shipController.target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2 + 0.01f > MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.x)
			{
				if (shipController.target.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2 - 0.01f < MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.x)
				{
					if (shipController.target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2 + 0.01f > MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.y)
					{
						if (shipController.target.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2 - 0.01f < MonoSingletonMultiScene<GameManager>.instance.ship.shipGOInstance.transform.localPosition.y)
						{
							return shipController;
						}
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// True only with improvTrajSolvinAlg achieved and a previously visited planet within one cell
	/// of both the ship's tile and the path's end; callers then halve the fuel cost.
	/// </summary>
	public bool IsTrajectorySolvingHappening(Vector2 shipPos, Pathfinding.Path path)
    {
		if (!TechTree.host.improvTrajSolvinAlg.achieved)
			return false;

		shipPos.x = Utils.FloorFloatToPrecision((shipPos.x), mapNodeSize) + mapNodeSize / 2;
		shipPos.y = Utils.FloorFloatToPrecision((shipPos.y), mapNodeSize) + mapNodeSize / 2;
		
		Vector2 shipGridPoint = LocalToGridCoords(shipPos);
		int shipx = (int)Mathf.Round(shipGridPoint.x);
		int shipy = (int)Mathf.Round(shipGridPoint.y);

		Vector2 targetGridPoint = PathToGridCoords(path.vectorPath[path.vectorPath.Count - 1]);
		int tarx = (int)Mathf.Round(targetGridPoint.x);
		int tary = (int)Mathf.Round(targetGridPoint.y);

		return HasPreviouslyVisitedTargetNearby(shipx, shipy) && HasPreviouslyVisitedTargetNearby(tarx, tary);
	}

	private bool HasPreviouslyVisitedTargetNearby(int x, int y)
    {
		// Scans the 3 by 3 block around (x, y), skipping cells off the grid.
		for (int xx = x - 1; xx <= x + 1; xx++)
		{
			if (xx < 0 || xx >= mapWidth)
				continue;
			for (int yy = y - 1; yy <= y + 1; yy++)
			{
				if (yy < 0 || yy >= mapHeight)
					continue;
				if(planetTargetGrid[xx,yy] != null && planetTargetGrid[xx,yy].previouslyVisited)
                {
					return true;
                }
			}
		}

		return false;
	}

	/// <summary>
	/// Sets the current location to the target the ship sits on. SetCurrentTarget and this method
	/// both raise OnShipLocationChange, so listeners hear it twice with the same target.
	/// </summary>
	public void RefreshCurrentLocation()
    {
		shipCurrentLocation = GetShipCurrentLocation().target;
		SetCurrentTarget(shipCurrentLocation);
		if (OnShipLocationChange != null)
		{
			OnShipLocationChange(shipCurrentLocation);
		}
	}

	/// <summary>
	/// Changes the inspected target, not shipCurrentLocation, yet raises OnShipLocationChange with
	/// it.
	/// </summary>
	public void SetCurrentTarget(MapTarget target)
    {
		inspectedTarget = target;
		if (OnShipLocationChange != null)
		{
			OnShipLocationChange(inspectedTarget);
		}
	}

	private MapTarget hoveredTarget = null;
	public void SetHoveredTarget(MapTarget hovered)
    {
		hoveredTarget = hovered;
    }

	private MapTarget shipDestinationTarget = null;
	public void SetShipDestination(MapTarget target)
    {
		shipDestinationTarget = target;
	}

	public void NullifyCurrentLocation()
    {
		shipCurrentLocation = null;
		if (OnShipLocationChange != null)
		{
			OnShipLocationChange(shipCurrentLocation);
		}
	}

	private bool PositionViable(int x, int y)
    {
		// Viable means an empty tile without a market, with an extra coordinate check against the
		// wormhole when one exists.
		if (wormholeTarget == null)
			return (galaxyMap[x, y] == GalaxyMapGridTile.noPlanet || galaxyMap[x, y] == GalaxyMapGridTile.noPlanet2) && !markets[x, y];
		return (galaxyMap[x, y] == GalaxyMapGridTile.noPlanet || galaxyMap[x, y] == GalaxyMapGridTile.noPlanet2) && !markets[x, y] && wormholeTarget.x != x && wormholeTarget.y != y;
    }

	private void FindNewStartingLocation()
    {
		// The tutorial galaxy fixes the start at (25.5, 25.5). Otherwise the same ring search as
		// GetValidMapPointFromPoissonPoint runs around the ship's spawn point, starting one cell
		// out. A random viable cell of the first non-empty ring becomes the start, plus 0.5 for
		// the tile centre, and another cell of that ring gets the wormhole.
		bool foundOne = false;
		int stepsStart = 1;

		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
		{
			foundOne = true;
			MonoSingletonMultiScene<GameManager>.instance.ship.SetViableStartingLocation(mapWidth / 2f + 0.5f - 5, mapHeight / 2f + 0.5f - 5);
			return;
		}

		float xval = MonoSingletonMultiScene<GameManager>.instance.ship.mapX;
		float yval = MonoSingletonMultiScene<GameManager>.instance.ship.mapY;
		
		float initialsave04x = xval;
		float initialsave04y = yval;
		
		float ptx = 1;
		float ptoffsx3, ptoffsy3;
		List<Vector2> goodOnes = new List<Vector2>();
		while(!foundOne)
		{
			ptoffsx3 = -ptx;
			ptoffsy3 = -ptx;
			for(; ptoffsy3 < ptx + 1; ptoffsy3++)
			{
				if(PositionViable((int)(xval + ptoffsx3), (int)(yval + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(xval + ptoffsx3, yval + ptoffsy3));
					foundOne = true;
				}
			}
			
			ptoffsy3 = ptx;
			ptoffsx3 = -ptx + 1;
			for(; ptoffsx3 < ptx + 1; ptoffsx3++)
			{
				if(PositionViable((int)(xval + ptoffsx3), (int)(yval + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(xval + ptoffsx3, yval + ptoffsy3));
					foundOne = true;
				}
			}
			
			ptoffsx3 = ptx;
			ptoffsy3 = -ptx;
			for(; ptoffsy3 < ptx; ptoffsy3++)
			{
				if(PositionViable((int)(xval + ptoffsx3), (int)(yval + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(xval + ptoffsx3, yval + ptoffsy3));
					foundOne = true;
				}
			}
			
			ptoffsy3 = -ptx;
			ptoffsx3 = -ptx + 1;
			for(; ptoffsx3 < ptx; ptoffsx3++)
			{
				if(PositionViable((int)(xval + ptoffsx3),(int)(yval + ptoffsy3)))
				{
					goodOnes.Add(new Vector2(xval + ptoffsx3, yval + ptoffsy3));
					foundOne = true;
				}
			}
			ptx++;
		}
		Debug.Log("freespacet2: " + goodOnes.Count);
		if(goodOnes.Count > 0)
		{
			int gogogo = UnityEngine.Random.Range(0, goodOnes.Count);
			Vector2 gv = goodOnes[gogogo];
			goodOnes.RemoveAt(gogogo);
			xval = gv.x;
			yval = gv.y;
		}
		
		Debug.Log("lol " + xval + ", " + yval);
		MonoSingletonMultiScene<GameManager>.instance.ship.SetViableStartingLocation(xval + 0.5f, yval + 0.5f);

		Debug.Log("freespacet3: " + goodOnes.Count);
		if(goodOnes.Count > 0)
        {
			int newloodso = UnityEngine.Random.Range(0, goodOnes.Count);
			Vector2 gv = goodOnes[newloodso];
			xval = gv.x;
			yval = gv.y;
			
			Debug.Log("lol2 " + xval + ", " + yval);

			// Generate appropriate level for planet.
			MapTarget tar = MapTarget.Create(0, (int)(xval + 0.5f), (int)(yval + 0.5f), MapTargetType.wormhole);
			tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.wormhole, false);

			WormholeTarget wht = (WormholeTarget) tar;
			wht.SetClass(MonoSingletonMultiScene<GameManager>.instance.playthrough);
			wormholeTarget = wht;

			Singleton<MapManager>.instance.galaxy.AddTarget(tar);

			MapTarget whtarget = Singleton<MapManager>.instance.galaxy.wormhole;
			int wormholeType = whtarget.icon;
			GameObject whobj = NGUITools.AddChild(mapSprite.gameObject, wormholePrefabs[wormholeType]);
			Vector3 whpos = new Vector3(whtarget.x * mapNodeSize + mapNodeSize / 2 - (galaxyMapWidth * mapNodeSize) / 2, whtarget.y * mapNodeSize + mapNodeSize / 2 - (galaxyMapHeight * mapNodeSize) / 2, 0);
			whobj.transform.localPosition = whpos;
			whobj.GetComponent<UISprite>().depth = mapSprite.depth + 2;
			GalaxyMapItemController whcontroller = whobj.GetComponent<GalaxyMapItemController>();
			whcontroller.target = whtarget;
			wormholeController = whcontroller;
			mapTargets.Add(whtarget, whcontroller);

		}
	}

	/// <summary>
	/// Moves the enemy ship type between cells in the grid only. A source cell with no ship leaves
	/// the grid unchanged.
	/// </summary>
	public void MoveShipOnMap(int shipX, int shipY, int newX, int newY)
	{
		if(enemyShips[shipX, shipY] == EnemyShipTypes.no_enemy_ship)
		{
			return;
		}
		enemyShips[newX, newY] = enemyShips[shipX, shipY];
		enemyShips[shipX, shipY] = EnemyShipTypes.no_enemy_ship;
	}
	
	/// <summary>
	/// Cells outside the grid count as occupied, as do planet, enemy-ship and stronghold cells and
	/// any cell an enemy ship is heading to next. Every enemy controller's target is cast to
	/// EnemyShipTarget.
	/// </summary>
	public bool LocationOccupied(int x, int y)
	{
		if(x < 0 || y < 0 || x > (mapWidth - 1) || y > (mapHeight - 1))
		{
			return true;
		}
		// Check base type
		if(galaxyMap[x, y] != GalaxyMapGridTile.noPlanet && galaxyMap[x, y] != GalaxyMapGridTile.noPlanet2)
		{
			return true;
		}
		
		// Check for enemy ships
		if(enemyShips[x, y] != EnemyShipTypes.no_enemy_ship)
		{
			return true;
		}
		
		// Check for strongholds
		if(strongholds[x, y] != StrongholdTypes.no_stronghold)
		{
			return true;
		}
		
		// Check if any ship is heading towards this destination.
		foreach(GalaxyMapItemController item in enemyShipObjects)
		{
			if(((EnemyShipTarget)item.target).nextX == x && ((EnemyShipTarget)item.target).nextY == y)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Transport range: sqrt(2.1) ≈ 1.449 cells times a multiplier of 1, plus 1 for general_VII and
	/// plus 1 for a transporter room, so at most 3 * 1.449 ≈ 4.35.
	/// </summary>
	public float GetTransportDistance()
    {
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return transportationDistance;
		}
		float transportDist = Mathf.Sqrt(2.1f);
		float multiplierr = 1;


		if (TechTree.host.general_VII.achieved)
		{
			multiplierr += 1;
		}
		if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.transporterRoom))
		{
			multiplierr += 1;
		}

		transportDist *= multiplierr;
		return transportDist;
	}

	/// <summary>
	/// Needs an inspected target and a stationary ship. The ship's coordinates minus 0.5 are
	/// compared with the target's cell index, so a diagonally adjacent target is 1.414 away and
	/// passes the base range.
	/// </summary>
	public bool ValidateTransportLocation()
    {
		if(inspected == null)
        {
			return false;
        }
		
		if(MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary == false)
        {
			return false;
        }
		
		if(Vector2.Distance(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX - 0.5f, MonoSingletonMultiScene<GameManager>.instance.ship.mapY - 0.5f),  new Vector2(inspected.x, inspected.y)) < GetTransportDistance()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True within the base neighbour range of the inspected market, or at any distance when that
	/// market's shipMarket flag is set.
	/// </summary>
	public bool ShipInTradeRange()
    {
		float transportDist = Mathf.Sqrt(2.1f);
		if(Singleton<MapManager>.instance.inspectedMarket == null)
        {
			return false;
        }
		
		if(Vector2.Distance(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX - 0.5f, MonoSingletonMultiScene<GameManager>.instance.ship.mapY - 0.5f),  new Vector2(Singleton<MapManager>.instance.inspectedMarket.x, Singleton<MapManager>.instance.inspectedMarket.y)) < transportDist) {
			return true;
		}
		return Singleton<MapManager>.instance.inspectedMarket.shipMarket;
	}
	
	public void ChangeMarketLevel(int lvl)
	{
		OnMarketLevelChange(lvl);
    }

	public void BroadcastShipMoving()
    {
		if(OnShipMove != null)
		{
			OnShipMove(true);
		}
    }

	public void BroadcastShipStoppedMoving()
    {
		if (OnShipMove != null)
		{
			OnShipMove(false);
		}
	}

	/// <summary>
	/// Locks the fleet only on a host with more than one player, while the inspected market offers
	/// a shipyard and someone is in the ship builder.
	/// </summary>
	public bool IsLockedToCurrentPosition()
    {
		if(!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
			return false;
        }

		NetHost host = MonoSingletonMultiScene<NetworkManager>.instance.host;
		if (host.playerCount <= 1)
		{
			return false;
		}
		if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.inspectedMarket != null 
			&& Singleton<MapManager>.instance.inspectedMarket.ShipyardAvailable() && host.IsSomeoneInShipBuilder())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Places the ship at the tutorial start through the static instance, which must already exist.
	/// It returns a separate GalaxyMapData with a wormhole at (25, 26), next to the start cell (25,
	/// 25), and a planet two cells east at (27, 25).
	/// </summary>
	public static GalaxyMapData GenerateTutorialGalaxy()
	{
		GalaxyMapData tmp = new GalaxyMapData();

		instance.FindNewStartingLocation();

		MapTarget tar = MapTarget.Create(0, 25, 26, MapTargetType.wormhole);
		tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.wormhole, false);
		tmp.AddTarget(tar);

		tar = MapTarget.Create(1, 27, 25, MapTargetType.planet);
		tar.GenerateValues(new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX, MonoSingletonMultiScene<GameManager>.instance.ship.mapY), MapTargetType.planet, true);
		tmp.AddTarget(tar);

		return tmp;
	}

	public bool CurrentQuestGiverHasAvailableMissions { get { return HasAvailableMissions(questGiver); } }

	/// <summary>
	/// Loops over the two giver values, 0 and 1, skipping the current one.
	/// </summary>
	public bool AnyNonCurrentQuestGiverHasAvailableMissions
	{
		get
		{
			for (int i = 0; i < 2; i++)
			{
				if (questGiver == (QuestGiverType)i)
				{
					continue;
				}

				if (HasAvailableMissions((QuestGiverType)i))
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool AnyQuestGiverHasAvailableMissions
	{
		get
		{
			for (int i = 0; i < 2; i++)
			{
				if (HasAvailableMissions((QuestGiverType)i))
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Empties both givers' lists without marking quests old or refreshing icons, unlike
	/// RequestMissions.
	/// </summary>
	public void ClearRecentMissions()
    {
		recentlyRequestedQuestTargets[0].Clear();
		recentlyRequestedQuestTargets[1].Clear();
    }

	/// <summary>
	/// Never true on a client, and the second giver needs the numBarPatrons NPC aboard. Otherwise a
	/// giver is available while at most one of its recent quests is outstanding: with three recent
	/// quests, two must leave the list first.
	/// </summary>
	public bool HasAvailableMissions(QuestGiverType type)
	{
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
			return false;
        }
		
		int index = (int)type;
		if(MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.ship != null && MonoSingletonMultiScene<GameManager>.instance.ship.playerShip != null && !MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasNPC(ShipNPC.numBarPatrons) && type == QuestGiverType.primordialAgent)
        {
			return false;
        }
		
		if (recentlyRequestedQuestTargets != null && recentlyRequestedQuestTargets[index] != null && recentlyRequestedQuestTargets[index].Count <= 1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Refuses while more than one recent quest of the current giver is outstanding. Otherwise the
	/// old recent quests are marked old (and synced when hosting), the list is cleared, and up to
	/// three nearby planets get new quests. Each planet with an uncompleted quest is listed, shown,
	/// cleared of fog in a 20-pixel circle and synced. The fog texture is uploaded once at the end
	/// and the dropdown counts are rebuilt.
	/// </summary>
	public void RequestMissions()
	{
		int index = (int)questGiver;

		bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;

		if (recentlyRequestedQuestTargets[index].Count > 1)
		{
			//Failed mission requests
			CautionBox.instance.Display(Language.GetTranslationByOriginal("REQUEST FAILED"), Language.GetTranslationByOriginal("You must complete at least two of the recently received missions to be able to request new missions from this source."), null, Language.GetTranslationByOriginal("OK"));
			return;
		}

		AudioHandler.instance.PlayUISound(MetagameSound.click22);

		recentlyRequestedQuestTargets[index].ForEach((MapTarget t) => {
			t.quest.MarkAsOld();
			RefreshMapTargetQuestIcon(t);
			if (isHost)
			{
				HostSend.WorldSync.MarkQuestAsOld(t);
			}
		});

		recentlyRequestedQuestTargets[index].Clear();

		// Up to six candidate planets are gathered, and at most the three nearest are returned.
		List<MapTarget> results = GetValidQuestTargetList();

		string names = string.Empty;
		foreach (MapTarget target in results)
		{
			target.GenerateRandomQuest(questGiver);
			if(target.quest != null && !target.quest.completed)
			{
				mapTargets[target].RefreshQuestIcon();
				recentlyRequestedQuestTargets[index].Add(target);

				ClearForOfWarAroundTarget(target, planetQuestFogRadius);

				if (isHost)
				{
					HostSend.WorldSync.AddMapQuest(target);
				}
			}
		}
		fogOfWarTexture.SetPixels32(fogOfWarPixels);
		fogOfWarTexture.Apply(false);
		RefreshQuestGiverDropdownMenu();
	}

	public void RefreshMapTargetQuestIcon(MapTarget target)
	{
		if (mapTargets.ContainsKey(target))
		{
			mapTargets[target].RefreshQuestIcon();
		}
	}

	/// <summary>
	/// Removes the target from its giver's recent list, freeing room for RequestMissions. Does
	/// nothing when the target has no quest or is not listed.
	/// </summary>
	public void RemoveQuestFromRecentList(MapTarget target)
    {
		if (target.quest != null && recentlyRequestedQuestTargets[(int)target.quest.questGiver].Contains(target))
		{
			target.quest.MarkAsOld();
			recentlyRequestedQuestTargets[(int)target.quest.questGiver].Remove(target);
			RefreshMapTargetQuestIcon(target);
		}
	}

	List<MapTarget> GetValidQuestTargetList()
	{

		// Searches square rings around the ship, starting one cell out so the ship's own cell is
		// never checked. It collects planets with no quest, not previously visited and with no
		// potential boss, stopping at six or when the ring size reaches the map width. Corner
		// cells are visited by two loops, so result.Contains prevents duplicates.
		List<MapTarget> result = new List<MapTarget>();
		float size = 1;
		float offsx, offsy;
		List<Vector2> goodOnes = new List<Vector2>();
		float xval = MonoSingletonMultiScene<GameManager>.instance.ship.mapX;
		float yval = MonoSingletonMultiScene<GameManager>.instance.ship.mapY;
		while(result.Count < 6 && size < mapWidth)
		{
			offsx = -size;
			offsy = -size;
			for(; offsy < size + 1; offsy++)
            {
				if (result.Count >= 6)
					break;
				int checkx = (int)(xval + offsx);
				int checky = (int)(yval + offsy);
				if (checkx < mapWidth && checky < mapHeight && checkx >=0 && checky>=0 &&
					planetTargetGrid[checkx, checky] != null && planetTargetGrid[checkx, checky].quest == null && 
					!planetTargetGrid[checkx, checky].previouslyVisited && !planetTargetGrid[checkx, checky].HasPotentialBoss() && !result.Contains(planetTargetGrid[checkx, checky]))
				{
						result.Add(planetTargetGrid[checkx, checky]);
				}
            }
			offsy = size;
			offsx = -size;
			for(; offsx < size + 1; offsx++)
			{
				if (result.Count >= 6)
					break;
				int checkx = (int)(xval + offsx);
				int checky = (int)(yval + offsy);
				if (checkx < mapWidth && checky < mapHeight && checkx >=0 && checky>=0 &&
					planetTargetGrid[checkx, checky] != null && planetTargetGrid[checkx, checky].quest == null && 
					!planetTargetGrid[checkx, checky].previouslyVisited && !planetTargetGrid[checkx, checky].HasPotentialBoss() && !result.Contains(planetTargetGrid[checkx, checky]))
				{
						result.Add(planetTargetGrid[checkx, checky]);
				}
			}
			offsx = size;
			offsy = -size;
			for(; offsy < size + 1; offsy++)
			{
				if (result.Count >= 6)
					break;
				int checkx = (int)(xval + offsx);
				int checky = (int)(yval + offsy);
				if (checkx < mapWidth && checky < mapHeight && checkx >=0 && checky>=0 &&
					planetTargetGrid[checkx, checky] != null && planetTargetGrid[checkx, checky].quest == null && 
					!planetTargetGrid[checkx, checky].previouslyVisited && !planetTargetGrid[checkx, checky].HasPotentialBoss() && !result.Contains(planetTargetGrid[checkx, checky]))
				{
						result.Add(planetTargetGrid[checkx, checky]);
				}
			}
			offsy = -size;
			offsx = -size;
			for(; offsx < size + 1; offsx++)
			{
				if (result.Count >= 6)
					break;
				int checkx = (int)(xval + offsx);
				int checky = (int)(yval + offsy);
				if (checkx < mapWidth && checky < mapHeight && checkx >=0 && checky>=0 &&
					planetTargetGrid[checkx, checky] != null && planetTargetGrid[checkx, checky].quest == null && 
					!planetTargetGrid[checkx, checky].previouslyVisited && !planetTargetGrid[checkx, checky].HasPotentialBoss() && !result.Contains(planetTargetGrid[checkx, checky]))
				{
						result.Add(planetTargetGrid[checkx, checky]);
				}
			}
			size++;
		}
		List<MapTarget> resultitem = new List<MapTarget>();
		// This is an insertion sort by distance from the ship. The three nearest of up to six
		// become the new missions.
		if (result.Count > 0)
			resultitem.Add(result[0]);
		if (result.Count > 1)
		{
			if(TargetDistanceToShip(result[1]) < TargetDistanceToShip(resultitem[0]))
				resultitem.Insert(0, result[1]);
			else
				resultitem.Add(result[1]);
		}
		// Each later candidate is inserted before the first kept item farther from the ship, or at
		// the end when none is; distances 5, 2, 4 become 2, 4, 5.
		for(int i = 2; i < result.Count; i++)
		{
			for(int j = resultitem.Count, d = 0; d < j; d++)
			{
				if(TargetDistanceToShip(result[i]) < TargetDistanceToShip(resultitem[d]))
				{
					resultitem.Insert(d, result[i]);
					break;
				}
				else
				{
					if(d == (resultitem.Count - 1))
					{
						resultitem.Add(result[i]);
						break;
					}
				}
			}
		}
		return resultitem.GetRange(0, Mathf.Min(3, resultitem.Count));
	}

	float TargetDistanceToShip(MapTarget target)
	{
		// 0.5 is subtracted so the ship's tile-centre coordinates compare with the target's tile
		// index, as in ValidateTransportLocation.
		return Vector2.Distance(new Vector2(target.x, target.y), new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX - 0.5f, MonoSingletonMultiScene<GameManager>.instance.ship.mapY - 0.5f));
	}

	public string GetQuestGiverName(QuestGiverType giver)
	{
		if ((int)giver < 2)
		{
			return questGiverNames[(int)giver];
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// When spacTimFollowRadar is achieved, clears a 25-pixel circle around every market station
	/// and uploads the texture once.
	/// </summary>
	void OnAchieveNewTechnology(TechTree tree, Technology tech)
	{
		if (TechTree.host != null && tech == TechTree.host.spacTimFollowRadar)
		{
			foreach (MapTarget target in Singleton<MapManager>.instance.galaxy.marketStations)
			{
				ClearForOfWarAroundTarget(target, strongEnergyTargetFogRadius);
			}
			fogOfWarTexture.SetPixels32(fogOfWarPixels);
			fogOfWarTexture.Apply(false);
		}
	}

	/// <summary>
	/// Like GetTargetController, but it expects mapTargets to exist already.
	/// </summary>
	public GalaxyMapItemController GetItemController(MapTarget target)
	{
		if (target != null && mapTargets.ContainsKey(target))
		{
			return mapTargets[target];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Checks the 3 by 3 cells around the ship's truncated position, x outer and y inner, and
	/// returns the first market found there, or null.
	/// </summary>
	public MarketStationTarget GetMarketInRange()
	{
		int px = (int)MonoSingletonMultiScene<GameManager>.instance.ship.mapX;
		int py = (int)MonoSingletonMultiScene<GameManager>.instance.ship.mapY;
		int radius = 1;
		for (int x = px - radius; x <= px + radius; x++)
		{
			for (int y = py - radius; y <= py + radius; y++)
			{
				if (x >= 0 && x < mapWidth && y >= 0 && y < mapHeight && markets[x, y])
				{
					return Singleton<MapManager>.instance.galaxy.marketStations.Find((MapTarget market) => { return market.x == x && market.y == y; }) as MarketStationTarget;
				}
			}
		}

		return null;
	}
}
