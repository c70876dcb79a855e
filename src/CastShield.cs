/*
 * Casts an absorb shield status effect on a friendly target for 10 seconds after a 1.8 second
 * execution. The strength is a base from item level and quality plus a bonus from the caster's
 * stamina. Only a non-client applies the effect.
 */
using UnityEngine;

public class CastShield : ToolUsageHandler
{
	private float absorbMaxAmount;
	
	public CastShield (InventoryToolItem tool, GameEntity parent)
		: base (parent)
	{
		range = 1.5f;
		hasTarget = true;
		
		cooldownTime = 30.0f;
		executionTime = 1.8f;
		
		parentTool = tool;
		
		GetShieldStats();
		
		skillBarIconSprite = "Prolate Shield";
		
		usageType = ToolUsage.cast_shield;
	}

	public override bool CanBeUsedOn (GameEntity user, GameEntity target)
	{
		// A target that already carries a cast shield effect is rejected, so shields never stack
		// on one target.
		return 	!target.dead && user.IsFriendly (target) &&
				!target.inAir && !target.actualStatics.HasDebuffOfType(StatusEffectType.castShield);
	}

	protected void GetShieldStats ()
	{
		absorbMaxAmount = 10000.0f * (
		                              0.005f * parentTool.itemLevel + 
		                              (parentTool.itemLevel*0.052f*-0.012f * Mathf.Log(1.0f / (parentTool.itemLevel * 0.052f * 100f), 12) + 0.0053f) * 
		                              (int) parentTool.quality
		                              );
	}
	
	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("SHIELD STRENGTH:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???";
		}
		
		return absorbMaxAmount.ToString ("N0");
	}
	
	public float ActualAbsorbAmount (GameEntityStats caster)
	{
		// Every point of the caster's stamina adds 50, so stamina 20 adds 1000 on top of the
		// item's base.
		return absorbMaxAmount + caster.ActualStamina() * 50;
	}

	public override void Use (GameEntity caster, GameEntity target)
	{
		base.Use (caster, target);

		StopUsing (caster, true);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		
		// Targets carrying disruptor shards get no shield, although the cooldown path above has
		// already run.
		if (!target.actualStatics.HasDebuffOfType(StatusEffectType.disruptorShards))
		{
			target.actualStatics.AddNewStatusEffect(new SE_CastShieldEffect (target, caster, 10.0f, ActualAbsorbAmount (caster.actualStatics)));
		}
	}
}
