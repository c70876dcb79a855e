/*
 * Disarms its parent for 12 seconds: Activate sets the disarmed state and Destroy clears it, so
 * the flag spans the effect's life between those two calls. On the first Process it calls
 * CounterReact once. CounterConstructor supplies a Blinded with parent and caster swapped for that
 * counter logic, and SpreadingClone builds a fresh Blinded on another entity.
 */
using UnityEngine;

public class SE_Blinded : StatusEffect {

	GameObject effect;

	public SE_Blinded(GameEntity parent, GameEntity caster) : base(parent, caster) {

		duration = 12;
		timeSinceStartup = 0;
		effectType = StatusEffectType.blinded;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_Blinded";

		statusEffectDescription = Language.GetTranslationByOriginal("Your eyes! They bleed! Can't attack anything for 12s.");

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, false, true, false, true, false, false, false, false
			, true, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Blinded");

		effectPrefab = MonoSingleton<EffectContainer>.instance.blindedPrefab;
	}

	protected override StatusEffect CounterConstructor() {
		// Swapping the arguments makes the original caster the new target and the blinded entity
		// its caster.
		return new SE_Blinded(caster, parentEntity);
	}

	public override void Activate() {
		base.Activate();

		parentEntity.SetState(Entity.State.disarmed, true);
	}

	public override void Destroy() {
		base.Destroy();

		parentEntity.SetState(Entity.State.disarmed, false);
	}

	public override void Process() {

		if(toBeRemoved) {
			return;
		}

		base.Process();

		// hasCounterReacted limits CounterReact to a single call, set only after that call
		// returns.
		if(!hasCounterReacted) {
			CounterReact();
			hasCounterReacted = true;
		}

		if(timeSinceStartup > duration) {
			toBeRemoved = true;
			return;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster) {
		return new SE_Blinded(randomEntity, caster);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_Blinded(parent, caster);
	}
}
