/*
 * Stream that packs bits least significant first into a growable byte buffer. The parameterless
 * constructor makes a write-only stream, and the byte-array constructor makes a read-only stream
 * over a copy of the data, so CanRead and CanWrite are always opposite. Byte reads and writes are
 * built from eight single-bit calls that share a byte offset and a bit offset as the cursor;
 * seeking and setting the length are not supported.
 */
using System;
using System.IO;

public class BitStream : Stream {

    private const long InitialSize = 120;
    private const long Granularity = 20;

    private byte[] buffer;

    private long size;
    private long length;
    private bool isReadOnly;
    private long offset;
    private int offsetBit;

    public BitStream() {
        Resize(InitialSize);
        isReadOnly = false;
    }

    public BitStream(byte[] data) {
        // Resize rounds up past the request to a multiple of 20, so the buffer can be larger than
        // the data; length records how much is readable.
        Resize(data.Length);
        isReadOnly = true;
        length = data.Length;
        Array.Copy(data, buffer, data.Length);
    }

    public override bool CanRead {
        get { return isReadOnly; }
    }

    public override bool CanSeek {
        get { return false; }
    }

    public override bool CanWrite {
        get { return !isReadOnly; }
    }

    public override long Length {
        // In write mode a partly filled last byte counts as a whole one, e.g. offset 3 and
        // offsetBit 2 gives 4.
        get { return (isReadOnly) ? length : (offset + ((offsetBit == 0) ? 0 : 1)); }
    }

    public override long Position {
        get {
            return offset;
        }
        set {
            throw new NotSupportedException();
        }
    }

    public override void Flush() {
        // Nothing to do here
    }

    public override int Read(byte[] buffer, int offset, int count) {
        for (int i = offset, end = offset + count; i < end; i++) {
            var value = ReadByte();
            // Returns the number of bytes copied before the end of the data was reached.
            if (value < 0) { return i - offset; }
            buffer[i] = (byte)value;
        }

        return count;
    }

    public override int ReadByte() {
        var result = (byte)0;
        // Checks only the whole-byte position; ReadBit throws IOException if the data ends while
        // the eight bits are being read.
        if (offset >= length) { return -1; }

        for (var i = 0; i < 8; i++) {
            if (ReadBit()) {
                result |= (byte)(1 << i);
            }
        }

        return result;
    }

    public bool ReadBit() {
        if (!CanRead) { throw new NotSupportedException(); }
        if (offset >= length) { throw new IOException(); }

        var result = ((buffer[offset] & (1 << offsetBit)) != 0);
        if (++offsetBit > 7) { offsetBit = 0; offset++; }
        return result;
    }

    public override long Seek(long offset, SeekOrigin origin) {
        throw new NotSupportedException();
    }

    public override void SetLength(long value) {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count) {
        for (int i = offset, end = offset + count; i < end; i++) {
            WriteByte(buffer[i]);
        }
    }

    public override void WriteByte(byte value) {
        for (var i = 0; i < 8; i++) {
            WriteBit((value & (1 << i)) != 0);
        }
    }

    public void WriteBit(bool bit) {
        if (!CanWrite) { throw new NotSupportedException(); }
        // Grows the buffer when the cursor reaches its end.
        if (offset >= size) { Resize(size + 1); }

        if (bit) {
            buffer[offset] |= (byte)(1 << offsetBit);
        } else {
            buffer[offset] &= (byte)~(1 << offsetBit);
        }

        if (++offsetBit > 7) { offsetBit = 0; offset++; }
    }

    private void Resize(long requiredSize) {
        if (size >= requiredSize) { return; }
        
        // Always adds headroom, e.g. 120 becomes 140 and 141 becomes 160.
        long newSize = requiredSize + (Granularity - (requiredSize % Granularity));
        var newBuffer = new byte[newSize];

        if (buffer != null) { Array.Copy(buffer, newBuffer, size); }

        buffer = newBuffer;
        size = newSize;
    }

	/// <summary>
	/// Returns the live buffer itself, including unused tail bytes past Length.
	/// </summary>
	public byte[] GetBuffer() {
		return buffer;
	}
}
