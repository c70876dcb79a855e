/*
 * Lets an entity answer melee hits by firing its current weapon straight back at the attacker,
 * driven by the parent's damage event and ignored on network clients.
 */
using UnityEngine;

public class EntityAction_Retaliate : EntityActionHandler {
	
	public EntityAction_Retaliate (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_retaliate;
		hasTarget = true;
		parent.OnEntityDamage += OnEntityDamage;
	}
	
	public override void Use (GameEntity user, GameEntity target) {
		base.Use (user, target);
		
		user.FireWeaponImmediately (user.weapon, target);
	}
	
	private void OnEntityDamage (Entity victim, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage) {
		GameEntity e = (GameEntity)victim;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;
		if (attacker == null || weapon == null || !weapon.actualStats.baseStats.isMelee)
			return;
		
		// Retaliates only against a hostile attacker inside weapon range, and when Utils.FlipCoin
		// passes with 0.25 + 0.75 * clamp01(1 / fire rate); a fire rate of 2 gives 0.625, and any
		// rate at or below 1 gives 1.
		if (e != attacker && !e.IsFriendly (attacker) && Vector2.Distance (e.transform.position, attacker.transform.position) < e.actualStatics.TotalRange (e.weapon.actualStats) && Utils.FlipCoin (0.25f + 0.75f * Mathf.Clamp01 (1f / e.actualStatics.TotalFireRate (e.weapon.actualStats))))
			Use (e, (GameEntity)attacker);
	}
}
