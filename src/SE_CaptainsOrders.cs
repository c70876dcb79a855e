/*
 * Gives the parent a 10-second buff that multiplies movementSpeedMultiplier by 1.25 and
 * reloadTimeMultiplier by 0.5. It ends early if the caster dies. No extra fields are serialized,
 * so Deserialize rebuilds it from parent and caster.
 */
using UnityEngine;

public class SE_CaptainsOrders : StatMultiplyEffect {
	public SE_CaptainsOrders(GameEntity parent, GameEntity caster) : base (parent,caster, 10.0f, new float[]{1.25f,0.5f}, new StatusModifyEffect[]{parent.actualStatics.movementSpeedMultiplier, parent.actualStatics.reloadTimeMultiplier}) {
		this.effectType = StatusEffectType.captainsOrders; 
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_CaptainsOrders";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Captain's Orders");
		this.statusEffectDescription = Language.GetTranslationByOriginal("The enemy is following Captain's orders. Increases movement and reload speed.");     
		AddStatusEffectGroupsToDescription();
	}

	public override void Process() {
		if (this.toBeRemoved){
			return;
		}

		base.Process();
		// Removal happens once the duration has passed, or as soon as the caster is dead,
		// whichever comes first.
		if (this.timeSinceStartup > this.duration || casterEntity.dead) {
			this.toBeRemoved = true;
		}	
	}

	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_CaptainsOrders(parent,caster);
	}
}
