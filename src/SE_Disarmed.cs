/*
 * Keeps the parent from using weapons for a set duration by holding the disarmed state on and
 * hiding its weapon's renderers. Activate sets the state and hides the renderers. Process sets the
 * state again each tick and flags removal once the duration has passed. Destroy clears the state
 * and re-enables the renderers before the base teardown. Only the duration is serialized.
 */
using UnityEngine;

public class SE_Disarmed : StatusEffect {
	
	public SE_Disarmed(GameEntity parent, GameEntity caster, float effectDuration) : base(parent,caster) {
		effectType = StatusEffectType.disarm;
		
		stackAmount = 1;
		effectGlobalStacking = false;
		duration = effectDuration;
        statusEffectIconName = "SEIcon_Disarm";

		statusEffectDescription = Language.GetTranslationByOriginal("Cannot use weapons.");
        statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,true,false,false,false,false,true,false,false,false,false);
        statusEffectName = Language.GetTranslationByOriginal("Disarm");

        indicatorPrefab = MonoSingleton<EffectContainer>.instance.interruptPrefab;
    }

    public override void Process() {
        if (toBeRemoved) return;
        base.Process();
        // Set again each tick, so the state stays on even if something else cleared it while the
        // effect lasts.
        parentEntity.SetState(Entity.State.disarmed, true);
        if (timeSinceStartup > duration) toBeRemoved = true;
    }

	public override void Activate() {
        base.Activate();

        parentEntity.SetState(Entity.State.disarmed, true);

        // Hiding is skipped when the parent has no weapon or no renderer list; Destroy makes the
        // same check before showing them.
        if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
        {
            foreach (Renderer rend in parentEntity.weapon.weaponRenderers)
                rend.enabled = false;
        }
	}
	
	public override void Destroy() {
        // State and renderers are restored before base.Destroy runs.
        parentEntity.SetState(Entity.State.disarmed, false);

        if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
        {
            foreach (Renderer rend in parentEntity.weapon.weaponRenderers)
                rend.enabled = true;
        }

        base.Destroy();
	}
	
	public override void Serialize(NetPacket p) {
		base.Serialize(p);
		p.Write(duration);
	}
	
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		float dur;
		dur = p.ReadFloat();
		return new SE_Disarmed(parent,caster,dur);
	}
}
