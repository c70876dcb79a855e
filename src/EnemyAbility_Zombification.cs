/*
 * Enemy ability with no target that, when used, passes the entities of the caster's room to
 * Zombify. Zombify gives the zombified status to each non-ally within horizontal range that is
 * neither mechanical nor in a hatch. The cast plays special action 2 at its start and cannot be
 * interrupted.
 */
using UnityEngine;

public class EnemyAbility_Zombification : EnemyAbilityHandler
{
    public EnemyAbility_Zombification(GameEntity parent) : base(parent)
    {
        this.range = 0.8f;
        this.hasTarget = false;
        this.cooldownTime = 10f;
        this.executionTime = 0.5f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.stationaryTime = 1f;
        this.usageType = ToolUsage.enemy_zombification;

        this.aiTaskIDs = new int[] { EnemyAITask.zombifyPeople };
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(2);
        }
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        // Unlike most abilities here, the effect is applied before StopUsing.
        this.parentEntity.currentRoom.ForEachEntity(this.Zombify, true, true);
        this.StopUsing(caster, true);
    }

    private void Zombify(Entity entity)
    {
        GameEntity ge = (GameEntity)entity;

        // Allies and mechanical entities are never zombified.
        if (this.parentEntity.IsSupposedToBeFriendly(ge) || ge.IsType(GameEntityType.mechanical))
        {
            return;
        }

        // Immobilized enemies should not be turned into zombies.
        if (ge.occupiedHatch != null)
        {
            return;
        }

        // Only the x distance counts. With range 0.8, an entity 0.7 units to the side is affected
        // at any height.
        float xDist = Mathf.Abs(this.parentEntity.transform.position.x - entity.transform.position.x);
        if (xDist > this.range)
        {
            return;
        }

        ge.actualStatics.AddNewStatusEffect(new SE_Zombified(ge, this.parentEntity));
    }
}
