/*
 * Base component that stores the Room it was given through SetRoom.
 */
using UnityEngine;

public abstract class RoomLol : MonoBehaviour
{
	protected Room parentRoom;


	public void SetRoom(Room room)
	{
		parentRoom = room;
	}


}
