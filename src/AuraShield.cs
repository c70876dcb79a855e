/*
 * Places a dome shield trap at the caster's tool target, or at the caster when there is no target,
 * and hands the trap this tool. The tool's damage absorption factor is computed once from item
 * level and quality. Only a non-client spawns the dome.
 */
using UnityEngine;

public class AuraShield : ToolUsageHandler
{
	private float damageAbsorbFactor;
	
	public AuraShield (InventoryToolItem tool, GameEntity parent)
		: base (parent)
	{
		hasTarget = false;
		
		cooldownTime = 10.0f;
		executionTime = 0.0f;
		range = 1.5f;
		
		useAutomagically = false;
		
		isStaticTool = true;
		
		parentTool = tool;
		
		GetShieldStats();
		
		skillBarIconSprite = "Dome Shield";
		
		usageType = ToolUsage.aura_shield;
	}
	
	public float damageAbsorb
	{
		get
		{
			return damageAbsorbFactor;
		}
	}

	protected void GetShieldStats ()
	{
		// The base absorption is 15 percent; quality is cast to int, so quality 0 gives exactly
		// 0.15.
		damageAbsorbFactor = 0.15f + (
			parentTool.itemLevel * 0.04f * -0.005f * Mathf.Log(1.0f / ( parentTool.itemLevel * 0.04f * 100f), 12) + 0.0053f
			) * (int) parentTool.quality;
	}
	
	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("DAMAGE ABSORBTION:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???";
		}
		
		return (damageAbsorb * 100f).ToString ("N1") + "%";
	}

	public override void Use (GameEntity caster)
	{
		base.Use (caster);
		
		StopUsing (caster, true);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		
		// The height is clamped into the floor band, 0.05 above the bottom and 0.075 below the
		// top, and then z is recomputed from that floor offset, replacing the provisional -5.
		var pos = caster.hasToolTarget ? caster.toolPosition : caster.transform.position;
		pos.z = -5f;

		float floorBottom;
		float floorTop;
        caster.currentRoom.FloorBoundaries(pos.x, pos.y, caster.onPlatform, out floorBottom, out floorTop);

        pos.y = Mathf.Clamp (pos.y, floorBottom + 0.05f, floorTop - 0.075f);
		pos.z = caster.currentRoom.CalculateZFromFloorOffset (pos.x, pos.y - floorBottom, caster.onPlatform);

		var dome = Trap.Create ("trap_domeshield", parentTool.itemLevel, parentTool.quality, pos, caster, false) as TrapDomeShield;

		if (dome != null)
		{
			dome.SetParentTool (this);
		}
	}
}
