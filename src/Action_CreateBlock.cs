/*
 * Event actions that change a room or the landing setup when an event generates: placing or
 * clearing bulkheads, limiting the camera to a room or to the map, and setting an override start
 * position. Each class keeps the settings from its constructor and acts in Generate only when
 * WillHappen() passes. Clone builds a copy with the same settings and hands the new owning event
 * to CloneFrom. The camera actions all write to the LandingPartyCamera singleton, so the last one
 * to run sets the camera state.
 */
using UnityEngine;

public class Action_CreateBlock : EventAction
{
    /// <summary>
    /// Used as the x of the point passed to the event room's GetFloorPosition, with y fixed at 0.
    /// </summary>
    private float relPosX;

    private float blockWidth;

    private bool blockMovement;

    private bool blockSight;

    public Action_CreateBlock( float floorPosX, float width, bool movement, bool sight )
    {
        relPosX = floorPosX;
        blockWidth = width;
        blockMovement = movement;
        blockSight = sight;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        var pos = randomEvent.eventRoom.GetFloorPosition( new Vector2( relPosX, 0 ) );
        // RoomBulkhead takes sight before movement, the reverse of this class's constructor, so
        // the two flags are swapped here to keep each in its place.
        randomEvent.eventRoom.AddBulkhead( new RoomBulkhead ( pos, blockWidth, blockSight, blockMovement )  );
    }
    
    public override EventAction Clone( RandomEvent myEvent )
    {
        // Constructor order is movement then sight, so the fields are passed in that order to
        // rebuild an identical block.
        var clone = new Action_CreateBlock( relPosX, blockWidth, blockMovement, blockSight );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Removes any blocks from an event
/// </summary>
public class Action_RemoveBlocks : EventAction
{
    public Action_RemoveBlocks()
    {
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // Clears every bulkhead in the event room, including any added by an earlier
        // Action_CreateBlock on the same event.
        randomEvent.eventRoom.bulkheads.Clear();
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_RemoveBlocks( );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Restricts the camera to a specific room's bounds from an event
/// </summary>
public class Action_RestrictCameraToRoom : EventAction
{
    bool restrictCamera;

    public Action_RestrictCameraToRoom( bool restrict )
    {
        restrictCamera = restrict;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        if( restrictCamera )
        {
            // The room's boundaries are fetched from the map singleton and stored before
            // UseOverrideBoundaries is switched on, so the override holds this room's values when
            // it takes effect.
            LandingPartyCamera.instance.OverrideBoundaries = MonoSingleton<IMap>.instance.GetRoomBoundaries( randomEvent.eventRoom );
            LandingPartyCamera.instance.UseOverrideBoundaries = true;
            LandingPartyCamera.instance.ClampAtCameraEdges = true;
        }
        else
        {
            // Turning the restriction off also turns edge clamping off.
            // Action_RestrictCameraToMapBounds instead keeps clamping on.
            LandingPartyCamera.instance.UseOverrideBoundaries = false;
            LandingPartyCamera.instance.ClampAtCameraEdges = false;
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_RestrictCameraToRoom( restrictCamera );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Restricts the camera to the limits of the map from an event
/// </summary>
public class Action_RestrictCameraToMapBounds : EventAction
{
    public Action_RestrictCameraToMapBounds( )
    {
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // Dropping the room override while keeping clamping on leaves the camera clamped without
        // the room limits.
        LandingPartyCamera.instance.UseOverrideBoundaries = false;
        LandingPartyCamera.instance.ClampAtCameraEdges = true;
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_RestrictCameraToMapBounds( );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

/// <summary>
/// Sets a specific starting room for landing from an event
/// </summary>
public class Action_SetOverrideStartPos : EventAction
{
    Vector2 position;

    public Action_SetOverrideStartPos( Vector2 normalizedFloorPosition)
    {
        position = normalizedFloorPosition;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // Written to the multi-scene LandingPartyInstantiator singleton, so the value stays after
        // this action finishes.
        MonoSingletonMultiScene<LandingPartyInstantiator>.instance.overrideStartPosition = position;
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_SetOverrideStartPos( position );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
