/*
 * Packs floats from a fixed range into one or two bytes for network transfer and unpacks them.
 * Each value is clamped to [min, max], scaled to 0..255 or 0..65535, and truncated. Decompression
 * scales back linearly, so a value in range returns within one step of the original. The static
 * instances fix the range for each kind of value sent.
 */
using UnityEngine;

public abstract class Compressor<T, U>
{
	protected float minValue, maxValue;
	public abstract U Compress(T value);
	public abstract T Decompress(U value);

	public Compressor(float min, float max)
	{
		minValue = min;
		maxValue = max;
	}
}

public class NetCompression : Singleton<NetCompression> 
{
	public class FloatToByteCompressor : Compressor<float, byte>
	{
		public FloatToByteCompressor(float min, float max) : base(min, max) { }

		public override byte Compress(float value)
		{
			// For Velocity (-2 to 2), an input of 0 maps to 0.5 × 255 = 127.5, which truncates to
			// 127. That decompresses to about -0.008.
			return (byte)(255 * Mathf.Clamp01((value - minValue) / (maxValue - minValue)));
		}

		public override float Decompress(byte value)
		{
			return minValue + ((float)value / 255f) * (maxValue - minValue);
		}
	}

	public class FloatToUshortCompressor : Compressor<float, ushort>
	{
		public FloatToUshortCompressor(float min, float max) : base(min, max) { }

		public override ushort Compress(float value)
		{
			return (ushort)(65535 * Mathf.Clamp01((value - minValue) / (maxValue - minValue)));
		}

		public override float Decompress(ushort value)
		{
			return minValue + ((float)value / 65535f) * (maxValue - minValue);
		}
	}

	public static readonly Compressor<float, byte> FloorOffset = new FloatToByteCompressor(0f, 0.66f);
	public static readonly Compressor<float, byte> Depth = new FloatToByteCompressor(-5f, 0f);
	public static readonly Compressor<float, byte> Progress = new FloatToByteCompressor(0f, 1f);
	public static readonly Compressor<float, byte> Velocity = new FloatToByteCompressor(-2f, 2f);
	public static readonly Compressor<float, byte> Angle = new FloatToByteCompressor(0f, 360f);
	/// <summary>
	/// Covers -100 to 100 in 65535 steps of about 0.003. Positions outside the range are clamped to
	/// the ends.
	/// </summary>
	public static Compressor<float, ushort> Position = new FloatToUshortCompressor(-100f, 100f);
}
