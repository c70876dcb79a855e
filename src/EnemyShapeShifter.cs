/*
 * Switches an enemy to another model in the middle of a fight. Stats are reloaded from
 * newModelName, and the trigger collider and blob shadow are swapped only when replacements are
 * set. Height is always replaced, and an idle AI task is queued.
 */
using UnityEngine;

/// <summary>
/// an enemy which can turn into something else within a fight.
/// </summary>
public class EnemyShapeShifter : Enemy
{
    public BoxCollider newTriggerCollider;
    public GameObject newBlobShadowPrefab;
    public string newModelName = "unknown_model";
    public float newHeight = 0.15f;

    public void TurnIntoSomethingElse()
    {
        // Cleared first, so the entity is no longer treated as static after the change.
        isStatic = false;

        SetStatsFromModel(newModelName);

        // Without a new collider, the old hover collider stays active.
        if (newTriggerCollider != null)
        {
            if(hoverCollider != null)
            {
                hoverCollider.enabled = false;
            }
            newTriggerCollider.enabled = true;
            newTriggerCollider.isTrigger = true;
        }

        entityHeight = newHeight;

        BarManager.instance.ToggleBarHandler(this, true);
        BarManager.instance.ToggleBarHandler(this, false);

        aiHandler.AddTask(new EntityAITask_Idle(aiHandler, 3f), 1000, true);

        if (newBlobShadowPrefab != null)
        {
            // The old shadow is destroyed before the new one is created, so only one shadow
            // remains.
            Destroy(blobShadowInstance);
            blobShadowInstance = Object.Instantiate(newBlobShadowPrefab, transform.position, Quaternion.identity);
        }
    }
}
