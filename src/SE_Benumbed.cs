/*
 * Applies a stamina modifier whose amount and duration the caller chooses, through
 * StatModifyEffect, and can copy itself onto other entities. CounterConstructor rebuilds the
 * effect with parent and caster swapped. SpreadingClone rebuilds it on a given entity with the
 * current duration and modifyAmount[0]. Serialize writes duration, then amount, after the base
 * fields, and Deserialize reads them back in that order.
 */
using UnityEngine;

public class SE_Benumbed : StatModifyEffect {
	/// <summary>
	/// Kept so Serialize can write the amount; it holds the same value that went into the base
	/// modify array.
	/// </summary>
	private float effectAmount;
	
	
	public SE_Benumbed(GameEntity parent, GameEntity caster, float effectDuration, float amount) : base (parent, caster,  effectDuration, new float[]{amount}, new StatusModifyEffect[]{parent.actualStatics.staminaStatusEffect}) {
		this.effectType = StatusEffectType.weakness;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_Benumbed";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,true,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Benumbed");
		// N0 rounds to a whole number for display only, so an amount of 2.6 shows as 3 while the
		// effect keeps 2.6.
		string colorValue = red + amount.ToString("N0") + white;
		this.statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases stamina by {0}."),colorValue);      
		AddStatusEffectGroupsToDescription();
		this.effectAmount = amount;
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.damageDebuffPrefab;

	}
	
	protected override StatusEffect CounterConstructor() {
		// The caster becomes the parent and the parent becomes the caster, so the new effect lands
		// on whoever applied this one.
		return new SE_Benumbed(this.caster,this.parentEntity,this.duration,this.modifyAmount[0]);
	}
	
	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster) {
		return new SE_Benumbed(randomEntity,caster,this.duration,this.modifyAmount[0]);
	}
	
	public override void Serialize(NetPacket p) {
		base.Serialize(p);
		p.Write(this.duration);
		p.Write(this.effectAmount);
		
	}
	
	/// <summary>
	/// Reads in the same order Serialize wrote: duration first, then amount.
	/// </summary>
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float t_duration = p.ReadFloat();
		float t_amount = p.ReadFloat();
		return new SE_Benumbed(parent,caster,t_duration,t_amount);
	}
}
