using UnityEngine;

/// <summary>
/// A turbulence wave spawned by the entropy boss. It runs along the floor to the left or right,
/// damages the entities on the ground that are not friendly to its spawner a set number of times a
/// second, and goes away when its lifetime is over. Only the server moves it and deals damage;
/// clients follow the synced position. OnFinish is raised once it is destroyed.
/// </summary>
public class RagingTurbulence : DynamicObject
{
    public float speed = 1.5f;
    public float hitRadius = 0.5f;

    public event System.Action<RagingTurbulence> OnFinish;

    private float lifeEnds;
    private bool movingLeft;
    private float tickInterval;
    private float nextTick;
    private float damagePerTick;
    private DamageType damageType;
    private bool isSetUp;

    public void SetupTurbulence(float lifetime, bool movingLeft, float ticksPerSecond, float damagePerTick, DamageType damageType)
    {
        lifeEnds = Time.time + lifetime;
        this.movingLeft = movingLeft;
        tickInterval = 1f / ticksPerSecond;
        nextTick = Time.time;
        this.damagePerTick = damagePerTick;
        this.damageType = damageType;
        isSetUp = true;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!isSetUp || isDestroyed)
            return;

        Vector3 position = myTransform.position;
        position.x += (movingLeft ? -speed : speed) * Time.fixedDeltaTime;
        myTransform.position = position;

        if (Time.time >= nextTick && room != null)
        {
            nextTick = Time.time + tickInterval;
            room.ForEachEntity(DamageEntity);
        }

        if (Time.time >= lifeEnds)
            DestroySelf();
    }

    private void DamageEntity(Entity e)
    {
        GameEntity ge = e as GameEntity;
        if (ge == null || ge.dead || ge.inAir || (spawnerEntity != null && (ge == spawnerEntity || spawnerEntity.IsFriendly(ge))))
            return;

        if (Mathf.Abs(ge.transform.position.x - myTransform.position.x) < hitRadius)
            ge.OnDamage(spawnerEntity, null, damagePerTick, damageType);
    }

    public override void DestroySelf()
    {
        if (isDestroyed)
            return;

        base.DestroySelf();

        if (OnFinish != null)
            OnFinish(this);
    }
}
