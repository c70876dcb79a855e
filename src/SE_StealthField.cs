/// <summary>
/// A stealth buff that a friendly scout grants and the player can remove. Activate and Destroy both
/// play the stealth sound; on the server they turn stealth on and off. Process ends the effect when
/// the caster or host dies, when the host is incapacitated, or when the host has an override
/// target.
/// </summary>
public class SE_StealthField : StatusEffect
{
	public SE_StealthField(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		effectType = StatusEffectType.stealthField;
		effectGlobalStacking = false;
		stackAmount = 1;
		// This flag allows the removal by right-clicking the icon that the description mentions.
		isRemovable = true;
		statusEffectIconName = "SEIcon_Stealth";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Stealth Field");
		statusEffectDescription = string.Format("{0}\n\n{1}", Language.GetTranslationByOriginal("Entity has been made invisible by a friendly scout and can not be seen nor targeted by enemies."), Language.GetTranslationByOriginal("The effect can be removed by right clicking the icon."));
	}

	public override void Activate()
	{
		base.Activate();
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_stealth, parentEntity.gameObject);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parentEntity.ApplyStealthEffect(true, true);
			// Process ends the field whenever the host's target is an override, so an existing
			// override target is re-set as a normal target to keep the buff from ending on its
			// first frame.
			if (parentEntity.target != null && parentEntity.targetIsOverride)
			{
				parentEntity.SetTargetEntity(parentEntity.target, false);
			}
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_stealth, parentEntity.gameObject);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parentEntity.ApplyStealthEffect(false, true);
		}
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		// Several removal conditions are checked in a row; any of them flags removal, and the
		// target check below can flag it as well.
		if (casterEntity.dead || parentEntity.dead || parentEntity.incapacitated)
		{
			toBeRemoved = true;
		}

		if (parentEntity.target != null)
		{
			if (parentEntity.targetIsOverride)
			{
				toBeRemoved = true;
			}
		}
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_StealthField(parent, caster);
	}
}
