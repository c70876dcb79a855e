/*
 * Provides a passive stealth tool whose effect comes from equipping it: Equip adds a stealth
 * status effect to the user, while Use only runs the shared use and stop steps.
 */
using UnityEngine;

public class StealthDevice : ToolUsageHandler
{
	public StealthDevice (GameEntity parent)
		: base (parent)
	{
		hasTarget = false;
		isPassive = true;
		
		usageType = ToolUsage.stealth_device;

		cooldownTime = 6f;
	}
	
	public override void Use (GameEntity caster)
	{
		base.Use (caster);

		StopUsing (caster, true);
	}

	public override void Equip (GameEntity user)
	{
		// The check keeps a second stealth effect from being added when the tool is equipped
		// again.
		if (!user.actualStatics.HasDebuffOfType (StatusEffectType.stealth))
		{
			user.actualStatics.AddNewStatusEffect (new SE_StealthEffect (user, user));
		}
	}
}
