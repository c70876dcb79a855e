/*
 * Keeps the hardware mouse cursor and an optional object cursor in step with game state. SetCursor
 * picks the base cursor by type from the Cursors list. SetOverrideCursor shows a different cursor
 * on top until ResetOverrideCursor restores the base, and while an override is set, SetCursor only
 * records the new base. In combat mode, Update tracks which room lies under the mouse. While an
 * object cursor exists, it follows the mouse and takes its depth from that room's floor. Scene
 * loading resets the cursor to blue and blocks object and override cursors.
 */
using UnityEngine;
using System.Collections.Generic;

public class CursorManager : MonoSingletonMultiScene<CursorManager> 
{
	[System.Serializable]
	public class CursorDefinition
	{
		public CursorType cursorType;
		public Vector2 hotspot;
		public Texture2D cursorTexture;
	}
	

	public CursorType currentCursorType
	{
		get
		{
			// Reports red until SetCursor has found a matching definition.
			return currentCursor == null ? CursorType.red : currentCursor.cursorType;
		}
	}
	
	
	public List<CursorDefinition> Cursors = new List<CursorDefinition>();
	CursorDefinition currentCursor;
	CursorDefinition overrideCursor;
	GameObject objectCursor;
	
	public GameObject ObjectCursor
	{
		get
		{
			return objectCursor;
		}
	}
	
	public void Start()
	{
		SetCursor(CursorType.blue);
	}
	
	Room cursorRoom;
	Vector2 mouseWorldPosition;
	
	Room GetRoomUnderMouse(Vector2 cursorWorldPos)
	{
        List<Room> rooms = MonoSingleton<IMap>.instance.rooms;
		foreach(Room room in rooms)
		{
			Rect roomBounds = room.boundaries;
			if(roomBounds.Contains(cursorWorldPos))
			{
				return room;
			}
		}
		
		return null;
	}
	
