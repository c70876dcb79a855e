/*
 * Reflects damage back onto a melee attacker when the item's holder is struck. The small
 * subclasses only choose a damage type and a multiplier of 1 or 2. ModAction_DamageAttacker does
 * the rest: it scales the damage from the parent item's level, describes it, and, on the server or
 * in singleplayer, applies it to the attacker at most once per frame.
 */
using UnityEngine;

/// <summary>
/// Actions that damage a melee attacker when struck
/// </summary>
public class ModAction_PhysicalDamageToAttacker : ModAction_DamageAttacker{
	public ModAction_PhysicalDamageToAttacker() : base(DamageType.physical){}
}
public class ModAction_PhysicalDamageToAttacker2 : ModAction_DamageAttacker{
	public ModAction_PhysicalDamageToAttacker2() : base(DamageType.physical, 2){}
}
public class ModAction_FireDamageToAttacker : ModAction_DamageAttacker{
	public ModAction_FireDamageToAttacker() : base(DamageType.fire){}
}
public class ModAction_FireDamageToAttacker2 : ModAction_DamageAttacker{
	public ModAction_FireDamageToAttacker2() : base(DamageType.fire, 2){}
}
public class ModAction_CorrosionDamageToAttacker : ModAction_DamageAttacker{
	public ModAction_CorrosionDamageToAttacker() : base(DamageType.corrosion){}
}
public class ModAction_CorrosionDamageToAttacker2 : ModAction_DamageAttacker{
	public ModAction_CorrosionDamageToAttacker2() : base(DamageType.corrosion, 2){}
}
public class ModAction_RadiationDamageToAttacker : ModAction_DamageAttacker{
	public ModAction_RadiationDamageToAttacker() : base(DamageType.radiation){}
}
public class ModAction_RadiationDamageToAttacker2 : ModAction_DamageAttacker{
	public ModAction_RadiationDamageToAttacker2() : base(DamageType.radiation, 2){}
}
public class ModAction_DamageAttacker : ItemModifierAction
{
	/// <summary>
	/// Frame of the last reflected hit. It starts at the construction frame, so the action cannot
	/// fire in the frame it was created.
	/// </summary>
	protected int lastTriggerFrame;
	protected DamageType damageType;
	protected float damageMultiplier = 1;

	public ModAction_DamageAttacker(DamageType damageType, float damageMultiplier = 1) {
		this.damageType = damageType;
		lastTriggerFrame = Time.frameCount;
		this.damageMultiplier = damageMultiplier;
	}

	protected float damageAmount{
		get{
			// Level 7 with multiplier 2 gives 7 * 10 * 2 = 140 damage. This needs parentItem to be
			// set, which Clone does.
			return parentItem.itemLevel * 10 * damageMultiplier;
		}
	}

	public override string GetDescription() 
	{
		// N0 rounds to a whole number with group separators, so 140 prints as "140". A damage type
		// outside these four yields an empty description.
		switch(damageType){
		case DamageType.physical: return "Deals " + damageAmount.ToString("N0") + " damage when struck in melee";
		case DamageType.fire: return "Deals " + damageAmount.ToString("N0") + " fire damage when struck in melee";
		case DamageType.corrosion: return "Deals " + damageAmount.ToString("N0") + " corrosion damage when struck in melee";
		case DamageType.radiation: return "Deals " + damageAmount.ToString("N0") + " radiation damage when struck in melee";
		}
		return string.Empty;
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity attacker, InventoryItem item)
	{
		base.Apply(entity, attacker, item);

		// server/singleplayer only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;
		
		// Missing attackers, self-damage and attackers whose main weapon is not melee are skipped.
		// The frame check stops several hits that land in one frame from reflecting more than
		// once.
		if (attacker != null && attacker != entity && attacker.mainWeaponIsMelee && Time.frameCount != lastTriggerFrame)  
		{
			attacker.OnDamage(entity, null, damageAmount , damageType, false, true);
			lastTriggerFrame = Time.frameCount;
		}
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		// The clone is always a plain ModAction_DamageAttacker with the same type and multiplier,
		// and its own frame counter starts at the clone's construction frame.
		ModAction_DamageAttacker newObj = new ModAction_DamageAttacker(damageType, damageMultiplier);
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
