/*
 * Marks an entity with a six-second debuff described as raising corrosive damage taken by 10%. The
 * class changes no damage itself; it only times its lifetime and flags removal once
 * timeSinceStartup exceeds the duration.
 */
using UnityEngine;

public class SE_CatalyzingPowder : StatusEffect
{
	public SE_CatalyzingPowder(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.catalyzingPowder;
		
		duration = 6.0f;
		timeSinceStartup = 0.0f;

		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_CatalyzingPowder";
		// 100.0f * 0.1f becomes 10 when concatenated, giving 10% between the markup tags.
		string damage = ("[C2565B]" + 100.0f * 0.1f + "%[FFFFFF]");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases corrosive damage taken by {0}."), damage);
		statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Catalyzing Powder");
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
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
            return;
        }
    }

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Nothing is written beyond the base data, so the receiver rebuilds the effect with its
		// fixed values.
		return new SE_CatalyzingPowder(parent, caster);
	}
}
