/*
 * Holds the parent entity in place for a given number of seconds using the snare state. Activate
 * sets snare, Process sets it again on every frame while the effect lasts, and Destroy clears it.
 * Only the duration is serialized, and the constructor rebuilds the rest.
 */
using UnityEngine;

public class SE_StasisFieldEffect : StatusEffect
{
	public SE_StasisFieldEffect(GameEntity parent, GameEntity caster, float effectDuration) : base(parent, caster)
	{
        this.duration = effectDuration;
        this.timeSinceStartup = 0f;
        this.effectType = StatusEffectType.stasisField;
        this.effectGlobalStacking = false;
        this.stackAmount = 1;
        this.statusEffectIconName = "SEIcon_StasisField";
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false, 
            true, false, false, true,
            false, false, false, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Stasis Field");
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Unable to move for {0}s."), (int)this.duration);
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.statisFieldPrefab;
	}

	public override void Activate()
	{
		base.Activate();
		this.parentEntity.SetState(Entity.State.snare, true);
	}

	public override void Destroy()
	{
		base.Destroy();
		this.parentEntity.SetState(Entity.State.snare, false);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		// Setting snare again each frame keeps it on even if something else clears it while this
		// effect is active.
		this.parentEntity.SetState(Entity.State.snare, true);
		if (base.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
			return;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(duration);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float duration_ = p.ReadFloat();
        return new SE_StasisFieldEffect(parent, caster, duration_);
    }
}
