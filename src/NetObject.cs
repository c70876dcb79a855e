using UnityEngine;

/// <summary>
/// General network object, managed by the NetObjectManager.
/// Class only contains data that is shared among all object types.
/// </summary>
public abstract class NetObject : MonoBehaviour
{
	/// <summary>
	/// 255 marks an object with no slot; the manager never assigns it.
	/// </summary>
	public const byte InvalidID = byte.MaxValue;

	protected byte networkID = InvalidID;
	protected float previousSync = 0f;

	public byte id
	{
		get { return networkID; }
	}

	protected float interpolationFactor
	{
		// Runs from 0 to 1 over one SyncInterval (0.05 s) after the last received sync, then holds
		// at 1.
		get { return Mathf.Min(1f, (Time.fixedTime - previousSync) / NetObjectManager<NetObject>.SyncInterval); }
	}

	protected bool hasReceivedSyncData
	{
		// A value of 0 means no sync data yet, which ResetPooledObject restores.
		get { return previousSync != 0f; }
	}

	public void SetID(byte id)
	{
		networkID = id;
	}

	/// <summary>
	/// Serializes data to be transmitted to the peer(s).
	/// </summary>
	public virtual void Serialize(NetPacket p) {}

	/// <summary>
	/// Deserializes data from packet.
	/// </summary>
	public virtual void Deserialize(NetPacket p)
	{
		previousSync = Time.fixedTime;
	}

	/// <summary>
	/// Creates or finds the existing object and prepares it for net data to be
	/// passed into it.
	/// </summary>
	public abstract void CreateObject(byte objectID = InvalidID);

	/// <summary>
	/// Removes the object from the scene and resets it.
	/// </summary>
	public abstract void DestroyObject();

	public virtual void ResetPooledObject()
	{
		previousSync = 0f;
		networkID = InvalidID;
	}
}
