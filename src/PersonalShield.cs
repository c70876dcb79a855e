/*
 * Provides a block amount from the tool's level and quality and a fixed cover width, both exposed
 * through read-only properties. The tool is passive unless its parent has the shielMomAccu tech.
 * Both the constructor and SetParent recompute that flag. Use only runs the base use and stops.
 */
using UnityEngine;

public class PersonalShield : ToolUsageHandler
{
    protected float shieldBlockAmount;

    protected float shieldCoverWidth;

    public float blockAmount => shieldBlockAmount;

    public float shieldCover => shieldCoverWidth;

    public PersonalShield(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        shieldCoverWidth = 0.25f;
        useInCombatOnly = true;
        canBeUsedManually = false;
        // With no parent the shield is treated as passive.
        isPassive = ((!(parent != null)) ? true : (!parent.techs.shielMomAccu.achieved));
        usageType = ToolUsage.personal_shield;
        parentTool = tool;
        skillBarIconSprite = "Kitenic Shield";
        GetShieldStats();
    }

    public override void SetParent(GameEntity parent)
    {
        // Assigns parentEntity directly instead of calling base.SetParent.
        parentEntity = parent;
        isPassive = ((!(parent != null)) ? true : (!parent.techs.shielMomAccu.achieved));
    }

    /// <summary>
    /// Virtual so derived shields can supply their own block formula.
    /// </summary>
    protected virtual void GetShieldStats()
    {
        // At level 199 with quality 1 this is 27*1*400/4 + 25 = 2725.
        shieldBlockAmount = 27f * Mathf.Log((float)parentTool.itemLevel + 1f, 200f) * ((float)parentTool.itemLevel + 1f + ((float)parentTool.itemLevel + 1f) * (float)parentTool.quality) / 4f + 25f;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("BLOCK AMOUNT:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        return blockAmount.ToString("N0");
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        StopUsing(caster);
    }
}
