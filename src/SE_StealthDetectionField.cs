/*
 * An aura carried by a scout that has no expiry. Through AuraEffect it places a
 * SE_StealthDetectionFieldChild on every living, cloaked, non-friendly entity within 2.5 units.
 * The field ends when its host dies.
 */
using UnityEngine;

public class SE_StealthDetectionField : AuraEffect<SE_StealthDetectionFieldChild>
{
	/// <summary>
	/// This constant holds the same value as the 2.5f passed to the base constructor and the
	/// child's range; changing one does not change the others.
	/// </summary>
	public const float DetectionRange = 2.5f;

	public SE_StealthDetectionField(GameEntity parent, GameEntity caster)
		: base(parent, caster, 2.5f, ConstructChild)
	{
		effectType = StatusEffectType.stealthDetectionField;
		effectGlobalStacking = false;
		stackAmount = 1;
		duration = 0;
		statusEffectIconName = "SEIcon_StealthDetectionField";
		statusEffectDescription = Language.GetTranslationByOriginal("Scout is able to detect cloaked enemies.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Stealth Detection Field");
	}

	static SE_StealthDetectionFieldChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect)
	{
		return new SE_StealthDetectionFieldChild(parent, caster);
	}

	protected override bool AuraEffectCondition(Entity e)
	{
		GameEntity ge = (GameEntity)e;
		// Only cloaked enemies qualify, so uncloaked entities never receive the child.
		return !e.dead && ge.cloaked && !parentEntity.IsFriendly((Entity)ge);
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		// Removal is flagged after base.Process, so the aura still runs on the frame of death.
		if (parentEntity.dead)
		{
			toBeRemoved=true;
		}
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_StealthDetectionField(parent, caster);
	}
}