	public void Update()
	{
		//don't do any cursor coloring going on while loading moving scenes
		if(GameManager.instance == null){ return; }
		
		if(GameManager.instance.IsCurrentlyLoadingScene)
		{
			SetCursor(CursorType.blue);
			return;
		}

		if (GameManager.instance.scene == GameManager.Scene.combatMode)
		{
			// Only do expensive checks if the mouse has moved!
            Vector2 newMouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (newMouseWorldPosition != mouseWorldPosition)
			{
                mouseWorldPosition = newMouseWorldPosition;
				// The full room scan runs only when the mouse leaves the room it was last found
				// in, so moves inside one room cost one bounds test.
				if(cursorRoom == null || (cursorRoom != null && !cursorRoom.boundaries.Contains(newMouseWorldPosition)))
				{
                    cursorRoom = GetRoomUnderMouse(mouseWorldPosition);
				}
			}
		}
		
		if(objectCursor == null) { return; }
		
		// The 5 added to z moves the object cursor off the camera depth that ScreenToWorldPoint
		// returns. AutoAdjustDrawOrder then replaces z whenever a room is known.
		objectCursor.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition) + new Vector3(0, 0, 5);
		if (cursorRoom != null)
		{
			AutoAdjustDrawOrder(cursorRoom, objectCursor.transform);
		}
	}
	/// <summary>
	/// Depth comes from the cursor's height above the floor's lower edge at this x, clamped to the
	/// floor's height at that x. For example, a min y of 1, a max y of 3 and a cursor at y 5 give
	/// an offset of min(4, 2) = 2. Rooms without a floor object use the FloorBoundaries values
	/// instead.
	/// </summary>
	private void AutoAdjustDrawOrder(Room room, Transform transform)
	{
		Vector3 pos = transform.position;

		if (room != null)
        {
            float maxFloorDepth, deepestPossibleFloorHit;
            room.FloorBoundaries(pos.x, pos.y, false, out maxFloorDepth, out deepestPossibleFloorHit);
			float floorOffset;
			if (room.floor != null)
            {
                floorOffset = pos.y - room.floor.GetMinYforX(pos.x, true);
                floorOffset = Mathf.Min(floorOffset, room.floor.GetMaxYforX(pos.x, true) - room.floor.GetMinYforX(pos.x, true));
			}
			else
			{
                floorOffset = pos.y - maxFloorDepth;
                floorOffset = Mathf.Min(floorOffset, deepestPossibleFloorHit - maxFloorDepth);
			}
            pos.z = room.CalculateZFromFloorOffset(pos.x, floorOffset, false);
		}
		
		transform.position = pos;
	}
	
	/// <summary>
	/// Only turret models that define a cursorObject qualify. Any earlier object cursor is
	/// destroyed first, so at most one exists at a time.
	/// </summary>
	public void SetObjectCursor(string modelName)
	{
		if(GameManager.instance.IsCurrentlyLoadingScene)
		{
			ResetObjectCursor();
			return;
		}
		
		if(objectCursor != null)
		{
			Destroy(objectCursor);
		}
		
		GameObject modelPrefab = EntityModelManager.instance.GetModel(modelName);
		if(modelPrefab == null)
		{
			Debug.LogError("[CursorManager] Can't spawn object cursor '" + modelName + "', model not found");
			return;
		}
		
		Turret turretScript = modelPrefab.GetComponent<Turret>();
		if(turretScript == null)
		{
			Debug.LogError("[CursorManager] Cursor objects are only supported for turrets.");
			return;
		}
		
		if(turretScript.cursorObject == null)
		{
			Debug.LogError("[CursorManager] No cursor object has been defined for model '" + modelName + "'");
			return;
		}
		
		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		
		objectCursor = Instantiate(turretScript.cursorObject, pos, Quaternion.identity);
		
		TintableEntity tintable = objectCursor.GetComponent<TintableEntity>();
		if(tintable != null)
		{
			tintable.SetAlpha(0.7f);
		}
		
		// Only BoxCollider components are removed from the copy; other collider types stay on it.
		BoxCollider[] cols = objectCursor.GetComponents<BoxCollider>();
		
		foreach(BoxCollider col in cols)
		{
			Destroy(col);
		}
	}
	
	public void ResetObjectCursor()
	{
		Destroy(objectCursor);
		
		objectCursor = null;
	}
	
	public void SetCursor(CursorType type)
	{
		// When the match is already current, the loop continues instead of stopping, so a later
		// entry of the same type would become current. Unknown types change nothing.
		foreach(CursorDefinition def in Cursors)
		{
			if(def.cursorType == type)
			{
				if(def == currentCursor) { continue; }
				currentCursor = def;
				if(overrideCursor == null)
				{
					Cursor.SetCursor(currentCursor.cursorTexture, currentCursor.hotspot, CursorMode.Auto);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Sets the override cursor instead of the normal variety.  To revert, use 'ResetOverrideCursor'
	/// </summary>
	/// <param name='type'>
	/// Type.
	/// </param>
	public void SetOverrideCursor(CursorType type)
	{
		if(GameManager.instance.IsCurrentlyLoadingScene)
		{
			ResetOverrideCursor();
			return;
		}
		
		foreach(CursorDefinition def in Cursors)
		{
			if(def.cursorType == type)
			{
				if(def == overrideCursor) { continue; }
				overrideCursor = def;
				Cursor.SetCursor(overrideCursor.cursorTexture, overrideCursor.hotspot, CursorMode.Auto);
				break;
			}
		}
	}
	
	/// <summary>
	/// Resets any overridden mouse cursors - you will need to manually set the mouse cursor after this occurs, otherwise
	/// it will stay the same as the most recent overridden cursor
	/// </summary>
	public void ResetOverrideCursor()
	{
		if(overrideCursor != null)
		{
			overrideCursor = null;
			// Restores whatever base cursor SetCursor last recorded, including any change made
			// while the override was showing.
			Cursor.SetCursor(currentCursor.cursorTexture, currentCursor.hotspot, CursorMode.Auto);
		}
	}
}
