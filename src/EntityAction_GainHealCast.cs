/*
 * Gives the president boss its heal cast after the room's "sammy" event entity is gone. Use fires
 * a health drain projectile from sammy to the president. When it arrives, the cast is marked as
 * gained and, when not a network client, the president is made to idle for 1.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class EntityAction_GainHealCast : EntityActionHandler {
	
	private BossPresident president;
	
	private GameEntity sammy;
	
	public EntityAction_GainHealCast (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_gain_heal_cast;
		hasTarget = false;
		
		president = (parent as BossPresident);
		
		sammy = (president.currentRoom.randomEvent.GetEntityByEventID ("sammy") as GameEntity);
		
		parent.StartCoroutine (GainHealCastSometimeInTheFuture ());
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		// Shoot a projectile at president
		GameObject projPrefab = Object.Instantiate (MonoSingleton<EffectContainer>.instance.presidentHealthDrainProjectilePrefab, sammy.transform.position, Quaternion.identity);
		projPrefab.GetComponent<SimpleBulletTweener> ().SetupBullet (sammy, new Vector3 (0f, sammy.entityHeight / 2f, -1f), user, new Vector3 (0f, user.entityHeight / 2f, -1f), 1.5f, (e, t) => {
			president.SetGainedHealCast ();
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
				user.ai.AddTask (new EntityAITask_Idle (user.ai, 1.5f), 100, true);
		}, true);
	}
	
	private IEnumerator GainHealCastSometimeInTheFuture () {
		// Polls once per frame until the president is on the ground and sammy is missing or dead;
		// a dead president never receives the cast.
		while (parentEntity.inAir || (sammy != null && !sammy.dead))
			yield return null;
		
		if (!parentEntity.dead)
			Use (parentEntity);
	}
}
