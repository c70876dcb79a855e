/*
 * Drives the event's collectible item handler in two steps. Generate asks it to generate the
 * collectibles, and PostGenerate asks it to assign them, the second step running only when
 * happened is set. Both steps log an error and do nothing when the event has no item handler.
 */
using UnityEngine;

/// <summary>
/// Generates all of the event's currently assigned collectible items
/// </summary>
public class Action_CreateCollectibleItems : EventAction
{
    public Action_CreateCollectibleItems( )
    {
        ignoreWhenCompleted = true;
    }
    
    public override void Generate()
    {
        if( !WillHappen() )
            return;

        if( randomEvent.itemHandler == null )
        {
            Debug.LogError( "Action_CreateCollectibleItems: Event does not define any collectibles!" );
            return;
        }

        randomEvent.itemHandler.GenerateCollectibles();
    }

    public override void PostGenerate()
    {
        if( !happened )
            return;

        if( randomEvent.itemHandler == null )
        {
            Debug.LogError( "Action_CreateCollectibleItems: Event does not define any collectibles!" );
            return;
        }

        randomEvent.itemHandler.AssignCollectibles();
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_CreateCollectibleItems( );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
