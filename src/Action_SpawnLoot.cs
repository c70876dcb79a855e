/*
 * When triggered, rolls loot from a named table and drops it in the event room. It runs on the
 * host or on an instance that is neither host nor client, but never on a client. The drop point
 * starts as a relative room position and may be replaced by an entity, event object or hatch
 * position, with only the first non-empty ID consulted; it is then offset. GetRandomLoot returns
 * an array of drop lists. The host hands the lists out by position in the player list, spawning
 * locally or sending to remote peers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Action_SpawnLoot : EventCinematicAction
{
    private string lootTable;
    private Int32 itemCount;
    private string entityID;
    private string objectID;
    private string hatchID;
    private Vector2 relativePosition;
    private Vector2 offset;

    /// <summary>
    /// posX defaults to 0.5 and posY to 0. This relative room position is used when no ID resolves.
    /// </summary>
    public Action_SpawnLoot(string lootTableName, Int32 items = 0, string entity = null, string objID = null, string hatch = null, float posX = 0.5f, float posY = 0f, float offsetX = 0f, float offsetY = 0f)
    {
        lootTable = lootTableName;
        itemCount = items;
        entityID = entity;
        objectID = objID;
        hatchID = hatch;
        relativePosition = new Vector2(posX, posY);
        offset = new Vector2(offsetX, offsetY);
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        if (!MonoSingletonMultiScene<LootTableHandler>.instance.IsValidTable(lootTable))
            return;

        Room room = randomEvent.eventRoom;
        Vector3 lootPosition = room.GetPosition(relativePosition);
        // Only the first non-empty ID is tried. If its lookup fails, the relative position stays
        // and the later IDs are not tried.
        if (!string.IsNullOrEmpty(entityID))
        {
            Entity entity = randomEvent.GetEntityByEventID(entityID);
            if (entity != null)
            {
                lootPosition = entity.transform.position;
            }
        }
        else if (!string.IsNullOrEmpty(objectID))
        {
            GameObject eventObject = room.FindEventObjectByID(objectID);
            if (eventObject != null)
            {
                lootPosition = eventObject.transform.position;
            }
        }
        else if (!string.IsNullOrEmpty(hatchID))
        {
            var hatch = room.hatches.GetHatchByName(hatchID);
            if (hatch != null)
            {
                lootPosition = hatch.transform.position;
                // For a hatch, z is forced to -3 instead of the hatch's own z.
                lootPosition.z = -3f;
            }
        }

        // Offsets are added after the base is chosen. For example, a hatch at (2, 1) with offset
        // (0.5, 0) drops at (2.5, 1, -3).
        lootPosition.x += offset.x;
        lootPosition.y += offset.y;

        // A null result means no loot, and nothing is spawned.
        List<DroppedLootContainer>[] playerDrops = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot(lootTable, MonoSingleton<LandingPartyHandler>.instance.GetCrewMemberLevels(), itemCount);
        if (playerDrops == null)
            return;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            Int32 index = 0;
            foreach (var peer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
            {
                // The index follows the order of playerList, so the array from GetRandomLoot must
                // hold at least one list per player.
                List<InventoryItem> drops = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(playerDrops[index++]);
                if (peer.local)
                {
                    // The local player's loot is spawned through a coroutine started on the
                    // network manager. Other peers receive their drops through HostSend.
                    MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, drops, lootPosition, room));
                }
                else
                {
                    HostSend.WorldSync.SpawnLootInSequence(peer, drops, lootPosition, 0f);
                }
            }
        }
        else
        {
            // Without host status, only the first list is used and it is spawned locally.
            var drops = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(playerDrops[0]);
            MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, drops, lootPosition, room));
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SpawnLoot(lootTable, itemCount, entityID, objectID, hatchID, relativePosition.x, relativePosition.y, offset.x, offset.y);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
