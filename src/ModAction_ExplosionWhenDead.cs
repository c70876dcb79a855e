/*
 * Creates a physical overload explosion centered on the holder's position each time it is applied,
 * but only on the server or in singleplayer; clients return before anything happens.
 */
using UnityEngine;

/// <summary>
/// An action that causes an explosion, called when an entity dies
/// </summary>
public class ModAction_ExplosionWhenDead : ItemModifierAction
{
	public ModAction_ExplosionWhenDead() {
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		// The holder is passed as the explosion's source and its current position as the center.
		// The remaining numeric arguments are fixed, so the blast does not scale with item level.
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.center, ExplosionType.overloadExplosion3, 0f, 1f,
		                                                         DamageType.physical, 2f, 0.075f, false);
	}

	public override string GetDescription() 
	{
		return Language.GetTranslationByOriginal("Causes an explosion at 0 health");
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_ExplosionWhenDead newObj = new ModAction_ExplosionWhenDead ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
