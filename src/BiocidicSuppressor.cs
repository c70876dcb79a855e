/*
 * Provides a passive, combat-only tool whose only stat is a biocide damage-per-second value
 * derived from item level and quality; Use just stops usage.
 */
using UnityEngine;

public class BiocidicSuppressor : ToolUsageHandler
{
	private float tickAmount;
	
	public BiocidicSuppressor (InventoryToolItem tool, GameEntity parent)
		: base (parent)
	{
		useInCombatOnly = true;
		isPassive = true;
		hasTarget = true;

		usageType = ToolUsage.biocidic_suppressor;
		skillBarIconSprite = "Biocidic Suppressor";
		
		parentTool = tool;

        GetScopeStats();
	}

	public float biocideTick
	{
		get { return tickAmount; }
	}
	
	private void GetScopeStats ()
	{
        // At item level 199 and quality 0, the logarithm base 200 of 200 is 1, so the result is 16
        // × 200 / 4 + 25 = 825.
        tickAmount = (16 * Mathf.Log(parentTool.itemLevel + 1.0f, 200.0f) * (parentTool.itemLevel + 1.0f + (parentTool.itemLevel + 1.0f) * (int) parentTool.quality) / 4.0f + 25.0f);
	}
	
	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("BIOCIDE DAMAGE / S:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???";
		}
		
		return ("+" + tickAmount.ToString ("N0"));
	}

	public override void Use (GameEntity caster)
	{
		StopUsing (caster);
	}
}
