/*
 * Enemy ability that hits a hostile target with lethal spinal spasms scaled by caster level and
 * grows the caster by 15 percent each use. From the third counted cast on, it queues a task that
 * turns the caster into a cocoon. The scale tween runs wherever Use runs. The effect and the cast
 * count advance only when not a network client.
 */
using UnityEngine;

public class EnemyAbility_LethalSpinalSpasms : EnemyAbilityHandler
{
    private const int TurnIntoCocoonAfterUses = 3;

    private TweenScale scaleTweener;
    /// <summary>
    /// Counts casts on a non-client; compared with TurnIntoCocoonAfterUses.
    /// </summary>
    private int numberOfTimesCasted;

    public EnemyAbility_LethalSpinalSpasms(GameEntity parent) : base(parent)
    {
        this.range = 0.35f;
        this.hasTarget = true;
        this.cooldownTime = 7f;
        this.executionTime = 0.75f;
        this.stationaryTime = 0.5f;
        this.castBarVisible = false;
        this.usageType = ToolUsage.enemy_lethal_spinal_spasms;
        this.aiTaskIDs = new int[] { EnemyAITask.lethalSpinalSpasms };

        this.scaleTweener = parent.GetComponent<TweenScale>();
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerAttack();
        }
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        this.StopUsing(caster, true);

        if (this.scaleTweener != null)
        {
            Vector3 currentScale = caster.transform.localScale;
            this.scaleTweener.from = currentScale;
            // Each cast tweens from the current scale to 1.15 times it, with z fixed at 1, so
            // growth compounds: 1.0 becomes 1.15, then about 1.32 after the next cast.
            this.scaleTweener.to = new Vector3(1.15f * currentScale.x, 1.15f * currentScale.y, 1f);
            this.scaleTweener.ResetToBeginning();
            this.scaleTweener.PlayForward();
        }

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The number passed scales with level; level 6 gives 2.5 * 6 = 15.
            target.actualStatics.AddNewStatusEffect(new SE_LethalSpinalSpasms(target, caster, 2.5f * caster.stats.level));

            // The count is never reset, so every cast from the third on schedules another cocoon
            // task at priority 100, three seconds later.
            if (++this.numberOfTimesCasted >= EnemyAbility_LethalSpinalSpasms.TurnIntoCocoonAfterUses)
            {
                Utils.ExecuteAfter(delegate {
                    caster.ai.AddTask(new EnemyAITask_TurnIntoCocoon(caster.ai), 100, true);
                }, 3f);
            }
        }
    }
}
