/*
 * Axis-aligned rectangle stored by centre and full width and height, with its doors and the flags
 * the map builder sets. Each construction takes the next ID from one static counter shared by all
 * rooms.
 */
using UnityEngine;
using System.Collections.Generic;

public class WangRoom {
	private int idNum;
	private static int nextID = 0;
	public int ID {
		get {
			return idNum;
		}
	}
	public float x;
	public float y;
	public float width, height;
	public List<WangDoor> doors;
	public bool isBorder;
	public int side;
	public RoomType type;
	public bool isConnected;
	public bool toBeRemoved;
	
	public WangRoom(float x1, float y1, float w, float h, bool border = false, int s = -1){
		x = x1;
		y = y1;
		width = w;
		height = h;
		isBorder = border;
		idNum = nextID++;
		isConnected = false;
		toBeRemoved = false;
		
		if(isBorder)
			side = s;
		
		doors = new List<WangDoor>();
	}
	
	/// <summary>
	/// Inclusive test: a rect that only touches an edge counts as overlapping.
	/// </summary>
	public bool OverlapsWithRect(Rect rect){
		if(rect.x <= x+width/2 && rect.x + rect.width >= x-width/2 && rect.y <= y+height/2 && rect.y + rect.height >= y-height/2)
			return true;
		return false;
	}
}
