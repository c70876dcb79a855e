/*
 * When the parent is a boss with an animator, makes it invincible, forces idle, triggers special
 * action 8, then clears forceIdleState so later triggers skip the idle reset.
 */
using UnityEngine;

public class EntityAction_RipShirt : EntityActionHandler {
	
	public EntityAction_RipShirt (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_rip_shirt;
		hasTarget = false;
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		Boss b = parentEntity as Boss;
		if (b != null && b.entityAnimator != null) {
			b.SetInvincible (true);
			b.entityAnimator.ForceIdleState (true);
			b.entityAnimator.TriggerSpecialAction (8);
			b.entityAnimator.forceIdleState = false;
		}
	}
}
