/*
 * Moves an event object, found in the event room by its ID, to a target position when the
 * cinematic action triggers. The target is read in one of four coordinate modes. The object then
 * either jumps there at once or is tweened over the configured time with an optional named
 * animation curve. Nothing happens unless happened is set, and a missing object only logs a
 * warning.
 */
using UnityEngine;

/// <summary>
/// Moves an object realitive to it's current position from an event
/// </summary>
public class Action_MoveObject : EventCinematicAction
{
    /// <summary>
    /// Selects how targetPosition is read. RoomNormalized and FloorNormalized go through the event
    /// room's GetPosition and GetFloorPosition, Relative adds it to the current position, and World
    /// uses it as is.
    /// </summary>
    public enum MoveTypes
    {
        RoomNormalized,
        FloorNormalized,
        Relative,
        World
    };

    private string objectId;
    private float timeInSeconds;
    private Vector2 targetPosition;

    private string moveAnimationCurveName;

    public MoveTypes moveType;

    public Action_MoveObject( string objectId, float timeInSeconds, Vector2 targetPosition, string moveAnimationCurveName, MoveTypes moveType )
    {
        this.objectId = objectId;
        this.timeInSeconds = timeInSeconds;
        this.targetPosition = targetPosition;
        this.moveAnimationCurveName = moveAnimationCurveName;
        this.moveType = moveType;
    }

    public override void Trigger()
    {
        if( !happened )
            return;

        var eventObject = randomEvent.eventRoom.FindEventObjectByID( objectId );
        if( eventObject != null )
        {
            Vector3 posOffset = Vector3.zero;
            switch( moveType )
            {
                case MoveTypes.RoomNormalized:
                    posOffset = randomEvent.eventRoom.GetPosition( targetPosition );
                    break;
                case MoveTypes.Relative:
                    // The object's current z is kept; only x and y are offset in Relative mode.
                    posOffset = eventObject.transform.position + new Vector3( targetPosition.x, targetPosition.y, 0f );
                    break;
                case MoveTypes.FloorNormalized:
                    posOffset = randomEvent.eventRoom.GetFloorPosition( targetPosition );
                    break;
                case MoveTypes.World:
                    // The Vector2 to Vector3 conversion sets z to 0, unlike Relative, which keeps
                    // the object's current z.
                    posOffset = (Vector3)targetPosition;
                    break;
            }

            // A zero or negative duration snaps the object straight to the target without adding a
            // tween.
            if( timeInSeconds <= 0 )
            {
                eventObject.transform.position = posOffset;
            }
            else
            {
                var move = eventObject.AddComponent<TweenPosition>();
                move.from = eventObject.transform.position;
                move.to = posOffset;
                move.duration = timeInSeconds;
                // A null curve name leaves the tween's own default curve in place.
                if( moveAnimationCurveName != null )
                {
                    move.animationCurve = AnimationCurveContainer.GetCurveByName( moveAnimationCurveName );
                }

                // The tween component is destroyed when it finishes, so each timed move adds its
                // own TweenPosition and removes it afterwards.
                var moveDelegate = new EventDelegate.Callback( () =>
                {
                    Object.Destroy( move );
                } );

                move.SetOnFinished( moveDelegate );
            }
        }
        else
        {
            Debug.LogWarning( "Event action could not find event object by id" );
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_MoveObject( objectId, timeInSeconds, targetPosition, moveAnimationCurveName, moveType );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
