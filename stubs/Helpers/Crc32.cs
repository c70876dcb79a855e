// Stand-in for the Crc32 helper that DataHandler.cs checksums the data files with; hands on to
// System.IO.Hashing's CRC-32.
public class Crc32
{
    public static uint Compute(byte[] buffer)
    {
        return System.IO.Hashing.Crc32.HashToUInt32(buffer);
    }
}
