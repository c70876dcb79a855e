/*
 * Gives the parent an uncommon Impact Pistol at the parent's level when created. Each use then
 * toggles between the first two weapons.
 */
using UnityEngine;

public class EntityAction_TargetPractice : EntityActionHandler {
	
	public EntityAction_TargetPractice (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_target_practice;
		hasTarget = false;
		
		InventoryItem i = Singleton<InventoryManager>.instance.CreateRandomFromModel ("Impact Pistol", parent.stats.level, new QualityTable (ItemQuality.uncommon), true, false, true, true);
		if (i != null && i.type == 0)
			parent.AddWeapon ((InventoryWeaponItem)i);
		
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		if (user.weaponCount > 1) {
			// At index 0 this switches to the second weapon. Any other index goes back to the
			// first weapon and restarts both arm controllers.
			if (user.weaponIndex == 0)
				user.SetCurrentWeapon (user.weapons [1]);
			else {
				user.SetCurrentWeapon (user.weapons [0]);
				
				// Set arms to no weapon
				if (user.leftArm != null)
					user.leftArm.GetComponent<CharacterArmController> ().ManualStart ();
				if (user.rightArm != null)
					user.rightArm.GetComponent<CharacterArmController> ().ManualStart ();
			}
		}
	}
}
