/*
 * Incapacitates its parent for 5 seconds by default, or for a given duration through the second
 * constructor. Each Process reasserts the incapacitated state and Destroy clears it. Unlike
 * Paralyzed, Activate is not overridden and expiry leaves the clearing to Destroy. The first
 * Process fires CounterReact once, and its counter uses the default 5-second constructor.
 */
using UnityEngine;

public class SE_Stunned : StatusEffect {

	GameObject particleEffect;

	public SE_Stunned(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 5;
		timeSinceStartup = 0;
		effectType = StatusEffectType.stunned;
		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Stunned";

		statusEffectDescription = Language.GetTranslationByOriginal("Your head hurts. You are also incapable of doing any actions for 5s.");

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, true, false, false, true, false, false, false, true
			, false, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Stunned");

		effectPrefab = MonoSingleton<EffectContainer>.instance.stunPrefab;
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
	}

	/// <summary>
	/// Chains to the default constructor, then overwrites its 5-second duration.
	/// </summary>
	public SE_Stunned(GameEntity parent, GameEntity caster, float effectDuration) : this(parent, caster) {
		duration = effectDuration;
	}

	protected override StatusEffect CounterConstructor() {
		return new SE_Stunned(caster, parentEntity);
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

		// Reasserted every frame until removal; the state is not cleared on expiry here.
		parentEntity.SetState(Entity.State.incapacitated, true);


		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public override void Destroy() {
		base.Destroy();

		parentEntity.SetState(Entity.State.incapacitated, false);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Stunned(parent, caster);
	}
}
