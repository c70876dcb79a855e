/*
 * Enemy ability with a visible, interruptible 2.5 second cast that spits wax at a non-mechanical
 * hostile target. StartUsing stops the walk animation and sets the charged state. StopUsing plays
 * the interrupted action and clears that state only when the cast did not complete. Use ends the
 * cast as completed, fires the projectile after a short delay and plays the release action. On
 * impact, the target gets solidifying goo unless it already has that or the goo statue debuff.
 */
using UnityEngine;

public class EnemyAbility_WaxSpit : EnemyAbilityHandler
{
    public EnemyAbility_WaxSpit(GameEntity parent) : base(parent)
    {
        this.range = 0.6f;
        this.hasTarget = true;
        this.cooldownTime = 10f;
        this.stationaryTime = 2f;
        this.executionTime = 2.5f;
        this.castBarVisible = true;
        this.isInterrutable = true;
        this.toolInterruptMultiplier = 2.0f;
        this.usageType = ToolUsage.enemy_wax_spit;

        this.aiTaskIDs = new int[]{ EnemyAITask.flyAndSpit };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Mechanical targets are excluded on top of the usual hostile-target checks.
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.IsType(GameEntityType.mechanical);
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        // frozens can't walk, don't freak out if they do not have any walk animations
        if (caster.entityAnimator.SupportsAnimation(EntityAnimation.walk))
        {
            caster.entityAnimator.ToggleWalkAnimation(false);
        }

        caster.entityAnimator.SetSpecialState(1, true);     // 1 for Special Action 1: Charged. Over engineered? yep
    }

    public override void StopUsing(GameEntity caster, bool usedTool = false)
    {
        base.StopUsing(caster, usedTool);

        // A completed cast passes usedTool true, so this skips the interrupted animation; Use
        // clears the charged state itself further down.
        if (!usedTool && caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(2);          // 2 for Special Action 2: Cast interrupted
            caster.entityAnimator.SetSpecialState(1, false);        // 1 for Special Action 1: Charged
        }
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        StopUsing(caster, true);
        // The projectile spawns 0.2 seconds later. There is no client check here, so this runs
        // wherever Use runs.
        Utils.ExecuteAfter(delegate { 
                Projectile projectile = Projectile.Spawn(caster, ProjectileModel.waxSpit, caster.weaponGripPoint.transform.position, false);

                if (projectile != null)
                {
                    projectile.OnExplode += delegate (Projectile p) {

                        // Goo is not stacked: a target already in goo, or already a goo statue,
                        // gets only the splash effect.
                        if (!target.actualStatics.HasDebuffOfType(StatusEffectType.solidifyingGoo) && !target.actualStatics.HasDebuffOfType(StatusEffectType.gooStatue))
                        {
                            target.actualStatics.AddNewStatusEffect(new SE_SolidifyingGoo(target, caster));
                        }

                        EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.waxSpitSplash);
                    };

                    projectile.FireProjectile(caster, target, null);
                }
            }
        , 0.2f);    // active frames start later on this cast

        // Plays the release action and clears the charged state, which the completed StopUsing
        // above left set.
        caster.entityAnimator.TriggerSpecialAction(1);
        caster.entityAnimator.SetSpecialState(1, false);    // 1 for Special Action 1: Charged
    }
}
