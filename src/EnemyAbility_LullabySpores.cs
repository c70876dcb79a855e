/*
 * Enemy ability with no target that, when used, passes the entities of the caster's room to
 * PutToSleep, then plays the attack animation. PutToSleep puts to sleep each non-ally within
 * horizontal range that is not already asleep.
 */
using UnityEngine;

public class EnemyAbility_LullabySpores : EnemyAbilityHandler
{
    public EnemyAbility_LullabySpores(GameEntity parent) : base(parent)
    {
        this.range = 1f;
        this.hasTarget = false;
        this.cooldownTime = 12f;
        this.executionTime = 1f;
        this.castBarVisible = false;
        this.usageType = ToolUsage.enemy_lullaby_spores;

        this.aiTaskIDs = new int[] { EnemyAITask.spawnLullabySpores };
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        this.StopUsing(caster, true);

        this.parentEntity.currentRoom.ForEachEntity(this.PutToSleep, true, true);

        if (this.parentEntity.entityAnimator != null)
        {
            this.parentEntity.entityAnimator.TriggerAttack();
        }
    }

    private void PutToSleep(Entity entity)
    {
        // This test is the reverse of blood lust: only entities the caster is not supposed to be
        // friendly with are affected.
        if (this.parentEntity.IsSupposedToBeFriendly(entity))
        {
            return;
        }

        // Only the x distance counts. With range 1, an entity 0.9 units to the side is hit at any
        // height.
        float xDist = Mathf.Abs(this.parentEntity.transform.position.x - entity.transform.position.x);
        if (xDist > this.range)
        {
            return;
        }

        GameEntity ge = (GameEntity)entity;
        // Entities that already have a sleep debuff are skipped, so a second cast does not add
        // another sleep effect on top.
        if (!ge.actualStatics.HasDebuffOfType(StatusEffectType.sleep))
        {
            ge.actualStatics.AddNewStatusEffect(new SE_Asleep(ge, this.parentEntity));
        }
    }
}
