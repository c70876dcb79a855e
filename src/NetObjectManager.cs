/*
 * Tracks network objects of one type in a fixed table indexed by their byte ID, with a list that
 * keeps insertion order. On the host, Process calls the registered sync method once every
 * SyncInterval seconds while any object is managed. WriteSnapshot writes a count followed by each
 * object's ID and payload, and ReadSnapshot looks up each ID and lets that object deserialize its
 * own payload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager for network objects.
/// </summary>
public class NetObjectManager<T> : Singleton<NetObjectManager<T>> where T : NetObject
{
	/// <summary>
	/// IDs run from 0 to 254, because 255 is reserved as the invalid ID, which also keeps the
	/// written count within one byte.
	/// </summary>
	const byte MaxObjects = NetObject.InvalidID;
	public const float SyncInterval = 0.05f;

	T[] activeObjects;
	List<T> objectList;

	protected float nextSyncUpdate = 0f;
	Action syncMethod;

	public NetObjectManager()
	{
		activeObjects = new T[MaxObjects];
		objectList = new List<T>();
	}

	protected override void Destroy()
	{
		activeObjects = null;
		objectList = null;
	}

	/// <summary>
	/// Adds a new object to be managed, optionally providing a pre-defined object ID
	/// </summary>
	public void Add(T obj, byte id = NetObject.InvalidID)
	{
		if (id != NetObject.InvalidID)
		{
			obj.SetID(id);
			activeObjects[id] = obj;
			objectList.Add(obj);
		}
		else
		{
			// The lowest free slot wins. When all 255 slots are taken, the object gets no ID and
			// is not added.
			for (byte i = 0; i < MaxObjects; i++)
			{
				if (activeObjects[i] == null)
				{
					obj.SetID(i);
					activeObjects[i] = obj;
					objectList.Add(obj);
					break;
				}
			}
		}

		// Adding the first object pushes the first sync one interval ahead, at fixedTime + 0.05.
		if (objectList.Count == 1)
			nextSyncUpdate = Time.fixedTime + SyncInterval;
	}

	/// <summary>
	/// Removes an object from being externally managed.
	/// </summary>
	public void Remove(T obj)
	{
		if (obj != null && obj.id < MaxObjects)
		{
			if (objectList.Contains(obj))
				objectList.Remove(obj);

			if (activeObjects[obj.id] == obj)
				activeObjects[obj.id] = null;

			obj.SetID(NetObject.InvalidID);
		}
	}

	public T GetObject(byte id)
	{
		if (id < MaxObjects)
			return activeObjects[id];

		return null;
	}

	public void Process()
	{
		if (!NetworkManager.instance.isHost)
			return;

		if (syncMethod == null)
			return;

		if (objectList.Count == 0)
			return;

		float fixedTime = Time.fixedTime;
		if (fixedTime < nextSyncUpdate)
			return;

		syncMethod();
		nextSyncUpdate = fixedTime + SyncInterval;
	}

	public void WriteSnapshot(NetPacket p)
	{
		p.Write((byte)objectList.Count);
		foreach (NetObject obj in objectList)
		{
			p.Write(obj.id);
			obj.Serialize(p);
		}
	}

	public void ReadSnapshot(NetPacket p)
	{
		byte objectCount = p.ReadByte();
		for (byte i = 0; i < objectCount; i++)
		{
			byte id = p.ReadByte();
			T obj = GetObject(id);
			// An unknown ID ends reading, because the size of its payload is unknown and the
			// remaining entries cannot be located.
			if (obj == null)
				return;

			obj.Deserialize(p);
		}
	}

	public void SetSyncMethod(Action snapshotMethod)
	{
		syncMethod = snapshotMethod;
	}
}
