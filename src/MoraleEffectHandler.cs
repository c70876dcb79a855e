/*
 * Spreads a morale change from one entity to nearby entities on the same side. CreateMoraleEffect
 * stores the target and modifier in fields and collects the target's room plus every room reached
 * through its doors. It then passes each living entity on the same side (crew or non-crew) other
 * than the target to ProcessEntityMoraleChange, which reads those fields. Each instance sets
 * myInstance in Awake, so instance returns the last one to wake.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoraleEffectHandler : MonoBehaviour
{
	private static MoraleEffectHandler myInstance 			= null;

	public static MoraleEffectHandler instance
	{
		get
		{
			return myInstance;
		}
	}

	Entity primaryTarget;
	float moraleModifier;
	float radius;
	List<Room> roomList;
	bool targetLandingParty;


	void Awake()
	{
		myInstance = this;
		roomList = new List<Room>();
	}

	public void Start(){
		
	}

	public void Update(){

	}

	public void CreateMoraleEffect(Entity moraleEffectPrimaryTarget, float primaryTargetMoraleModifier, float effectRadius = 1f)
	{
		primaryTarget = moraleEffectPrimaryTarget;

		if (primaryTarget == null) {
			Debug.LogError ("primaryTarget == null");
			return;
		}

		// The side is taken from whether the target is crew, and the cast requires the target to
		// be a GameEntity.
		targetLandingParty = ((GameEntity)primaryTarget).IsType(GameEntityType.crewMember);

		roomList.Clear ();
		roomList.Add (primaryTarget.currentRoom); 
		if (roomList [0] == null)
			return;

		// A room reached through more than one door is added only once, so its entities are
		// processed once.
		foreach (Door door in roomList[0].doors) {
			if (door.getRooms [0].roomID != roomList [0].roomID && !roomList.Contains (door.getRooms [0])) {
				roomList.Add (door.getRooms [0]);
			}
			if (door.getRooms [1].roomID != roomList [0].roomID && !roomList.Contains (door.getRooms [1])) {
				roomList.Add (door.getRooms [1]);
			}
		}

		moraleModifier = primaryTargetMoraleModifier;
        radius = effectRadius;

		foreach(Room room in roomList)
		{
			foreach (GameEntity entity in room.entities)
			{
				if ((targetLandingParty && entity.IsType (GameEntityType.crewMember))
					|| (!targetLandingParty && !entity.IsType (GameEntityType.crewMember))) {
					if (!entity.dead && entity.id != primaryTarget.id)
						ProcessEntityMoraleChange (entity);
				}
			}
		}
	}

	void ProcessEntityMoraleChange(Entity entity)
	{
		if (entity == null)
			Debug.Log ("entity == null");
		if (primaryTarget == null)
			Debug.Log ("primaryTarget == null");
		float distance = Mathf.Abs (entity.transform.position.x - primaryTarget.transform.position.x);
		// Falloff is linear on horizontal distance, from 30% of moraleModifier at distance 0 down
		// to nothing at radius. A modifier of -10 with radius 4 at distance 1 gives 0.75 * -3 =
		// -2.25. At or beyond radius, or with radius 0, no change is sent.
		float modifier;
		if (entity.id == primaryTarget.id)
			modifier = moraleModifier;
		else
			modifier = distance < radius ? (1f - distance / radius) * (moraleModifier * 0.3f) : 0f;
		if (Mathf.Abs (modifier) > 0f)
			entity.OnMoraleChange (modifier);
	}
}
