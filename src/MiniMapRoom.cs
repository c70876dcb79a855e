/*
 * Describes one minimap room by ID, rectangle and outside-room marker, plus a completion state
 * that only SetState or the flag setter changes after construction; syncFlags folds the two
 * booleans into one bit set and restores both from it.
 */
using UnityEngine;

public class MiniMapRoom
{
    private int roomID;
    private Rect boundaries;
    private bool outsideRoom;
    public MiniMapRoom(int id, Rect bounds, bool outsideRoom)
    {
        roomID = id;
        boundaries = bounds;
        this.outsideRoom = outsideRoom;
    }

    public int ID
    {
        get
        {
            return roomID;
        }
    }

    public Rect dimensions
    {
        get
        {
            return boundaries;
        }
    }

    private bool roomCompleted;
    public bool completed
    {
        get
        {
            return roomCompleted;
        }
    }

    public bool OutsideRoom
    {
        get
        {
            return outsideRoom;
        }
    }

    internal void SetState(bool isCompleted)
    {
        roomCompleted = isCompleted;
    }

    /// <summary>
    /// Each value is a separate bit, so both can be set at once: a completed outside room packs to
    /// 3.
    /// </summary>
    [System.Flags]
    public enum Flags
    {
        completed = 1,
        outsideRoom = 2
    }

    internal Flags syncFlags
    {
        get
        {
            Flags f = (Flags)0;
            if (roomCompleted)
                f |= Flags.completed;
            if (outsideRoom)
                f |= Flags.outsideRoom;
            return f;
        }
        set
        {
            // Both fields are overwritten, so a zero value clears completion and the outside
            // marker alike.
            roomCompleted = ((value & Flags.completed) != 0);
            outsideRoom = ((value & Flags.outsideRoom) != 0);
        }
    }
}
