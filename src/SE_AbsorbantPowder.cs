/*
 * Marks an entity with a six-second debuff whose description reports 10% more radiation damage
 * taken. Nothing in this class alters damage; it only times its lifetime and flags itself for
 * removal once timeSinceStartup passes the duration.
 */
using UnityEngine;

public class SE_AbsorbantPowder : StatusEffect
{
	public SE_AbsorbantPowder(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.absorbantPowder;

		duration = 6.0f;
		timeSinceStartup = 0.0f;

		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_AbsorbantPowder";
		// 100.0f * 0.1f concatenates as 10, so the shown text reads 10% between the markup tags.
		string damage = ("[C2565B]" + 100.0f * 0.1f + "%[FFFFFF]");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases radiation damage taken by {0}."), damage);
		statusEffectGroup = new StatusEffectGroupContainer(false, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Absorbant Powder");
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
		return new SE_AbsorbantPowder(parent, caster);
	}
}
