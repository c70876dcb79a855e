/*
 * An untargeted action that, when used, spawns the bremmstrahlung proc effect on the user and
 * plays the proc sound from the user's object.
 */
using UnityEngine;

public class EntityAction_BremmstrahlungProc : EntityActionHandler {
	
	public EntityAction_BremmstrahlungProc (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_bremmstrahlung_proc;
		hasTarget = false;
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		EntityEffect.Create (user, MonoSingleton<EffectContainer>.instance.bremmstrahlungProcPrefab);
		AudioHandler.instance.PlaySoundFromGO (user.gameObject, CombatSound.bremmstrahlungProc);
	}
}
