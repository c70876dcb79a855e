/*
 * Drives an entity's cloak from the stealth tool found in its tool list, using timestamps compared
 * against Time.time to track a wait, an activation window and a cooldown. Each Process works out
 * whether the entity wants to stay cloaked. A pending activation then either completes or is
 * cancelled; otherwise the entity either uncloaks and starts the cooldown, or waits two seconds
 * before opening a 0.2-second activation window. ActivateCooldown, which can also be called from
 * outside, clears the wait and activation stamps. Destroy uncloaks before the base teardown.
 */
using UnityEngine;

public class SE_StealthEffect : StatusEffect {
	private float cooldownEnds;
	private float activationEnds;
    private float cloakBecomesAvailable;
	
	private ToolUsageHandler stealth;
	private EnemyAbility_MimicAssassinate mimicStealth;
	
	
	public SE_StealthEffect(GameEntity parent, GameEntity caster) : base(parent,caster) {
		stackAmount = 1;
		effectGlobalStacking = false;

        statusEffectIconName = "SEIcon_Stealth";
		
		effectType = StatusEffectType.stealth;
		statusEffectGroup = new StatusEffectGroupContainer(false,false,false,false,false,false,false,true,false,false,false,false,false,false,false,false);
		
		statusEffectName = Language.GetTranslationByOriginal("Stealth");
		statusEffectDescription = Language.GetTranslationByOriginal("Character cannot be targeted.");

        // Every tool is checked, so when several stealth tools match, the last one in the list is
        // used. The mimic ability is stored separately and only gates cloaking.
        foreach (ToolUsageHandler tool in parent.toolList)
        {
            if (tool.type == ToolUsage.stealth_device) stealth = tool as StealthDevice;
            else if (tool.type == ToolUsage.enemy_stealth) stealth = tool as EnemyAbility_Stealth;
            else if (tool.type == ToolUsage.enemy_fast_stealth) stealth = tool as EnemyAbility_FastStealth;
            else if (tool.type == ToolUsage.enemy_mimic_assassinate) mimicStealth = tool as EnemyAbility_MimicAssassinate;
		}
	}
	
	public override void Process () {
		if (toBeRemoved) return;
		// Without a stealth tool nothing is processed; ActivateCooldown also reads that tool's
		// cooldown.
		if (stealth == null) return;
		
		base.Process();
		
		float curTime = Time.time;
		
		
		//Remove cloak if something gets interrupted, unless this is an enemy etc	
		bool wantsToStayCloaked = !parentEntity.dead && (!parentEntity.cloakBreakingEvent || parentEntity.usingTool) && (!parentEntity.walking || parentEntity.isNPC);
		
		if (mimicStealth != null) wantsToStayCloaked = wantsToStayCloaked && mimicStealth.IsCloakingAllowed();

		// The break flag is consumed on each tick, so one event affects only this tick's decision.
		parentEntity.cloakBreakingEvent = false;

        // A nonzero activationEnds means an activation is pending or in effect; while it is, the
        // idle logic below is skipped.
        if (activationEnds != 0f)
        {
            //don't apply effect if true activation time expired due to being interrupted
            if (!wantsToStayCloaked)
            {
                activationEnds = 0f;
                if (parentEntity.cloaked)
                {
                    parentEntity.ApplyStealthEffect(false, true, false);
                    ActivateCooldown();
                }
            }
            else
            {
                // Cloaks once the window has passed and no stealthDetectionFieldChild debuff is
                // present. Because the stamp is not cleared here, ApplyStealthEffect is called
                // again on each tick while this holds.
                if (curTime > activationEnds && !parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.stealthDetectionFieldChild))
                {
                    parentEntity.ApplyStealthEffect(true, true, false);
                }
            }

			// While an activation stamp is set, the non-client side strips any panic effects.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.panic))
			{
				parentEntity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.panic);
			}

            return;
        }
		
		//Change the cloak effect after appropriate amount of time has passed
        if (parentEntity.cloaked && !wantsToStayCloaked)
        {
            parentEntity.ApplyStealthEffect(false, true, false);
            ActivateCooldown();
        }
        else if (!parentEntity.cloaked && wantsToStayCloaked && !IsInCooldown())
        {
            // Example: a first eligible tick at time 10 sets availability to 12. The first tick
            // after 12 opens an activation window ending 0.2 seconds later.
            if (cloakBecomesAvailable == 0f) cloakBecomesAvailable = curTime + 2f;
            else
            {
                if (cloakBecomesAvailable < curTime)
                {
                    activationEnds = Time.time + 0.2f;
                    cloakBecomesAvailable = 0f;
                }
            }
        }
        else cloakBecomesAvailable = 0f;

	}

	public override void Destroy() {
        parentEntity.ApplyStealthEffect(false, true, false);
		base.Destroy();
	}
	
	private bool IsInCooldown() {
		return Time.time < cooldownEnds;
    }
	
	/// <summary>
	/// Example: at time 30 with a tool cooldown of 8, cloaking is blocked until 38.
	/// </summary>
	public void ActivateCooldown() {
		cooldownEnds = Time.time + stealth.cooldown;
        cloakBecomesAvailable = 0f;
        activationEnds = 0f;
	}

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_StealthEffect(parent, caster);
	}
}
