/*
 * Base for delta-encoded snapshots: subclasses define comparison, copying and serialization. The
 * helpers write a change flag, followed by the value only when it differs, and the matching
 * readers return the previous value when the flag is false. Booleans skip the flag and are written
 * in full.
 */
using UnityEngine;

public abstract class SyncSnapshot
{
	public readonly uint index;

	public float time;

	public abstract bool HasChanged(SyncSnapshot other);

	public abstract void Clone(SyncSnapshot other);

	public abstract void DeltaCompress(NetPacket p, SyncSnapshot previous);

	public abstract void DeltaUncompress(NetPacket p, SyncSnapshot previous);

	public SyncSnapshot(uint snapshotIndex)
	{
		index = snapshotIndex;
		// Stamps the local fixed time at creation.
		time = NetTime.localFixedTime;
	}

	protected bool HasValueChanged(float x, float y, NetPacket p = null)
	{
		// Uses Mathf.Approximately, so differences within float tolerance count as unchanged and
		// are not sent.
		return !Mathf.Approximately(x, y);
	}

	protected bool HasValueChanged(Vector2 v1, Vector2 v2)
	{
		return HasValueChanged(v1.x, v2.x) || HasValueChanged(v1.y, v2.y);
	}

	protected bool HasValueChanged(bool x, bool y)
	{
		return x != y;
	}

	protected bool HasValueChanged(ushort x, ushort y)
	{
		return x != y;
	}

	protected void DeltaCompress(NetPacket p, float value, float oldValue, bool? writeCondition = null, Compressor<float, byte> compressor = null)
	{
		// A false writeCondition is written as "unchanged", so the reader keeps its previous
		// value.
		bool changed = (!writeCondition.HasValue || writeCondition.Value) && HasValueChanged(value, oldValue);
		p.Write(changed);
		if (changed)
		{
			// The byte compressor trades precision for size. The reader must pass the same
			// compressor, because the packet does not record which form was used.
			if (compressor != null)
			{
				p.Write(compressor.Compress(value));
			}
			else
			{
				p.Write(value);
			}
		}
	}

	protected void DeltaCompressPosition(NetPacket p, float value, float oldValue, bool? writeCondition = null, Compressor<float, ushort> compressor = null)
	{
		bool changed = (!writeCondition.HasValue || writeCondition.Value) && HasValueChanged(value, oldValue);
		p.Write(changed);
		if (changed)
		{
			if (compressor != null)
			{
				p.Write(compressor.Compress(value));
			}
			else
			{
				p.Write(value);
			}
		}
	}

	protected void DeltaCompressUshort(NetPacket p, ushort value, ushort oldValue, bool? writeCondition = null)
	{
		bool changed = (!writeCondition.HasValue || writeCondition.Value) && HasValueChanged(value, oldValue);
		p.Write(changed);
		if (changed)
		{
			p.Write(value);
		}
	}

	protected void DeltaCompress(NetPacket p, bool value, bool oldValue, bool? writeCondition = null)
	{
		// The bool is written in full regardless of oldValue or writeCondition, so no change flag
		// precedes it.
		p.Write(value);
	}

	protected float DeltaUncompress(NetPacket p, float previous, Compressor<float, byte> compressor = null)
	{
		float result = previous;
		if (p.ReadBool())
		{
			if (compressor != null)
			{
				result = compressor.Decompress(p.ReadByte());
			}
			else
			{
				result = p.ReadFloat();
			}
		}
		return result;
	}

	protected float DeltaUncompressPosition(NetPacket p, float previous, Compressor<float, ushort> compressor = null)
	{
		float result = previous;
		if (p.ReadBool())
		{
			if (compressor != null)
			{
				result = compressor.Decompress(p.ReadUShort());
			}
			else
			{
				result = p.ReadFloat();
			}
		}
		return result;
	}

	protected ushort DeltaUncompressUshort(NetPacket p, ushort previous)
	{
		ushort result = previous;
		if (p.ReadBool())
		{
			result = p.ReadUShort();
		}
		return result;
	}

	protected bool DeltaUncompress(NetPacket p, bool previous)
	{
		return p.ReadBool();
	}
}
