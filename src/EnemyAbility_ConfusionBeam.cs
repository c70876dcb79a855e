/*
 * A ranged attack that fires a laser at a hostile target and confuses it when the laser arrives.
 * StartUsing plays the attack animation. After the 0.6 second execution, Use spawns the beam at
 * the user and sends it at speed 8 from the user's mid-height to the target's mid-height. The
 * confusion effect is applied only on non-client instances.
 */
using UnityEngine;

public class EnemyAbility_ConfusionBeam : EnemyAbilityHandler
{
    public EnemyAbility_ConfusionBeam(GameEntity parent) : base(parent)
    {
        this.hasTarget = true;
        this.cooldownTime = 6.0f;
        this.executionTime = 0.6f;
        this.stationaryTime = 1.5f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.range = 3.0f;
        this.usageType = ToolUsage.enemy_confusion_beam;
        aiTaskIDs = new int[] { EnemyAITask.confusionBeam };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // The check also fails while the user itself is confused, so a confused caster cannot
        // confuse anyone in turn.
        if (target.dead || target.incapacitated || !target.targetable || user.IsFriendly(target) || user.actualStatics.HasDebuffOfType(StatusEffectType.confused))
        {
            return false;
        }

        return true;
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerAttack();
        }
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        StopUsing(user, true);

        GameObject beamGO = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.devourerEyeLaserPrefab, user.transform.position, UnityEngine.Quaternion.identity);
        SimpleBulletTweener beamTweener = beamGO.GetComponent<SimpleBulletTweener>();

        beamTweener.SetupBullet(user, new UnityEngine.Vector3(0.0f, user.entityHeight * 0.5f, 0.0f), target, new UnityEngine.Vector3(0.0f, target.entityHeight * 0.5f, 0.0f), 8.0f, delegate (GameEntity c, GameEntity t)
        {
            // The callback uses the target captured from Use, not its t parameter, so confusion
            // always lands on the target chosen at cast time.
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                target.actualStatics.AddNewStatusEffect(new SE_Confused(target, user));
            }
        });
    }
}
