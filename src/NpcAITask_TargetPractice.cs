/*
 * Runs target practice at a point of interest. On the first pass it picks the closest dummy in the
 * room as an override target. It then fires at and faces that dummy on each call until the base
 * completion phase sets hasFinishedActivities. The practice action is used at the start unless the
 * weapon's loot name is "Impact Pistol"; for that weapon it is used at completion instead.
 * Completion also clears the override target and refreshes threat before deferring to the base
 * exit-line handling.
 */
using UnityEngine;

public class NpcAITask_TargetPractice : NpcAITask_SpendTimeAtPointOfInterest
{
    private EntityAction_TargetPractice targetPractice;
    private Entity target;

    public NpcAITask_TargetPractice(EntityAI ai) : base(ai)
    {
        taskType = NpcAITask.targetPractice;
        targetPractice = entity.GetToolUsage<EntityAction_TargetPractice>();
    }

    public override bool Process()
    {
        if (!hasStartedActivities)
        {
            if (entity.weapon.actualStats.baseStats.lootName != "Impact Pistol")
            {
                targetPractice.Use(entity);
            }

            // This block runs once, because base.Process, called at the end, sets
            // hasStartedActivities.
            target = GetClosestTarget();
            entity.SetOverrideTargetEntity(target);
            entity.threat.UpdateThreatEntity();
        }

        if (!hasFinishedActivities)
        {
            entity.weapon.ProcessFire();
            entity.TurnTowards(target);
        }
        
        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        // Checked before base.ProcessComplete sets the flag, so this cleanup runs only on the
        // first completion pass.
        if (!hasFinishedActivities)
        {
            if (entity.weapon.actualStats.baseStats.lootName == "Impact Pistol")
            {
                targetPractice.Use(entity);
            }
            
            entity.SetOverrideTargetEntity(null);
            entity.threat.UpdateThreatEntity();
        }

        return base.ProcessComplete();
    }

    private Entity GetClosestTarget()
    {
        // The loop keeps a dummy only on a strictly smaller 2D distance. Ties therefore go to the
        // earlier entry, and a room with no dummies returns null.
        var dummies = entity.currentRoom.entities.FindAll(e => ((GameEntity) e).IsType(GameEntityType.dummy));

        var entityPosition = entity.transform.position;
        var closestDistance = float.MaxValue;
        Entity target = null;

        foreach (var dummy in dummies)
        {
            var distance = Vector2.Distance(entityPosition, dummy.transform.position);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                target = dummy;
            }
        }

        return target;
    }
}
