/*
 * An untargeted action that spawns the small landing smoke effect on the user when used.
 */
using UnityEngine;

public class EntityAction_LandingDust : EntityActionHandler {
	
	public EntityAction_LandingDust (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_landing_dust;
		hasTarget = false;
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		EntityEffect.Create (user, MonoSingleton<EffectContainer>.instance.smallLandingSmokePrefab);
	}
}
