/*
 * Switches a player-controlled crew member from dashing to jumping in combat and attaches a
 * landing-dust action to it. NPCs and other entity types are left unchanged.
 */
using UnityEngine;

public class ModAction_JumpInCombat : ItemModifierAction
{
	public ModAction_JumpInCombat() {
	}
	
	public override string GetDescription()
	{
		return "Jump instead of dash in combat";
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		if(!entity.isNPC && entity.IsType(GameEntityType.crewMember))
		{
			Character chara = (Character)entity;
			chara.jumpInsteadOfDash = true;
			
			// Each call appends a new landing-dust action, so applying this twice to the same
			// character adds two.
			chara.toolList.Add(new EntityAction_LandingDust(chara));
		}
	}
	
	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem) {
		ModAction_JumpInCombat newObj = new ModAction_JumpInCombat();
		newObj.actionType = type;
		newObj.parentItem = parentItem;
		
		return newObj;
	}
}
