/*
 * On the server or in singleplayer, gives a 3% chance per trigger to kill a weak NPC target
 * outright, credited to the holder.
 */
using UnityEngine;

/// <summary>
/// An action that kills minor target enemies on hit
/// </summary>
public class ModAction_KillMinorTarget : ItemModifierAction
{
	public override string GetDescription() {
		return "Chance to kill minor targets";
	}

	public override string GetActionDescription() {
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		// With ints, Random.Range(0,100) returns 0 to 99, so < 3 passes 3 times in 100. Targets
		// must be NPCs with a danger cost under 6 and must not match the seeker or boss flags.
		// Enemies whose quality is not normal are then spared.
		if (target != null && target.isNPC && target.actualStatics.baseStats.dangerCost < 6f 
		    && !target.IsType(GameEntityType.seeker | GameEntityType.boss) && Random.Range(0,100) < 3) {

			// please don't kill this enemy
			Enemy enem = target as Enemy;
			if (enem != null && enem.enemyQuality != EnemyQuality.normal)
				return;

			target.Kill(entity);
		}
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_KillMinorTarget newObj = new ModAction_KillMinorTarget ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
