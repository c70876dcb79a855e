/*
 * Makes an entity non-threatening for ten seconds. Activate calls SetThreatening(false) and starts
 * the calming sounds, Destroy calls SetThreatening(true), and Process flags removal once
 * timeSinceStartup exceeds the duration. Deserialize reads no packet data.
 */
using UnityEngine;

public class SE_WhiteFlag : StatusEffect
{
    public SE_WhiteFlag(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 10f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.whiteFlag;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_CalmingWhispers";
        // The cast to int makes the text read 10.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Medic loses all threat for {0}s."), (int)duration);
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, true, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Calming Whispers");
        effectPrefab = MonoSingleton<EffectContainer>.instance.calmingWhispersPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalBuffPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.SetThreatening(false);
        AudioHandler.instance.PlaySoundFromGO(parentEntity.gameObject, CombatSound.calmingWhispers);
        // This runs after base.Activate and attaches the looping flavor sound to effectObject
        // rather than to the entity.
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.calmingWhispersFlavor, effectObject, -1f);
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetThreatening(true);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_WhiteFlag(parent, caster);
    }
}
