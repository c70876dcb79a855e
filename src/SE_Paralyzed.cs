/*
 * Incapacitates its parent for a caller-given duration. Activate sets the incapacitated state,
 * every Process reasserts it, and both expiry in Process and Destroy clear it. The first Process
 * triggers CounterReact once. CounterConstructor and SpreadingClone both carry the same duration
 * over. Duration is the only value this class serializes.
 */
using UnityEngine;

public class SE_Paralyzed : StatusEffect {

	GameObject particleEffect;

	public SE_Paralyzed(GameEntity parent, GameEntity caster,
		float effectDuration) : base(parent, caster) {

		duration = effectDuration;
		timeSinceStartup = 0;
		effectType = StatusEffectType.paralysis;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Paralysis";

		statusEffectDescription = Language.GetTranslationByOriginal("You feel completely numb. Incapable of any actions for 10s.");

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, false, false, true, true, false, false, false, true
			, false, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Paralyzed");

		effectPrefab = MonoSingleton<EffectContainer>.instance.paralysisPrefab;
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;

	}

	protected override StatusEffect CounterConstructor() {
		// Caster and parent swap roles, while the duration stays the same.
		return new SE_Paralyzed(caster, parentEntity, duration);
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		if(!hasCounterReacted) {
			CounterReact();
			hasCounterReacted = true;
		}

		// Reasserted every frame, so a clear made elsewhere lasts at most until the next Process.
		parentEntity.SetState(Entity.State.incapacitated, true);

		if(timeSinceStartup > duration) {
			// Cleared both here and in Destroy; either order leaves the state false.
			parentEntity.SetState(Entity.State.incapacitated, false);
			toBeRemoved = true;
			return;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster) {
		return new SE_Paralyzed(randomEntity, caster, duration);
	}

	public override void Activate() {
		base.Activate();

		parentEntity.SetState(Entity.State.incapacitated, true);
	}

	public override void Destroy() {

		base.Destroy();

		parentEntity.SetState(Entity.State.incapacitated, false);
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);

		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {

		float d = p.ReadFloat();

		return new SE_Paralyzed(parent, caster, d);
	}
}
