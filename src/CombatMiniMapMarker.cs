/*
 * Keeps a sprite on the combat minimap that follows a world object's x and y position, scaled by
 * the minimap's map scale, and drops it once a type-specific condition holds. The constructor
 * instantiates the prefab chosen by the marker type, measures the sprite for the shader and picks
 * the removal test. Each UpdateMarker call repositions the sprite and asks CombatMiniMap to remove
 * the marker when the test returns true. Destroy deletes the sprite object.
 */
using UnityEngine;

public class CombatMiniMapMarker {

	/// <summary>
	/// Values are cast to int to index CombatMiniMap's markerPrefabs, so their order must match the
	/// order of that array.
	/// </summary>
	public enum MarkerType {
		questTarget, 
		playerCharacter,
		npc,
		enemy,
		eliteEnemy,
		bossEnemy,
		lootContainer,
		lockedRoom,
		advLockedRoom,
		ping,
		environmentSample
	};

	private GameObject parentObject;
	private bool isStatic;

	private float mySize = 0.2f;

	private Vector3 markerOffset;

	private GameObject markerGOInstance;
	private SpriteRenderer markerRenderer;
	private float spriteWidth;
	private float spriteHeight;
	/// <summary>
	/// Left null for ping and questTarget, so UpdateMarker never requests removal of those markers.
	/// </summary>
	System.Func<bool> removeCondition;

	MarkerType type;

	Entity e;
	Room r;
	RoomLootContainer lc;
	EnvironmentSample environmentSample;


	public CombatMiniMapMarker(GameObject parent,  MarkerType type, Vector3 markerOffset) {

		this.parentObject = parent;
		this.markerOffset = markerOffset;
		this.type = type;

		//instantiate instance of prefab of given type
		markerGOInstance = MonoBehaviour.Instantiate(CombatMiniMap.instance.markerPrefabs[(int)type], Vector3.zero, Quaternion.identity) as GameObject;

		//get renderer as reference for size
		markerRenderer = markerGOInstance.GetComponent<SpriteRenderer>();

		//calculate size of sprite
		spriteWidth = markerRenderer.sprite.bounds.max.x - markerRenderer.sprite.bounds.min.x;
		// Sizes are in sprite-local units: bounds from -0.5 to 0.5 on x give a width of 1.
		spriteHeight = markerRenderer.sprite.bounds.max.y - markerRenderer.sprite.bounds.min.y;

		//pass size on to shader as well as any other origin-needed params
		markerRenderer.material.SetVector("_Size", new Vector4(spriteWidth, spriteHeight, 0, 0));


		// Each case fills only the component reference that its removal test reads. Enemy types
		// drop when dead, disabled or idle, npc and player markers only on death, and locked rooms
		// once a door opens.
		switch(type) {
		
		case MarkerType.bossEnemy:
			
			isStatic = false;
			e = parent.GetComponent<Entity>();
			removeCondition = EntityDeadOrIdle;
			break;

		case MarkerType.eliteEnemy:

			isStatic = false;
			e = parent.GetComponent<Entity>();
			removeCondition = EntityDeadOrIdle;
			break;

		case MarkerType.enemy:

			isStatic = false;
			e = parent.GetComponent<Entity>();
			removeCondition = EntityDeadOrIdle;
			break;

		case MarkerType.lockedRoom:

			isStatic = true;
			r = parent.GetComponent<Room>();
			removeCondition = RoomUnlocked;
			break;

		case MarkerType.advLockedRoom:

			isStatic = true;
			r = parent.GetComponent<Room>();
			removeCondition = RoomUnlocked;
			break;

		case MarkerType.lootContainer:

			isStatic = true;
			lc = parent.GetComponent<RoomLootContainer>();
			removeCondition = LootContainerOpen;
			break;
	
		case MarkerType.npc:
		
			isStatic = false;
			e = parent.GetComponent<Entity>();
			removeCondition = EntityDead;
			break;

		case MarkerType.ping:
			isStatic = true;
			break;

		case MarkerType.playerCharacter:

			isStatic = false;
			e = parent.GetComponent<Entity>();
			removeCondition = EntityDead;

			markerRenderer.color = Color.green;

			break;

		case MarkerType.questTarget:
			isStatic = true;
			break;
		
		case MarkerType.environmentSample:
			isStatic = true;
			environmentSample = parent.GetComponent<EnvironmentSample>();
			removeCondition = EnvironmentSampleColleted;
			break;
		
		}

		//then set initial position in background container
		markerGOInstance.transform.position = CombatMiniMap.instance.container.transform.position +
		 new Vector3(parent.transform.position.x*CombatMiniMap.instance.mapScale, parent.transform.position.y*CombatMiniMap.instance.mapScale, -9.1f); //z = -9 because -10 will cause clipping with the map and -9.5 will also clip with fow. 
	}

	public GameObject parent { 
		get {
			return parentObject;
		}
	}

	public float size {
		get {
			return mySize;
		}
	}

	bool EntityDead() {

		return e.dead;
	}

	bool EntityDeadOrIdle() {
		// An enemy that is alive and enabled but whose AI has gone back to idle counts as gone,
		// which hides enemies that are not engaged.
		return e.dead || e.disabled || e.ai.state == EntityAI.State.idle;
	}

	bool LootContainerOpen() {
		// A container whose parent has been deactivated also counts as open.
		return lc.opened || !parentObject.activeInHierarchy;
	}

	bool EnvironmentSampleColleted() {

		// The cast throws if the current map singleton is not a GameMap.
		MapTargetQuest q = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
		
		foreach(var c in q.RealCollectibles) {
			if(c.instantiatedSample != null && c.instantiatedSample == environmentSample && c.Collected) {
				return true;
			}
		}
		
		return false;
	}

	bool RoomUnlocked(){
	
		// One unlocked door is enough, and a room with no doors never reports as unlocked.
		foreach(var d in r.doors) {
			if(!d.locked) {
				return true;
			}
		}

		return false;
	}

	public void UpdateMarker() {

		// The parent at (10, 4) with a mapScale of 0.1 puts the marker at (1, 0.4) from the
		// container, at z -9.1.
		markerGOInstance.transform.position = CombatMiniMap.instance.container.transform.position +
			new Vector3(parent.transform.position.x*CombatMiniMap.instance.mapScale, parent.transform.position.y*CombatMiniMap.instance.mapScale, -9.1f);

		//check for removal
		if(removeCondition != null && removeCondition()) {
			// This check repeats on every update until the condition holds.
			CombatMiniMap.instance.RemoveMarker(this);
		}

	}

	public void Destroy() {

		MonoBehaviour.Destroy(markerGOInstance);

	}

	public void UpdateClippingRegion(Vector4 cutRect) {

		// The rectangle goes to this renderer's own material, so each marker is clipped on its
		// own.
		markerRenderer.material.SetVector("_CutRect", cutRect);

	}

}
