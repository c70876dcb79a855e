/*
 * Builds one room of a MainShipMap and runs its room-type behaviour. Generate takes the wall
 * thickness and floor height from the parent map. The Instantiate coroutine then lays wall strips,
 * door frames and doors, and front tiles chosen by which neighbours exist. It adds the background
 * prefab for the room type and collects from it the event elements, hatches, points of interest,
 * NPC spawn points and defence hardpoints, before it instantiates nearby rooms and starts
 * type-specific behaviour. GenerateNPCs reads the spawn points collected there, and ChangeRoomType
 * rebuilds the background later, so both depend on Instantiate having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Extensions;

public class MainShipRoom : SpaceStationRoom {

    private static GameObject greenClouds;
    private static GameObject orangeBits;

    protected GameObject backgroundObject;

    /// <summary>
    /// Chooses the wall layout, the background prefab, which NPCs spawn and which extra behaviour
    /// starts. After instantiation, change it only through ChangeRoomType so the background is
    /// rebuilt to match.
    /// </summary>
    protected MainShipRoomType shipRoomType;

    /// <summary>
    /// Filled from the background's children in Instantiate and again in ChangeRoomType. Stays null
    /// until a background exists.
    /// </summary>
    private MainShipRoomPointOfInterest[] pointOfInterestList;

    /// <summary>
    /// Each hardpoint's array position is the index handed to SetParentRoom and to
    /// shipRoomData.GetDefenceObject, so the order of the background's children decides which
    /// stored defence item each hardpoint receives.
    /// </summary>
    private MainShipRoomDefenceHardpoint[] defenceHardpointList;

    /// <summary>
    /// Must be set through SetShipRoomData before Instantiate reaches the hardpoints and before any
    /// ChangeRoomType call, because both dereference it without a null check.
    /// </summary>
    private ShipRoomData shipRoomData;

    /// <summary>
    /// Built in Instantiate from the background's spawn points. SpawnBarPatrons removes the
    /// override-sprite points from it, so calling it a second time only sees the plain points.
    /// </summary>
    private List<MainShipRoomSpawnPoint> npcSpawnPoints;
    /// <summary>
    /// Indexed by the integer value of ShipNPC in SpawnBandMembers, so this order must match the
    /// ShipNPC members from bandSinger onward.
    /// </summary>
    private readonly string[] npcModels = { "band_singer", "band_trumpet",
            "band_guitar", "band_keys", "band_drums", "band_bass" };

    public MainShipRoomType mainShipRoomType {
        get {
            return shipRoomType;
        }
    }

    public MainShipRoomPointOfInterest[] pointsOfInterest {
        get {
            return this.pointOfInterestList;
        }
    }

    public MainShipRoomDefenceHardpoint[] defenceHardpoints {
        get {
            return this.defenceHardpointList;
        }
    }

    public ShipRoomData roomData {
        get {
            return shipRoomData;
        }
    }

    /// <summary>
    /// Only stores the type. Unlike ChangeRoomType, it rebuilds nothing, so it belongs before
    /// Instantiate.
    /// </summary>
    public void SetRoomType ( MainShipRoomType type ) {
        this.shipRoomType = type;
    }

    /// <summary>
    /// Relies on parentMap being a MainShipMap, and on its first prefab dimension being the floor.
    /// </summary>
    public override bool Generate () {
        base.Generate();
        this.roomType = RoomType.room;

		this.wallThickness = (( MainShipMap ) parentMap).GetWallThickness();
        this.SetFloorHeight( parentMap.prefabDimensions [ 0 ].height );

        return true;
    }

    /// <summary>
    /// Coroutine: it yields once before it instantiates nearby rooms, so the walls, doors and
    /// background are already placed by the time neighbours are built.
    /// </summary>
    public override IEnumerator Instantiate ( Room fromRoom = null ) {

        this.floorDecalZ = ((GameMap)this.parentMap).decalZ;
        this.floorDecalExtraFloorHeight = ((GameMap)this.parentMap).decalExtraFloorHeight;
        // The four bridge and cantine types get four separate edge strips: left, right, bottom and
        // top. Every other type gets one rectangle over the whole room. For x=0, width=10 and
        // wallThickness=0.2, the left strip spans -0.1..0.1 and the right strip spans 9.7..9.9.
        // The vertical strips overhang by 0.06 at both ends.
        switch(this.shipRoomType)
        {
            case MainShipRoomType.commandBridge:
            case MainShipRoomType.cantine:
            case MainShipRoomType.infestedCommandBridge:
            case MainShipRoomType.infestedCantine:

                FillRoomWithEdgeCutCustomRoom (this.roomPrefabs[ 1 ], new Rect (
                    dimensions.x - this.wallThickness/2, 
                    dimensions.y - 0.06f,
                    this.wallThickness, 
                    dimensions.height + 0.12f
                ), -1, 7f);
                FillRoomWithEdgeCutCustomRoom (this.roomPrefabs[ 1 ], new Rect (
                    dimensions.x + dimensions.width - 1.5f * this.wallThickness, 
                    dimensions.y - 0.06f,                    
                    this.wallThickness, 
                    dimensions.height + 0.12f
                ), -1, 7f);
                FillRoomWithEdgeCutCustomRoom (this.roomPrefabs[ 1 ], new Rect (
                    dimensions.x - this.wallThickness/2,
                    dimensions.y - this.wallThickness/2,
                    dimensions.width - this.wallThickness + this.wallThickness,
                    this.wallThickness
                ), -1, 7f);
                FillRoomWithEdgeCutCustomRoom (this.roomPrefabs[ 1 ], new Rect (
                    dimensions.x - this.wallThickness/2,
                    dimensions.y + dimensions.height - this.wallThickness/2,
                    dimensions.width,
                    this.wallThickness
                ), -1, 7f);
                break;
            default:
                FillRoomWithEdgeCutCustomRoom (this.roomPrefabs[ 1 ], new Rect (
                    dimensions.x - this.wallThickness/2,
                    dimensions.y - 0.06f,
                    dimensions.width - this.wallThickness + this.wallThickness,
                    dimensions.height + 0.12f
                ), -1, 7f);
                break;
        }        
        
        MainShipMap mainShipmap = (MainShipMap) parentMap;
        float doorOffset = mainShipmap.GetDoorOffset();
		        
        // A doorway gets its frame and door only when a fromRoom is given, and either neither room
        // on the door is instantiated yet or fromRoom is outside. The && binds tighter than ||.
        foreach ( Door d in doorList ) {
            Room[] rooms = d.getRooms;
            // fromRoom is null-tested here before its type is read, and the null check on the
            // next line still guards the inner block.
            if ( !rooms[ 0 ].instantiated && !rooms[ 1 ].instantiated || fromRoom != null && fromRoom.type == RoomType.outside ) {
				if ( fromRoom != null ) {
					// The frame piece sits one wall thickness left of the door and is raised by
					// the map's door offset. Its custom room rectangle is widened by three
					// doorframe widths so the frame can extend past the room edge.
					AddSingleTileWithCustomRoom( 
                        mainShipmap.mainShipPrefabs[ 6 ], 
                        d.position.x - this.wallThickness, 
						d.position.y + doorOffset,
                        new Rect( 
							dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.doorframe ).width,
                            dimensions.y - this.wallThickness + doorOffset, 
                            dimensions.width + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.doorframe ).width * 3, 
                            dimensions.height + this.wallThickness + doorOffset
                        ), false, false, false, false, false, -1, "roomista" );
					// The returned id indexes layerList, and item 0 of that layer is the spawned
					// door object. The name records both room ids.
					int doorID = AddSingleTileWithCustomRoom ( 
                        mainShipmap.mainShipPrefabs[ 7 ], 
                        d.position.x - this.wallThickness/2, 
						d.position.y + doorOffset - 0.0033105f,
                        new Rect( 
                            dimensions.x - this.wallThickness, 
                            dimensions.y, 
                            dimensions.width + 2*this.wallThickness, 
                            dimensions.height
                        ), true, false, false, false, false, -1, "Door ( " + d.getRooms[0].roomID +", "+ (int)d.getRooms[1].roomID + ")" );
					DoorOpenAutomatic automatic = (DoorOpenAutomatic)this.layerList[doorID].itemList [ 0 ].gameObject.GetComponent<DoorOpenAutomatic> ();
					if ( automatic != null ) {
						automatic.SetDoor ( d );						
					}
					// The width comes from the door prefab, but the height is replaced by a fixed
					// 0.54. The same data is stored on this door and on the matching door of the
					// other room, so both sides share one DoorOpenAutomatic.
					var floorHeight = new Vector2 ( 
						MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.door ).width,
						MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.door ).height);
					floorHeight.y = 0.54f;
                    d.SetDoorData ( automatic, floorHeight );
                    if( d.GetOtherRoom( this ) == null ) {
                        Debug.Log( "other roomi oli nulli");
                    }
                    if( d.GetOtherRoom( this ).GetDoorLeadingTo( this ) == null ) {
                        Debug.Log("doori oli nulli" );                        
                    }
                    if (automatic == null)
                    {
                        Debug.Log( "automatic oli nulli" );
                    }
                    d.GetOtherRoom( this ).GetDoorLeadingTo( this ).SetDoorData( automatic, floorHeight );
                }
            }
        }

        float measureLeft = 0.0f;

        // Engine rooms and command bridges, infested ones included, skip the neighbour-dependent
        // front tile. Engine rooms get their own tile below instead.
        if( this.shipRoomType != MainShipRoomType.engineRoom &&
			this.shipRoomType != MainShipRoomType.commandBridge &&
			this.shipRoomType != MainShipRoomType.infestedEngineRoom &&
			this.shipRoomType != MainShipRoomType.infestedCommandBridge ) {
        // Prefab 2 is used when both neighbours exist and prefab 1 when only one does. With only a
        // right neighbour, the tile is shifted left by 0.512, gets a rectangle three rooms wide
        // that starts one frontWalls width to the left, and passes true as the second flag. With
        // no neighbours, nothing is added.
        Room leftRoom = GetRoomAtDirection ( true, false, false, 0.0f);
        Room rightRoom = GetRoomAtDirection( false, false, false, 0.0f);

        if( leftRoom != null && rightRoom != null ) {
                AddSingleTileWithCustomRoom( mainShipmap.mainShipPrefabs[ 2 ], dimensions.x, dimensions.y,
                                             new Rect( dimensions.x, dimensions.y - dimensions.height,
                                                       dimensions.width, dimensions.height * 3), true, false, false, false,
                    false, -1, "keskihuone " + this.roomID +" rl:"+leftRoom.roomID+" rr:"+rightRoom.roomID);

        } else if( leftRoom != null && rightRoom == null ) {
AddSingleTileWithCustomRoom( mainShipmap.mainShipPrefabs[ 1 ], dimensions.x, dimensions.y,
                                             new Rect( dimensions.x, dimensions.y - dimensions.height,
                                                       dimensions.width, dimensions.height * 3), true, false, false, false,
                    false, -1, "huone vaan vasemmalla "+this.roomID+ " rl:"+leftRoom.roomID);
        } else if( leftRoom == null && rightRoom != null ) {         
AddSingleTileWithCustomRoom( mainShipmap.mainShipPrefabs[ 1 ], dimensions.x - 0.512f,
dimensions.y, new Rect(
                                                dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.frontWalls ).width,
                                                dimensions.y - dimensions.height,
                                                dimensions.width * 3, dimensions.height * 3 ), true, true, false, false,
                    false, -1, "huone vaan oikeella "+this.roomID+" rr:"+rightRoom.roomID);
        }
		}

if(this.shipRoomType == MainShipRoomType.engineRoom	|| this.shipRoomType == MainShipRoomType.infestedEngineRoom) {
								AddSingleTileWithCustomRoom( mainShipmap.mainShipPrefabs[ 0 ], dimensions.x, dimensions.y,
                                             new Rect( dimensions.x, dimensions.y - dimensions.height,
                                                       dimensions.width, dimensions.height * 3), true, false, false, false,
                    false, -1, "no name (AddSingleTile)");
}

        // The background is placed 5 units further along z than the prefab's own z. Everything
        // from here to the end of the block reads components from this one object.
        backgroundObject = AddBulkElement ( GetBackgroundPrefabForRoom ( this.shipRoomType ), 
                                             new Vector3 ( dimensions.x,
                                                           dimensions.y,
				                                           GetBackgroundPrefabForRoom( this.shipRoomType ).transform.position.z + 5f ), 
                                             ref measureLeft,
                                             null,
                                             GetBackgroundPrefabForRoom ( this.shipRoomType ).name );

        // If the background failed to spawn, the points of interest, spawn points and hardpoints
        // stay null. Later calls such as GenerateNPCs need them.
        if ( backgroundObject != null ) {
            RoomEventElement[] roomEventElements = backgroundObject.GetComponentsInChildren<RoomEventElement>();

            for ( int i = 0; i < roomEventElements.Length; i ++ ) {
                AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList ( roomEventElements [ i ] );
            }

			AddInstantiatedHatches ( backgroundObject );

            this.pointOfInterestList = this.backgroundObject.GetComponentsInChildren< MainShipRoomPointOfInterest >();

            this.AddPredefinedCollidableElements( this.backgroundObject );

            MainShipRoomSpawnPoint[] spawnPoints = backgroundObject.GetComponentsInChildren<MainShipRoomSpawnPoint>();
            npcSpawnPoints = new List<MainShipRoomSpawnPoint>();
            foreach ( MainShipRoomSpawnPoint point in spawnPoints ) {
                npcSpawnPoints.Add( point );
            }

            defenceHardpointList = backgroundObject.GetComponentsInChildren<MainShipRoomDefenceHardpoint>();
            // Installs the stored defence item for each hardpoint index. Hardpoints with no stored
            // item stay empty.
            for ( byte i = 0; i < defenceHardpointList.Length; i++ ) {
                MainShipRoomDefenceHardpoint defenceHardpoint = defenceHardpointList [ i ];  
                defenceHardpoint.SetParentRoom( this, i );
                InventoryShipDefenceMiscItem item = shipRoomData.GetDefenceObject ( i );
                if ( item != null ) {
                    defenceHardpoint.InstallDefenceItem ( item );
                }                
            }
        }
        
		this.InstantiateShadow ();
        this.InstantiateLights ();
        this.instantiated = true;

		// The elevator panel and the door button both use the doorPanel prefab and its dimensions.
		this.elevatorPanelDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.doorPanel );
		this.elevatorPanelPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab ( MainShipPrefabs.doorPanel );
		this.doorButtonDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.doorPanel );
		this.doorButtonPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab ( MainShipPrefabs.doorPanel );
		this.doorButtonFloorOffset = GetDoorPanelFloorOffset ();
        // The global Random seed is restored after the yield, so any random calls made by other
        // code during that frame don't shift the sequence this room goes on to use.
        int seed = UnityEngine.Random.seed;
        yield return null;
        UnityEngine.Random.seed = seed;
        yield return StartCoroutine ( InstantiateNearbyRooms ( fromRoom ) );
		// In a cantine with musicians aboard, music waits until the game is ready and then plays a
		// random cantine song. Without musicians, combat music starts at once.
		if( this.mainShipRoomType == MainShipRoomType.cantine ||
			this.mainShipRoomType == MainShipRoomType.infestedCantine ) {
			if ( MonoSingletonMultiScene<GameManager>.instance.currentShip.HasMusiciansAboard () ) {
				StartCoroutine ( StartBarActivitiesSometimeInTheFuture () );
			} else {
				AudioHandler.instance.PlayMusic ( MusicPiece.combatExotic, 0.0f );
			}			
		} else if( this.mainShipRoomType == MainShipRoomType.infestedCommandBridge ) {
			// Unless the ship event named here is active, every normal hatch's RoomControl and
			// opening animator are switched off, so those hatches can't be operated or animate.
			if ( !MonoSingletonMultiScene<GameManager>.instance.shipEventSet || 
				MonoSingletonMultiScene<GameManager>.instance.shipEvent.name != "infested_company_ship_encounter" ) {
				hatches.GetHatches ( RoomHatch.Type.normal ).ForEach ( delegate ( RoomHatch hatch ) {
					RoomControl control = hatch.GetComponent<RoomControl> ();
					if ( control != null ) {
						control.disabled = true;
					}
					if ( hatch.openingAnimator != null ) {
						hatch.openingAnimator.enabled = false;
					}
				} );
			}
		} else if( this.mainShipRoomType == MainShipRoomType.securityStation &&
                    !MonoSingletonMultiScene<GameManager>.instance.shipBuilder &&
                   !MonoSingletonMultiScene<NetworkManager>.instance.isClient ) {
            StartCoroutine( SpawnSecurityBotsSometimeInTheFuture() );
        } else if( this.mainShipRoomType == MainShipRoomType.trainingModule &&
                   !MonoSingletonMultiScene<GameManager>.instance.shipBuilder ) {
            // Two dummies are placed at the background children named here. This assumes the
            // training-module background contains both.
            GameObject enemyPrefab = EntityModelManager.instance.GetModel("empty_dummy2");
            GameObject spawn1 = backgroundObject.FindChildInChildren( "TargetPracticeSpawn1" );
            GameObject spawn2 = backgroundObject.FindChildInChildren( "TargetPracticeSpawn2" );
            Entity enemy = Enemy.Spawn(enemyPrefab, null, this);
            enemy.transform.position = spawn1.transform.position;
            enemy = Enemy.Spawn(enemyPrefab, null, this);
            enemy.transform.position = spawn2.transform.position;
		} if ( MonoSingletonMultiScene<GameManager>.instance.currentShip.vacuumCleaners ) {
			this.critterType = "vacuum_cleaner_critter";
			this.InstantiateRandomCritters( UnityEngine.Random.Range( 2, 4 ) );
		}
	}

	public override GameObject GetDoorPanelPrefab () {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab ( MainShipPrefabs.doorPanel );
	}

	public override SpriteDimensions GetDoorPanelDimensions () {
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions ( MainShipPrefabs.doorPanel ); 
	}

	/// <summary>
	/// A fixed height for door panels in ship rooms. InstantiateAdjacentRoomRelatedItems uses it
	/// unless this room is outside.
	/// </summary>
	public override float GetDoorPanelFloorOffset () {
		return 0.139366f;
	}

    /// <summary>
    /// Needs Instantiate first, because the patron spawning reads npcSpawnPoints. Room types
    /// without a case spawn nothing.
    /// </summary>
    public void GenerateNPCs () {
        switch ( mainShipRoomType ) {
			case MainShipRoomType.infestedCantine:
            case MainShipRoomType.cantine: {
                    SpawnBandMembers ();            
                    SpawnBarPatrons();
                    break;
                }
			case MainShipRoomType.infestedCommandBridge:
            case MainShipRoomType.commandBridge: {
                    SpawnQuestGiver();
                    break;
                }
            case MainShipRoomType.merchantRoom: {
                    SpawnBarPatrons();
                    break;
                }
            default: {
                    break;
                }
        }        
    }

    /// <summary>
    /// Only the merchant room has something to disable: its child object found by the name here is
    /// hidden if present. Every other type is left untouched.
    /// </summary>
    public void DisableNPCsAndAnimations(){
    switch ( mainShipRoomType ) {
            case MainShipRoomType.merchantRoom: {
                Transform trans = backgroundObject.transform.Find("box anim");
                if(trans != null)
                {
                    trans.gameObject.SetActive(false);
                }
                break;
            }
        }
    }

    private void SpawnBandMembers() {
        ShipData ship = MonoSingletonMultiScene<GameManager>.instance.currentShip;
        // The loop starts at bandSinger and stops once the enum value reaches npcModels.Length,
        // which is 6. Each musician the ship has is spawned at the position stored on its prefab,
        // and marked alive in the audio handler.
        for ( ShipNPC npcType = ShipNPC.bandSinger; (int) npcType < npcModels.Length; npcType++ ) {
            if ( ship.HasNPC ( npcType ) ) {
                GameObject modelPrefab = EntityModelManager.instance.GetModel ( npcModels [ (int) npcType ] );
                if ( modelPrefab != null ) {
                    NPC_Musician npc = modelPrefab.GetComponent<NPC_Musician> ();
                    GameEntity entity = GameEntity.SpawnNPC ( modelPrefab,
                                                              MonoSingleton<EntityAIProfileManager>.instance.GetProfile ( npc.aiProfileName ),
                                                              this,
                                                              null, npc.positionInRoom.x, npc.positionInRoom.y );
                    entity.disabled = false;
                    // Static musicians get depth override, so their drawing depth isn't driven the
                    // way moving entities' is.
                    entity.overrideDepth = entity.isStatic;

                    AudioHandler.instance.SetMusicianDead ( npc.musicianType, false );
                }
            }
        }
    }


    /// <summary>
    /// Returns early if the patron model or its NPC_ShipDude component is missing.
    /// </summary>
    private void SpawnBarPatrons() {        
        GameObject modelPrefab = EntityModelManager.instance.GetModel( "bar_patron" );
        if ( modelPrefab == null ) return;
        NPC_ShipDude shipDudePrefab = modelPrefab.GetComponent<NPC_ShipDude>();
        if ( shipDudePrefab == null ) return;

        // Override-sprite points are taken out of the pool first, so random placement never uses
        // them. Each one always gets exactly one patron, whose sprite comes from the point rather
        // than from the type.
        List<MainShipRoomSpawnPoint> overrideSpawnPoints = npcSpawnPoints.FindAll( x => x.overrideSprite != null );
        overrideSpawnPoints.ForEach( x => npcSpawnPoints.Remove( x ) );
        foreach( MainShipRoomSpawnPoint overridePoint in overrideSpawnPoints ){
            SpawnBarDude( overridePoint, modelPrefab, shipDudePrefab, ShipNPC.barPatronAlien1 );
        }

        ShipData ship = MonoSingletonMultiScene<GameManager>.instance.currentShip;
        // Walks the ship's patron types from barPatronMale1 up to value 20. Each type the ship has
        // goes to a random remaining spawn point, and none spawn when the pool is empty.
        for ( ShipNPC npcType = ShipNPC.barPatronMale1; (int) npcType < 21; npcType++ ) {
            if ( ship.HasNPC ( npcType ) ) {
                MainShipRoomSpawnPoint spawnPoint;
                if( FindRandomSpawnPosition( out spawnPoint )){
                    SpawnBarDude( spawnPoint, modelPrefab, shipDudePrefab, npcType );
                } 
            }
        }
    }

    private void SpawnBarDude( MainShipRoomSpawnPoint spawnPoint, GameObject modelPrefab, NPC_ShipDude shipDudePrefab, ShipNPC npcType ){
                    Vector3 spawnPosition = spawnPoint.transform.position;
                    // A spawn point at local z 0 is pinned to world z 0. Any other point keeps its
                    // world z, which the static branch below then respects.
                    if(spawnPoint.transform.localPosition.z == 0f) {
                        spawnPosition.z = 0f;
                    }

                    // The point is snapped to the room floor in x and y, but z is taken from the
                    // spawn point rather than from the snapped result.
                    Vector3 normalizedSpawnPosition = (Vector3)GetNormalizedFloorPosition( spawnPosition );
                    normalizedSpawnPosition.z = spawnPosition.z;

                    NPC_ShipDude shipDude = GameEntity.SpawnNPC ( modelPrefab,
                                                   MonoSingleton<EntityAIProfileManager>.instance.GetProfile ( shipDudePrefab.aiProfileName ),
                                                   this,
                                                   null, normalizedSpawnPosition.x, normalizedSpawnPosition.y ) as NPC_ShipDude;
                    shipDude.disabled = false;

                    if( spawnPoint.overrideSprite != null )
                        shipDude.SetSprite( spawnPoint.overrideSprite );
                    else
                        shipDude.SetSprite( npcType );

                    // Dancing patrons pick between the two dance animation flags with even odds.
                    if( spawnPoint.isBarFloor ) {
                        shipDude.entityAnimator.entityAnimator.SetBool( "dance"+ (Utils.FlipCoin(0.5f)? "1": "2"), true );
                    }

                    // Static patrons get a floor offset computed at their spawned spot. Their z is
                    // the spawn z when it is non-zero, and otherwise it is derived from that floor
                    // offset. They also lose their shadow.
                    if ( shipDude.isStatic ) {
                        shipDude.overrideDepth = true;
                        Vector3 position = shipDude.transform.position;
                        shipDude.floorOffset = CalculateFloorOffset ( position.x, position.y, false, true );
                        position.z = normalizedSpawnPosition.z != 0f ? normalizedSpawnPosition.z : CalculateZFromFloorOffset ( position.x, shipDude.floorOffset, false );
                        shipDude.SetInitialPosition ( position );
                        shipDude.ToggleShadow( false );
                    }
    }

    private void SpawnQuestGiver() {
        // The stranger appears only when the ship has the numBarPatrons NPC flag. It is placed at
        // its prefab's room position, with z set from the floor offset there.
        if( !MonoSingletonMultiScene<GameManager>.instance.currentShip.HasNPC( ShipNPC.numBarPatrons )) return;

        GameObject modelPrefab = EntityModelManager.instance.GetModel( "the_stranger" );
        if ( modelPrefab == null ) return;
        NPC_ShipDude shipDudePrefab = modelPrefab.GetComponent<NPC_ShipDude>();
        if ( shipDudePrefab == null ) return;

        NPC_ShipDude shipDude = GameEntity.SpawnNPC ( modelPrefab,
                                                   MonoSingleton<EntityAIProfileManager>.instance.GetProfile ( shipDudePrefab.aiProfileName ),
                                                   this,
                                                   null, shipDudePrefab.positionInRoom.x, shipDudePrefab.positionInRoom.y ) as NPC_ShipDude;
        shipDude.disabled = false;

        Vector3 position = shipDude.transform.position;
        position.z = CalculateFloorOffset ( position.x, position.y, false, true );
        shipDude.transform.position = position;
    }

    /// <summary>
    /// Returns false with a null point when the pool is empty. The pick itself is left to the
    /// GetRandom extension.
    /// </summary>
    private bool FindRandomSpawnPosition( out MainShipRoomSpawnPoint position ){
        if( npcSpawnPoints.Count == 0 ) {
            position = null;
            return false;
        }

        position = npcSpawnPoints.GetRandom();
        return true;
    }

    /// <summary>
    /// Polls once per frame until the game reports ready, so the song doesn't start during loading.
    /// </summary>
    private IEnumerator StartBarActivitiesSometimeInTheFuture () {
        while ( !MonoSingleton<InitGame>.instance.gameReady ) {
            yield return null;
        }
        AudioHandler.instance.PlayMusic ( AudioHandler.instance.GetRandomCantineSong (), 0.0f );
    }

    /// <summary>
    /// Old defence items are uninstalled and the list cleared before the new background exists. The
    /// new hardpoints are bound to the room, but no items are installed on them here.
    /// </summary>
    public void ChangeRoomType ( MainShipRoomType type ) {
        if ( this.defenceHardpointList != null ) {
            for ( int i = 0; i < this.defenceHardpointList.Length; i++ ) {
                MainShipRoomDefenceHardpoint defenceHardpoint = this.defenceHardpointList [ i ];
                if ( defenceHardpoint.hasInstalledItem ) {
                    defenceHardpoint.UninstallDefenceItem ();
                }
            }
            this.defenceHardpointList = null;
        }
        this.shipRoomData.ChangeRoomType ( type );
        // The new background keeps the old one's position. The map's points of interest are
        // refreshed because this room's list was replaced. Without a background, only shipRoomData
        // changes and shipRoomType keeps its old value.
        if ( this.backgroundObject != null ) {
            Vector3 backgroundPosition = this.backgroundObject.transform.position;
            GameObject.Destroy ( this.backgroundObject );
            this.shipRoomType = type;
            float measureLeft = 0.0f;
            this.backgroundObject = AddBulkElement ( GetBackgroundPrefabForRoom ( this.shipRoomType ),
                                                 backgroundPosition,
                                                 ref measureLeft,
                                                 null,
                                                 "changed room BG" );
            this.pointOfInterestList = this.backgroundObject.GetComponentsInChildren<MainShipRoomPointOfInterest> ();
            MainShipMap map = ( MainShipMap ) this.parentMap;
            map.RefreshPointsOfInterest ();
            this.defenceHardpointList = backgroundObject.GetComponentsInChildren<MainShipRoomDefenceHardpoint> ();
            for ( byte i = 0; i < this.defenceHardpointList.Length; i++ ) {
                MainShipRoomDefenceHardpoint defenceHardpoint = this.defenceHardpointList [ i ];
                defenceHardpoint.SetParentRoom ( this, i );
            }
        }

        // In the ship builder, the merchant animation is hidden again and the builder is told
        // about the changed room.
        if ( MonoSingletonMultiScene<GameManager>.instance.shipBuilder ) {
            DisableNPCsAndAnimations();
            MonoSingleton<ShipBuilder>.instance.UpdateRoom ( this );
        }
    }

    /// <summary>
    /// Maps each room type to a slot in the map's prefab array. Empty and any type without its own
    /// case use slot 10.
    /// </summary>
    private GameObject GetBackgroundPrefabForRoom ( MainShipRoomType roomType ) {
        MainShipMap map = ( MainShipMap ) this.parentMap;

        switch ( roomType ) {
            case MainShipRoomType.empty:
            default: return map.mainShipPrefabs[ 10 ];
            case MainShipRoomType.armory: return map.mainShipPrefabs[ 11 ];
            case MainShipRoomType.cantine: return map.mainShipPrefabs[ 8 ];
            case MainShipRoomType.commandBridge: return map.mainShipPrefabs[ 3 ];
            case MainShipRoomType.engineRoom: return map.mainShipPrefabs[ 4 ];
            case MainShipRoomType.livingQuarters: return map.mainShipPrefabs[ 12 ];
            case MainShipRoomType.scienceLab: return map.mainShipPrefabs[ 13 ];
            case MainShipRoomType.shipCouncelor: return map.mainShipPrefabs[ 14 ];
            case MainShipRoomType.storageRoom: return map.mainShipPrefabs[ 5 ];
            case MainShipRoomType.infestedCantine: return map.mainShipPrefabs[ 24 ];
            case MainShipRoomType.infestedCommandBridge: return map.mainShipPrefabs[ 25 ];
            case MainShipRoomType.infestedEngineRoom: return map.mainShipPrefabs[ 26 ];
            case MainShipRoomType.infestedStorageRoom: return map.mainShipPrefabs[ 27 ];
            case MainShipRoomType.medicalBay: return map.mainShipPrefabs[ 28 ];
            case MainShipRoomType.merchantRoom: return map.mainShipPrefabs[ 29 ];
            case MainShipRoomType.trainingModule: return map.mainShipPrefabs[ 30 ];
            case MainShipRoomType.transporterRoom: return map.mainShipPrefabs[ 31 ];
            case MainShipRoomType.securityStation: return map.mainShipPrefabs[ 32 ];
        }
    }

	/// <summary>
	/// Places the door button for a door leading to otherRoom. Virtual doors get none. The panel
	/// prefab and dimensions come from the other room.
	/// </summary>
	protected override void InstantiateAdjacentRoomRelatedItems ( Door door, Room otherRoom ) {
		if ( door.isVirtual ) {
            return;
        }
		GameObject doorControl = null;
        {
			SpriteDimensions dimension = otherRoom.GetDoorPanelDimensions ();
			// The height sits on top of this room's floor, plus the panel floor offset. The offset
			// is otherRoom's when this room is outside, and this room's otherwise.
			var position = new Vector3 ( door.position.x,dimensions.y + floorDimensions.height + ( this.type == RoomType.outside ? otherRoom.GetDoorPanelFloorOffset() : this.GetDoorPanelFloorOffset () ), 0 );			
			// For a door on the left, the panel moves left by 1.15 panel widths plus one wall
			// thickness. For a door on the right, it moves right by 0.15 widths. With a panel
			// width of 0.4, that is -0.46 minus the wall thickness, or +0.06.
			position.x += door.IsRoomToLeft ( this ) ? -1.15f * dimension.width - wallThickness : 0.15f * dimension.width; 
			// Named after the room it stands in and the room beyond its door.
			int id = AddSingleTile ( otherRoom.GetDoorPanelPrefab (), position.x, position.y, false, -1, "DoorButton "+name+" to "+otherRoom.name, -0.01f );
            doorControl = layerList[ id ].itemList[ 0 ];
            DoorControl script = doorControl.GetComponent< DoorControl > (); 
            if( script != null ) {
              script.SetDoor ( door );
            }
            // A RoomControl on the panel is added to controlList alongside the room's other
            // controls.
            RoomControl script2 = doorControl.GetComponent< RoomControl > ();
            if( script2 != null ) {
                controlList.Add( script2 );
            }
		}
	}

    public void SetShipRoomData(ShipRoomData data){
        this.shipRoomData = data;
    }

    /// <summary>
    /// Waits for the game to be ready, and gives up if the room has no normal hatch. Five bots are
    /// started 7 seconds apart, each as its own coroutine.
    /// </summary>
    private IEnumerator SpawnSecurityBotsSometimeInTheFuture () {
        while ( !MonoSingleton<InitGame>.instance.gameReady ) {
            yield return null;
        }

        List<RoomHatch> hatchList = this.hatches.GetHatches( RoomHatch.Type.normal );
        if( hatchList.Count == 0 ) yield break;
        RoomHatch hatch = hatchList[ 0 ];

        for(int i = 0; i < 5; i++) {
            StartCoroutine( SpawnSecurityBot() );
            yield return new WaitForSeconds( 7f );
        }
    }

    /// <summary>
    /// Each bot uses the first normal hatch. It is made friendly, registered as the hatch's
    /// occupant and told to stay behind the hatch, and then the hatch opens. After 1 s a
    /// higher-priority walk-out task is added, and after another 1 s the hatch closes. Each close
    /// therefore falls at 2 s, before the next bot starts at 7 s.
    /// </summary>
    private IEnumerator SpawnSecurityBot () {
        List<RoomHatch> hatchList = this.hatches.GetHatches( RoomHatch.Type.normal );
        if( hatchList.Count == 0 ) yield break;
        RoomHatch hatch = hatchList[ 0 ];

        GameObject model = EntityModelManager.instance.GetModel( "ship_security_bot" );
        GameEntity bot = SubEntity.SpawnSubEntity( model, this, hatch.enemySpawnPoint.position) as GameEntity;
        bot.SetPosition( hatch.enemySpawnPoint.position );
        bot.npcFriendly = true;
        hatch.AddOccupant( bot );
        bot.ai.RefreshState();
        bot.ai.AddTask( new GameEntityAITask_StayBehindHatch( bot.ai ), 10);
        hatch.ToggleHatch( true, false );
        yield return new WaitForSeconds( 1f );
        bot.ai.AddTask( new GameEntityAITask_WalkOutOfHatch( bot.ai ), 100, true );
        yield return new WaitForSeconds( 1f );
        hatch.ToggleHatch( false, false );
        yield return new WaitForSeconds( 5f );

    }
}
