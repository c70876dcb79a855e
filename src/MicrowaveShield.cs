/*
 * Applies a microwave aura status effect to the caster, dealing damage every 0.75 seconds at a
 * per-tick amount computed once from item level and quality. Only a non-client adds the effect.
 */
using UnityEngine;

public class MicrowaveShield : ToolUsageHandler
{
	private float damagePerTick;
	
	public MicrowaveShield (InventoryToolItem tool, GameEntity parent)
		: base (parent)
	{
		hasTarget = false;
		isStaticTool = true;
		
		cooldownTime = 24.0f;
		executionTime = 0.0f;
		
		useInCombatOnly = true;
		
		parentTool = tool;
		
		GetShieldStats();

		skillBarIconSprite = "Microwave Sield";
		
		usageType = ToolUsage.microwave_shield;
	}
	
	public float tickDamage
	{
		get
		{
			return damagePerTick;
		}
	}

	protected void GetShieldStats ()
	{
		// At item level 20 and quality 0 this is (3100 − 1922) / 4 = 294.5; each quality step adds
		// 155 × 2 / 4 = 77.5.
		damagePerTick = (155f * (parentTool.itemLevel + (int)parentTool.quality * 2f) - 1922f) / 4f;
	}
	
	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("DAMAGE/SEC:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???";
		}
		
		return damagePerTick.ToString ("N1");
	}

	public override void Use (GameEntity caster)
	{
		base.Use (caster);

		StopUsing (caster, true);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}

		caster.actualStatics.AddNewStatusEffect(new SE_MicrowaveAura (caster, caster, 0.75f, damagePerTick));
	}
}
