/*
 * Removes the named item from the InventoryManager singleton when the event generates, passing the
 * all flag unchanged to RemoveFromInventory.
 */
using UnityEngine;

/// <summary>
/// Removes an inventory item from an event
/// </summary>
public class Action_RemoveInventoryItem : EventAction
{
    private string itemName;
    private bool all;

    public Action_RemoveInventoryItem( string itemName, bool all )
    {
        this.itemName = itemName;
        this.all = all;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        InventoryManager.instance.RemoveFromInventory( itemName, all );
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_RemoveInventoryItem( itemName, all );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
