/*
 * Holds a room number and a destroyable id, both set by the constructor and then only readable.
 */
using UnityEngine;

public class MapTargetDestroyableObject
{
    private ushort roomID;
    private byte destroyableID;

    public MapTargetDestroyableObject(ushort room, byte id)
    {
        roomID = room;
        destroyableID = id;
    }

    public ushort room{get{return roomID;}}
    public byte id{get{return destroyableID;}}
}
