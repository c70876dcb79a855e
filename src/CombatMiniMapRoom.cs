/*
 * Pairs a minimap room with its mesh renderer and a completed flag that starts false.
 */
using UnityEngine;

internal class CombatMiniMapRoom
{
    internal MiniMapRoom room;
    internal MeshRenderer renderer;
    internal bool completed;

    internal CombatMiniMapRoom(MiniMapRoom myRoom, MeshRenderer rend)
    {
        this.room = myRoom;
        this.renderer = rend;
    }
}
