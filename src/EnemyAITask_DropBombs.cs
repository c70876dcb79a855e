/*
 * Non-blocking hover task that keeps an enemy over its target, shifted sideways by a fixed random
 * amount. It uses the bomb ability whenever the horizontal gap is within the tool range and the
 * ability is off cooldown. With no target, it hovers in place. It returns false once the entity is
 * dead or incapacitated, and halting also stops the weapon firing.
 */
using UnityEngine;
using Rand = UnityEngine.Random;

public class EnemyAITask_DropBombs : EntityAITask_Hover
{
    float offsetFromTarget;
    EnemyAbility_Bomb bombShit;
    GameEntity enemy;

    public EnemyAITask_DropBombs(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.dropBombs;
        permanentTask = false;
        blocking = false;
        enemy = hoverEntity;
        bombShit = enemy.GetToolUsage<EnemyAbility_Bomb>();
        // This is chosen once per task in the range -0.2 to 0.2, so the hover point is not exactly
        // above the target.
        offsetFromTarget = Rand.Range(-0.2f, 0.2f);
    }

    public override string GetDescription()
    {
        return "Dropping bombs";
    }

    public override bool Process()
    {
        if (hoverEntity.dead || hoverEntity.incapacitated)
        {
            return false;
        }

        Vector3 targetPos;
        Vector3 bpPos = hoverEntity.transform.position;

        if (hoverEntity.target != null)
        {
            targetPos = enemy.target.transform.position;
            targetPos.x += offsetFromTarget;
            enemy.TurnTowards(enemy.IsToTheLeft(hoverEntity.target));
        }
        else
        {
            targetPos = bpPos;
        }

        thruster.TurnTowardsPosition(false);
        thruster.SetTargetPosition(targetPos);


        // Only x separation counts; with no target, 9999 stands in as the distance.
        float distance = hoverEntity.target != null ? Mathf.Abs(bpPos.x - hoverEntity.target.transform.position.x) : 9999;

        if (distance < bombShit.toolRange
            && !bombShit.IsInCooldown())
        {
            bombShit.Use(enemy);
        }
        return base.Process();
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        hoverEntity.weapon.StopFiring();
    }
}
