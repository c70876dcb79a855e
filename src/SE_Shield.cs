/*
 * Adds a frontal shield effect with an optional lifetime. The default duration of 0 means it never
 * expires on its own; any other value makes Process flag removal once timeSinceStartup exceeds it.
 * Serialize appends the duration after the base data and Deserialize reads it back, so a peer
 * rebuilds the same lifetime.
 */
using UnityEngine;

public class SE_Shield : StatusEffect
{
    public SE_Shield(GameEntity parent, GameEntity caster, float duration = 0f) : base(parent, caster)
    {
        effectType = StatusEffectType.shield;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_PhysicalShield";
        statusEffectDescription = Language.GetTranslationByOriginal("A shield which blocks all incoming damage from the front.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Shield");
        // this. is required here because the parameter hides the inherited field.
        this.duration = duration;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (duration != 0f && timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
    }
    
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float duration = p.ReadFloat();
        return new SE_Shield(parent, caster, duration);
    }
}
