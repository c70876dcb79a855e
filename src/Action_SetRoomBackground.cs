/*
 * During generation, replaces the background of the event's inside room with an override prefab
 * that MapPrefabManager finds by name.
 */
using UnityEngine;

public class Action_SetRoomBackground : EventAction
{
	string roomBackgroundName;

	public Action_SetRoomBackground(string backgroundName) : base()
	{
		roomBackgroundName = backgroundName;
	}

    public override void Generate()
	{
		if(!WillHappen())
		{
			return;
		}

		// Applies only while a GameMap is still starting up. Once finishedStartup is set, or on
		// any other map type, the action is skipped.
		GameMap map = IMap.instance as GameMap;
		if(map == null || map.finishedStartup)
			return;

		// A room that is not inside, or an unknown prefab name, logs a warning and leaves the
		// background unchanged.
		InsideRoom room = randomEvent.eventRoom as InsideRoom;
		if(room == null)
		{
			Debug.LogWarning("[Action_SetRoomBackground] Trying to set an override background for non-inside room!");
			return;
		}

		GameObject prefab = MapPrefabManager.instance.GetOverrideBackgroundPrefab(roomBackgroundName);
		if(prefab == null)
		{
			Debug.LogWarning("[Action_SetRoomBackground] Background prefab with the name '" + roomBackgroundName + "' could not be found!");
			return;
		}

		room.SetOverrideBackground(prefab);
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetRoomBackground cloneAction = new Action_SetRoomBackground(roomBackgroundName);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
