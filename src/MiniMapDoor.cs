/*
 * Holds a minimap door's fixed position and its virtual marker, and packs that marker into a bit
 * flag set so it can be copied as one value.
 */
using UnityEngine;

public class MiniMapDoor
{
    private Vector3 position;
    private bool isVirtual;
    public MiniMapDoor(Vector3 doorPosition, bool isVirtual = false)
    {
        position = doorPosition;
        this.isVirtual = isVirtual;
    }

    public Vector3 pos
    {
        get
        {
            return position;
        }
    }

    public bool Virtual
    {
        get
        {
            return isVirtual;
        }
    }

    [System.Flags]
    public enum Flags
    {
        isVirtual = 1
    }

    /// <summary>
    /// The getter yields isVirtual (1) for a virtual door and 0 otherwise; the setter reads only
    /// that bit and ignores any others.
    /// </summary>
    internal Flags syncFlags
    {
        get
        {
            Flags f = (Flags)0;
            if (isVirtual)
                f |= Flags.isVirtual;
            return f;
        }
        set
        {
            isVirtual = ((value & Flags.isVirtual) != 0);
        }
    }
}
