using System;
using UnityEngine;

/// <summary>
/// Moves a bullet effect from its start to a point on the target entity at a fixed speed in world
/// units per second. On arrival it calls the hit callback with the source and the target, then
/// removes the bullet. A target destroyed in flight gets no callback.
/// </summary>
public class SimpleBulletTweener : MonoBehaviour
{
    private GameEntity sourceEntity;
    private GameEntity targetEntity;
    private Vector3 targetOffset;
    private Vector3 targetPosition;
    private float speed;
    private Action<GameEntity, GameEntity> onHit;
    private bool followTarget;
    private bool flying;

    /// <summary>
    /// With followTarget the bullet homes on where the target is each frame; otherwise it flies to
    /// where the target stood when it was fired.
    /// </summary>
    public void SetupBullet(GameEntity source, Vector3 sourceOffset, GameEntity target, Vector3 targetOffset, float speed, Action<GameEntity, GameEntity> onHit = null, bool followTarget = false)
    {
        transform.position = source.transform.position + sourceOffset;
        Setup(source, target, targetOffset, speed, onHit, followTarget);
    }

    public void SetupBullet(GameEntity source, Transform startPoint, GameEntity target, Vector3 targetOffset, float speed, Action<GameEntity, GameEntity> onHit = null, bool followTarget = false)
    {
        transform.position = startPoint.position;
        Setup(source, target, targetOffset, speed, onHit, followTarget);
    }

    private void Setup(GameEntity source, GameEntity target, Vector3 targetOffset, float speed, Action<GameEntity, GameEntity> onHit, bool followTarget)
    {
        sourceEntity = source;
        targetEntity = target;
        this.targetOffset = targetOffset;
        targetPosition = target.transform.position + targetOffset;
        this.speed = speed;
        this.onHit = onHit;
        this.followTarget = followTarget;
        flying = true;
    }

    private void Update()
    {
        if (!flying)
            return;

        if (followTarget && targetEntity != null)
            targetPosition = targetEntity.transform.position + targetOffset;

        Vector3 position = transform.position;
        float distance = Vector3.Distance(position, targetPosition);
        float step = speed * Time.deltaTime;

        if (step < distance)
        {
            transform.position = Vector3.Lerp(position, targetPosition, step / distance);
            return;
        }

        transform.position = targetPosition;
        flying = false;
        if (onHit != null && targetEntity != null)
            onHit(sourceEntity, targetEntity);
        Destroy(gameObject);
    }
}
