/*
 * Heals every landing-party crew member other than the holder whose horizontal distance to the
 * holder is under 1.5. Each one gets 10% of its own maximum health.
 */
using UnityEngine;

/// <summary>
/// An action that heals allies
/// Pretty simple, heals allies within a radius
/// </summary>
public class ModAction_HealAlliesNearby : ItemModifierAction
{
	public ModAction_HealAlliesNearby() {
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew) {
			if (character == entity)
				continue;
			// Only the x axis is compared, so height difference is ignored; an ally 1.4 units away
			// is healed at any height. A member with 200 max health receives 20.
			if (Mathf.Abs(character.transform.position.x - entity.transform.position.x) < 1.5f) {
				character.OnHeal(entity, character.actualStatics.TotalMaxHealth(false) * 0.1f, false);
			}
		}
	}

	public override string GetDescription() 
	{
		return Language.GetTranslationByOriginal("Heals nearby allies at 0 health");
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_HealAlliesNearby newObj = new ModAction_HealAlliesNearby ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
