/*
 * Wraps a bit stream as either a read-only packet built from received bytes or a writable packet
 * being assembled. Each read or write method checks the mode and returns a default value or does
 * nothing in the wrong one. Booleans take a single bit through the nested reader and writer, and
 * entity references use a one-bit size marker before a one or two byte ID. Create starts a packet
 * with its group and packet ID bytes.
 */
using System;
using System.IO;
using UnityEngine;
using Steamworks;

/// <summary>
/// Network data packet, used primarily for reading/writing structured data that is sent over the network.
/// </summary>
public class NetPacket
{
	public enum Reliability
	{
		unreliable,
		unreliableImmediate,
		reliable,
		reliableBuffering
	}

	bool readOnly;
	BitReader reader;
	BitWriter writer;
	BitStream stream;

	Reliability packetReliability;

	/// <summary>
	/// Both read-only constructors leave the reliability at its default, because it only matters
	/// when sending.
	/// </summary>
	public NetPacket(byte[] buffer)
	{
		readOnly = true;
		packetReliability = Reliability.reliableBuffering;
		stream = new BitStream(buffer);
		reader = new BitReader(stream);
	}

	public NetPacket(NetPacket other)
	{
		readOnly = true;
		packetReliability = Reliability.reliableBuffering;
		stream = new BitStream(other.stream.GetBuffer());
		reader = new BitReader(stream);
	}

	public NetPacket(Reliability reliability = Reliability.reliableBuffering)
	{
		readOnly = false;
		packetReliability = reliability;
		stream = new BitStream();
		writer = new BitWriter(stream);
	}

	public Reliability reliability
	{
		get { return packetReliability; }
	}

	/// <summary>
	/// Maps each reliability onto the matching Steam P2P send type. Values outside the enum fall
	/// back to reliable.
	/// </summary>
	public static EP2PSend GetP2PReliability(Reliability reliability)
	{
		switch (reliability)
		{
			case Reliability.unreliable:			return EP2PSend.k_EP2PSendUnreliable;
			case Reliability.unreliableImmediate:	return EP2PSend.k_EP2PSendUnreliableNoDelay;
			case Reliability.reliable:				return EP2PSend.k_EP2PSendReliable;
			case Reliability.reliableBuffering:		return EP2PSend.k_EP2PSendReliableWithBuffering;
		}

		return EP2PSend.k_EP2PSendReliable;
	}

	/// <summary>
	/// Closes the reader or writer that matches the packet's mode, along with the underlying
	/// stream.
	/// </summary>
	public void Destroy()
	{
		if (readOnly)
		{
			reader.Close();
			stream.Close();
			((IDisposable)reader).Dispose();
		}
		else
		{
			writer.Close();
			stream.Close();
			((IDisposable)writer).Dispose();
		}
	}

	public byte[] GetBuffer(out uint size)
	{
		size = (uint)stream.Length;
		return stream.GetBuffer();
	}

	public uint GetSize()
	{
		return (uint)stream.Length;
	}

	public char ReadChar()
	{
		if (!readOnly)
			return (char)0;

		return reader.ReadChar();
	}

	public byte ReadByte()
	{
		if (!readOnly)
			return (byte)0;

		return  reader.ReadByte();
	}

	public sbyte ReadSByte()
	{
		if (!readOnly)
			return (sbyte)0;

		return reader.ReadSByte();
	}
	
	public short ReadShort()
	{
		if (!readOnly)
			return (short)0;

		return reader.ReadInt16();
	}

	public ushort ReadUShort()
	{
		if (!readOnly)
			return (ushort)0;

		return reader.ReadUInt16();
	}

	public int ReadInt()
	{
		if (!readOnly)
			return 0;

		return reader.ReadInt32();
	}
	
	public uint ReadUInt()
	{
		if (!readOnly)
			return (uint)0;

		return reader.ReadUInt32();
	}

	public long ReadLong()
	{
		if (!readOnly)
			return (long)0;

		return reader.ReadInt64();
	}

	public ulong ReadULong()
	{
		if (!readOnly)
			return (ulong)0;

		return reader.ReadUInt64();
	}

	public float ReadFloat()
	{
		if (!readOnly)
			return (float)0;

		return reader.ReadSingle();
	}

	public bool ReadBool()
	{
		if (!readOnly)
			return false;

		return reader.ReadBoolean();
	}

	public string ReadString()
	{
		if (!readOnly)
			return string.Empty;

		return reader.ReadString();
	}

	public Vector2 ReadVector2()
	{
		Vector2 vector = Vector2.zero;
		if (!readOnly)
			return vector;

		vector.x = reader.ReadSingle();
		vector.y = reader.ReadSingle();

		return vector;
	}

	public Vector3 ReadVector3()
	{
		Vector3 vector = Vector3.zero;
		if (!readOnly)
			return vector;

		vector.x = reader.ReadSingle();
		vector.y = reader.ReadSingle();
		vector.z = reader.ReadSingle();

		return vector;
	}

