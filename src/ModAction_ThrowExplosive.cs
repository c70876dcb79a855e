/*
 * Spawns an exploding-clip projectile at the holder, raised by its entity height, and fires it at
 * the holder's current target. Nothing happens when there is no target.
 */
using UnityEngine;

/// <summary>
/// An action that fires an exploding clip at the current target
/// </summary>
public class ModAction_ThrowExplosive : ItemModifierAction
{
	public ModAction_ThrowExplosive() {
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);
			
		if (entity.target == null) {
			return;
		}
		
		Projectile proj = Projectile.Spawn( entity, ProjectileModel.explodingClip, entity.transform.position + new Vector3(0, entity.entityHeight, 0), false);
		if ( proj != null)
		{
			// The last argument is item level times 20, so a level 5 item passes 100. The target
			// is cast to GameEntity.
			proj.FireProjectile(entity, (GameEntity)entity.target, null , item.itemLevel * 20);
		}
	}

	public override string GetDescription() 
	{
		return "Exploding Clips";
	}

	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_ThrowExplosive newObj = new ModAction_ThrowExplosive ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
