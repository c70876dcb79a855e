/*
 * Tentacle trap that never fires by proximity, since TriggerCondition is always false; its effect
 * comes through Trigger or ThrowEntityTowards. A throw pins the entity to tentacleEnd, triggers on
 * it, then launches it horizontally in the direction fixed at Start, and destroys the trap two
 * seconds later.
 */
using System.Collections;
using UnityEngine;

public class TrapTentacle : Trap {
    public Animator animator;
    public GameObject tentacleEnd;

    public float flingVelocityMultiplier = 1f;

    bool flingDirectionIsLeft;
    Transform ownerTransform;

    protected override void Start() {
        base.Start();

        if (ownerEntity != null) {
            ownerTransform = ownerEntity.transform;

            // The fling goes to the owner's side: an owner left of the trap sets left and turns
            // the trap 180° about y. Without an owner it stays right and unrotated.
            flingDirectionIsLeft = ownerTransform.position.x < transform.position.x;

            if (flingDirectionIsLeft) {
                transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            }
        }

    }

    protected override bool TriggerCondition(GameEntity entity) {

        return false;
    }

    public override void Trigger(GameEntity entity, bool isSynced = false) {

        base.Trigger(entity, false);

        animator.SetTrigger("attack");

    }

    public void ThrowEntityTowards(GameEntity entity, GameEntity target) {
        StartCoroutine(ThrowEntity(entity, target));
    }

    IEnumerator ThrowEntity(GameEntity entity, GameEntity target) {
        float flingTime = 0;

        // The original constraints are saved and restored before the launch; freezing all axes
        // keeps physics from moving the entity while its position is written each frame.
        var constraints = entity.rigidbody.constraints;
        entity.rigidbody.constraints |= RigidbodyConstraints.FreezeAll;
        var entityTransform = entity.transform;
        var tentacleTransform = tentacleEnd.transform;

        entity.rigidbody.isKinematic = false;

        // frame perfect tentacle position, attack animation is frame perfect like this
        do {
            flingTime += Time.deltaTime;
            entityTransform.position = tentacleTransform.position;
            yield return null;
        } while (flingTime < 1.2f);

        Trigger(entity);

        // EXTRA delay, because else you can't see the point of contact no the thrown entity
        flingTime = 0;
        do {
            flingTime += Time.deltaTime;
            entityTransform.position = tentacleTransform.position;
            yield return null;
        } while (flingTime < 0.1f);

        // Launch speed grows with horizontal distance: a target 3 units away with multiplier 1
        // gives velocity (±3, 1, 0).
        float distanceToTarget = Mathf.Abs(entity.transform.position.x - target.transform.position.x);

        Vector3 velocity = new Vector3(0f, 1f, 0f);
        velocity.x = (flingDirectionIsLeft ? -1f : 1f) * distanceToTarget * flingVelocityMultiplier;

        entity.rigidbody.constraints = constraints;
        entity.rigidbody.isKinematic = false;
        entity.SetVelocity(velocity);

        yield return new WaitForSeconds(2f);

        DestroySelf();
    }

}
