/*
 * A 10-second buff that multiplies the parent's movementSpeedMultiplier by 1.6. It is flagged for
 * removal once timeSinceStartup passes the duration. Deserialize rebuilds it from parent and
 * caster, because no extra fields are written.
 */
using UnityEngine;

public class SE_Flight : StatMultiplyEffect {
	public SE_Flight (GameEntity parent, GameEntity caster) : base (parent,caster, 10f, new float[]{1.6f}, new StatusModifyEffect[]{parent.actualStatics.movementSpeedMultiplier}) {
		
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.medicsFlow;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_Flight";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Flight");
		this.effectPrefab = MonoSingleton<EffectContainer>.instance.frenzyPrefab;
		this.statusEffectDescription = Language.GetTranslationByOriginal("Increases movement speed by 60%");
		Debug.Log("LOOL");
	}
	
	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		base.Process();
		// The test is strictly greater-than, so removal comes on the first call after more than 10
		// seconds.
		if (this.timeSinceStartup > this.duration) {
			this.toBeRemoved = true;
		}
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_Flight(parent,caster);
	}
}
