/*
 * Keeps the prefab references used to build maps, answers lookups for them, and keeps a table of
 * each prefab's sprite size. Room, corridor, ship and inside-element prefabs come from serialized
 * arrays. The outdoor background containers are filled at runtime, either one zone at a time by
 * the LoadOutsideMapPrefabs coroutine or all at once by LoadAllResources, and are dropped again by
 * UnloadResources. Awake and both loading paths end in SetupPrefabDimensions, which rebuilds the
 * size table from scratch. Most getters cast an enum value to an array index, so each serialized
 * array must be ordered to match its enum.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a material and two image-effect components for one outdoor map setting; the per-zone
/// Parameters arrays of MapPrefabManager are made of these, and its Start and Update do nothing.
/// </summary>
public class MapImageEffectParameterContainer : MonoBehaviour
{
    public Material mapMaterial;
    public Bloom mapBloom;
    public GlowEffect mapGlow;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

public class MapPrefabManager : MonoSingletonMultiScene<MapPrefabManager> {
    /// <summary>
    /// Returned by the name lookups at the end of the class when no prefab in the searched list has
    /// the requested name.
    /// </summary>
    public const int InvalidModelIndex = -1;
    public GameObject[] roomElementPrefabs;
    public List<GameObject> roomEventElementPrefabs = new List<GameObject>();
	/// <summary>
	/// Keyed by the prefab object itself, not by name. SetupPrefabDimensions assigns a new
	/// dictionary each time it runs, so anyone holding the previous instance keeps its old entries.
	/// </summary>
	public Dictionary <GameObject, SpriteDimensions> prefabDimensionsDict = new Dictionary <GameObject, SpriteDimensions>();
    /// <summary>
    /// The outdoor container arrays are left out of serialization; they stay null until a load
    /// method assigns them, and UnloadResources sets them back to null.
    /// </summary>
    [System.NonSerialized]
    public BackgroundElementContainer[] forestOutsidePrefabs;
    /// <summary>
    /// The Parameters arrays are serialized and are never touched by the load or unload methods.
    /// </summary>
    public MapImageEffectParameterContainer[] forestOutsideParameters;
    [System.NonSerialized]
    public BackgroundElementContainer[] palmDesertOutsidePrefabs;
    public MapImageEffectParameterContainer[] palmDesertOutsideParameters;
    [System.NonSerialized]
    public BackgroundElementContainer[] snowOutsidePrefabs;
    public MapImageEffectParameterContainer[] snowOutsideParameters;

    public GameObject[] classicMainShipPrefabs;
    public GameObject[] CompanyTrainingFacilityPrefabs;
    [System.NonSerialized]
	public BackgroundElementContainer[] ruinedCityOutsidePrefabs;
	public MapImageEffectParameterContainer[] ruinedCityOutsideParameters;
	[System.NonSerialized]
	public BackgroundElementContainer[] mushroomForestOutsidePrefabs;
	public MapImageEffectParameterContainer[] mushroomForestOutsideParameters;
	[System.NonSerialized]
	public BackgroundElementContainer[] trychForestOutsidePrefabs;
	public MapImageEffectParameterContainer[] trychForestOutsideParameters;
	[System.NonSerialized]
	public BackgroundElementContainer[] abyssOutsidePrefabs;
	public MapImageEffectParameterContainer[] abyssOutsideParameters;
    [System.NonSerialized]
    public BackgroundElementContainer[] asteroidOutsidePrefabs;
    public MapImageEffectParameterContainer[] asteroidOutsideParameters;
    public InsideRoomElementContainer[] insideElementPrefabs;
    public GameObject[] insideRoomPrefabs;
    public GameObject[] insideCorridorPrefabs;
    public GameObject[] insideElevatorPrefabs;
    public GameObject insideSlopePrefab;
    public GameObject[] environmentalEffects;
    public GameObject[] overrideRoomBackgroundPrefabs;

    public List<GameObject> lootContainerPrefabs = new List<GameObject>();

    /// <summary>
    /// Sizes are computed right after the base Awake, so lookups work for the serialized arrays
    /// before any Start runs; no outdoor zone is loaded yet, so mushroom-forest roof props get no
    /// entries at this point.
    /// </summary>
    protected override void Awake() {
		base.Awake();
		SetupPrefabDimensions();
    }
    
    public void Start () {
    }

    /// <summary>
    /// Coroutine that waits until every async request has finished, then writes each loaded asset's
    /// BackgroundElementContainer into prefabList at the same index, so request order decides
    /// container order.
    /// </summary>
    public System.Collections.IEnumerator WaitForAssetsToLoad(ResourceRequest[] requests, BackgroundElementContainer[] prefabList) {
        bool allRequestsDone = false;
        // A length mismatch is only logged; both loops below still take their bound from requests,
        // not from prefabList.
        if (requests.Length != prefabList.Length) {
            Debug.LogError("Async file load requests list lenght doesn't match prefab list length!");
        }
        float assetCount = requests.Length;

        // Each pass checks every request and then yields one frame before rechecking, so even
        // requests that are already done cost at least one frame.
        do {
            allRequestsDone = true;
            for (int i = 0; i < assetCount; i++) {
                if (!requests[i].isDone) {
                    allRequestsDone = false;
                }
            }
            yield return null;
        } while (!allRequestsDone);

        // Results go into the array passed in, which the caller has already stored in a field, so
        // that field holds nulls until this loop runs.
        for (int i = 0; i < assetCount; i++) {
            prefabList[i] = ((GameObject)requests[i].asset).GetComponent<BackgroundElementContainer>();
        }
    }


/// <summary>
/// Loads one zone's background containers asynchronously, then rebuilds the size table. Callers are
/// expected to yield on it or start it as a coroutine, because the zone's array is only filled
/// after the nested wait finishes.
/// </summary>
public	System.Collections.IEnumerator LoadOutsideMapPrefabs(OutsideZoneType zoneType) {
		ResourceRequest[] requestedResources;
		// Each case replaces only its own zone's array; arrays for the other zones keep whatever
		// they held before.
		switch (zoneType) {
            case OutsideZoneType.palmDesert:
                requestedResources = new ResourceRequest[3];
                palmDesertOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
                // The resource names and their order match LoadAllResources, so a given index
                // refers to the same container on either loading path.
                requestedResources[0] = Resources.LoadAsync <GameObject>("DesertBGElements");
                requestedResources[1] = Resources.LoadAsync <GameObject>("DesertBGElements 2");
                requestedResources[2] = Resources.LoadAsync <GameObject>("DesertBGElements 3");
                yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, palmDesertOutsidePrefabs));
                break;
            case OutsideZoneType.snow:
                requestedResources = new ResourceRequest[2];
                snowOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
                requestedResources[0] = Resources.LoadAsync<GameObject>("SnowBGElements 1");
                requestedResources[1] = Resources.LoadAsync<GameObject>("SnowBGElements");
                yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, snowOutsidePrefabs));
                break;
			case OutsideZoneType.ruinedCity:
				requestedResources = new ResourceRequest[1];
				ruinedCityOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
				requestedResources[0] = Resources.LoadAsync<GameObject>("RuinedCityBGElements 2");
				yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, ruinedCityOutsidePrefabs));
				break;
			case OutsideZoneType.mushroomForest:
				requestedResources = new ResourceRequest[1];
				mushroomForestOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
				requestedResources[0] = Resources.LoadAsync<GameObject>("MutantForestBGElements 1");
				yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, mushroomForestOutsidePrefabs));
				break;
			case OutsideZoneType.trychForest:
				requestedResources = new ResourceRequest[1];
				requestedResources[0] = Resources.LoadAsync<GameObject>("TrychForestBGElements");
				// Here the array is allocated after the request starts, which makes no difference,
				// because nothing is written to it until the wait that follows completes.
				trychForestOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
				yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, trychForestOutsidePrefabs));
				break;
			case OutsideZoneType.abyss:
				requestedResources = new ResourceRequest[1];
				abyssOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
				requestedResources[0] = Resources.LoadAsync<GameObject>("AbyssBGElements");
				yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, abyssOutsidePrefabs));
				break;
            case OutsideZoneType.asteroid:
                requestedResources = new ResourceRequest[2];
                asteroidOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
                requestedResources[0] = Resources.LoadAsync<GameObject>("Asteroid_Fuel");
                requestedResources[1] = Resources.LoadAsync<GameObject>("Asteroid_Matter");
                yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, asteroidOutsidePrefabs));
                break;
            // The forest branch also handles every zone value not listed above.
            case OutsideZoneType.forest:
			default:
				requestedResources = new ResourceRequest[1];
				forestOutsidePrefabs = new BackgroundElementContainer[requestedResources.Length];
				requestedResources[0] = Resources.LoadAsync <GameObject>("ForestBGElements");
                yield return StartCoroutine(WaitForAssetsToLoad(requestedResources, forestOutsidePrefabs));
                break;            
        }
		// Rebuilding at this point is what adds the roof props of a freshly loaded mushroom forest
		// to the size table.
		SetupPrefabDimensions();
    }

    /// <summary>
    /// Synchronous counterpart of LoadOutsideMapPrefabs that loads every zone in the same frame,
    /// with the same names in the same order. Resources.Load returns null for a missing name, in
    /// which case the GetComponent call that follows throws.
    /// </summary>
    public void LoadAllResources () {
        GameObject tempObject;
        forestOutsidePrefabs = new BackgroundElementContainer[1];
        tempObject = Resources.Load<GameObject>("ForestBGElements");
        forestOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();

        palmDesertOutsidePrefabs = new BackgroundElementContainer[3];
        tempObject = Resources.Load<GameObject>("DesertBGElements");
        palmDesertOutsidePrefabs[0] = tempObject.GetComponent <BackgroundElementContainer>();
        tempObject = Resources.Load<GameObject>("DesertBGElements 2");
        palmDesertOutsidePrefabs[1] = tempObject.GetComponent<BackgroundElementContainer>();
        tempObject = Resources.Load<GameObject>("DesertBGElements 3");
        palmDesertOutsidePrefabs[2] = tempObject.GetComponent<BackgroundElementContainer>();

        snowOutsidePrefabs = new BackgroundElementContainer[2];
        tempObject = Resources.Load<GameObject>("SnowBGElements 1");
        snowOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();
        tempObject = Resources.Load<GameObject>("SnowBGElements");
        snowOutsidePrefabs[1] = tempObject.GetComponent<BackgroundElementContainer>();

		ruinedCityOutsidePrefabs = new BackgroundElementContainer[1];
		tempObject = Resources.Load<GameObject>("RuinedCityBGElements 2");
		ruinedCityOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();

		mushroomForestOutsidePrefabs = new BackgroundElementContainer[1];
		tempObject = Resources.Load<GameObject>("MutantForestBGElements 1");
		mushroomForestOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();

		trychForestOutsidePrefabs = new BackgroundElementContainer[1];
		tempObject = Resources.Load<GameObject>("TrychForestBGElements");
		trychForestOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();

		abyssOutsidePrefabs = new BackgroundElementContainer[1];
		tempObject = Resources.Load<GameObject>("AbyssBGElements");
		abyssOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();

        asteroidOutsidePrefabs = new BackgroundElementContainer[2];
        tempObject = Resources.Load<GameObject>("Asteroid_Fuel");
        asteroidOutsidePrefabs[0] = tempObject.GetComponent<BackgroundElementContainer>();
        tempObject = Resources.Load<GameObject>("Asteroid_Matter");
        asteroidOutsidePrefabs[1] = tempObject.GetComponent<BackgroundElementContainer>();

		SetupPrefabDimensions();
	}

	/// <summary>
	/// The resources take up a lot of memory, so this function forces Unity to free them up (when possible).
	/// </summary>
	public void UnloadResources () {
        // Clearing these references lets Resources.UnloadUnusedAssets free the loaded containers
        // if nothing else still refers to them. The Parameters arrays and prefabDimensionsDict are
        // left as they are.
        forestOutsidePrefabs = null;
        palmDesertOutsidePrefabs = null;
        snowOutsidePrefabs = null;
		ruinedCityOutsidePrefabs = null;
		mushroomForestOutsidePrefabs = null;
		trychForestOutsidePrefabs = null;
		abyssOutsidePrefabs = null;
		asteroidOutsidePrefabs = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Any non-default room type maps to index 1 and the default to index 0, so this array, and the
    /// corridor and elevator arrays below, need at least two entries.
    /// </summary>
    public GameObject GetRoomPrefab (InsideRoomType room) {
        if (room != default(InsideRoomType)) {
            return insideRoomPrefabs[1];
        }
        return insideRoomPrefabs[0];
    }

    public GameObject GetCorridorPrefab (InsideRoomType corridor) {
        if (corridor != default(InsideRoomType)) {
            return insideCorridorPrefabs[1];
        }
        return insideCorridorPrefabs[0];
    }
	public GameObject GetElevatorPrefab (InsideRoomType elevator) {
		if (elevator != default(InsideRoomType)) {
			return insideElevatorPrefabs[1];
		}
		return insideElevatorPrefabs[0];
	}

	/// <summary>
	/// The argument is ignored; every room type gets the single slope prefab.
	/// </summary>
	public GameObject GetSlopePrefab (InsideRoomType elevator) {
		return insideSlopePrefab;
	}

	/// <summary>
	/// The enum value is used directly as the array index, so reordering either the enum or the
	/// inspector array changes which prefab is returned.
	/// </summary>
	public GameObject GetPrefab (MainShipPrefabs prefab) {
		return classicMainShipPrefabs [(int)prefab];
	}
	public GameObject GetPrefab (CTFPrefabs prefab) {
		return CompanyTrainingFacilityPrefabs [(int)prefab];
	}
	public GameObject GetPrefab (SpaceStationRoomElementType prefab) {
		return roomElementPrefabs [(int)prefab];
	}

    /// <summary>
    /// An inside prefab index past the end of that room type's standardPrefabs gives null, so room
    /// types can carry shorter lists; the room type itself is used as an index without any bounds
    /// check.
    /// </summary>
    public GameObject GetPrefab (InsideRoomType roomType, InsidePrefabs prefab) {
        if ((int)prefab >= insideElementPrefabs[(int)roomType].standardPrefabs.Length) {
            return null;
        }
        return insideElementPrefabs[(int)roomType].standardPrefabs[(int)prefab];
    }

    /// <summary>
    /// Reads the per-room-type offset stored on the inside element container; nothing is computed
    /// here.
    /// </summary>
    public float GetElevatorPanelFloorOffset (InsideRoomType roomType) {
        return insideElementPrefabs[(int)roomType].elevatorPanelFloorOffset;
    }

	/// <summary>
	/// Sorts the room into a size class by comparing its width with whole multiples of that room
	/// type's wall width. For example, with walls 2 wide, a room 8 wide matches 4 × 2 and counts as
	/// medium. Any width that is not 3, 4 or 5 wall widths, or a missing wall size, leaves it as
	/// any.
	/// </summary>
	public GameObject GetRandomInsideRoomBG (InsideRoomType roomType, Rect dimensions) {
        RoomSize roomSize = RoomSize.any;
        SpriteDimensions wallDimensions = GetPrefabDimensions(roomType, InsidePrefabs.wall);
        if (wallDimensions != null) {
            // Mathf.Approximately is used so that small float error in summed widths still matches
            // a multiple.
            if (Mathf.Approximately(dimensions.width, 3 * wallDimensions.width)) {
                roomSize = RoomSize.small;
            } else if (Mathf.Approximately(dimensions.width, 4 * wallDimensions.width)) {
                roomSize = RoomSize.medium;
            } else if (Mathf.Approximately(dimensions.width, 5 * wallDimensions.width)) {
                roomSize = RoomSize.large;
            }
        }
        // Whether the rect's y is below zero is passed as the first argument, followed by the size
        // class.
        return insideElementPrefabs[(int)roomType].GetRandomRoomBG((dimensions.y < 0), roomSize);
	}

	public GameObject GetRandomInsideCorridorBG (InsideRoomType roomType, bool underground) {
		return insideElementPrefabs[(int)roomType].GetRandomCorridorBG(underground);
	}

	public GameObject GetRandomInsideSlopeBG (InsideRoomType roomType, bool underground) {
		return insideElementPrefabs[(int)roomType].GetRandomSlopeBG(underground);
	}
    /// <summary>
    /// These three overloads use the dictionary indexer, so a prefab with no size entry throws
    /// KeyNotFoundException rather than returning null.
    /// </summary>
    public SpriteDimensions GetPrefabDimensions(MainShipPrefabs prefab) {
        return prefabDimensionsDict[GetPrefab(prefab)];
    }
    public SpriteDimensions GetPrefabDimensions(CTFPrefabs prefab) {
        return prefabDimensionsDict[GetPrefab(prefab)];
    }
    public SpriteDimensions GetPrefabDimensions(SpaceStationRoomElementType prefab) {
        return prefabDimensionsDict[GetPrefab(prefab)];
    }
    /// <summary>
    /// Unlike the overloads above, this one returns null both for an index past the end of the list
    /// and for a prefab with no size entry, and logs an error in the second case.
    /// </summary>
    public SpriteDimensions GetPrefabDimensions (InsideRoomType roomType, InsidePrefabs prefab) {
        GameObject prefabObject = GetPrefab(roomType, prefab);
        if (prefabObject == null) return null;

        if (!prefabDimensionsDict.ContainsKey(prefabObject)) {
            Debug.LogError("No prefab dimensios found for: " + prefabObject.name + "!");
            return null;
        }
        return prefabDimensionsDict[prefabObject];
    }

	/// <summary>
	/// Rebuilds the whole size table: room elements first, then ship and training facility prefabs,
	/// loaded mushroom-forest roof props, and inside-room elements. The later helpers skip prefabs
	/// that already have an entry, so when one prefab appears in several lists, the first size
	/// computed for it is kept.
	/// </summary>
	void SetupPrefabDimensions () {
		prefabDimensionsDict = new Dictionary<GameObject, SpriteDimensions>();

		// Room elements are added with Add rather than a key check, so the same prefab appearing
		// twice in this array throws ArgumentException.
		for (int i = 0; i < roomElementPrefabs.Length; i++) {
			SpriteDimensions dims = new SpriteDimensions(0,0);
			SpriteRenderer spriteRenderer = roomElementPrefabs[i].GetComponent <SpriteRenderer>();
			if (spriteRenderer == null) {
				RoomEventElement roomElement = roomElementPrefabs[i].GetComponent <RoomEventElement>();
				if (roomElement != null) {
					spriteRenderer = roomElement.sizeDefiningObject;
				}
			}

			if (spriteRenderer == null) {
				continue;
			}

            // The switch compares the loop index, not the prefab, against the room element enum,
            // which relies on the array order matching that enum.
            switch (i) {
                case (int)SpaceStationRoomElementType.wallShadow:
                case (int)SpaceStationRoomElementType.lightOverlay:
                    // These get no entry, so GetPrefabDimensions for them throws
                    // KeyNotFoundException from the dictionary indexer.
                    continue;
                case (int)SpaceStationRoomElementType.wallVertical11:
                case (int)SpaceStationRoomElementType.wallVertical12:
                case (int)SpaceStationRoomElementType.wallVertical21:
                case (int)SpaceStationRoomElementType.wallVertical22:
                case (int)SpaceStationRoomElementType.wallVertical31:
                case (int)SpaceStationRoomElementType.wallVertical32:
                case (int)SpaceStationRoomElementType.wallVertical41:
                case (int)SpaceStationRoomElementType.wallVertical42:
                    dims.height = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
                    dims.width = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;
                    prefabDimensionsDict.Add(roomElementPrefabs[i], dims);
                    // Vertical wall sprites are authored rotated, so the sprite's x extent is
                    // stored as height and its y extent as width; a wall whose sprite bounds are
                    // 4 by 1 is recorded as width 1, height 4.
                    continue;
                default:
                    // Width and height are the sprite's local bounds extents, not scaled by any
                    // transform; bounds from -1.5 to 1.5 on x give a width of 3.
                    dims.width = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
                    dims.height = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;
                    prefabDimensionsDict.Add(roomElementPrefabs[i], dims);
                    break;
            }
		}

		CalculatePrefabDimensions(classicMainShipPrefabs);
        CalculatePrefabDimensions(CompanyTrainingFacilityPrefabs);

        // Roof props are only measured for a mushroom forest that is currently loaded; other
        // zones' containers are never measured.
        if (mushroomForestOutsidePrefabs != null) {
            foreach (BackgroundElementContainer outsideBackgrounds in mushroomForestOutsidePrefabs) {
                CalculatePrefabDimensions(outsideBackgrounds.roofBiomeProps);
            }
        }

        // The override wall and bunker overlays are measured one by one, because they are single
        // prefabs rather than arrays.
        foreach (InsideRoomElementContainer insideElements in insideElementPrefabs) {
            CalculatePrefabDimensions(insideElements.standardPrefabs);
            if (insideElements.overrideWallPrefab != null) {
                CalculatePrefabDimension(insideElements.overrideWallPrefab);
            }
            if (insideElements.bunkerBackgroundOverlays != null) {
                foreach (BunkerBackroundElement bunkerBackground in insideElements.bunkerBackgroundOverlays) {
                    CalculatePrefabDimension(bunkerBackground.backroundElement);
                }
            }
        }
	}

	/// <summary>
	/// Measures every prefab in the list and records sizes only for prefabs not yet in the table.
	/// </summary>
	void CalculatePrefabDimensions (GameObject[] prefabList) {
		for (int i = 0; i < prefabList.Length; i++) {
			SpriteDimensions dims = new SpriteDimensions(0,0);
            // The sprite is searched in this order: the prefab's own SpriteRenderer, then the
            // sizeDefiningObject of a RoomEventElement, then the first child's SpriteRenderer.
            // GetChild(0) requires the prefab to have at least one child.
            SpriteRenderer spriteRenderer = prefabList[i].GetComponent <SpriteRenderer>();
            if (spriteRenderer == null) {
                RoomEventElement roomElement = prefabList[i].GetComponent<RoomEventElement>();
                if (roomElement != null) {
                    spriteRenderer = roomElement.sizeDefiningObject;
                }
            }
			if (spriteRenderer == null) {
				spriteRenderer = prefabList[i].transform.GetChild(0).GetComponent <SpriteRenderer>();
			}
			if (spriteRenderer == null) {
                // Prefabs without any sprite can still supply a size through PropSizeContainer;
                // those with neither a sprite nor a PropSizeContainer get no entry.
                PropSizeContainer propSizeContainer = prefabList[i].GetComponent<PropSizeContainer>();
                if (propSizeContainer != null) {
                    dims.width = propSizeContainer.propSize.x;
                    dims.height = propSizeContainer.propSize.y;

                    if (!prefabDimensionsDict.ContainsKey(prefabList[i])) {
                        prefabDimensionsDict.Add(prefabList[i], dims);
                    }
                }             
				continue;
			} else {
				dims.width = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
				dims.height = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;
			}

			// The key check keeps sizes recorded earlier, for example those from
			// roomElementPrefabs, instead of throwing on a duplicate.
			if (!prefabDimensionsDict.ContainsKey(prefabList[i])) {
				prefabDimensionsDict.Add(prefabList[i], dims);
			}
		}
	}

    /// <summary>
    /// Same search as CalculatePrefabDimensions for a single prefab, but without the
    /// PropSizeContainer fallback: a prefab with no sprite found is skipped silently.
    /// </summary>
    void CalculatePrefabDimension(GameObject prefab) {
        SpriteDimensions dims = new SpriteDimensions(0, 0);
        SpriteRenderer spriteRenderer = prefab.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null) {
            RoomEventElement roomElement = prefab.GetComponent<RoomEventElement>();
            if (roomElement != null) {
                spriteRenderer = roomElement.sizeDefiningObject;
            }
        }
        if (spriteRenderer == null) {
            spriteRenderer = prefab.transform.GetChild(0).GetComponent<SpriteRenderer>();
            if (spriteRenderer == null) {
                return;
            }
        }

        dims.width = spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x;
        dims.height = spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y;

        if (!prefabDimensionsDict.ContainsKey(prefab)) {
            prefabDimensionsDict.Add(prefab, dims);
        }
    }

    /// <summary>
    /// Returns the index of the first prefab whose name matches exactly. With duplicate names, the
    /// later ones can never be found.
    /// </summary>
    public int GetLootContainerModel (string modelName) {
        int prefabCounter = 0;
        foreach (GameObject prefab in lootContainerPrefabs) {
            if (prefab.name == modelName) {
                return prefabCounter;
            }
            prefabCounter++;
        }
        return InvalidModelIndex;
    }

    /// <summary>
    /// Same first-match name search as GetLootContainerModel, over the room event element list.
    /// </summary>
    public int GetRoomEventElementModel (string modelName) {
        int prefabCounter = 0;
        foreach (GameObject prefab in roomEventElementPrefabs) {
            if (prefab.name == modelName) {
                return prefabCounter;
            }
            prefabCounter++;
        }
        return InvalidModelIndex;
    }

    /// <summary>
    /// Returns the first prefab whose name matches exactly, or null when none matches.
    /// </summary>
    public GameObject GetOverrideBackgroundPrefab (string name) {
        foreach (GameObject backgroundPrefab in overrideRoomBackgroundPrefabs) {
            if (backgroundPrefab.name == name) {
                return backgroundPrefab;
            }
        }
        return null;
    }
}
