/*
 * A channelled, interruptible heal cast on an ally. StartUsing turns the caster toward the ally,
 * plays the heal animation and spawns a beam effect between the two. After the three-second cast,
 * Use calls StopUsing and then heals the ally for 5% of its maximum health and shows a cast
 * effect. StopUsing stops the animation and fades out and destroys the beam. beamAnimator is
 * shared by StartUsing and StopUsing and is nulled after cleanup, so a second StopUsing call
 * leaves the beam alone.
 */
using UnityEngine;

public class EnemyAbility_PresidentialHealBeam : EnemyAbilityHandler
{
    private GameEntity targetBeingHealed = null;
    private BeamAnimator beamAnimator;

    public EnemyAbility_PresidentialHealBeam(GameEntity parent)
        : base(parent)
    {
        this.range = 4.5f;
        this.hasTarget = true;
        this.targetRequiredBeforeUsing = true;
        this.cooldownTime = 10f;
        this.executionTime = 3f;
        this.stationaryTime = 1f;
        this.castBarVisible = true;
        this.isInterrutable = true;
        this.toolInterruptMultiplier = 3f;
        aiTaskIDs = new int[] { EnemyAITask.usePresidentialHealBeam };
        this.usageType = ToolUsage.enemy_presidential_heal_beam;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Only living, non-incapacitated allies qualify; hostile targets are rejected.
        if (target.dead || target.incapacitated || !user.IsFriendly(target))
        {
            return false;
        }

        return true;
    }

    public override void StartUsing(GameEntity user, GameEntity target)
    {
        base.StartUsing(user, target);

        targetBeingHealed = target;
        user.TurnTowards(target);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.heal);
        }

        // The beam starts 0.35 units above the caster's position.
        GameObject beamAnimatorGo = Object.Instantiate(MonoSingleton<EffectContainer>.instance.enemyHealBeamPrefab, user.transform.position + new Vector3(0f, 0.35f, 0f), Quaternion.identity);
        beamAnimator = beamAnimatorGo.GetComponent<BeamAnimator>();
        beamAnimator.fadeTime = 0f;
        beamAnimator.ForceInFront();
        beamAnimator.SetupBeam(user, target);
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.heal_stop);
        }

        if (beamAnimator != null)
        {
            beamAnimator.FadeOut(1.0f);
            // Destruction is scheduled at two seconds so the one-second fade can finish first.
            Object.Destroy(beamAnimator.gameObject, 2.0f);
            beamAnimator = null;
        }

        targetBeingHealed = null;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        // StopUsing runs first, so the beam is already fading when the heal lands.
        StopUsing(user, true);

        // Example: an ally with 2000 maximum health receives 100.
        float healAmount = target.actualStatics.TotalMaxHealth() * 0.05f;
        target.OnHeal(user, healAmount);

        EffectContainer effectContainer = MonoSingleton<EffectContainer>.instance;
        EntityEffect.Create(target, effectContainer.enemyHealCastPrefab);
    }
}
