/// <summary>
/// After generation, and only if the action happened, gives every entity that matches the ID an
/// override faction through SetOverrideFaction.
/// </summary>
public class Action_SetEntityFaction : EventAction
{
    private string entityID;
    private Faction faction;

    public Action_SetEntityFaction(string entity, Faction fact)
    {
        entityID = entity;
        faction = fact;
    }

    public override void PostGenerate()
    {
        if (!happened) { return; }

        // Each match is cast to GameEntity, so the ID must resolve to game entities.
        ForEachTarget(entityID, delegate(Entity e)
        {
            ((GameEntity)e).SetOverrideFaction(faction);
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEntityFaction clone = new Action_SetEntityFaction(entityID, faction);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
