/*
 * Builds the visible pieces of an indoor map room from per-type prefab sets held by the
 * MapPrefabManager singleton. SetRoomType picks the type and, through GetZonePrefabs, copies that
 * type's prefab list, wall override, hiding and shadow flags and entrance width into the room;
 * Generate then caches wall thickness and floor height. The Instantiate coroutine lays out the
 * backdrop and edge cuts, top and bottom walls with support pillars, doors, an optional shadow
 * quad, side walls and corners, the large background, lights, panels, event elements and critters,
 * then yields before building nearby rooms. Several steps read insidePrefabs at fixed slots, so
 * each type's prefab set must follow that slot layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InsideRoom : SpaceStationRoom {
	private static GameObject greenClouds;
	private static GameObject orangeBits;
	
	/// <summary>
	/// Filled by GetZonePrefabs from the type's standardPrefabs. Slots read here: 0 wall, 1 and 2
	/// corner tiles, 3 door header, 4 door, 6 door floor, 12 to 14 pillar top, middle and bottom,
	/// and 15 secret door; pillars are only built when the array has exactly 16 entries.
	/// </summary>
	public GameObject[] insidePrefabs;
	
	/// <summary>
	/// The insideElementPrefabs entry for this room's type, assigned in SetRoomType; GetDoorHeight,
	/// InstantiateDoors and CreateSideWalls dereference it, so SetRoomType must run before them.
	/// </summary>
	private InsideRoomElementContainer roomElementContainer;
	private bool areDoorsVirtual;
	
	/// <summary>
	/// When non-null, InstantiateTopAndBottomWalls and CreateSideWalls return early and
	/// CreateOverrideWall places this single prefab instead.
	/// </summary>
	protected GameObject overrideWallPrefab;
	/// <summary>
	/// Set through SetOverrideBackground; Instantiate places it instead of the randomly chosen
	/// background when both exist.
	/// </summary>
	protected GameObject overrideBackgroundPrefab;
	
	/// <summary>
	/// Overwritten from the type's hiding flag; when true Instantiate calls InstantiateShadow.
	/// </summary>
	protected bool hideWhenNotInRoom = true;
	/// <summary>
	/// Overwritten from the type's useAutomaticWallShadow flag; gates the shadow quad in
	/// Instantiate.
	/// </summary>
	protected bool wallShadows = true;
	
#region gets and sets
	public InsideRoomElementContainer elementContainer {
		get{
			return roomElementContainer;
		}
	}
	
	public bool doorsVirtual {
		get{
			return areDoorsVirtual;
		}
	}

	/// <summary>
	/// roomInsideRoomType is assigned first because GetZonePrefabs indexes insideElementPrefabs by
	/// it; the remaining fields come from the same entry, indexed by the enum value, so the array
	/// needs an entry at every type value used.
	/// </summary>
	public virtual void SetRoomType(InsideRoomType type){
		roomInsideRoomType = type;
		GetZonePrefabs();
		SetCritterType(
			MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)type].critterType
		);
		areDoorsVirtual = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)type].virtualDoors;
		roomElementContainer = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)type];
	}
	
	/// <summary>
	/// Copies the per-type settings into this room and fixes the floor decal values; Instantiate
	/// later replaces floorDecalExtraFloorHeight with the map's decalExtraFloorHeight.
	/// doorButtonFloorOffset comes from the virtual GetDoorPanelFloorOffset, so subclasses can
	/// change it.
	/// </summary>
	public void GetZonePrefabs(){
		insidePrefabs = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].standardPrefabs;
		overrideWallPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].overrideWallPrefab;
		hideWhenNotInRoom = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].hiding;
		wallShadows = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].useAutomaticWallShadow;
		roomEntranceWidth = MonoSingletonMultiScene<MapPrefabManager>.instance.insideElementPrefabs[(int)roomInsideRoomType].entranceWidth;
		
		floorDecalZ = 2.5f;
		floorDecalExtraFloorHeight = 0.21f;
		doorButtonFloorOffset = GetDoorPanelFloorOffset();
	}
	
	/// <summary>
	/// The switch gives pacifierBunker its own case, and it returns the same offset as the
	/// fallback.
	/// </summary>
	public override float GetDoorPanelFloorOffset(){
		switch(roomInsideRoomType){
		case InsideRoomType.pacifierBunker:
			return 0.056366f;
		}
		return 0.056366f;
	}
	
	/// <summary>
	/// Negative wall thickness plus a 0.006 margin, for example a 0.3 thick wall gives -0.294.
	/// InstantiateDoors uses it for the door floor rect and header height, and CreateSideWalls uses
	/// it to start the wall above a door frame.
	/// </summary>
	public virtual float GetDoorOffset(){
		return -GetWallThickness()+0.006f;
	}
	
	/// <summary>
	/// Fixed vertical offset added to door.position.y when placing the door tile.
	/// </summary>
	public override float GetDoorPositionY(){
		return 0.13f;
	}
	
	/// <summary>
	/// Reads the container, so it is only valid after SetRoomType.
	/// </summary>
	public override float GetDoorHeight(){
		return roomElementContainer.doorHeight;
	}
	
	/// <summary>
	/// Thickness is the height of the horizontal wall sprite; 0 is returned when the manager has no
	/// wall dimensions for this type.
	/// </summary>
	public virtual float GetWallThickness(){
		SpriteDimensions wallDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall);
		if(wallDimensions == null) return 0;
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).height;
	}
	
	/// <summary>
	/// Width of one wall sprite, used as pillar spacing and as the step in FindLowestValidY; unlike
	/// GetWallThickness it has no null check, so wall dimensions must exist for the type.
	/// </summary>
	public virtual float GetWallLength(){
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.wall).width;
	}
	
	#endregion
	
	/// <summary>
	/// Runs the base generation first, then tags the room as a plain room and caches wallThickness
	/// and the floor height that the instantiate steps read.
	/// </summary>
	public override bool Generate(){
		base.Generate();
		roomType = RoomType.room;
		wallThickness = GetWallThickness();
		
		SetFloorHeight(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(SpaceStationRoomElementType.floor).height);

		return true;
	}
	
	/// <summary>
	/// Coroutine that builds this room's visuals and then waits on InstantiateNearbyRooms. Walls
	/// and doors are laid out before instantiated is set, and that flag is set before lights,
	/// panels and event elements.
	/// </summary>
	public override IEnumerator Instantiate(Room fromRoom = null){
		//Initialize variables that might depend on functions and varibles we don't know yet.
		floorDecalExtraFloorHeight = ((GameMap)parentMap).decalExtraFloorHeight;

		InstantiateBackdrop();
		InstantiateTopAndBottomWalls();	
		InstantiateDoors(fromRoom);
		if (wallShadows) {
			// The quad spans the room less one wall thickness in width and height, and its
			// material receives that size as _Bounds and a fixed _DoorHeight.
			Rect r = new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height - wallThickness);
			GameObject shadow = AddQuad(r, false);
			shadow.transform.position = new Vector3(shadow.transform.position.x, shadow.transform.position.y, -6.5f);
			shadow.renderer.material = shadowMaterial;
			shadow.renderer.material.SetVector("_Bounds", new Vector4(r.width, r.height, 0, 0));
			shadow.renderer.material.SetFloat("_DoorHeight", 0.43f);
		}
		CreateSideWalls();
		if(overrideWallPrefab != null) CreateOverrideWall();
		
		
		//Instantiate the really big bg
		float temp = 0;
		// Picks a background by type and room size; a null result is logged with both values so
		// the missing combination can be found.
		GameObject prefab = (GameObject)MonoSingletonMultiScene<MapPrefabManager>.instance.GetRandomInsideRoomBG(insideRoomType, dimensions);
	
		if(prefab == null)
			Debug.Log(insideRoomType+" "+dimensions);
		// The four cave types get the outside map's material, which requires parentMap to be an
		// OutsideMap; other types pass null.
		Material mat = (insideRoomType == InsideRoomType.desertCave || insideRoomType == InsideRoomType.snowCave || insideRoomType == InsideRoomType.gloriousCave || insideRoomType == InsideRoomType.forestCave? ((OutsideMap)parentMap).effectParameters.mapMaterial : null);
		// Depth comes from the random prefab when there is one, otherwise from the override; the
		// prefab actually placed is the override when set. With both null no background is added.
		// The background is centred horizontally and sits at the room's bottom, 2.5 behind its
		// source z.
		GameObject zSource = prefab ?? overrideBackgroundPrefab;
		GameObject roomBGPrefab = zSource == null ? null : AddRoomBGBulkElement(overrideBackgroundPrefab ?? prefab, 
		                                              new Vector3(dimensions.x+dimensions.width/2f, dimensions.y, zSource.transform.position.z+2.5f), ref temp, "room 1 BG", false, mat);
		// The background may carry RoomSettings and a Floor; a found Floor is linked back to this
		// room and kept as floorComponent.
		if(roomBGPrefab != null){
			roomSettings = roomBGPrefab.GetComponent<RoomSettings>();
			Floor floorComp = roomBGPrefab.GetComponent<Floor>();
			if(floorComp != null){
				floorComp.parentRoom = this;
				floorComponent = floorComp;
			}
		}

		if(hideWhenNotInRoom){
			InstantiateShadow();
		}
		
		// Must be set before nearby rooms are built: InstantiateDoors only builds a door when
		// neither of its rooms is instantiated, so rooms built after this one skip the doors
		// shared with it.
		instantiated = true;
		
		InstantiateLights();
		
		SetupDoorPanels();
		
		InstantiateEventElements();
		
		// Half of the rooms get critters; the integer Random.Range excludes its upper bound, so
		// the count is 1 or 2.
		if(Random.Range(0f, 100f) < 50f)
			InstantiateRandomCritters(Random.Range(1, 3));
		
		// The seed is saved, one frame is yielded, and the seed is restored, so the random state
		// after the yield matches the state before it whatever else drew from Random during that
		// frame.
		int tempSeed = Random.seed;
		//If we crash in the InstantiateNearbyRooms, we don't reset the seed. Unity feature?
		yield return null;
		Random.seed = tempSeed;
		
		// The coroutine ends only after the nearby rooms have finished instantiating.
		yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
	}
	
	/// <summary>
	/// The bunker entrance room gets an overlay chosen by the map target's type, which needs
	/// parentMap to be an OutsideMap. All rooms then get four edge-cut strips from roomPrefabs[1],
	/// one wall thick: left and right are inset 0.15 at top and bottom, and the bottom strip spans
	/// the full width. For x 0, width 10 and thickness 0.4 the left strip starts at -0.2 and the
	/// right one at 9.4.
	/// </summary>
	protected virtual void InstantiateBackdrop(){
	
		//Add green bg
		if(this == ((OutsideMap)parentMap).bunkerEntranceRoom){
			GameObject bgPrefab = elementContainer.GetBackgroundOverlay(((OutsideMap)parentMap).mapTarget.mapType);
			if(bgPrefab != null){
				//Create some variables which are needed in the function which instantiates the bg
				float temp = 0;
				Material mat = ((OutsideMap)parentMap).effectParameters.mapMaterial;
				GameObject roomBGPrefab = AddRoomBGBulkElement(bgPrefab, 
				                                               new Vector3(dimensions.x, dimensions.y, bgPrefab.transform.position.z), ref temp, bgPrefab.name, false, mat);

			}
		}
		
		//Add edge cuts
		//left
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], 
		                              new Rect(dimensions.x-wallThickness/2f, dimensions.y+0.15f, 
		         wallThickness, dimensions.height-0.3f), -1, 2.8f);
		//right
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], 
		                              new Rect(dimensions.x+dimensions.width-3*wallThickness/2, dimensions.y+0.15f, 
		         wallThickness, dimensions.height-0.3f), -1, 2.8f);
		//bottom
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], 
		                              new Rect(dimensions.x-wallThickness/2f, dimensions.y-wallThickness/2, 
		         dimensions.width-wallThickness+wallThickness, wallThickness), -1, 2.8f);
		//top
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], 
		                              new Rect(dimensions.x-wallThickness/2f, dimensions.y+dimensions.height-1.5f*wallThickness, 
		         dimensions.width, wallThickness), -1, 2.8f);
	}

	/// <summary>
	/// Finds where a pillar under point x can rest, writing it to bottomY. At or below height 0.3
	/// there is no pillar. Just above that, within one wall length plus 0.1, the fallback value is
	/// used. Otherwise it steps down one wall length at a time, probing half a wall length left and
	/// right of x. The same room under both probes gives a spot 0.03 below that room's top; two
	/// different rooms, or a room under only one probe, give false. For y 3.2 and wall length 1 it
	/// probes at 2.2, 1.2 and 0.2, then stops.
	/// </summary>
	protected virtual bool FindLowestValidY(float x, float y, out float bottomY){
		bottomY = 0;
		if(dimensions.y <= 0.3f){
			return false;
		}
		
		if(dimensions.y > 0.3f && dimensions.y < GetWallLength()+0.1f){
			bottomY = floorBoundaries.center.y - dimensions.y;
			return true;
		}
		
		float currentY = y;
		Vector3 leftPoint = new Vector3(x - GetWallLength()/2f, currentY, 0);
		Vector3 rightPoint = new Vector3(x + GetWallLength()/2f, currentY, 0);
		
		while(currentY > 0.3f){
			currentY -= GetWallLength();
			
			leftPoint = new Vector3(x - GetWallLength()/2f, currentY, 0);
			rightPoint = new Vector3(x + GetWallLength()/2f, currentY, 0);
								
			Room roomBelowL = parentMap.GetRoom(leftPoint);
			Room roomBelowR = parentMap.GetRoom(rightPoint);
			
			if(roomBelowL != null && roomBelowR != null && roomBelowL.roomID == roomBelowR.roomID){
				bottomY = roomBelowL.boundaries.y + roomBelowL.boundaries.height - 0.03f;
				// The pillar foot and both probe points are recorded as occupied spots on the roof
				// of the room below.
				roomBelowL.AddOccupiedRoofSpot(new Vector3(x, bottomY, 0));
				roomBelowL.AddOccupiedRoofSpot(leftPoint);
				roomBelowL.AddOccupiedRoofSpot(rightPoint);
				return true;
			}
			
			if(roomBelowL != null && roomBelowR != null && roomBelowL.roomID != roomBelowR.roomID){
				return false;
			}
				
			if(roomBelowL == null && roomBelowR != null || roomBelowR == null && roomBelowL != null){
				return false;
			}
		}
		
		// No room was hit before dropping to 0.3, so the same fallback as the near-ground case
		// applies.
		bottomY = floorBoundaries.center.y - dimensions.y;
		return true;
	}
	
	/// <summary>
	/// Skipped for override walls or types flagged noWallPrefab. The bottom wall row is drawn
	/// first, shifted down one wall thickness, and the ceiling row last. Pillars under the floor
	/// are only added when the room is above 0.3 and the prefab set has exactly 16 entries.
	/// </summary>
	protected virtual void InstantiateTopAndBottomWalls(){
		if(overrideWallPrefab != null || elementContainer.noWallPrefab)
			return;
		
		FillRoomSideStartingCenter(insidePrefabs[0], WallSide.bottom, 
		                           new Rect(dimensions.x, dimensions.y-wallThickness, dimensions.width-wallThickness, dimensions.height), -1, true);
		if(dimensions.y > 0.3f && insidePrefabs.Length == 16){
			float currentLength = 0;
			
			SpriteDimensions topPillarDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.pillarTop);
			SpriteDimensions botPillarDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.pillarBottom);
			
			// Pillars are placed in mirrored pairs outward from the room's centre, starting half a
			// wall length out and then every wall length, while the next one still fits in half
			// the width. For width 8 and wall length 1 that gives pairs at 0.5, 1.5 and 2.5 from
			// the centre; at 3.5 the test 4 < 4 fails.
			currentLength += GetWallLength()/2f;
			while(currentLength + GetWallLength()*0.5f < dimensions.width/2f){
				//Left pillar
				
				float y = dimensions.y-thicknessOfWalls+0.036f;
				
				float bottomY;
				int pillarLayer, pillarMid;
				// A pillar is only built where FindLowestValidY finds a resting point: the top
				// piece goes just under this room's floor and the bottom piece at bottomY.
				if(FindLowestValidY(dimensions.x+(dimensions.width-thicknessOfWalls)/2f-currentLength, y, out bottomY)){
					pillarLayer = AddSingleTileWithCustomRoom(insidePrefabs[12], dimensions.x+(dimensions.width-thicknessOfWalls)/2f-currentLength, y,
					                                                new Rect(dimensions.x, dimensions.y-thicknessOfWalls, dimensions.width, dimensions.height));
					
					AddSingleTileWithCustomRoom(insidePrefabs[14], dimensions.x+(dimensions.width-thicknessOfWalls)/2f-currentLength, bottomY,
					                                                new Rect(dimensions.x, floorBoundaries.center.y - dimensions.y+thicknessOfWalls, dimensions.width, dimensions.height));
				
					// A middle piece is added only when the gap between the top piece's lower edge
					// and the bottom piece's upper edge, with 0.03 of overlap, is positive. It is
					// centred in the gap, placed at the top piece's layer z plus 0.001, and
					// stretched vertically by gap over its sprite height, for example a gap of 2
					// with a 0.5 high sprite gives scale 4. Its RepeatSpriteBoundary grid is then
					// set to 1 by that scale.
					if(y - topPillarDimensions.height > bottomY + botPillarDimensions.height - 0.03f){
						float midY = (y - topPillarDimensions.height + (bottomY + botPillarDimensions.height)  )/2f;
						pillarMid = AddSingleTileWithCustomRoom(insidePrefabs[13], dimensions.x+(dimensions.width-thicknessOfWalls)/2f-currentLength, midY,
						                                        new Rect(dimensions.x, floorBoundaries.center.y - dimensions.y+thicknessOfWalls, dimensions.width, dimensions.height));

						GameObject pillarMidGameObj = layerList[pillarMid].itemList[0];
						pillarMidGameObj.transform.position = new Vector3(pillarMidGameObj.transform.position.x, pillarMidGameObj.transform.position.y, 
						                                                  layerList[pillarLayer].layerZ + 0.001f);
						pillarMidGameObj.transform.localScale = 
							new Vector3(1f, (y - topPillarDimensions.height - (bottomY+botPillarDimensions.height-0.03f))/MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.pillarMid).height, 1f);
						RepeatSpriteBoundary rsb = pillarMidGameObj.GetComponent<RepeatSpriteBoundary>();
						rsb.gridX = 1f;
						rsb.gridY = pillarMidGameObj.transform.localScale.y;
						
						rsb.RepeatBoundary();
					}
				}
				
				//Right pillar
				if(FindLowestValidY(dimensions.x+(dimensions.width-thicknessOfWalls)/2f+currentLength, y, out bottomY)){
					pillarLayer = AddSingleTileWithCustomRoom(insidePrefabs[12], dimensions.x+(dimensions.width-thicknessOfWalls)/2f+currentLength, y,
					                                                new Rect(dimensions.x, dimensions.y-thicknessOfWalls, dimensions.width, dimensions.height));
					
					AddSingleTileWithCustomRoom(insidePrefabs[14], dimensions.x+(dimensions.width-thicknessOfWalls)/2f+currentLength, bottomY,
					                                                new Rect(dimensions.x, floorBoundaries.center.y - dimensions.y+thicknessOfWalls, dimensions.width, dimensions.height));
				
					if(y - topPillarDimensions.height > bottomY + botPillarDimensions.height - 0.03f){
						float midY = (y - topPillarDimensions.height + (bottomY + botPillarDimensions.height)  )/2f;
						pillarMid = AddSingleTileWithCustomRoom(insidePrefabs[13], dimensions.x+(dimensions.width-thicknessOfWalls)/2f+currentLength, midY,
						                                        new Rect(dimensions.x, floorBoundaries.center.y - dimensions.y+thicknessOfWalls, dimensions.width, dimensions.height));

						GameObject pillarMidGameObj = layerList[pillarMid].itemList[0];
						pillarMidGameObj.transform.position = new Vector3(pillarMidGameObj.transform.position.x, pillarMidGameObj.transform.position.y, 
						                                                  layerList[pillarLayer].layerZ + 0.001f);
						pillarMidGameObj.transform.localScale = 
							new Vector3(1f, (y - topPillarDimensions.height - (bottomY+botPillarDimensions.height-0.03f))/MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.pillarMid).height, 1f);

						RepeatSpriteBoundary rsb = pillarMidGameObj.GetComponent<RepeatSpriteBoundary>();
						rsb.gridX = 1f;
						rsb.gridY = pillarMidGameObj.transform.localScale.y;
						
						rsb.RepeatBoundary();
					}
				}
				
				// Advances by one wall length to the next pair.
				currentLength += GetWallLength();
			}
		}
		FillRoomSideStartingCenter(insidePrefabs[0], WallSide.ceiling, 
		                           new Rect(dimensions.x, dimensions.y, dimensions.width-wallThickness, dimensions.height), -1, true);
	}
	
	/// <summary>
	/// Builds the visuals of each real door: floor piece, door, shader parameters and a header
	/// above it. A shared door is built by whichever of its two rooms is instantiated first, or
	/// again when entering from an outside room.
	/// </summary>
	protected virtual void InstantiateDoors(Room fromRoom){
		float doorOffset = GetDoorOffset();
		float doorPositionY = GetDoorPositionY();
		foreach(Door door in doorList){
			if(door.isVirtual) continue;
			Room[] rooms = door.getRooms;
			if(!rooms[0].instantiated && !rooms[1].instantiated || fromRoom.type == RoomType.outside){
				if(fromRoom != null){
					// The door floor rect is widened by one door-floor width on the left and three
					// on the right, and its bottom is lowered by wall thickness less the door
					// offset.
					AddSingleTileWithCustomRoom(insidePrefabs[6], door.position.x - wallThickness, door.position.y + GetDoorFloorPositionY(),
					                            new Rect(dimensions.x - MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width, dimensions.y - wallThickness + doorOffset , 
					         dimensions.width + MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFloor).width*3f,  dimensions.height + wallThickness + doorOffset));
					
					// A door touching a secret room uses slot 15 instead of 4. The same number is
					// cast to InsidePrefabs to look up the door's dimensions, which relies on
					// those enum values matching the slot indices.
					bool doorIsSecret = door.getRooms[0].secretRoom || door.getRooms[1].secretRoom;
					
					int doorLayer = AddSingleTileWithCustomRoom(insidePrefabs[doorIsSecret ? 15 : 4], door.position.x - wallThickness / 2, door.position.y + doorPositionY,
						new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2f*wallThickness, dimensions.height),
						true, false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + door.getRooms[1].roomID + ")");
					GameObject thisDoor = layerList[doorLayer].itemList[0].gameObject;
					DoorOpenAutomatic auto = thisDoor.GetComponent<DoorOpenAutomatic>();

					SpriteRenderer[] sprites = thisDoor.GetComponents<SpriteRenderer>();
					foreach(SpriteRenderer sr in sprites){
						// Each sprite renderer gets a cut rectangle spanning thicknessOfWalls on
						// each side of the door, from the room's bottom to half a thickness below
						// its top, and a size made of the door prefab's dimensions and its texture
						// size scaled by 0.01.
						sr.material.SetVector("_CutRect",
						                      new Vector4(thisDoor.transform.position.x-thicknessOfWalls, dimensions.y,
							                                thisDoor.transform.position.x+thicknessOfWalls, dimensions.y+dimensions.height-thicknessOfWalls/2f));
						sr.material.SetVector("_Size", new Vector4(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, (InsidePrefabs)(doorIsSecret ? 15 : 4)).width, 
						                                           MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, (InsidePrefabs)(doorIsSecret ? 15 : 4)).height,
						                                           sr.sprite.texture.width*0.01f,
						                                           sr.sprite.texture.height*0.01f));
					}

					if(auto != null){
						auto.SetDoor(door);
					}
					
					// The same DoorOpenAutomatic and size, width from the door prefab and height
					// from the container, are stored on this door and on the other room's matching
					// door, so both sides drive one door object.
					Vector2 size = new Vector2(MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, (InsidePrefabs)(doorIsSecret ? 15 : 4)).width, roomElementContainer.doorHeight); 
					
					door.SetDoorData(auto, size);
					
					if(door.GetOtherRoom(this) == null) Debug.Log("other roomi oli nulli");
					if(door.GetOtherRoom(this).GetDoorLeadingTo(this) == null) Debug.Log("doori oli nulli");
					if(auto == null) Debug.Log("automatic oli nulli");
					door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(auto, size);
					
					// True when the right-hand room is taller and false when the left one is; with
					// equal heights the result depends on which room is rooms[0]. The value is
					// passed on to the header tile.
					bool pillarRight = false;
					Room r1 = door.getRooms[0];
					Room r2 = door.getRooms[1];
					if(r1.boundaries.x < r2.boundaries.x){
						if(r1.boundaries.height > r2.boundaries.height)
							pillarRight = false; //Left
						else
							pillarRight = true; //Right
					}
					else{
						if(r1.boundaries.height > r2.boundaries.height)
							pillarRight = true; //Right
						else
							pillarRight = false; //Left
					}
					
					// The header rect reaches one wall thickness above the top of the higher of
					// the two rooms.
					float headerOffset = Mathf.Max(r1.boundaries.y + r1.boundaries.height + wallThickness,r2.boundaries.y + r2.boundaries.height + wallThickness);
					AddSingleTileWithCustomRoom(insidePrefabs[3], door.position.x - wallThickness, door.position.y+doorOffset, new Rect(dimensions.x - wallThickness, dimensions.y-wallThickness, dimensions.width+wallThickness*3, headerOffset - dimensions.y),
					                            true, pillarRight);
				}
			}
		}
	}
	
	/// <summary>
	/// Caches the elevator and door panel prefabs and dimensions for this type;
	/// InstantiateAdjacentRoomRelatedItems reads these cached fields.
	/// </summary>
	protected virtual void SetupDoorPanels(){
		elevatorPanelDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorPanel);
		elevatorPanelPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.elevatorPanel);
		
		doorButtonDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorPanel);
		doorButtonPrefab = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.doorPanel);
	}
	
	/// <summary>
	/// Places the override wall once at the room's bottom centre inside a rect padded by 2 on every
	/// side, then switches its whole hierarchy to the outside map's material.
	/// </summary>
	protected virtual void CreateOverrideWall(){
		if(overrideWallPrefab == null) return;
		Material mat = ((OutsideMap)parentMap).effectParameters.mapMaterial;
		int insideWallLayer = AddSingleTileWithCustomRoom(overrideWallPrefab, dimensions.x + dimensions.width/2f, 
		                           dimensions.y, new Rect(dimensions.x-2, dimensions.y-2, dimensions.width+4, dimensions.height+4));
		ChangeMaterialRecursively(layerList[insideWallLayer].itemList[0], mat);
	}
	
	/// <summary>
	/// Skipped like the top and bottom walls. A side with no neighbour gets a wall over the full
	/// height less one thickness. A side with a neighbour starts above the door frame and runs to
	/// the top of the taller of the two rooms, or to this room's top when the neighbour is outside.
	/// For y 0, thickness 0.3, door offset -0.294, frame 1 and neighbour top 4 the wall starts at
	/// 0.686 and is 3.034 high, ending at 3.72.
	/// </summary>
	protected virtual void CreateSideWalls(){
		if(overrideWallPrefab != null || roomElementContainer.noWallPrefab)
			return;
		
		//Are we adjacent to a room on any side
		bool hasWallLeft = GetRoomAtDirection(true, false, false, 0) != null;
		bool hasWallRight = GetRoomAtDirection(false, false, false, 0) != null;
		
		SpriteDimensions doorDimensions = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorFrame);


		//Left side
		if(!hasWallLeft){
			FillRoomSideStartingCenter(insidePrefabs[0], WallSide.left, 
			                           new Rect(dimensions.x-wallThickness, dimensions.y, dimensions.width, dimensions.height-wallThickness), -1, true);
		}
		else{
			Room r = GetRoomAtDirection(true, false, false, 0);
			float offset = 0;
			if(r.IsElevator()){
				offset = Mathf.Max(r.boundaries.y + r.boundaries.height, dimensions.y + dimensions.height);
			}
			else if(r.type == RoomType.outside){
				offset = dimensions.y + dimensions.height;
			}
			else{
				offset = Mathf.Max(r.boundaries.y + r.boundaries.height, dimensions.y + dimensions.height);
			}
			
			FillRoomSideStartingCenter(insidePrefabs[0], WallSide.left, 
			                           new Rect(dimensions.x-wallThickness, dimensions.y+GetDoorOffset()+doorDimensions.height -0.02f, dimensions.width, offset-dimensions.y-wallThickness-GetDoorOffset() - doorDimensions.height + 0.04f), -1, true, " roomin lefti "+offset);

		}
		
		//Right side
		if(!hasWallRight){
			FillRoomSideStartingCenter(insidePrefabs[0], WallSide.right, 
			                           new Rect(dimensions.x, dimensions.y, dimensions.width+2000*wallThickness, dimensions.height-wallThickness), -1, true);
		}
		else{
			Room r = GetRoomAtDirection(false, false, false, 0);
			float offset = 0;
			if(r.IsElevator()){
				offset = Mathf.Max(r.boundaries.y + r.boundaries.height, dimensions.y + dimensions.height);
			}
			else if(r.type == RoomType.outside){
				offset = dimensions.y + dimensions.height;
			}
			else{
				offset = Mathf.Max(r.boundaries.y + r.boundaries.height, dimensions.y + dimensions.height);
			}
			
			FillRoomSideStartingCenter(insidePrefabs[0], WallSide.right, 
			                           new Rect(dimensions.x, dimensions.y+GetDoorOffset()+doorDimensions.height -0.02f, dimensions.width+2000*wallThickness, offset-dimensions.y-wallThickness-GetDoorOffset()- doorDimensions.height + 0.04f), -1, true, " roomin righti "+offset);
		}
		
		//Corners
		
		Room insideAndAbove = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y + dimensions.height - wallThickness/2f, 0));
		// Each corner probes two points just beyond it, one to the side and one above or below. If
		// either lands in a room that is not outside, slot 1 is used and moved 0.5 along negative
		// z; otherwise slot 2 is used with flip flags.
		Room aboveAndInside = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness/2f, dimensions.y + dimensions.height + 0.1f, 0));

		//Top left corner
		if((insideAndAbove != null && insideAndAbove.type != RoomType.outside) || 
		   (aboveAndInside != null && aboveAndInside.type != RoomType.outside)){
			int layerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x - wallThickness, 
			                              dimensions.y + dimensions.height - wallThickness, 
			                              new Rect(dimensions.x-wallThickness, dimensions.y, dimensions.width, dimensions.height),
			                              true, false, false, false, false, -1, "no name (AddSingleTile)");
			
			layerList[layerIndex].itemList[0].gameObject.transform.position -= new Vector3(0,0,0.5f);
		}else{
			AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x - wallThickness, 
			                            dimensions.y + dimensions.height - wallThickness, 
			                            new Rect(dimensions.x-wallThickness, dimensions.y, dimensions.width, dimensions.height),
			                                                true, false, false, false, false, -1, "no name (AddSingleTile)");
		}
		
		//Top right corner
		insideAndAbove = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y + dimensions.height - wallThickness/2f, 0));
		// Same probes for the top right corner, mirrored to the right edge.
		aboveAndInside = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness/2f, dimensions.y + dimensions.height + 0.1f, 0));
		if((insideAndAbove != null && insideAndAbove.type != RoomType.outside) || 
		   (aboveAndInside != null && aboveAndInside.type != RoomType.outside)){
			int layerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x + dimensions.width - wallThickness, 
			                              dimensions.y + dimensions.height - wallThickness, 
			                              new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height),
			                              true, false, false, false, false, -1, "top right corneri");
			
			layerList[layerIndex].itemList[0].gameObject.transform.position -= new Vector3(0,0,0.5f);
		}else{
			AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x + dimensions.width - wallThickness, 
			                            dimensions.y + dimensions.height - wallThickness, 
			                            new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height),
			                                                true, true, false, false, false, -1, "top right corneri");
		}
		
		//Bottom right corner
		
		insideAndAbove = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y - wallThickness - wallThickness/2f, 0));
		// Bottom corners only get the slot 2 piece when that side has no neighbouring room.
		aboveAndInside = parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness/2f, dimensions.y + wallThickness + 0.1f, 0));
		if((insideAndAbove != null && insideAndAbove.type != RoomType.outside) || 
		   (aboveAndInside != null && aboveAndInside.type != RoomType.outside)){
			
			int layerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x + dimensions.width - wallThickness, 
			                              dimensions.y - wallThickness, 
			                              new Rect(dimensions.x, dimensions.y-wallThickness, dimensions.width, dimensions.height),
			                              true, false, false, false, false, -1, "bottom right corneri");
			
			layerList[layerIndex].itemList[0].gameObject.transform.position -= new Vector3(0,0,0.5f);
		}
		else if(!hasWallRight){
			AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x + dimensions.width - wallThickness, 
			                            dimensions.y - wallThickness, 
			                            new Rect(dimensions.x, dimensions.y-wallThickness, dimensions.width, dimensions.height),
			                                                true, true, false, true, false, -1, "bottom right corneri");
		}
		
		//Bottom left corner
		insideAndAbove = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y - wallThickness - wallThickness/2f, 0));
		// Bottom left corner, probing left of and above the lower left edge.
		aboveAndInside = parentMap.GetRoom(new Vector3(dimensions.x - wallThickness/2f, dimensions.y + wallThickness + 0.1f, 0));
		
		if((insideAndAbove != null && insideAndAbove.type != RoomType.outside) || 
		   (aboveAndInside != null && aboveAndInside.type != RoomType.outside)){
			
			int layerIndex = AddSingleTileWithCustomRoom(insidePrefabs[1], dimensions.x - wallThickness, 
			                              dimensions.y - wallThickness, 
			                              new Rect(dimensions.x-wallThickness, dimensions.y-wallThickness, dimensions.width, dimensions.height),
			                              true, false, false, false, false, -1, "no name (AddSingleTile)");
			layerList[layerIndex].itemList[0].gameObject.transform.position -= new Vector3(0,0,0.5f);
		}
		else if(!hasWallLeft){
			AddSingleTileWithCustomRoom(insidePrefabs[2], dimensions.x - wallThickness, 
			                            dimensions.y - wallThickness, 
			                            new Rect(dimensions.x-wallThickness, dimensions.y-wallThickness, dimensions.width, dimensions.height),
			                                                true, false, false, true, false, -1, "bottom left corneri");
		}
	}
	
#region dynamic instantiating
	/// <summary>
	/// Adds the control panel for a real door. Next to an elevator it is an elevator panel tied to
	/// the shaft; otherwise a door button tied to the door. The panel goes left of the door when
	/// IsRoomToLeft is true, for example width 0.4 and thickness 0.3 give -0.74 for an elevator
	/// panel, and slightly right of it otherwise.
	/// </summary>
	protected override void InstantiateAdjacentRoomRelatedItems(Door door, Room otherRoom){
		if(door.isVirtual) return;
		
		GameObject panel = null;
		
		//if the other room is an elevator, create an elevator panel linked to its shaft
		if(otherRoom.IsElevator()){
			SpriteDimensions panelDim = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.elevatorPanel);
			Vector3 pos = new Vector3(
				door.position.x,
				dimensions.y + floorDimensions.height + MonoSingletonMultiScene<MapPrefabManager>.instance.GetElevatorPanelFloorOffset(insideRoomType),
				0
			);
			pos.x += door.IsRoomToLeft( this ) ? -1.1f*panelDim.width-wallThickness : 0.1f*panelDim.width;
		
			int layer = AddSingleTile(elevatorPanelPrefab, pos.x, pos.y, false, -1, "ElevatorButton "+otherRoom.name);
			panel = layerList[layer].itemList[0];
			ElevatorControl ec = panel.GetComponent<ElevatorControl>();
			if(ec != null) ec.SetElevatorShaft((ElevatorShaft)otherRoom);
		}else{ //else if it is another room create a door panel linked to the connecting door.
			SpriteDimensions panelDim = doorButtonDimensions;
			Vector3 pos = new Vector3(
				door.position.x,
				dimensions.y + floorDimensions.height + doorButtonFloorOffset,
				0
			);
			pos.x += door.IsRoomToLeft( this ) ? -1.15f*panelDim.width-wallThickness : 0.15f*panelDim.width;
			// The door button gets an extra z offset of -0.001.
			int layer = AddSingleTile(doorButtonPrefab, pos.x, pos.y, false, -1, "DoorButton "+otherRoom.name, -0.001f);
			panel = layerList[layer].itemList[0];
			DoorControl dc = panel.GetComponent<DoorControl>();
			if(dc != null) dc.SetDoor(door);
			
			Door otherDoor = dc.door.GetOtherRoom(this).GetDoorLeadingTo(this);
			if(otherDoor != null && otherDoor.automatic != null && otherDoor.doorButtons.Count > 0 && otherDoor.doorButtons[0].door == null){
					otherDoor.doorButtons[0].SetDoor(door); // to bi-directional, in case the slider hasn't set if yet (it will set itself after because of the loops)
			}
		}
		// Panels that carry a RoomControl are registered in controlList.
		RoomControl rc = panel.GetComponent<RoomControl>();
		if(rc != null)
			controlList.Add( rc );
	}
	
	/// <summary>
	/// Looks the prefab up directly from the manager rather than using the field cached by
	/// SetupDoorPanels.
	/// </summary>
	public override GameObject GetDoorPanelPrefab(){
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.doorPanel);
	}
	
	public override SpriteDimensions GetDoorPanelDimensions(){
		return MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefabDimensions(insideRoomType, InsidePrefabs.doorPanel);
	}
	
	/// <summary>
	/// When this room lies left of the outside room the right-hand entrance piece goes on its right
	/// edge, otherwise the left-hand piece on its left edge; a missing prefab means no entrance
	/// piece. The placement rect follows the outside room and reaches three wall thicknesses below
	/// it.
	/// </summary>
	public override void InstantiateEntranceElements(Room outsideRoom){
		GameObject prefabRight = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.entranceRight);
		GameObject prefabLeft  = MonoSingletonMultiScene<MapPrefabManager>.instance.GetPrefab(insideRoomType, InsidePrefabs.entranceLeft);
		if(dimensions.x < outsideRoom.boundaries.x){
			if(prefabRight == null)	return;
			AddSingleTileWithCustomRoom(prefabRight, dimensions.x + dimensions.width-0.01f, dimensions.y - wallThickness - 0.03075f, 
				new Rect(outsideRoom.boundaries.x-0.01f, outsideRoom.boundaries.y-wallThickness*3,outsideRoom.boundaries.width,outsideRoom.boundaries.height),
				false, false, false, false, false, 0, "entrance");
		}else{
			if(prefabLeft == null)	return;
			AddSingleTileWithCustomRoom(prefabLeft, dimensions.x - wallThickness +0.01f, dimensions.y -0.03075f - wallThickness, 
				new Rect(outsideRoom.boundaries.x, outsideRoom.boundaries.y-wallThickness*3,outsideRoom.boundaries.width+0.01f,outsideRoom.boundaries.height),
				false, false, false, false, false, 0, "entrance");
		}
	}
#endregion
	
	//Used by space station gen to overbuild the white abstract "conveyor room" so it is a space station bg map
	public void SetOverrideBackground(GameObject backgroundPrefab){
		// Instantiate reads this when placing the background, so it has to be set before that
		// coroutine runs.
		overrideBackgroundPrefab = backgroundPrefab;
	}
}
