using UnityEngine;

/// <summary>
/// Picks a random prop prefab for this spawn point, or returns null. Up to 50 draws are made. A
/// draw is rejected if it has no PropSizeContainer, if it is flagged exclusiveToLockedRooms while
/// the room isn't a secretRoom, or if its corners at this object's position fall outside the room's
/// bounds. On an OutsideMap, a non-empty colorParameterMask must also contain the current effect
/// parameters, matched by GameObject name. Even an accepted pick is dropped with probability
/// chanceOfNoProp.
/// </summary>
public class WallPropInstantiator : MonoBehaviour {
	public GameObject[] props;
	public bool floorProp;
	public MapImageEffectParameterContainer[] colorParameterMask;
	public bool forceSpawnPropEverywhere;
	public float chanceOfNoProp = 0.5f;

	public GameObject GetRandomProp(Room room)
	{
		PropSizeContainer propSizeManager = null;
		GameObject randomProp;
		int safeguard = 0;

		if (props.Length == 0)
		{
			Debug.LogError("No props found for instantiator! " + room.name + " ID: " + room.roomID);
			return null;
		}
		
		if (colorParameterMask.Length > 0 && MonoSingleton<IMap>.instance is OutsideMap)
		{
			bool matched = false;
			foreach (MapImageEffectParameterContainer param in colorParameterMask)
			{
				if (param.gameObject.name == ((OutsideMap)MonoSingleton<IMap>.instance).effectParameters.gameObject.name)
				{
					matched = true;
					break;
				}
			}
			if (!matched)
				return null;
		}

		// A null propSizeManager marks the current draw as rejected. In a do-while, continue jumps
		// to the condition check, which is why the early-exit paths increment safeguard
		// themselves.
		do
		{
			randomProp = props[Random.Range(0, props.Length)];
			if (randomProp == null)
			{
				Debug.Log(this.gameObject.name + " has null prop!");
				safeguard++;
				continue;
			}
			propSizeManager = randomProp.GetComponent<PropSizeContainer>();
			
			if (propSizeManager != null)
			{
				if (!forceSpawnPropEverywhere)
				{
					Rect totalRoomRect = new Rect(0, 0, 0, 0);
					if (room != null)
					{
						if (!room.secretRoom && propSizeManager.exclusiveToLockedRooms)
						{
							propSizeManager = null;
							safeguard++;
							continue;
						}
						
						totalRoomRect = room.boundaries;
						// Shrinking width and height moves only the right and top edges. For
						// example, bounds of 0,0,10,6 with walls of 0.5 accept corners up to x 9.5
						// and y 5.5. Floor props in outside rooms keep the full bounds.
						if (!floorProp || room.type != RoomType.outside)
						{
							totalRoomRect.width -= room.thicknessOfWalls;
							totalRoomRect.height -= room.thicknessOfWalls;
						}
					}
									
					Vector2[] propCorners = propSizeManager.GetWorldCorners(transform.position);
					if (room != null)
					{
						if (room.type != RoomType.outside)
						{
							if (!totalRoomRect.Contains(propCorners[0])
							||  !totalRoomRect.Contains(propCorners[1])
							||  !totalRoomRect.Contains(propCorners[2])
							||  !totalRoomRect.Contains(propCorners[3]))
							// If the prop goes out of bounds... or under the floor
							{
								propSizeManager = null;
							}
						}
						else
						{
							Room roomAtDirection, roomAtDirection2;
							
							roomAtDirection = room.GetRoomAtDirection(true, false, false);
							roomAtDirection2 = room.GetRoomAtDirection(false, false, false);
							// Since && binds tighter than ||, each line is one test. Corners 0 and
							// 1 fail only when the first neighbour exists and isn't outside;
							// corners 2 and 3 fail only when the same holds for the second
							// neighbour.
							if (!totalRoomRect.Contains(propCorners[0]) && roomAtDirection != null && roomAtDirection.type != RoomType.outside
							||  !totalRoomRect.Contains(propCorners[1]) && roomAtDirection != null && roomAtDirection.type != RoomType.outside
							||  !totalRoomRect.Contains(propCorners[2]) && roomAtDirection2 != null && roomAtDirection2.type != RoomType.outside
							||  !totalRoomRect.Contains(propCorners[3]) && roomAtDirection2 != null && roomAtDirection2.type != RoomType.outside)
							// If the prop goes out of bounds... or under the floor
							{
								propSizeManager = null;
							}
						}
					}
					else
					{
						// With no room, the rectangle from corner 0 to corner 2 is rejected if it
						// overlaps any room of the map.
						Rect totalRoomRect2 = new Rect(propCorners[0].x, propCorners[0].y,
													   propCorners[2].x - propCorners[0].x,
													   propCorners[2].y - propCorners[0].y);
						
						foreach (Room r in MonoSingleton<IMap>.instance.rooms)
						{
							if (totalRoomRect2.Overlaps(r.boundaries))
							{
								propSizeManager = null;
								break;
							}
						}
					}
				}
			}
			else
			{
				Debug.LogError("NO PROPSIZE CONTAINER FOUND! (Prop: " + randomProp.name + ", instantiator: " + this.gameObject.name + ")");
			}
			
			safeguard++;
		} while (propSizeManager == null && safeguard < 50);
		
		// The chance roll happens before the acceptance check, so with the default of 0.5, about
		// half of the successful picks still return null.
		if (Random.Range(0.0f, 1.0f) < chanceOfNoProp)
			return null;

		if (propSizeManager == null)
			return null;
		return randomProp;
	}
}
