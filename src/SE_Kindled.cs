/*
 * Marks an entity for six seconds with a debuff described as raising fire damage taken by 10%. No
 * damage is altered here; the effect just times its lifetime and flags itself for removal when it
 * runs out.
 */
using UnityEngine;

public class SE_Kindled : StatusEffect
{
	public SE_Kindled(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.kindled;

		duration = 6.0f;
		timeSinceStartup = 0.0f;

		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_Kindled";
		// 100.0f * 0.1f concatenates as 10, so the text shows 10%.
		string damage = ("[C2565B]" + 100.0f * 0.1f + "%[FFFFFF]");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases fire damage taken by {0}."), damage);
		statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Kindled");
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
		return new SE_Kindled(parent, caster);
	}
}
