/*
 * On the server or in singleplayer, sometimes creates a tentacle trap at a struck target that
 * throws it toward the player holder. Static, airborne, mounted, path-blocking and boss targets
 * are never thrown. A proc also needs more than 5 seconds since the last one.
 */
using UnityEngine;

public class ModAction_TentacleHelper : ItemModifierAction {
	private const float MinimumThrowDistance = 0.5f;

	public ModAction_TentacleHelper() {
	}
	
	public override string GetDescription()
	{
		return "Chance to throw the target closer";
	}
	
	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);
		
		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient || entity.isNPC || entity == null || target == null)
			return;
		
		// Do not throw statics, things already in the air or mounted things or bosses
		if (target.isStatic || target.inAir || target.mount != null || target.IsType(GameEntityType.boss) || target.blocksPath)
			return;
		
		// This is passed to FlipCoin as a probability: fire rate 2 gives 0.1 / 2 = 0.05.
		float prob = 0.1f / entity.actualStatics.TotalFireRate(entity.mainWeapon.actualStats);
		if(timeSinceLastProc > 5f && Utils.FlipCoin(prob))
		{
			// Only throw targets that are at least the minimum distance away
			float distance = Vector2.Distance(entity.transform.position, target.transform.position);
			if(distance >= MinimumThrowDistance)
			{
				// This is stamped only once a throw is attempted, so a roll against a target
				// closer than 0.5 does not start the cooldown.
				previousProc = Time.time;

				TrapTentacle tentacle = Trap.Create("trap_tentacle", item.itemLevel, item.actualQuality, target.transform.position, entity) as TrapTentacle;
				if(tentacle != null)
				{
					tentacle.ThrowEntityTowards(target, entity);
				}
			}
		}
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_TentacleHelper newObj = new ModAction_TentacleHelper();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
