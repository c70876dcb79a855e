/// <summary>
/// At generation, overwrites per-faction reputation values on each living entity that matches the
/// ID. Any faction whose configured value is infinite is left as it was.
/// </summary>
public class Action_SetEntityReputation : EventCinematicAction
{
    private string entity;
    private float[] reputations;

    public Action_SetEntityReputation(string entityID, float[] reputationLevels)
    {
        entity = entityID;
        reputations = reputationLevels;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        ForEachTarget(entity, delegate(Entity e)
        {
            if (e.dead) { return; }
            GameEntity gameEntity = (GameEntity)e;
            // The entity's reputation is replaced by the object Clone() returns before any writes,
            // so the writes go to that returned object.
            gameEntity.reputation = gameEntity.reputation.Clone();

            // reputations is indexed by faction number and must hold at least numFactions entries.
            // For example, with three factions, {5, +Infinity, -2} sets factions 0 and 2 only.
            for (int i = 0; i < (int)Faction.numFactions; i++)
            {
                if (!float.IsInfinity(reputations[i]))
                {
                    gameEntity.reputation[((Faction)i)] = reputations[i];
                }
            }
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEntityReputation clone = new Action_SetEntityReputation(entity, reputations);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
