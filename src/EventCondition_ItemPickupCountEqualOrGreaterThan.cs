/*
 * Met once the item pickup count that ItemTagHandler reports for this event and ID reaches
 * countCompare.
 */
using UnityEngine;

public class EventCondition_ItemPickupCountEqualOrGreaterThan : EventCondition
{
    /// <summary>
    /// The constructor always replaces this default.
    /// </summary>
    private int countCompare = 100000;
    private string id = string.Empty;
	public EventCondition_ItemPickupCountEqualOrGreaterThan(string id, int countCompare) : base()
	{
        this.countCompare = countCompare;
        this.id = id;
	}

	public override bool HasBeenMet()
	{
        // The test is inclusive: with countCompare 3, a count of 3 meets it and a count of 2 does
        // not.
        return countCompare <= ItemTagHandler.instance.GetItemPickupCountForEvent(randomEvent, id);
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_ItemPickupCountEqualOrGreaterThan cloneAction = new EventCondition_ItemPickupCountEqualOrGreaterThan(id, countCompare);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
