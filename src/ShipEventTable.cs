/*
 * Collects ship events in insertion order and picks one by weight. GetRandomEvent builds a fresh
 * weighted list of events whose minimum level is at most the given level, each weighted by its own
 * weight, then draws from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipEventTable
{
    private List<ShipEvent> eventList;

    public ShipEventTable()
    {
        eventList = new List<ShipEvent>();
    }

    public void AddEvent(ShipEvent e)
    {
        eventList.Add(e);
    }

    public int GetEventCount()
    {
        return eventList.Count;
    }

    public ShipEvent GetRandomEvent(int level)
    {
        WeightedList<ShipEvent> validShipEvents = new WeightedList<ShipEvent>();

        eventList.ForEach(delegate(ShipEvent e)
        {
            if (e.minLevel <= level)
            {
                validShipEvents.Add(e, e.weight);
            }
        });

        validShipEvents.CalculateWeightSums();
        return validShipEvents.GetRandom();
    }
}
