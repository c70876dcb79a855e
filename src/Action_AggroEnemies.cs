/// <summary>
/// When triggered, turns each living entity of the event into an active threat by clearing its
/// passive flags and registering it with the event room.
/// </summary>
public class Action_AggroEnemies : EventCinematicAction
{
    public Action_AggroEnemies()
    {
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        foreach (Entity entity in randomEvent.entities)
        {
            // Dead entities are skipped, so they are not registered as threats.
            if (!entity.dead)
            {
                entity.attacksOnlyWhenProvoked = false;
                entity.dontRegisterAsThreat = false;
                randomEvent.eventRoom.RegisterThreatEntity(entity, true);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_AggroEnemies();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
