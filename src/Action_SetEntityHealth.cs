/// <summary>
/// At generation, sets the health of each living entity that matches the ID. Dead matches are
/// skipped, so they stay dead.
/// </summary>
public class Action_SetEntityHealth : EventAction
{
    private string entity;
    private float HealthPrc;

    public Action_SetEntityHealth(string entityID, float HealthPrc)
    {
        entity = entityID;
        this.HealthPrc = HealthPrc;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        ForEachTarget(entity, delegate(Entity e)
        {
            GameEntity gameEntity = (GameEntity)e;
            if (!gameEntity.dead)
            {
                // HealthPrc is passed to SetHealth unchanged.
                gameEntity.SetHealth(HealthPrc);
            }
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEntityHealth clone = new Action_SetEntityHealth(entity, HealthPrc);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
