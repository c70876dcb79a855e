/*
 * Exposes the first awakened EntityModelManager as a static instance, cleared when that same
 * object is destroyed, and holds the player and npc character prefabs.
 */
using UnityEngine;

public class EntityModelManager : ModelManager {
	
	private static EntityModelManager myInstance;
	public static EntityModelManager instance {
		get {
			return myInstance;
		}
	}
	
	
	public GameObject characterPrefab;
	public GameObject npcCharacterPrefab;
	
	
	protected override void Awake () {
		base.Awake ();
		
		if (myInstance == null)
			myInstance = this;
	}
	
	
	private void OnDestroy () {
		if (myInstance == this)
			myInstance = null;
	}
}
