/*
 * At generation, creates a trap in the event room, owned by the party leader or by an event
 * entity. It is placed either at a floor point of the room or at a target entity's position.
 */
using UnityEngine;

public class Action_SpawnTrap : EventAction
{
    private string owner;
    private float FloorX;
    private float FloorY;
    private int trapLevel;
    private ItemQuality trapQuality;
    private string model;
    private string targetEntity;

    public Action_SpawnTrap(string owner, string model, float FloorX, float FloorY, int trapLevel, ItemQuality trapQuality, string targetEntity = null)
    {
        this.owner = owner;
        this.FloorX = FloorX;
        this.FloorY = FloorY;
        this.trapLevel = trapLevel;
        this.trapQuality = trapQuality;
        this.model = model;
        this.targetEntity = targetEntity;
        // ignoreWhenCompleted is set to true for every trap action.
        ignoreWhenCompleted = true;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        Entity actualOwner = null;
        if (owner == "leader")
        {
            actualOwner = MonoSingleton<LandingPartyHandler>.instance.leader;
        }
        else
        {
            // An owner ID that resolves to nothing, or to an entity that is not a GameEntity,
            // results in null being passed as the owner through the as cast below.
            actualOwner = randomEvent.GetEntityByEventID(owner);
        }

        Vector3 pos = randomEvent.eventRoom.GetFloorPosition(new Vector2(FloorX, FloorY));
        if (targetEntity != null)
        {
            Entity target = randomEvent.GetEntityByEventID(targetEntity);
            if (target != null)
            {
                // x and y come from the target while z is kept from the floor point. If the target
                // is not found, the floor point is used unchanged.
                pos = new Vector3(target.transform.position.x, target.transform.position.y, pos.z);
            }
        }

        // The trap level is eventLevel + 5, so an event of level 3 creates a level 8 trap.
        Trap.Create(model, randomEvent.eventLevel + 5, trapQuality, pos, actualOwner as GameEntity, false);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnTrap clone = new Action_SpawnTrap(owner, model, FloorX, FloorY, trapLevel, trapQuality, targetEntity);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
