/*
 * One-shot task that lays the entity down. The constructor disables its rotation and position
 * tweeners and hides its blob shadow and weapon renderers. It then rotates the entity 90 degrees
 * about z around its own position and disables idle rotation. The first Process call completes the
 * task.
 */
using UnityEngine;
public class GameEntityAITask_MakeProne : EntityAITask
{
    private GameEntity entity;
    public GameEntityAITask_MakeProne(EntityAI ai)
        : base(ai)
    {
        entity = ai.entity as GameEntity;
        taskType = GameEntityAITask.makeProne;
        if (entity.tweenRotation != null)
        {
            ((Behaviour)entity.tweenRotation).enabled = false;
        }
        if (entity.positionTweener1 != null)
        {
            ((Behaviour)entity.positionTweener1).enabled = false;
        }
        if (entity.BlobShadowInstance != null)
        {
            entity.BlobShadowInstance.SetActive(false);
        }
        // The pivot is the entity's own position, so it tips over in place.
        entity.rigidbody.transform.RotateAround(entity.transform.position, new Vector3(0f, 0f, 1f), 90f);
        if (entity.weapon != null && entity.weapon.weaponRenderers != null)
        {
            Renderer[] weaponRenderers = entity.weapon.weaponRenderers;
            foreach (Renderer renderer in weaponRenderers)
            {
                renderer.enabled = false;
            }
        }
        // This task restores none of these changes.
        entity.idleRotationDisabled = true;
    }
    public override string GetDescription()
    {
        return "Make prone";
    }
    public override bool Process()
    {
        Complete();
        return true;
    }
}
