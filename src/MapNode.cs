/*
 * Builds the rooms and corridors inside one square map cell of side 1, centred on (tileX, tileY).
 * CreateRooms first puts a border corridor on each of the four cell edges. It then grows new
 * pieces off existing ones, trying to link border corridors to each other, and prunes dead ends
 * after each link. Each new piece is a random axis-aligned rectangle; it is trimmed to stop at a
 * room it runs into, clipped to the cell, rejected if too thin, and joined to its neighbours by
 * doors. All steps read and write the shared rooms list, and wangTile must be assigned before
 * CreateRooms runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class MapNode {

	const int createRoomMaxRecursionDept = 10;
	
	/// <summary>
	/// Every piece in this cell. ConnectOtherBorderRoomsToRest reads indices 0 to 3 directly as the
	/// border corridors, so those must be added first and never removed.
	/// </summary>
	public List<WangRoom> rooms;
	/// <summary>
	/// Supplies the colour of each side; that colour selects the edge offset where the side's
	/// border corridor starts.
	/// </summary>
	public WangTile wangTile;
	/// <summary>
	/// Centre of the cell; the cell spans tileX - 0.5 to tileX + 0.5, and likewise in y.
	/// </summary>
	private float tileX, tileY;
	/// <summary>
	/// Incremented each time a new piece overlaps something and cannot be trimmed to end at it.
	/// </summary>
	private int currentCreateRoomRecursionDepth;
	
	
	/// <summary>
	/// Only stores the centre and makes an empty room list; wangTile is left unset here.
	/// </summary>
	public MapNode(float x, float y){
		tileX = x;
		tileY = y;
		rooms = new List<WangRoom>();
		

	}
	
	/// <summary>
	/// Order matters: the four border corridors must exist before either connect step, since both
	/// pick from the list and the second indexes rooms[0] to rooms[3].
	/// </summary>
	public void CreateRooms(){
		int t;
		Debug.Log("Creatoidaan huoneet");
		for(t = 0; t < 4; t++){
			Debug.Log("Creatoidaan rajahuone " + t);
			CreateBorderRoom(t);
		}
		
		// Random.Range with int arguments excludes the upper bound, so side is 0 to 3.
		int side = UnityEngine.Random.Range(0, 4);
		Debug.Log("Connectoidaan ensimmäinen rajahuone johonkin muuhun rajahuoneeseen");
		ConnectFirstBorderRoomToRandomRoom(side);
		
		ConnectOtherBorderRoomsToRest();
		
		
		
	}
	
	/// <summary>
	/// Side s runs clockwise: 0 on the left edge growing right, 1 on the top edge growing down, 2
	/// on the right edge growing left, 3 on the bottom edge growing up. The corridor comes back in
	/// fromRoom. The blank randomRoom stands in as both the excluded source room and the connection
	/// slot, so no listed room is exempt from the overlap test.
	/// </summary>
	private void CreateBorderRoom(int s){
		
		WangRoom fromRoom = new WangRoom(0,0,0,0), randomRoom = new WangRoom(0,0,0,0);
		
		bool wasPossible = false;
		
		//clockwise
		if(s == 0){
			//side 0
			CreateRandomWangCorridorHorizontal( tileX - 0.5f, tileY + WangTile.colorsYoffset[wangTile.colors[s]], randomRoom, ref fromRoom, ref randomRoom, true, ref wasPossible);
			
		}else if(s == 1){
			//side 1
			CreateRandomWangCorridorVertical( tileX + WangTile.colorsXoffset[wangTile.colors[s]], tileY + 0.5f, randomRoom, ref fromRoom, ref randomRoom, false, ref wasPossible);
			
		}else if(s == 2){
			//side 2
			CreateRandomWangCorridorHorizontal( tileX + 0.5f, tileY + WangTile.colorsYoffset[wangTile.colors[s]], randomRoom, ref fromRoom, ref randomRoom, false, ref wasPossible);
			
		}else if(s == 3){
			//side 3
			CreateRandomWangCorridorVertical( tileX + WangTile.colorsXoffset[wangTile.colors[s]], tileY - 0.5f, randomRoom, ref fromRoom, ref randomRoom, true, ref wasPossible);
			
		}
		
		// The corridor is added even when wasPossible came back false, which keeps rooms[0] to
		// rooms[3] as sides 0 to 3.
		fromRoom.isBorder = true;
		fromRoom.side = s;
		
		if(fromRoom != null)
			rooms.Add(fromRoom);
		
	}
	
	/// <summary>
	/// Grows pieces until a new one is trimmed onto a border corridor, then records that corridor
	/// as connected. It stops once one such corridor has been recorded (j reaches 2) or after 6000
	/// rounds. Slot 0 of connectedBordersIDs holds the room the first growth step came from.
	/// </summary>
	private void ConnectFirstBorderRoomToRandomRoom(int side){
		
		WangRoom firstRoom = new WangRoom(0,0,0,0), connectRoom = new WangRoom(0,0,0,0), fromRoom, createdRoom = new WangRoom(0,0,0,0);
		int i = 0, j = 1;
		bool wasPossible = false;
		
		//lets connect BFS style
		int[] connectedBordersIDs = {-1, -1, -1, -1};
		int loopCount = 0;
		
		//first we find our first branch
		foreach (WangRoom r in rooms){
			if(r.isBorder && r.side == side){
				firstRoom = r;
				break;
			}
		}
			
		if (rooms.Count < 4){
			Debug.Log("UOOOOO UOOOOO ALLE NELJÄ BORDER HUONET!!!");
		}
		
		if(firstRoom != null){
		//then we start the BFS algorithm to iterate through rooms that have been connected from said branch.
			do{
				do{
						
					do{
						if(i == 0){
							// First step: pick random rooms from the whole list, border corridors
							// included, until a fifth room exists or 6000 tries pass. The count
							// grows whenever CreateRoom appends a piece, whatever it returns.
							do{
								fromRoom = rooms[UnityEngine.Random.Range(0, rooms.Count)];
								wasPossible = CreateRoom(fromRoom, ref connectRoom, ref createdRoom);
								i++;
							}while(rooms.Count < 5 && i < 6000);
							// Only the room picked on the last try is marked and stored in slot 0.
							fromRoom.isConnected = true;
							connectedBordersIDs[0] = fromRoom.ID;
						}else{
							// Later steps grow only from non-border rooms, so at least one must
							// exist beyond the four border corridors, or the pick loop below could
							// never finish.
							if(rooms.Count < 5){
								Debug.Log("Nythän on niin että rajahuoneiden jälkeistä huonetta ei koskaan luotu. En siis voi jatkaa minulle asetettua tehtävää kartan luomisen saralla.");
								return;
							}
							do{
								
								fromRoom = rooms[UnityEngine.Random.Range(0,rooms.Count)];
							}while(fromRoom.isBorder);
							
							wasPossible = CreateRoom(fromRoom, ref connectRoom, ref createdRoom);
							i++;
						}
					}while(!wasPossible && i < 6000);
					
					// i is never reset, so one 6000-try budget covers every round of this method.
					if(i > 5998){
						break;
					}
					
				}while(!wasPossible || !connectRoom.isBorder);
				
				if(i > 5998){
					Debug.Log("Uh OH");
				}
				
				// A reached border corridor counts only if it is neither marked nor already in
				// connectedBordersIDs. It then takes the next slot and j advances, which ends the
				// outer loop.
				if(!connectRoom.isConnected){
					
					bool isInTempList = false;
					
					for(int k = 0; k < 4; k++){
						if(connectedBordersIDs[k] == connectRoom.ID){
							isInTempList = true;
						}
					}
					
					if(!isInTempList && connectRoom.isBorder && !connectRoom.isConnected){
						
						
						connectedBordersIDs[j] = connectRoom.ID;
						connectRoom.isConnected = true;
						j++;
					}
				}
							
				
				// Prunes pieces left with a single door after each round.
				RemoveDeadEnds();
				
				loopCount++;
				
			}while(j < 2 && loopCount < 6000);
		}else{
			Debug.Log("first room was null!");
		}
		
		
	}
	
	/// <summary>
	/// Deletes each non-border room that has exactly one door and drops the matching door from the
	/// room at the door's other end. That neighbour is whichever of door.rooms[0] and door.rooms[1]
	/// has a different ID. Border corridors stay even with one door, and rooms with no doors are
	/// kept too.
	/// </summary>
	private void RemoveDeadEnds(){
		
		int j;
		do{
			j = 0;
			//remove dead ends
			foreach(WangRoom r in rooms){
				if(r.doors.Count == 1 && !r.isBorder){
					
					r.toBeRemoved = true;
					
					//remove door from other room
					if(r.doors[0].rooms[0].ID != r.ID){
						foreach(WangDoor d in r.doors[0].rooms[0].doors){
							if(d.rooms[0].ID == r.ID || d.rooms[1].ID == r.ID){
								d.toBeRemoved = true;
							}
						}
						// Removal happens after the foreach over the neighbour's doors, since a
						// List cannot change while it is being enumerated.
						r.doors[0].rooms[0].doors.RemoveAll(x => x.toBeRemoved == true);
					}else{
						foreach(WangDoor d in r.doors[0].rooms[1].doors){
							if(d.rooms[0].ID == r.ID || d.rooms[1].ID == r.ID){
								d.toBeRemoved = true;
							}
						}
						r.doors[0].rooms[1].doors.RemoveAll(x => x.toBeRemoved == true);
					}
					
				}
			}
			// Marked rooms are dropped after the scan for the same reason; RemoveAll keeps order,
			// so the border corridors stay at the front.
			rooms.RemoveAll(x => x.toBeRemoved == true);
		}while(j > 0);
	}
	
	/// <summary>
	/// Grows one piece off fromRoom. From a corridor it adds either a side corridor (about half the
	/// time) or, for a horizontal corridor, a room at one end. From a room it adds a corridor off
	/// its left or right edge. Candidate spots are tried in order until one is accepted. An
	/// accepted piece gets a door to fromRoom, plus a second door to connectedRoom if it was
	/// trimmed to meet that room. It is then appended to rooms and returned through createdRoom.
	/// Returns true only in that trimmed case, not merely when a piece was added.
	/// </summary>
	private bool CreateRoom(WangRoom fromRoom, ref WangRoom connectedRoom, ref WangRoom createdRoom){
		bool isRoomATShape = false;
		WangRoom randomRoom = new WangRoom(0,0,0,0);
		bool wasPossible = false;
		
		if(fromRoom.type == RoomType.corridor){
			// Float Random.Range includes both ends; values above 50 take this branch.
			if(UnityEngine.Random.Range(0f,100f) > 50f){
				//go vertical 
				if(fromRoom.width > fromRoom.height){
					isRoomATShape = CreateRandomWangCorridorVertical(fromRoom.x + fromRoom.width/2 + 0.015f, fromRoom.y + fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorVertical(fromRoom.x + fromRoom.width/2 + 0.015f, fromRoom.y - fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
					}
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorVertical(fromRoom.x - fromRoom.width/2 - 0.015f, fromRoom.y + fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
					}
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorVertical(fromRoom.x - fromRoom.width/2 - 0.015f, fromRoom.y - fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
					}

				}else{
					//go horizontal
					isRoomATShape = CreateRandomWangCorridorHorizontal( fromRoom.x - fromRoom.width/2, fromRoom.y, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
					// After the leftward try from the left end, try rightward from the right end,
					// then upward from the top end and downward from the bottom end, all on the
					// centre line.
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorHorizontal( fromRoom.x + fromRoom.width/2, fromRoom.y, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
					}
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorVertical( fromRoom.x, fromRoom.y + fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
					}
					if(!wasPossible){
						isRoomATShape = CreateRandomWangCorridorVertical( fromRoom.x, fromRoom.y - fromRoom.height/2, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
					}
				}
				
				if(wasPossible){
					WangDoor newDoor = new WangDoor(fromRoom, randomRoom, 0,0);
					randomRoom.doors.Add(newDoor);
					fromRoom.doors.Add(newDoor);
					
					//if t-shaped then we need the second door
					if(isRoomATShape){
						WangDoor newDoor2 = new WangDoor(randomRoom, connectedRoom, 0,0);
						randomRoom.doors.Add(newDoor2);
						connectedRoom.doors.Add(newDoor2);
					}
					
					rooms.Add(randomRoom);
					createdRoom = randomRoom;
				}
				
			}else if(fromRoom.height < fromRoom.width){
				// Horizontal corridor: a room off the left end growing left, else off the right
				// end growing right.
				isRoomATShape = CreateRandomWangRoom(fromRoom.x - fromRoom.width/2, fromRoom.y, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
				if(!wasPossible){
					isRoomATShape = CreateRandomWangRoom(fromRoom.x + fromRoom.width/2, fromRoom.y, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
				}
				if(wasPossible){
					WangDoor newDoor = new WangDoor(fromRoom, randomRoom, 0,0);
					randomRoom.doors.Add(newDoor);
					fromRoom.doors.Add(newDoor);
					
					//if t-shaped then we need the second door
					if(isRoomATShape){
						WangDoor newDoor2 = new WangDoor(randomRoom, connectedRoom, 0,0);
						randomRoom.doors.Add(newDoor2);
						connectedRoom.doors.Add(newDoor2);
					}
					
					rooms.Add(randomRoom);
					createdRoom = randomRoom;
				}
			}
			
		}else if(fromRoom.type == RoomType.room){
			//continue to corridor
			isRoomATShape = CreateRandomWangCorridorHorizontal( fromRoom.x - fromRoom.width/2, fromRoom.y - fromRoom.height/2 + 0.015f, fromRoom, ref randomRoom, ref connectedRoom, false, ref wasPossible);
			// The first try went left from the left edge; this one goes right from the right edge.
			// Both sit 0.015 above the bottom, so the 0.03-thick corridor lies flush with the
			// room's bottom edge.
			if(!wasPossible){
				isRoomATShape = CreateRandomWangCorridorHorizontal( fromRoom.x + fromRoom.width/2, fromRoom.y - fromRoom.height/2 + 0.015f, fromRoom, ref randomRoom, ref connectedRoom, true, ref wasPossible);
			}
			
			if(wasPossible){
				WangDoor newDoor = new WangDoor(fromRoom, randomRoom, 0,0);
				randomRoom.doors.Add(newDoor);
				fromRoom.doors.Add(newDoor);
				
				//if t-shaped then we need the second door
				if(isRoomATShape){
					WangDoor newDoor2 = new WangDoor(randomRoom, connectedRoom, 0,0);
					randomRoom.doors.Add(newDoor2);
					connectedRoom.doors.Add(newDoor2);
				}
				
				rooms.Add(randomRoom);
				createdRoom = randomRoom;
			}
		
			
		}else{
			// Any other type adds nothing.
			return false;
		}
		
		return isRoomATShape;
		
		
	}
	
	/// <summary>
	/// Runs one round per border corridor not yet connected: j starts at the number already
	/// connected and rises by one per round until it reaches 4. A round starts from the first
	/// unconnected corridor among rooms[0] to rooms[3]. It grows pieces off that corridor and off
	/// pieces grown in the same round (fromRooms). It stops once a new piece is trimmed onto a
	/// non-border room not grown this round, or once 6000 iterations pass.
	/// </summary>
	private void ConnectOtherBorderRoomsToRest(){
		int j = 0;
		foreach(WangRoom r in rooms){
			if(r.isBorder && r.isConnected){
				j++;
			}
		}
		
		bool wasRoomOK = false;
		
		List<WangRoom> fromRooms = new List<WangRoom>();

		
		WangRoom fromRoom = new WangRoom(0,0,0,0), connectRoom = new WangRoom(0,0,0,0), bufferRoom = new WangRoom(0,0,0,0), wasItConnected = new WangRoom(0,0,0,0);
		
		bool isInTempList = false;
		int numberOfQuadrants = 0;
		int iter;
		int currentBorderID = 0;
		
		do{
			
			iter = 0; 
			fromRooms.Clear();
			
			do{
				
				do{
					
					// While fromRooms is empty, growth starts from the border corridor itself.
					if(fromRooms.Count == 0){
						if(!rooms[0].isConnected){
							fromRoom = rooms[0];
						}else if(!rooms[1].isConnected){
							fromRoom = rooms[1];
						}else if(!rooms[2].isConnected){
							fromRoom = rooms[2];
						}else if(!rooms[3].isConnected){
							fromRoom = rooms[3];
						}
						currentBorderID = fromRoom.ID;
						wasItConnected = fromRoom;
					}else{
						fromRoom = fromRooms [UnityEngine.Random.Range (0, fromRooms.Count)];
					}
					
					// Room count before the call; a larger count afterwards means CreateRoom
					// appended a piece, which connectRoom now holds.
					numberOfQuadrants = rooms.Count;
					
					wasRoomOK = CreateRoom(fromRoom, ref bufferRoom, ref connectRoom);
					
					if(numberOfQuadrants < rooms.Count){
						fromRooms.Add(connectRoom);
						// The starting corridor is marked connected as soon as a grown piece is
						// trimmed onto any other room.
						if(wasRoomOK){
							wasItConnected.isConnected = true;
						}
					}
					iter++;
					
					if(iter > 6000)
						break;
					
				} while(!wasRoomOK || bufferRoom.isBorder);
				
				
				
				UnityEngine.Debug.Log("iterations: " + iter + " currentBorderID: " + currentBorderID);
				
				isInTempList = false;
				
				// A link to a piece grown in this same round does not join the rest of the map, so
				// the search repeats.
				foreach(WangRoom r1bis in fromRooms){
					if(bufferRoom.ID == r1bis.ID){
						isInTempList = true;
					}
				}
				

				
			}while(isInTempList);
			
			// Round done; dead ends from branches that went nowhere are pruned before the next
			// round.
			j++;
			//remove dead ends
			RemoveDeadEnds();
			
		}while(j < 4);
		
	}
	
	/// <summary>
	/// True if any listed room other than fromRoom touches or overlaps rect, compared by ID.
	/// Callers pass the candidate enlarged by 0.005 per side, so a near miss also counts.
	/// </summary>
	private bool OverlapWithAnyRoom(Rect rect, WangRoom fromRoom){
		foreach(WangRoom r in rooms){
			if(r.OverlapsWithRect(rect) && fromRoom.ID != r.ID){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Trims each side that pokes out of the cell, keeping the opposite edge fixed. Example: tileX
	/// = 0, x = -0.45 and width = 0.2 give edges -0.55 and -0.35; the width becomes 0.15 and x
	/// becomes -0.425. A piece wholly outside gets a size of zero or less, which
	/// VerifyRoomViability rejects.
	/// </summary>
	private void ClipRoomToMapNodeBorders(ref WangRoom room){
		
		
		//cut room  dimensions
		if(room.x - room.width/2 < tileX - 0.5f){
			float widthBefore = room.x + room.width/2 - (tileX - 0.5f);
			room.x = room.x + room.width/2 - widthBefore / 2;
			room.width = widthBefore;
		}
		if(room.x + room.width/2 > tileX + 0.5f){
			float widthBefore = (tileX + 0.5f) - (room.x - room.width/2);
			room.x = room.x - room.width/2 + widthBefore / 2;
			room.width = widthBefore;
		}
		if(room.y - room.height/2 < tileY - 0.5f){
			float heightBefore = room.y + room.height/2 - (tileY - 0.5f);
			room.y = room.y + room.height/2 - heightBefore / 2;
			room.height = heightBefore;
		}
		if(room.y + room.height/2 > tileY + 0.5f){
			float heightBefore = (tileY + 0.5f) - (room.y - room.height/2);
			room.y = room.y - room.height/2 + heightBefore / 2;
			room.height = heightBefore;
		}
		
	}
	
	/// <summary>
	/// Makes a room 0.1 wide and 0.1 to 0.2 tall, with one vertical edge on x and centred on y,
	/// extending left (direction 0) or right (direction 2). Overlap handling, clipping, the size
	/// check and the return value work as in CreateRandomWangCorridorHorizontal.
	/// </summary>
	private bool CreateRandomWangRoom(float x, float y, WangRoom fromRoom, ref WangRoom randomRoom, ref WangRoom connectionRoom, bool directionRight, ref bool wasPossible){
		
		bool OverlapRoomFound = false;
		bool wasBorderRoom = false;
		
		int direction = 0;
		if(directionRight){
			direction = 2;
		}else{
			direction = 0;
		}
		

		float width = UnityEngine.Random.Range(0.1f, 0.1f);
		if(directionRight){
			randomRoom = new WangRoom(x + width/2, y, width, UnityEngine.Random.Range(0.1f, 0.2f));
		}else{
			randomRoom = new WangRoom(x - width/2, y, width, UnityEngine.Random.Range(0.1f, 0.2f));
		}
		
		// The body runs at most once: with no overlap the condition fails, a successful trim sets
		// wasBorderRoom, and a failed trim breaks.
		do{
			OverlapRoomFound = false;
			wasBorderRoom = false;
			
			OverlapRoomFound = OverlapWithAnyRoom(new Rect(randomRoom.x - randomRoom.width/2 - 0.005f, randomRoom.y - randomRoom.height/2 - 0.005f, randomRoom.width + 0.01f, randomRoom.height + 0.01f), fromRoom);
			if(OverlapRoomFound){
				
				wasBorderRoom = TryToCutRoomWithEveryOtherRoom(ref randomRoom, ref connectionRoom, fromRoom, direction);
				
				if(!wasBorderRoom){
					currentCreateRoomRecursionDepth++;
					break;
				}
			}
				
		}while(OverlapRoomFound == true && !wasBorderRoom);
		
		if(OverlapRoomFound == true && !wasBorderRoom){
			wasPossible = false;
		}else {
			wasPossible = true;
		}
		
		randomRoom.type = RoomType.room;
		
		ClipRoomToMapNodeBorders(ref randomRoom);

		if(!VerifyRoomViability(randomRoom)){
			wasPossible = false;
			wasBorderRoom = false;
		}
		
		return wasBorderRoom;
	}
	
	/// <summary>
	/// Makes a corridor 0.1 to 0.3 long and 0.03 thick, with one end on x. If it overlaps anything
	/// but fromRoom, it is trimmed to end at a room it runs into, or wasPossible becomes false.
	/// Either way it is clipped to the cell and rejected if under 0.02 in either size. Returns true
	/// only when it was trimmed onto connectionRoom and survived that check.
	/// </summary>
	private bool CreateRandomWangCorridorHorizontal(float x, float y, WangRoom fromRoom, ref WangRoom randomRoom, ref WangRoom connectionRoom, bool directionRight, ref bool wasPossible){
		
		bool OverlapRoomFound = false;
		bool wasBorderRoom = false;
		
		int directionStart = 0;
		if(directionRight){
			directionStart = 2;
		}else{
			directionStart = 0;
		}
		
		
		// Example: directionRight with x = 0.2 and width 0.25 puts the centre at 0.325, so the
		// corridor spans 0.2 to 0.45.
		float width = UnityEngine.Random.Range(0.1f, 0.3f);
		if(directionRight){
			randomRoom = new WangRoom(x + width/2, y, width, 0.03f);
		}else{
			randomRoom = new WangRoom(x - width/2, y, width, 0.03f);
		}
		
		do{
			OverlapRoomFound = false;
			wasBorderRoom = false;
			
			OverlapRoomFound = OverlapWithAnyRoom(new Rect(randomRoom.x - randomRoom.width/2 - 0.005f, randomRoom.y - randomRoom.height/2 - 0.005f, randomRoom.width + 0.01f, randomRoom.height + 0.01f), fromRoom);
			if(OverlapRoomFound){
				wasBorderRoom = TryToCutRoomWithEveryOtherRoom(ref randomRoom, ref connectionRoom, fromRoom, directionStart);
				
				if(!wasBorderRoom){
					currentCreateRoomRecursionDepth++;
					break;
				}
			}
				
		}while(OverlapRoomFound && !wasBorderRoom);
		
		if(OverlapRoomFound == true && !wasBorderRoom){
			wasPossible = false;
		}else {
			wasPossible = true;
		}
		
		randomRoom.type = RoomType.corridor;
		
		ClipRoomToMapNodeBorders(ref randomRoom);
		
		if(!VerifyRoomViability(randomRoom)){
			wasPossible = false;
			wasBorderRoom = false;
		}
		
		return wasBorderRoom;
	}
	
	/// <summary>
	/// Vertical counterpart: 0.03 wide and 0.1 to 0.3 tall, with one end on y, growing up
	/// (direction 1) or down (direction 3).
	/// </summary>
	private bool CreateRandomWangCorridorVertical(float x, float y, WangRoom fromRoom, ref WangRoom randomRoom, ref WangRoom connectionRoom, bool directionUp, ref bool wasPossible){
		
		bool OverlapRoomFound = false;
		bool wasBorderRoom = false;
		
		int direction = 0;
		if(directionUp){
			direction = 1;
		}else{
			direction = 3;
		}
		
		
		float height = UnityEngine.Random.Range(0.1f, 0.3f);
		if(directionUp){
			randomRoom = new WangRoom(x, y + height/2, 0.03f, height);
		}else{
			randomRoom = new WangRoom(x, y - height/2, 0.03f, height);
		}
		
		do{
			OverlapRoomFound = false;
			wasBorderRoom = false;
			
			OverlapRoomFound = OverlapWithAnyRoom(new Rect(randomRoom.x - randomRoom.width/2 - 0.005f, randomRoom.y - randomRoom.height/2 - 0.005f, randomRoom.width + 0.01f, randomRoom.height + 0.01f), fromRoom);
			if(OverlapRoomFound){
				wasBorderRoom = TryToCutRoomWithEveryOtherRoom(ref randomRoom, ref connectionRoom, fromRoom, direction);
				
				if(!wasBorderRoom){
					currentCreateRoomRecursionDepth++;
					break;
				}
			}
				
		}while(OverlapRoomFound == true && !wasBorderRoom);
		
		if(OverlapRoomFound == true && !wasBorderRoom){
			wasPossible = false;
		}else {
			wasPossible = true;
		}
		
		randomRoom.type = RoomType.corridor;
		
		ClipRoomToMapNodeBorders(ref randomRoom);
		
		if(!VerifyRoomViability(randomRoom)){
			wasPossible = false;
			wasBorderRoom = false;
		}
		
		return wasBorderRoom;
	}
	
	/// <summary>
	/// Minimum size is 0.02 on both axes; this also rejects pieces clipped to nothing.
	/// </summary>
	private bool VerifyRoomViability(WangRoom room){
		if(room.width < 0.02f || room.height < 0.02f)
			return false;
		return true;
	}
	
	/// <summary>
	/// Shortens givenRoom so its far end stops at the facing edge of a room it overlaps, and
	/// returns that room through connectionRoom. direction gives the growth way (0 left, 1 up, 2
	/// right, 3 down), and the end attached to fromRoom stays put. Returns false if a room holds
	/// one, three or four of givenRoom's corners, if only one side edge crosses a facing edge, if
	/// nothing was cut, or if any room other than fromRoom and connectionRoom still touches the
	/// result.
	/// </summary>
	private bool TryToCutRoomWithEveryOtherRoom(ref WangRoom givenRoom, ref WangRoom connectionRoom, WangRoom fromRoom, int direction){
		bool returnValue = false;
		bool isAChecker = false;
		foreach(WangRoom r in rooms){
			if(r.ID != fromRoom.ID && r.OverlapsWithRect(new Rect(givenRoom.x - givenRoom.width/2 - 0.005f, givenRoom.y - givenRoom.height/2 - 0.005f, givenRoom.width + 0.01f, givenRoom.height + 0.01f))){
				
				// Counts givenRoom's corners inside r. 0 means r lies across its middle or only
				// touches it, 2 fits an end poking into r, and any other count is refused.
				int cornerCounter = 0;
				if(new Rect(r.x - r.width/2, r.y - r.height/2, r.width, r.height).Contains(new Vector2(givenRoom.x - givenRoom.width/2, givenRoom.y - givenRoom.height/2))){
					cornerCounter++;
				}
				if(new Rect(r.x - r.width/2, r.y - r.height/2, r.width, r.height).Contains(new Vector2(givenRoom.x - givenRoom.width/2, givenRoom.y + givenRoom.height/2))){
					cornerCounter++;
				}
				if(new Rect(r.x - r.width/2, r.y - r.height/2, r.width, r.height).Contains(new Vector2(givenRoom.x + givenRoom.width/2, givenRoom.y + givenRoom.height/2))){
					cornerCounter++;
				}
				if(new Rect(r.x - r.width/2, r.y - r.height/2, r.width, r.height).Contains(new Vector2(givenRoom.x + givenRoom.width/2, givenRoom.y - givenRoom.height/2))){
					cornerCounter++;
				}
				if(cornerCounter != 0 && cornerCounter != 2){
					return false;
				}
				
				Vector2 line1Point, line2Point;
				int intersections = 0;
				float newX, newY;
				
				switch(direction){
					// Growing left: the top and bottom edges are tested against r's right edge.
					// Each segment starts at the kept right end, nudged 0.0005 further out.
					case 0:
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2 + 0.0005f, givenRoom.y + givenRoom.height / 2),
							new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y + givenRoom.height / 2), 
							new Vector2(r.x + r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y - r.height / 2), 
							out line1Point))
						{
							intersections++;
						}
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2 + 0.0005f, givenRoom.y - givenRoom.height / 2),
							new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y - givenRoom.height / 2), 
							new Vector2(r.x + r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y - r.height / 2), 
							out line2Point))
						{
							intersections++;
						}
						if(intersections == 2){
							
							isAChecker = false;
							
							// The right end stays and the left end moves to the hit. Example: x =
							// 0.3 and width = 0.2 span 0.2 to 0.4; an edge at 0.25 gives width
							// 0.15 and x 0.325.
							newX = (line1Point.x + (givenRoom.x + givenRoom.width/2))/2;
							givenRoom.width = (givenRoom.x + givenRoom.width/2) - line1Point.x;
							givenRoom.x = newX;
							connectionRoom = r;
							returnValue = true; 
						}else if(intersections == 1){
							isAChecker = true;
						}
						
						break;
					// Growing up: the side edges are tested against r's bottom edge, and the
					// bottom end is kept.
					case 1:
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y - givenRoom.height / 2 - 0.0005f),
							new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y + givenRoom.height / 2), 
							new Vector2(r.x - r.width / 2, r.y - r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y - r.height / 2), 
							out line1Point))
						{
							intersections++;
						}
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y - givenRoom.height / 2 - 0.0005f),
							new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y + givenRoom.height / 2), 
							new Vector2(r.x - r.width / 2, r.y - r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y - r.height / 2), 
							out line2Point))
						{
							intersections++;
						}
						if(intersections == 2){
							newY = (line1Point.y + (givenRoom.y - givenRoom.height/2))/2;
							givenRoom.height = line1Point.y - (givenRoom.y - givenRoom.height/2);
							givenRoom.y = newY;
							connectionRoom = r;
							returnValue = true; 
						}else if(intersections == 1){
							isAChecker = true;
						}
						break;
					// Growing right: the edges are tested against r's left edge, and the left end
					// is kept.
					case 2:
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y + givenRoom.height / 2),
							new Vector2(givenRoom.x - givenRoom.width / 2 - 0.0005f, givenRoom.y + givenRoom.height / 2), 
							new Vector2(r.x - r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x - r.width / 2, r.y - r.height / 2), 
							out line1Point))
						{
							intersections++;
						}
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y - givenRoom.height / 2),
							new Vector2(givenRoom.x - givenRoom.width / 2 - 0.0005f, givenRoom.y - givenRoom.height / 2), 
							new Vector2(r.x - r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x - r.width / 2, r.y - r.height / 2), 
							out line2Point))
						{
							intersections++;
						}
						if(intersections == 2){
							newX = (line1Point.x + (givenRoom.x - givenRoom.width/2))/2;
							givenRoom.width = line1Point.x - (givenRoom.x - givenRoom.width/2);
							givenRoom.x = newX;
							connectionRoom = r;
							returnValue = true; 
						}else if(intersections == 1){
							isAChecker = true;
						}
						break;
					// Growing down: the edges are tested against r's top edge, and the top end is
					// kept.
					case 3:
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y - givenRoom.height / 2),
							new Vector2(givenRoom.x + givenRoom.width / 2, givenRoom.y + givenRoom.height / 2 + 0.0005f), 
							new Vector2(r.x - r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y + r.height / 2), 
							out line1Point))
						{
							intersections++;
						}
						if(LineSegmentIntersectsLineSegment2(new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y - givenRoom.height / 2),
							new Vector2(givenRoom.x - givenRoom.width / 2, givenRoom.y + givenRoom.height / 2 + 0.0005f), 
							new Vector2(r.x - r.width / 2, r.y + r.height / 2), 
							new Vector2(r.x + r.width / 2, r.y + r.height / 2), 
							out line2Point))
						{
							intersections++;
						}
						if(intersections == 2){
							newY = (line1Point.y + (givenRoom.y + givenRoom.height/2))/2;
							givenRoom.height = givenRoom.y + givenRoom.height/2 - line1Point.y;
							givenRoom.y = newY;
							connectionRoom = r;
							returnValue = true; 
						}else if(intersections == 1){
							isAChecker = true;
						}
						
						break;
				}
			}
		}

		// One crossing on any overlapping room refuses the whole cut, even if another room gave a
		// clean one.
		if(isAChecker){
			return false;
		}
		
		// With the 0.005 margin, the trimmed piece may touch only fromRoom and the room it now
		// ends at.
		foreach(WangRoom r in rooms){
			if(r.ID != fromRoom.ID && r.ID != connectionRoom.ID && r.OverlapsWithRect(new Rect(givenRoom.x - givenRoom.width/2 - 0.005f, givenRoom.y - givenRoom.height/2 - 0.005f, givenRoom.width + 0.01f, givenRoom.height + 0.01f))){
				return false;
			}
		}

		
		
		
		
		return returnValue;
		
	}
	

	
	/// <summary>
	/// Segment a is a1 + t(a2 - a1) and segment b is b1 + u(b2 - b1); t and u must both lie in
	/// 0..1, ends included. Example: a from (0,0) to (2,0) and b from (1,-1) to (1,1) give a cross
	/// product of 4, t = u = 0.5, and a hit at (1,0).
	/// </summary>
	public static bool LineSegmentIntersectsLineSegment2(Vector2 a1,Vector2 a2,Vector2 b1,Vector2 b2,out Vector2 intersection){
    
        intersection = Vector2.zero;
     
        Vector2 b = a2 - a1;
        Vector2 d = b2 - b1;
        float bDotDPerp = b.x * d.y - b.y * d.x;
     
        // if b dot d == 0, it means the lines are parallel so have infinite intersection points
        if (bDotDPerp == 0)
            return false;
     
        Vector2 c = b1 - a1;
        float t = (c.x * d.y - c.y * d.x) / bDotDPerp;
        if (t < 0 || t > 1)
            return false;
     
        float u = (c.x * b.y - c.y * b.x) / bDotDPerp;
        if (u < 0 || u > 1)
            return false;
     
        intersection = a1 + t * b;
     
        return true;
 }
	
}
