/*
 * Applies a five-second buff whose description promises 20% more damage from the healer. This
 * class changes no damage itself; it only times its lifetime and flags removal once
 * timeSinceStartup passes the duration.
 */
using UnityEngine;

public class SE_HealersRevenge : StatusEffect
{

	public SE_HealersRevenge(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.healersRevenge;

		duration = 5.0f;
		timeSinceStartup = 0.0f;

		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_HealersRevenge";
		statusEffectDescription = Language.GetTranslationByOriginal("Increases all damage done by the healer by 20% for 5s.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Healer's Revenge");
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.damageBuffPrefab;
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
		// No extra data is sent, so the receiver rebuilds the effect with its fixed five-second
		// duration.
		return new SE_HealersRevenge(parent, caster);
	}
}
