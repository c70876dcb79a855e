using Xunit;

public class BitStreamTests {
  [Fact]
  public void BitsAndBytesReadBackInTheOrderWritten() {
    var writer = new BitStream();
    writer.WriteBit(true);
    writer.WriteByte(0xA5);
    writer.WriteBit(false);
    writer.WriteBit(true);
    Assert.Equal(2, writer.Length);

    var reader = new BitStream(writer.GetBuffer());
    Assert.True(reader.ReadBit());
    Assert.Equal(0xA5, reader.ReadByte());
    Assert.False(reader.ReadBit());
    Assert.True(reader.ReadBit());
  }
}