	public Color ReadColor()
	{
		Color color = Color.black;
		if (!readOnly)
			return color;

		// Each channel byte is divided by 255, so 128 reads back as about 0.502. Alpha keeps
		// Color.black's value of 1.
		color.r = (float)reader.ReadByte() / byte.MaxValue;
		color.g = (float)reader.ReadByte() / byte.MaxValue;
		color.b = (float)reader.ReadByte() / byte.MaxValue;

		return color;
	}

	public GameEntity ReadEntity()
	{
		if (!readOnly)
			return null;

		ushort id = ushort.MaxValue;
		return ReadEntity(out id);
	}

	public GameEntity ReadEntity(out ushort id)
	{
		GameEntity entity = null;
		id = ushort.MaxValue;

		if (!readOnly)
			return entity;

		// A clear marker bit means a one-byte ID follows, and a set bit means a two-byte ID
		// follows, matching the Write overloads for entities.
		if (!reader.ReadBoolean())
			id = reader.ReadByte();
		else
			id = reader.ReadUInt16();

		// Without a SyncManager instance, the ID is still read but the returned entity is null.
		if (SyncManager.instance != null)
			entity = SyncManager.instance.FindSyncObject(id) as GameEntity;

		return entity;
	}

	public BitField ReadBitField()
	{
		if (!readOnly)
			return null;

		uint size = reader.ReadUInt32();
		long remainingBytes = stream.Length - stream.Position;
		// size counts bits, so it is rounded up to bytes: a size of 10 needs (10+7)/8 = 2 bytes.
		// Anything larger than what remains throws before the field is allocated.
		if (((long)size + 7) / 8 > remainingBytes)
			throw new EndOfStreamException("Bit field size exceeds remaining packet data");

		BitField field = new BitField(size);
		field.SetData(reader.ReadBytes((int)field.length));

		return field;
	}

	public void Write(char value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(sbyte value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(byte value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(short value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(ushort value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(int value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}
	
	public void Write(uint value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(long value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(ulong value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(float value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(bool value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(string value)
	{
		if (readOnly)
			return;

		writer.Write(value);
	}

	public void Write(Vector2 vector)
	{
		if (readOnly)
			return;

		writer.Write(vector.x);
		writer.Write(vector.y);
	}

	public void Write(Vector3 vector)
	{
		if (readOnly)
			return;

		writer.Write(vector.x);
		writer.Write(vector.y);
		writer.Write(vector.z);
	}

	public void Write(Color color)
	{
		if (readOnly)
			return;

		// Each channel is scaled by 255 and truncated, so 0.5 becomes 127.5 and is written as 127.
		writer.Write((byte)(byte.MaxValue * color.r));
		writer.Write((byte)(byte.MaxValue * color.g));
		writer.Write((byte)(byte.MaxValue * color.b));
	}

	public void Write(GameEntity entity)
	{
		if (readOnly)
			return;

		// A null entity is written with ID 65535, which takes the two-byte form. IDs 0 through 255
		// fit in one byte, while an ID such as 300 costs a marker bit plus two bytes.
		ushort id = entity != null ? entity.id : ushort.MaxValue;
		if (id < 256)
		{
			writer.Write(false); //single byte
			writer.Write((byte)(id & byte.MaxValue));
		}
		else
		{
			writer.Write(true); //two bytes
			writer.Write(id);
		}
	}

	public void Write(ISyncObject obj)
	{
		if (readOnly)
			return;

		ushort id = obj != null ? obj.id : ushort.MaxValue;
		if (id < 256)
		{
			writer.Write(false); //single byte
			writer.Write((byte)(id & byte.MaxValue));
		}
		else
		{
			writer.Write(true); //two bytes
			writer.Write(id);
		}
	}

	public void Write(BitField field)
	{
		if (readOnly)
			return;

		// Writes the size followed by the raw data, which is the layout ReadBitField expects.
		writer.Write(field.size);
		writer.Write(field.GetData());
	}

	/// <summary>
	/// Every packet begins with a group byte and then an ID byte, so packet IDs must fit in 0 to
	/// 255.
	/// </summary>
	public static NetPacket Create(PacketGroup group, Enum packetID, Reliability reliability = Reliability.reliable)
	{
		NetPacket p = new NetPacket(reliability);

		p.Write((byte)group);
		p.Write((byte)Convert.ToInt32(packetID));

		return p;
	}

	/// <summary>
	/// Reads booleans as single bits.
	/// </summary>
	class BitReader : BinaryReader
	{
		public BitReader(BitStream stream) : base(stream) {}

		/// <summary>
		/// Reads one bit from the stream instead of a full byte.
		/// </summary>
		public override bool ReadBoolean()
		{
			return ((BitStream)BaseStream).ReadBit();
		}
	}

	/// <summary>
	/// Writes booleans as single bits.
	/// </summary>
	class BitWriter : BinaryWriter
	{
		public BitWriter(BitStream stream) : base(stream) {}

		public override void Write(bool value)
		{
			((BitStream)BaseStream).WriteBit(value);
		}
	}
}
