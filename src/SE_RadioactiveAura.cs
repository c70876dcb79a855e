/*
 * Creates a radioactive aura around the parent that spreads SE_RadioactiveAuraChild effects to
 * non-NPC entities within range. Each child deals the damage. The constructor records the range,
 * and the description shows per-second damage computed from the caster's level.
 * AuraEffectCondition limits each entity to one child from this aura's parent entity. Only the
 * range is serialized.
 */
using UnityEngine;

public class SE_RadioactiveAura : AuraEffect<SE_RadioactiveAuraChild>
{
	public SE_RadioactiveAura(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange, new AuraEffect<SE_RadioactiveAuraChild>.AuraChildConstructor<SE_RadioactiveAuraChild>(SE_RadioactiveAura.ConstructChild))
	{
		this.effectType = StatusEffectType.radioactiveAura;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
        this.statusEffectIconName = "SEIcon_RadioactiveAura";
		this.range = auraRange;
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, true, 
            false, true, true, false,
            false, false, true, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Radioactive Aura");
		// This uses the same formula as SE_RadioactiveAuraChild.damagePerTick. For example, caster
		// level 4 gives 2 + 6 = 8. It is computed once at construction, so later level changes are
		// not reflected.
		string damageText = red + (2f + 1.5f * (float)caster.stats.level).ToString() + white;
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("This aura hurts units inside the range of {0} for {1} radiation damage per second."),
                auraRange, damageText);
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.radioactiveAuraPrefab;
	}
    
    private static SE_RadioactiveAuraChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect){
        return new SE_RadioactiveAuraChild(parent, caster, auraRange);
    }
	protected override bool AuraEffectCondition(Entity e)
	{
		GameEntity gameEntity = e as GameEntity;
		// Children are tracked by the entity they come from, so an entity can hold children from
		// several different aura sources but only one from this parent.
		return !gameEntity.isNPC && !gameEntity.actualStatics.HasStatusEffectsFrom(StatusEffectType.radioactiveAuraChild, this.parentEntity);
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(range);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float range_ = p.ReadFloat();
        return new SE_RadioactiveAura(parent, caster, range_);
    }
}
