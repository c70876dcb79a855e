/*
 * Enemy healing ability with no cast time. It passes the entities of the caster's room to Heal,
 * which heals living allies within horizontal range. Other allies that have area heals of their
 * own are skipped. The caster also skips itself while it holds a health link.
 */
using UnityEngine;

public class EnemyAbility_StaticAoeHeal : EnemyAbilityHandler
{
    public EnemyAbility_StaticAoeHeal(GameEntity parent) : base(parent)
    {
        this.range = 1.5f;
        this.hasTarget = false;
        this.cooldownTime = 3f;
        this.executionTime = 0f;
        this.stationaryTime = 1.5f;
        this.isHealingTool = true;
        this.usageType = ToolUsage.enemy_static_aoe_heal;

        this.aiTaskIDs = new int[]{ EnemyAITask.staticAoeHeal };
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        this.StopUsing(caster, true);

        this.parentEntity.currentRoom.ForEachEntity(this.Heal, true, true);

        if (this.parentEntity.entityAnimator != null)
        {
            this.parentEntity.entityAnimator.TriggerSpecialAction(1);   // Special Action 1 - Static AOE Heal
        }
    }

    private void Heal(Entity entity)
    {
        GameEntity gameEntity = (GameEntity)entity;
        if (entity.dead || !this.parentEntity.IsSupposedToBeFriendly(entity))
        {
            return;
        }

        // Other area healers are left out, but the caster itself still qualifies.
        if (gameEntity != this.parentEntity && gameEntity.HasAoeHealAbilities())
        {
            return;
        }

        // Don't heal the linked entity if the owner is the one that created the link.
        if ((gameEntity == this.parentEntity) && this.parentEntity.linkEntity != null && this.parentEntity.linkType == GameEntity.LinkType.health)
        {
            return;
        }

        // Only the x distance counts, within range 1.5.
        float xDist = Mathf.Abs(this.parentEntity.transform.position.x - entity.transform.position.x);
        if (xDist > this.range)
        {
            return;
        }

        EntityEffect.Create(gameEntity, MonoSingleton<EffectContainer>.instance.enemyHealCastPrefab);
        gameEntity.tintEntity.ApplyTintOverTime(Color.green, 0.75f);

        // The heal is Entity.MaxHealingAmount for the caster's level and crew size, times cooldown
        // plus execution time (3 + 0 = 3). It is capped at 20 percent of the target's max health.
        // For example, a value of 50 gives 150, which is cut to 100 for a target with 500 max
        // health.
        float amount = Mathf.Min(Entity.MaxHealingAmount(this.parent.stats.level, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount) * (this.cooldownTime + this.executionTime), 0.2f * gameEntity.actualStatics.TotalMaxHealth(false));
        gameEntity.OnHeal(this.parentEntity, amount, false, false, false);
    }
}
