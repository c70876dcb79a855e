/// <summary>
/// Packs a fixed number of booleans into a byte array, eight per byte with the least significant
/// bit first; both indexers forward to GetBit and SetBit, and GetData and SetData copy the raw
/// bytes out and in.
/// </summary>
public class BitField {
	
	/* Number of bits */
	private uint fieldSize;
	
	/* Length in bytes */
	private uint fieldLength;
	
	/* Where the data is stored */
	private byte[] field;
	
	public BitField(uint maxItems) {
		// Set initial size
		fieldSize = maxItems;
		// Rounds up to whole bytes, e.g. 10 bits gives (10+7)/8 = 2 bytes.
		fieldLength = (maxItems+7)/8;
		field = new byte[fieldLength];
	}
	
	public uint size {
		get {
			return fieldSize;
		}
	}
	
	public uint length {
		get {
			return fieldLength;
		}
	}
	
	public bool this[int index] {
		get {
			return GetBit(index);
		}
		set {
			SetBit(index, value);
		}
	}
	
	public bool this[uint index] {
		get {
			return GetBit((int)index);
		}
		set {
			SetBit((int)index, value);
		}
	}
	
	public bool GetBit(int index) {
		int byteIndex = index / 8;
		int bitIndex = index - byteIndex*8;
		return ((field[byteIndex] & (1 << bitIndex)) != 0);
	}
	
	public void SetBit(int index, bool value) {
		int byteIndex = index / 8;
		int bitIndex = index - byteIndex*8;
		
		if( value ) {
			field[byteIndex] = (byte)(field[byteIndex] | (1 << bitIndex));
		} else {
			field[byteIndex] = (byte)(field[byteIndex] & ~(1 << bitIndex));
		}
	}
	
	public byte[] GetData() {
		return (byte[])field.Clone();
	}
	
	public void SetData(byte[] values) {
		// Copies only the overlapping prefix: extra input is dropped, and a shorter input leaves
		// the remaining bytes unchanged.
		for(int i=0; i<field.Length && i<values.Length; ++i) {
			field[i] = values[i];
		}
	}
}
