/*
 * Multiplies the parent's ranged and melee minimum and maximum damage multipliers by 1.5, for as
 * long as the caster keeps using one kind of tool nearby. Process flags removal when the caster
 * dies, stops using a tool, or switches to a tool of another type. It also flags removal when the
 * 2D distance between caster and parent reaches effectRange. effectRange is the only extra field
 * sent over the network.
 */
using UnityEngine;

public class SE_DamageAmplification : StatMultiplyEffect{
	private float effectRange;

	public SE_DamageAmplification(GameEntity parent, GameEntity caster, float range) : base (parent,caster, 10f, new float[]{1.5f,1.5f,1.5f,1.5f}, new StatusModifyEffect[]{parent.actualStatics.minDmgMultiplier, parent.actualStatics.maxDmgMultiplier, parent.actualStatics.meleeMinDmgMultiplier, parent.actualStatics.meleeMaxDmgMultiplier}) {
		this.effectType = StatusEffectType.damageAmplification;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_BattleChant";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = "Battle Chant";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Increases damage dealt by the entity.");
		this.effectRange = range;
		AddStatusEffectGroupsToDescription();
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.bloodlustPrefab;
	}

	public override void Process() {
		if (this.toBeRemoved){
			return;
		}
		base.Process();
		// Because || short-circuits, toolBeingUsed is read only when the caster is alive and
		// usingTool is true.
		if (casterEntity.dead || !casterEntity.usingTool || casterEntity.toolBeingUsed.type != ToolUsage.enemy_song_damage_buff) {
			this.toBeRemoved = true;
		}

		// Vector2.Distance ignores the z component of both positions.
		var distance = Vector2.Distance(this.casterEntity.transform.position,this.parentEntity.transform.position);
		// The test is >=, so a parent at exactly effectRange loses the buff.
		if (distance >= effectRange) {
			this.toBeRemoved = true;
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);
		p.Write(this.effectRange);
	}
	
	/// <summary>
	/// The range is read back as the single float written after the base fields.
	/// </summary>
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		float efectRange = p.ReadFloat();
		return new SE_DamageAmplification(parent,caster, efectRange);
	}
}
