/// <summary>
/// During generation, and only if WillHappen allows it, kills every living entity that matches the
/// ID.
/// </summary>
public class Action_KillEntity : EventAction
{
    private string entity;

    public Action_KillEntity(string entityID)
    {
        entity = entityID;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        ForEachTarget(entity, delegate(Entity e)
        {
            GameEntity target = (GameEntity)e;
            if (!target.dead)
            {
                // The target is passed as its own killer.
                target.Kill(target);
                // Cleanup waits 4 seconds after the kill, then destroys the collision objects and
                // deactivates the entity.
                Utils.ExecuteAfter(delegate
                {
                    target.collisionEntity.DestroyObjects();
                    target.Deactivate(0f, true);
                }, 4f);
            }
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_KillEntity clone = new Action_KillEntity(entity);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
