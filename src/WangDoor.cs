/*
 * Records a link between two rooms plus a position; toBeRemoved marks it for batch removal from a
 * door list.
 */
using UnityEngine;
public class WangDoor {
	public WangRoom [] rooms = new WangRoom[]{ new WangRoom(0,0,0,0), new WangRoom(0,0,0,0) };
	public float x,y;
	public bool toBeRemoved;
	public WangDoor(WangRoom room1, WangRoom room2, float posX, float posY){
		rooms[0] = room1;
		rooms[1] = room2;
		x = posX;
		y = posY;
		toBeRemoved = false;
	}
}
