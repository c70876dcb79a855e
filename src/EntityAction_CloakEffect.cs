/*
 * An untargeted action that attaches the stealth ability sound to the user's game object each time
 * it is used.
 */
using UnityEngine;

public class EntityAction_CloakEffect : EntityActionHandler {
	
	public EntityAction_CloakEffect (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_cloak_effect;
		hasTarget = false;
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		AudioHandler.instance.AttachSoundToGameObject (CombatSound.ability_stealth, user.gameObject);
	}
}
