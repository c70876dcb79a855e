using Xunit;

public class BitStreamTests {
  [Fact]
  public void BitsAndBytesReadBackInTheOrderWritten() {
    var writer = new BitStream();
    writer.WriteBit(true);
    writer.WriteByte(0xA5);
    writer.WriteBit(false);
    writer.WriteBit(true);
    // Eleven bits were written (1 + 8 + 2), so a Length of 2 means it counts bytes and rounds a
    // partial last byte up.
    Assert.Equal(2, writer.Length);

    var reader = new BitStream(writer.GetBuffer());
    Assert.True(reader.ReadBit());
    // This byte starts one bit in, so it spans two buffer bytes.
    Assert.Equal(0xA5, reader.ReadByte());
    Assert.False(reader.ReadBit());
    Assert.True(reader.ReadBit());

    // Read from bytes, the stream ends where the bytes end.
    var bytes = new BitStream(new byte[] { 0xA5 });
    // Only one of the four requested bytes exists, so Read returns 1.
    Assert.Equal(1, bytes.Read(new byte[4], 0, 4));
    Assert.Equal(-1, bytes.ReadByte());
  }
}
