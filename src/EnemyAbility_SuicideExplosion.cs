/*
 * Makes the caster kill itself once a hostile is within 0.3, and the blast comes from the death
 * handler, not from Use. The constructor subscribes OnEntityDeath, so any death of the parent,
 * whether self-inflicted or not, leads to an explosion on non-client instances. Explode waits half
 * a second if a death animation exists, or else deactivates the body. It then creates the
 * explosion and plays its sound.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_SuicideExplosion : EnemyAbilityHandler
{
    public EnemyAbility_SuicideExplosion(GameEntity parent)
        : base(parent)
    {
        hasTarget = true;
        range = 0.3f;

        cooldownTime = 5f;

        executionTime = 0f;
        stationaryTime = 0f;

        usageType = ToolUsage.enemy_suicide_explosion;
        aiTaskIDs = new int[] { EnemyAITask.suicideExplosion };

        if (parent != null)
        {
            parent.OnEntityDeath += OnEntityDeath;
        }
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Only dead or friendly targets are excluded. Incapacitated or untargetable ones still
        // qualify.
        return (!target.dead && !user.IsFriendly(target));
    }

    /// <summary>
    /// Kills the caster, which sets off the explosion
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        StopUsing(caster, true);
        // Killing the caster raises its death event, and that event runs OnEntityDeath, which sets
        // off the explosion.
        caster.Kill(caster);
    }

    private void OnEntityDeath(Entity entity, Entity killer)
    {
        // The handler unsubscribes first, so a second death event cannot start another explosion.
        entity.OnEntityDeath -= OnEntityDeath;

        if (NetworkManager.instance.isClient == false)
        {
            entity.StartCoroutine(this.Explode(entity));
        }
    }

    private IEnumerator Explode(Entity entity)
    {
        GameEntity exploder = entity as GameEntity;

        // With a death animation, the explosion is held back 0.5 seconds so the animation can
        // start. Without one, the body is deactivated right away and the explosion follows on the
        // same frame.
        bool hasDeathAnimation = exploder.entityAnimator != null && exploder.entityAnimator.SupportsAnimation(EntityAnimation.death);

        if (hasDeathAnimation)
        {
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            exploder.Deactivate(0.1f, true);
        }

        // Explosion damage is 50 per level, so it is 150 at level 3.
        MonoSingleton<ExplosionHandler>.instance.CreateExplosion(
            entity,
            entity.transform.position,
            ExplosionDamageSpot.feet,
            ExplosionType.squishyExplosion,
            entity.stats.level * 50f,
            1.0f,
            DamageType.physical,
            2.0f,
            0.075f,
            false,
            false,
            false
        );

        AudioHandler.instance.PlaySoundFromGO(entity.gameObject, CombatSound.worm_infested_cyborg_explosion);
    }
}
