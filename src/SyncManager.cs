/*
 * Keeps a list of sync objects indexed by network ID and runs replication on each fixed step. On
 * the host, at fullSyncRate, every object that needs syncing builds a snapshot and delta-writes it
 * into one pending packet per remote player. Each delta is taken against the last snapshot that
 * player acknowledged, and the packets are then flushed with a terminator before the index
 * advances. On a client, ReadSnapshot applies incoming packets and acknowledges them, while
 * Process only runs interpolation. One static instance is tracked through instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SyncManager
{
	public const ushort InvalidNetworkID = ushort.MaxValue;

	/// <summary>
	/// Network ID that marks the end of an object list in a snapshot packet.
	/// </summary>
	public const ushort TerminateObjectList = ushort.MaxValue - 1;

	private static SyncManager myInstance;

	private List<ISyncObject> objects;

	private uint snapshotIndex;

	/// <summary>
	/// Last snapshot index each player acknowledged, indexed by player.id; this array and
	/// snapshotPackets have four slots, so player IDs must stay below 4.
	/// </summary>
	private uint[] previousSnapshots;

	/// <summary>
	/// Pending outgoing packet per player.id, null when nothing has been written since the last
	/// flush.
	/// </summary>
	private NetPacket[] snapshotPackets;

	private float previousSnapshotTime;

	public static SyncManager instance => myInstance;

	public SyncManager()
	{
		if (myInstance == null)
		{
			myInstance = this;
		}
		objects = new List<ISyncObject>();
		previousSnapshots = new uint[4];
		snapshotPackets = new NetPacket[4];
	}

	~SyncManager()
	{
		if (myInstance == this)
		{
			myInstance = null;
		}
	}

	public static SyncManager CreateInstance()
	{
		if (myInstance == null)
		{
			return new SyncManager();
		}
		return myInstance;
	}

	public static void DestroyInstance()
	{
		if (myInstance != null)
		{
			myInstance = null;
		}
	}

	/// <summary>
	/// Without an explicit ID the object is appended at the end. With one, the list is padded with
	/// nulls up to that index, and any object already there is replaced.
	/// </summary>
	public void AddSyncObject(ISyncObject syncObject, ushort networkID = ushort.MaxValue)
	{
		if (networkID == ushort.MaxValue)
		{
			networkID = FindFreeIndex();
		}
		while (objects.Count <= networkID)
		{
			objects.Add(null);
		}
		objects[networkID] = syncObject;
		syncObject.SetNetworkID(networkID);
		syncObject.InitializeSyncStuff();
	}

	public void RemoveSyncObject(ISyncObject syncObject)
	{
		if (syncObject.id < objects.Count)
		{
			objects[syncObject.id] = null;
			syncObject.SetNetworkID(ushort.MaxValue);
		}
	}

	public ISyncObject FindSyncObject(ushort index)
	{
		if (index < objects.Count)
		{
			return objects[index];
		}
		return null;
	}

	/// <summary>
	/// Always the current count, so slots freed by RemoveSyncObject are never reused.
	/// </summary>
	private ushort FindFreeIndex()
	{
		return (ushort)objects.Count;
	}

	public void Process()
	{
		// Nothing syncs while the ship builder is active.
		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
		{
			return;
		}
		float now = NetTime.fixedTime;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			// Sends at most once per 1/fullSyncRate seconds; at a rate of 20 that is once every
			// 0.05 s of NetTime.
			if (!(now >= previousSnapshotTime + 1f / MonoSingletonMultiScene<NetworkManager>.instance.fullSyncRate))
			{
				return;
			}
			using (List<ISyncObject>.Enumerator enumerator = objects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ISyncObject syncObject = enumerator.Current;
					if (syncObject != null && syncObject.RequiresSyncing())
					{
						syncObject.CreateSnapshot(snapshotIndex, 0f);
						foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.host.playerList)
						{
							if (!player.local)
							{
								WriteObjectToSnapshot(player, syncObject);
							}
						}
					}
				}
			}
			foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.host.playerList)
			{
				if (!player.local)
				{
					FlushSnapshotPacket(player);
				}
			}
			previousSnapshotTime = now;
			snapshotIndex++;
		}
		else
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				return;
			}
			using (List<ISyncObject>.Enumerator enumerator = objects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ISyncObject syncObject = enumerator.Current;
					if (syncObject != null && syncObject.RequiresSyncing())
					{
						syncObject.ProcessInterpolation();
					}
				}
			}
		}
	}

	private void WriteObjectToSnapshot(NetPlayer player, ISyncObject syncObject)
	{
		NetPacket netPacket = CreateOrGetSnapshotPacket(player);
		// Keeps each packet under 1200 bytes, counting the object's declared maximum snapshot size
		// and 12 extra bytes. When the object would not fit, the packet is sent and a new one with
		// the same index is started.
		if ((long)netPacket.GetSize() + syncObject.snapshotMaxSize + 12 >= 1200)
		{
			FlushSnapshotPacket(player);
			netPacket = CreateOrGetSnapshotPacket(player);
			Debug.LogWarning("Snapshot " + snapshotIndex + " for player " + player.name + " is fragmented, this might lead to data loss!");
		}
		netPacket.Write(syncObject);
		// The baseline is the player's last acknowledged index, so deltas stay decodable even if
		// later packets were lost.
		syncObject.WriteSnapshot(netPacket, previousSnapshots[player.id]);
	}

	public void ReadSnapshot(NetPacket p)
	{
		bool discardedData = false;
		uint receivedIndex = p.ReadUInt();
		p.ReadFloat();
		// Older snapshots are ignored; an equal index is still read, so every fragment of the same
		// snapshot is applied.
		if (receivedIndex >= snapshotIndex)
		{
			snapshotIndex = receivedIndex;
			while (true)
			{
				ushort objectNetworkID;
				GameEntity gameEntity = p.ReadEntity(out objectNetworkID);
				if (!(gameEntity == null))
				{
					gameEntity.CreateSnapshot(snapshotIndex, 0f);
					gameEntity.ReadSnapshot(p);
					continue;
				}
				if (objectNetworkID == TerminateObjectList)
				{
					break;
				}
				Debug.LogError("Entity ID " + objectNetworkID + " does not exist in snapshot " + snapshotIndex + ", discarding the data...");
				discardedData = true;
				// Data for an unknown entity is still parsed into a throwaway snapshot, so the
				// reader stays aligned with the next object.
				if (p.ReadBool())
				{
					new GameEntitySnapshot(null, 0u).DeltaUncompress(p, GameEntitySnapshot.Empty);
				}
			}
			// Only a fully applied snapshot is acknowledged; otherwise the host keeps using an
			// older baseline.
			if (!discardedData)
			{
				ClientSend.EntitySync.WorldSnapshotAck(snapshotIndex);
			}
		}
	}

	private NetPacket CreateOrGetSnapshotPacket(NetPlayer player)
	{
		if (snapshotPackets[player.id] != null)
		{
			return snapshotPackets[player.id];
		}
		NetPacket netPacket = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.worldSnapshot, NetPacket.Reliability.unreliableImmediate);
		netPacket.Write(snapshotIndex);
		netPacket.Write(Time.fixedTime);
		snapshotPackets[player.id] = netPacket;
		return netPacket;
	}

	private void FlushSnapshotPacket(NetPlayer player)
	{
		NetPacket netPacket = snapshotPackets[player.id];
		if (netPacket != null)
		{
			netPacket.Write(true);
			netPacket.Write(TerminateObjectList);
			MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, netPacket);
			snapshotPackets[player.id] = null;
		}
	}

	public void PlayerAcknowledgeSnapshot(NetPlayer player, uint snapshot)
	{
		// Acknowledgements only move forward, so a late ack for an older snapshot is ignored.
		if (previousSnapshots[player.id] < snapshot)
		{
			previousSnapshots[player.id] = snapshot;
		}
	}
}
