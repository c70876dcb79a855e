/*
 * Collects host entities that need syncing into two queues, full and minimal, that hold no
 * duplicates. ProcessQueues sends each non-empty queue as one batch at intervals set by the
 * network manager's sync rates. The request methods send early when a batch grows too large.
 * RemoveEntity takes an entity out of both queues.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntitySyncer {

    private List<HostEntity> fullSyncQueue;
    private List<HostEntity> minSyncQueue;

    private float previousFullSync, previousMinSync;

    public EntitySyncer() {
        fullSyncQueue = new List<HostEntity>();
        minSyncQueue = new List<HostEntity>();
    }

    public void ProcessQueues() {
        var time = NetTime.fixedTime;
        // A timed flush waits until more than 1/fullSyncRate has passed since the last timed
        // flush. The early flushes in RequestFullSync do not reset previousFullSync.
        if (fullSyncQueue.Count != 0 && time - previousFullSync > 1/NetworkManager.instance.fullSyncRate) {
            Debug.Log(Time.time + ": Full syncing " + fullSyncQueue.Count + " entities");
            HostSend.EntitySync.FullSync(fullSyncQueue);
            fullSyncQueue.Clear();
            previousFullSync = time;
        } 
        
        if(minSyncQueue.Count != 0 && time - previousMinSync > 1/NetworkManager.instance.minSyncRate) {
            HostSend.EntitySync.MinSync(minSyncQueue);
            minSyncQueue.Clear();
            previousMinSync = time;
        }
    }

    public void RequestFullSync(HostEntity entity) {
        if (fullSyncQueue.Contains(entity)) {
            return;
        }
        fullSyncQueue.Add(entity);
        // This flushes once 10 + (count + 1) * 30 exceeds 1200. That first happens at 39 queued
        // entities: 10 + 40 * 30 = 1210.
        if((10 + (fullSyncQueue.Count+1)*30) > 1200) {
            HostSend.EntitySync.FullSync(fullSyncQueue);
            fullSyncQueue.Clear();
        }
    }

    public void RequestMinSync(HostEntity entity) {
        if (minSyncQueue.Contains(entity)) {
            return;
        }
        minSyncQueue.Add(entity);
        // data size = timestamp (uint) + entity quantity (byte) + amount of entities*(id (ushort) + IReplicable.minSyncSize (uint))
        if ((10 + (minSyncQueue.Count + 1)*20) > 1200) { //so we don't overload the packet
            HostSend.EntitySync.MinSync(minSyncQueue);
            minSyncQueue.Clear();
        }
    }

    public void RemoveEntity(HostEntity entity) {
        if (minSyncQueue.Contains(entity)) {
            minSyncQueue.Remove(entity);
        }
        if (fullSyncQueue.Contains(entity)) {
            fullSyncQueue.Remove(entity);
        }
    }

}
