/*
 * When the action has happened, switches the abyss force fields on or off as set at construction,
 * if that singleton exists; turning them off also removes every bulkhead from the event room.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class Action_ToggleAbyssForceFields : EventCinematicAction
{
  private bool fieldsEnabled = false;

  public Action_ToggleAbyssForceFields(bool enable)
  {
    ignoreWhenCompleted = true;
    fieldsEnabled = enable;
  }

  public override void Trigger()
  {
    if (!happened) return;

    if (MonoSingleton<AbyssForceFields>.instance != null)
    {
      MonoSingleton<AbyssForceFields>.instance.ToggleForceFields(fieldsEnabled);
    }

    if (!fieldsEnabled)
    {
      // Loops over a clone so RemoveBulkhead can change the room's own bulkhead list during the
      // loop.
      List<RoomBulkhead> lockedEntries = randomEvent.eventRoom.bulkheads.Clone();
      foreach (RoomBulkhead b in lockedEntries)
      {
        randomEvent.eventRoom.RemoveBulkhead(b);
      }
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_ToggleAbyssForceFields clone = new Action_ToggleAbyssForceFields(fieldsEnabled);
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
