/*
 * Computes a reload-time reduction from the tool's level and quality and shows it as a negative
 * percentage. StartUsing first sets the execution time to the parent's total reload time for its
 * current weapon stats, then hands over to the base class. When the use completes, an effect
 * plays. On any peer that is not a network client, the user also gets the jungle-clip status
 * effect and may speak a line, and a coroutine reloads the weapon once that effect is registered.
 */
using System.Collections;
using UnityEngine;

public class AutomaticReloader : ToolUsageHandler
{
    private float reloadTimeDecrease;

    public float reloadTimeMultiplier => reloadTimeDecrease;

    public AutomaticReloader(InventoryToolItem tool, GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        isStaticTool = true;
        canBeUsedManually = true;
        // Seed value for GetReloaderStats, which overwrites this field with the final reduction.
        reloadTimeDecrease = 0.035f;
        parentTool = tool;
        cooldownTime = 120f;
        executionTime = 1f;
        skillBarIconSprite = "Automatic Reloader";
        GetReloaderStats();
        usageType = ToolUsage.automatic_reload;
    }

    private void GetReloaderStats()
    {
        // Worked example at level 10 with quality 2: level*seed = 0.35 and log12(1/35) ≈ -1.431,
        // so the bracket is 0.35*-0.01*-1.431 + 0.0053 ≈ 0.0103. Times 2 plus 0.25 gives ≈ 0.2706.
        reloadTimeDecrease = 0.25f + ((float)parentTool.itemLevel * reloadTimeDecrease * -0.01f * Mathf.Log(1f / ((float)parentTool.itemLevel * reloadTimeDecrease * 100f), 12f) + 0.0053f) * (float)parentTool.quality;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("RELOAD TIME:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        // A reduction of 0.2706 is shown as "-27.1%".
        return "-" + (reloadTimeDecrease * 100f).ToString("N1") + "%";
    }

    public override void StartUsing(GameEntity user)
    {
        executionTime = parentEntity.actualStatics.TotalReloadTime(parentEntity.weapon.actualStats);
        base.StartUsing(user);
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user);
        EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.automaticReloaderPrefab);
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            user.actualStatics.AddNewStatusEffect(new SE_JungleClip(user, user));
            if (parentEntity.ai.state == EntityAI.State.aggro)
            {
                parentEntity.SayLine("marine_automatic_reloader");
            }
            // The coroutine runs on the user, so it lives as long as the user's GameObject does.
            user.StartCoroutine(ReloadWeaponWithExtendedClip(user));
        }
    }

    private IEnumerator ReloadWeaponWithExtendedClip(GameEntity user)
    {
        // Polls once per frame, so the reload never runs before the jungle-clip effect is present.
        while (!user.actualStatics.HasDebuffOfType(StatusEffectType.jungleClip))
        {
            yield return null;
        }

        user.weapon.ReloadWeapon(false);
    }
}
