/*
 * A collectible sample in a room. Using its room control reports the pickup to the map's quest
 * item handler, clears the cursor hover, then disables and hides the sample.
 */
using UnityEngine;

public class EnvironmentSample : MonoBehaviour {
	public string SampleName;
	
	[HideInInspector]
	public MapTargetQuest.MapTargetCollectible sampleData;
	
	public void OnUseRoomControl()
	{
		((GameMap)MonoSingleton<IMap>.instance).questEvent.itemHandler.OnEnvironmentSampleCollected(this, false);
		MonoSingleton<CombatUI>.instance.OnCursorLeave(gameObject, false);
		Disable();
	}
	
	public void Disable()
	{
		GetComponent<RoomControl>().disabled = true;
		gameObject.SetActive(false);
	}
}
