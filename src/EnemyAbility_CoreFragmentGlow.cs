/*
 * Enemy ability that channels a beam at a hostile target for its 2.5 second execution and then
 * applies one of two debuffs. StartUsing picks the beam kind, stores the choice in isVirulent and
 * spawns the beam object. StopUsing fades and destroys that object. Use ends the channel and, when
 * not a network client, applies the debuff that matches isVirulent. StartUsing has to run before
 * Use, because the choice is made only there.
 */
using UnityEngine;

public class EnemyAbility_CoreFragmentGlow : EnemyAbilityHandler
{
    /// <summary>
    /// Set in StartUsing and read in Use. True means virulent deformation will be applied; false
    /// means mutagenic growth.
    /// </summary>
    private bool isVirulent;
    /// <summary>
    /// The live beam effect between StartUsing and StopUsing; null when no beam is showing.
    /// </summary>
    private GameObject beamObject;

    public EnemyAbility_CoreFragmentGlow(GameEntity parent) : base(parent)
    {
        this.range = 1.2f;
        this.hasTarget = true;
        this.targetRequiredBeforeUsing = true;
        this.cooldownTime = 10f;
        this.executionTime = 2.5f;
        this.castBarVisible = false;
        this.stationaryTime = 1f;
        this.usageType = ToolUsage.enemy_core_fragment_glow;
        this.aiTaskIDs = new int[]{ EnemyAITask.glowCoreFragment };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A target that already carries both debuffs is rejected, because the last clause needs at
        // least one of them missing.
        return !target.dead && !target.incapacitated && target.targetable && !user.IsSupposedToBeFriendly(target) && (!target.actualStatics.HasDebuffOfType(StatusEffectType.virulentDeformation) || !target.actualStatics.HasDebuffOfType(StatusEffectType.mutagenicGrowth));
    }

    public override void StartUsing(GameEntity caster, GameEntity target)
    {
        base.StartUsing(caster, target);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }

        // decide which beam they will use
        bool hasMutaDebuff = target.actualStatics.HasDebuffOfType(StatusEffectType.mutagenicGrowth);
        bool hasVirulentDebuff = target.actualStatics.HasDebuffOfType(StatusEffectType.virulentDeformation);

        // Picks the debuff the target lacks. With only mutagenic growth it goes virulent; with
        // only virulent deformation it goes mutagenic; with neither it flips a coin. The case
        // where both are present is rejected by CanBeUsedOn and would fall to mutagenic.
        if ((hasMutaDebuff && !hasVirulentDebuff) || (!hasMutaDebuff && !hasVirulentDebuff && Utils.FlipCoin(0.5f)))
        {
            isVirulent = true;
            beamObject = GameObject.Instantiate(MonoSingleton<EffectContainer>.instance.virulentBeamPrefab, caster.transform.position, Quaternion.identity);
            AudioHandler.instance.AttachSoundToGameObject(CombatSound.faceless_mutator_black_beam_loop, beamObject);
        }
        else
        {
            isVirulent = false;
            beamObject = GameObject.Instantiate(MonoSingleton<EffectContainer>.instance.mutagenicBeamPrefab, caster.transform.position, Quaternion.identity);
            AudioHandler.instance.AttachSoundToGameObject(CombatSound.faceless_mutator_tumor_beam_loop, beamObject);
        }

        if (beamObject != null)
        {  
            BeamAnimator animator = beamObject.GetComponent<BeamAnimator>();
            animator.SetupBeam(caster, target);
        }
    }

    public override void StopUsing(GameEntity caster, bool usedTool = false)
    {
        base.StopUsing(caster, usedTool);

        if (beamObject != null)
        {
            // The beam fades over 0.25 seconds and is destroyed after 1 second, which leaves time
            // for the fade. Clearing the field makes a repeated StopUsing call do nothing.
            BeamAnimator animator = beamObject.GetComponent<BeamAnimator>();
            animator.FadeOut(0.25f);
            GameObject.Destroy(beamObject, 1f);
            beamObject = null;
        }
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        this.StopUsing(caster, true);

        // Only a non-client applies the debuff; the beam visuals above run on every peer that
        // calls these methods.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (isVirulent)
            {
                target.actualStatics.AddNewStatusEffect(new SE_VirulentDeformation(target, caster));
            }
            else
            {
                target.actualStatics.AddNewStatusEffect(new SE_MutagenicGrowth(target, caster));
            }
        }
    }
}
