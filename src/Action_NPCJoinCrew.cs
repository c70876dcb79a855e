/// <summary>
/// When triggered, adds each matching target that is a crew-member entity to the player's crew
/// through CrewManager. Entities of any other type are skipped.
/// </summary>
public class Action_NPCJoinCrew : EventCinematicAction
{
    private string entity;

    public Action_NPCJoinCrew(string entityID)
    {
        entity = entityID;
    }

    public override void Trigger()
    {
        ForEachTarget(entity, delegate(Entity e)
        {
            GameEntity gameEntity = (GameEntity)e;
            if (gameEntity != null && gameEntity.IsType(GameEntityType.crewMember))
            {
                // Relies on crew-member entities being Character instances so that this cast
                // holds.
                Character chr = (Character)gameEntity;
                Singleton<CrewManager>.instance.AddMemberToCrew(chr.crewMember);
            }
        }, null);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_NPCJoinCrew clone = new Action_NPCJoinCrew(entity);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
