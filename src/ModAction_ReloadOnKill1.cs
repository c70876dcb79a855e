/*
 * On the server or in singleplayer, each trigger has a 20% chance to proc. A proc plays a reload
 * effect and sound and instantly reloads both of the holder's weapons.
 */
using UnityEngine;

public class ModAction_ReloadOnKill1 : ItemModifierAction
{
	public override string GetDescription ()
	{
		return "Reload after each kill";
	}

	public override string GetActionDescription ()
	{
		return string.Empty;
	}

	public override void Apply (GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply (entity, target, item);

		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		if (entity != null)
		{
			// The integer range is 0 to 99, so values 0 to 19 proc: 20 in 100.
			if(Random.Range(0,100) < 20)
				Proc(entity, target, item);
		}
	}

	public override void Proc(GameEntity entity, GameEntity target, InventoryItem item) 
	{
		base.Proc(entity, target, item);

		EntityEffect.Create (entity, MonoSingleton<EffectContainer>.instance.reloadCubePrefab);
		AudioHandler.instance.PlaySoundFromGO (entity.gameObject, CombatSound.unimagTurbo);
		// Either weapon slot may be empty, so each is checked before reloading.
		if (entity.weapon != null) 
			entity.weapon.ReloadWeapon (true);
		if (entity.secondaryWeapon != null)
			entity.secondaryWeapon.ReloadWeapon (true);
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_ReloadOnKill1 newObj = new ModAction_ReloadOnKill1 ();
		newObj.actionType = type;
		newObj.parentItem = parentItem;

		return newObj;
	}
}
