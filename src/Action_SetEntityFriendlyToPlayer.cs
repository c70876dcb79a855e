/// <summary>
/// At generation, sets the friendly flag on each entity that matches the ID and then refreshes its
/// threat tracking.
/// </summary>
public class Action_SetEntityFriendlyToPlayer : EventAction
{
    private string entity;
    private bool friendly;

    public Action_SetEntityFriendlyToPlayer(string entityID, bool friendly)
    {
        entity = entityID;
        this.friendly = friendly;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        ForEachTarget(entity, delegate(Entity e)
        {
            GameEntity gameEntity = (GameEntity)e;
            gameEntity.npcFriendly = friendly;

            // Becoming friendly clears threat in both directions between the entity and every
            // landing-party crew member, and then recalculates each crew member's threat.
            if (friendly)
            {
                foreach (Character playerCrewChr in MonoSingleton<LandingPartyHandler>.instance.crew)
                {
                    gameEntity.threat.RemoveEntity(playerCrewChr);
                    playerCrewChr.threat.RemoveEntity(gameEntity);
                    playerCrewChr.threat.UpdateThreatEntity();
                }
            }
            // This runs in both cases. Turning hostile clears nothing and only recalculates.
            gameEntity.threat.UpdateThreatEntity();
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEntityFriendlyToPlayer clone = new Action_SetEntityFriendlyToPlayer(entity, friendly);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
