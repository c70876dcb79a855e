/*
 * Places an event entity behind a free hatch of the event room after generation.
 * RoomMeetsRequirements and PostGenerate use the same filter, a hatch of the type that is neither
 * occupied nor destroyed, so the room check and the placement agree on which hatches count. The
 * entity is moved to the hatch's spawn point, recorded as its occupant and given an AI task to
 * stay behind it.
 */
using Extensions;

public class Action_MoveEntityIntoHatch : EventAction
{
    private string entity;
    private RoomHatch.Type hatchType;

    public Action_MoveEntityIntoHatch(string entityID, RoomHatch.Type type)
    {
        entity = entityID;
        hatchType = type;
    }

    public override bool RoomMeetsRequirements(Room room)
    {
        // A room that is not yet instantiated has no hatches to inspect, so it is accepted.
        if (!room.instantiated)
        {
            return true;
        }

        var hatches = room.hatches;
        var launchHatches = hatches.GetHatches(hatchType, x => !x.IsOccupied() && !x.destroyed);
        return launchHatches.Count > 0;
    }

    public override void PostGenerate()
    {
        if (!happened)
            return;

        GameEntity target = randomEvent.GetEntityByEventID(entity) as GameEntity;
        if (target == null)
            return;

        var hatches = randomEvent.eventRoom.hatches;
        var launchHatches = hatches.GetHatches(hatchType, x => !x.IsOccupied() && !x.destroyed);
        if (launchHatches.Count == 0)
            return;

        // One of the free hatches is picked at random.
        RoomHatch hatch = launchHatches.GetRandom<RoomHatch>();
        target.SetPosition(hatch.enemySpawnPoint.position, true);
        hatch.AddOccupant(target);
        target.ai.AddTask(new GameEntityAITask_StayBehindHatch(target.ai), 10, false);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_MoveEntityIntoHatch(entity, hatchType);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
