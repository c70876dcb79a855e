/*
 * Gives the president boss its gravity cast after the room's "randy" event entity is gone. Use
 * fires a projectile from randy to the president. When it arrives, the cast is marked as gained
 * and, when not a network client, the president is made to idle for 1.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class EntityAction_GainGravityCast : EntityActionHandler {
	
	private BossPresident president;
	
	private GameEntity randy;
	
	public EntityAction_GainGravityCast (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_gain_gravity_cast;
		hasTarget = false;
		
		president = (parent as BossPresident);
		
		randy = (president.currentRoom.randomEvent.GetEntityByEventID ("randy") as GameEntity);
		
		parent.StartCoroutine (GainGravityCastSometimeInTheFuture ());
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		// Shoot a projectile at president
		GameObject projPrefab = Object.Instantiate (MonoSingleton<EffectContainer>.instance.presidentGravityProjectilePrefab, randy.transform.position, Quaternion.identity);
		projPrefab.GetComponent<SimpleBulletTweener> ().SetupBullet (randy, new Vector3 (0f, randy.entityHeight / 2f, -1f), user, new Vector3 (0f, user.entityHeight / 2f, -1f), 1.5f, (e, t) => {
			president.SetGainedGravityCast ();
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
				user.ai.AddTask (new EntityAITask_Idle (user.ai, 1.5f), 100, true);
		}, true);
	}
	
	private IEnumerator GainGravityCastSometimeInTheFuture () {
		// Polls once per frame until the president is on the ground and randy is missing or dead;
		// a dead president never receives the cast.
		while (parentEntity.inAir || (randy != null && !randy.dead))
			yield return null;
		
		if (!parentEntity.dead)
			Use (parentEntity);
	}
}
