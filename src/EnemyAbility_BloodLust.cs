/*
 * Enemy ability with no target that, when used, passes the entities of the caster's room to
 * GiveBloodLust, then plays special action 1. GiveBloodLust gives the blood lust effect to each
 * ally within horizontal range.
 */
using UnityEngine;

public class EnemyAbility_BloodLust : EnemyAbilityHandler
{
    public EnemyAbility_BloodLust(GameEntity parent) : base(parent)
    {
        this.range = 1.5f;
        this.hasTarget = false;
        this.cooldownTime = 12.832197f;
        this.executionTime = 1f;
        this.stationaryTime = 2.5f;
        this.castBarVisible = false;
        this.usageType = ToolUsage.enemy_blood_lust;

        this.aiTaskIDs = new int[]{ EnemyAITask.triggerBloodLust };
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        this.StopUsing(caster, true);

        this.parentEntity.currentRoom.ForEachEntity(this.GiveBloodLust, true, true);

        if (this.parentEntity.entityAnimator != null)
        {
            this.parentEntity.entityAnimator.TriggerSpecialAction(1);   // Special Action 1 - Blood Lust
        }
    }

    private void GiveBloodLust(Entity entity)
    {
        // Entities the caster is not supposed to be friendly with are skipped, so only allies are
        // buffed.
        if (!this.parentEntity.IsSupposedToBeFriendly(entity))
        {
            return;
        }

        // Only the x distance counts, so height is ignored. With range 1.5, an ally 1.4 units to
        // the side qualifies whatever its y.
        float xDist = Mathf.Abs(this.parentEntity.transform.position.x - entity.transform.position.x);
        if (xDist > this.range)
        {
            return;
        }

        GameEntity ge = (GameEntity)entity;
        ge.actualStatics.AddNewStatusEffect(new SE_BloodLust(ge, this.parentEntity));
    }
}
