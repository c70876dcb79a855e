/*
 * Reads and writes versioned binary save files on local disk or through Steam Remote Storage. Each
 * file has a fixed header followed by fields that belong to the header type. Load or Save puts the
 * object into read or write mode, and Close releases the streams and returns it to the idle mode
 * so Load or Save may be called again. The header type T holds the common fields and, through its
 * Read and Write overrides, moves its own fields with the internal Read and Write overloads, which
 * share this object's single reader or writer. Cloud saves are buffered in memory and handed to
 * Steam only on Close.
 */
using System;
using System.IO;

using Steamworks;

/// <summary>
/// T must derive from the nested Header and have a parameterless constructor so the constructor
/// below can create it.
/// </summary>
public class SaveFile <T> where T : SaveFile<T>.Header,new() {
	// fields
	private string fileName;
	private T myHeader;
	private bool isCloudFile;
	
	/// <summary>
	/// Load and Save refuse to run unless this is none, so a file cannot be opened twice without a
	/// Close in between.
	/// </summary>
	private Mode mode;
	/// <summary>
	/// Used for local files; Close closes whichever of these two streams is non-null.
	/// </summary>
	private FileStream fileStream;
	/// <summary>
	/// Used for cloud files, as the read buffer on load and the write buffer on save.
	/// </summary>
	private MemoryStream memoryStream;
	private BinaryReader reader;
	private BinaryWriter writer;

	// constructor
	public SaveFile(string file, bool cloud) {
		fileName = file;
		isCloudFile = cloud;
		
		myHeader = new T();
		// The back-reference lets the header's Read and Write overrides call this file's internal
		// Read and Write overloads.
		myHeader.SetFile(this);
	}
	
	// properties
	public string name {
		get { return fileName; }
	}

	public T header {
		get { return myHeader; }
	}
	
	public bool hasBeenOpenedForLoading {
		// True only between a successful Load and the next Close.
		get { return mode == Mode.read; }
	}
	
	public bool cloudFile {
		get { return isCloudFile; }
	}

	// methods
	public bool Load() {
		if(mode != Mode.none) {
			return false;
		}
		
		if(isCloudFile) {	// steam cloud system
			return LoadCloudFile();
		}

		return LoadLocalFile();
	}
	
	/// <summary>
	/// Local files only: checks the header, then returns the whole raw file, header included,
	/// without entering read mode. It closes its own streams.
	/// </summary>
	public byte[] LoadAndReturnBytes() {
		if(mode != Mode.none || isCloudFile) {
			return null;
		}

		if(!File.Exists(fileName)) {
			return null;
		}
		
		fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
		if(fileStream == null) {
			return null;
		}
		
		reader = new BinaryReader(fileStream);
		// LoadHeader fills myHeader as a side effect and rejects files without the SAVE tag before
		// any copying.
		if(!LoadHeader()) {
			fileStream.Close();
			return null;
		}
		// LoadHeader moved the position past the header, so rewind to copy from the first byte.
		fileStream.Seek(0, SeekOrigin.Begin);
		
		using(MemoryStream ms = new MemoryStream()) {
			byte[] chunk = new byte[4096];
			int bytesRead;
			// Copies in 4096-byte chunks until Read returns 0 at end of stream.
			while((bytesRead=reader.Read(chunk, 0, chunk.Length)) != 0) {
				ms.Write(chunk, 0, bytesRead);
			}
			
			reader.Close();
			fileStream.Close();
			reader.Dispose();
			return ms.ToArray();
		}
	}

	private bool LoadLocalFile() {	// not using steam
		if(!File.Exists(fileName)) {
			return false;
		}
		
		fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
		if(fileStream == null) {
			return false;
		}
		
		reader = new BinaryReader(fileStream);
		if(!LoadHeader()) {
			fileStream.Close();
			return false;
		}
		
		// Mode is set only after the header parsed, so a failed load leaves the object idle.
		mode = Mode.read;
		return true;
	}

	private bool LoadCloudFile() {
		if(!SteamRemoteStorage.FileExists(fileName)) {
			return false;
		}
		
		int fileSize = SteamRemoteStorage.GetFileSize(fileName);
		// An empty cloud file is treated as if it were missing.
		if(fileSize == 0) {
			return false;
		}
		
		byte[] data = new byte[fileSize];
		int bytesRead = SteamRemoteStorage.FileRead(fileName, data, fileSize);
		if(bytesRead == 0) {
			return false;
		}
		
		// The whole cloud file is read into memory first, so the field reads never go back to
		// Steam.
		memoryStream = new MemoryStream(data);
		if(memoryStream == null) {
			return false;
		}
		
		reader = new BinaryReader(memoryStream);
		if(!LoadHeader()) {
			memoryStream.Close();
			return false;
		}
		
		mode = Mode.read;
		return true;
	}

	/// <summary>
	/// Writes the header at once; the caller then writes its fields and must call Close, because
	/// for cloud files nothing reaches Steam before that.
	/// </summary>
	public bool Save(string saveName, long playTime) {
		if(mode != Mode.none) {
			return false;
		}

		if(cloudFile) {
			// write to memory stream and write to the cloud when we are closed
			memoryStream = new MemoryStream();
			if(memoryStream == null) {
				return false;
			}
			
			writer = new BinaryWriter(memoryStream);
		}
		else {
			// open or create the file to write to
			fileStream = File.Open(fileName, FileMode.Create);
			if(fileStream == null) {
				return false;
			}
			
			// create a binary writer for this stream
			writer = new BinaryWriter(fileStream);
		}

		// save the common data (the header)
		myHeader.version = 91;
		// The version stamped above is what later loads compare against the version arguments of
		// the Read overloads. saveDate is local time in DateTime ticks.
		myHeader.saveDate = DateTime.Now.Ticks;
		myHeader.playTime = playTime;
		myHeader.saveName = saveName;
		SaveHeader();

		mode = Mode.write;
		return true;
	}

	/// <summary>
	/// Cloud only. The MemoryStream wraps the given array at position 0, so Close uploads that
	/// array's full contents, including any bytes written over it in between.
	/// </summary>
	internal bool Save(byte[] dataToWrite) {
		if(mode != Mode.none || !cloudFile) {
			return false;
		}
		
		// write to memory stream and write to the cloud when we are closed
		memoryStream = new MemoryStream(dataToWrite);
		if(memoryStream == null) {
			return false;
		}

		writer = new BinaryWriter(memoryStream);

		mode = Mode.write;
		return true;
	}

	private bool LoadHeader() {
		// specific to unique SaveFile<T> class due to unique header
		byte[] characters = reader.ReadBytes(4);
		// A file shorter than the four tag bytes is rejected.
		if(characters.Length < 4) {
			return false;
		}
		if(characters[0] != 'S' || characters[1] != 'A' || characters[2] != 'V' || characters[3] != 'E') {
			return false;
		}
		
		// The order must match SaveHeader exactly: tag, Int32 version, Int64 date, Int64 play
		// time, then a length-prefixed string.
		myHeader.version = reader.ReadInt32();
		myHeader.saveDate = reader.ReadInt64();
		myHeader.playTime = reader.ReadInt64();
		myHeader.saveName = reader.ReadString();

		// The subclass reads its own fields next, and they may depend on the version just read.
		myHeader.Read();

		return true;
	}
	
	private void SaveHeader() {
		// BinaryWriter's default UTF-8 encoding writes these ASCII chars as one byte each,
		// matching the 4-byte ReadBytes check in LoadHeader.
		writer.Write(new char[4] { 'S', 'A', 'V', 'E' });
		writer.Write(myHeader.version);
		writer.Write(myHeader.saveDate);
		writer.Write(myHeader.playTime);
		writer.Write(myHeader.saveName);

		myHeader.Write();
	}

	public void Close() {
		switch(mode) {
			case Mode.read: {
				reader.Close();
				if(fileStream != null) {
					fileStream.Close();
				}
				if(memoryStream != null) {
					memoryStream.Close();
				}
				reader.Dispose();
				break;
			}
			
			case Mode.write: {
				// BinaryWriter.Close also closes the stream under it. MemoryStream.ToArray still
				// works after that, so the cloud upload below gets the buffered bytes.
				writer.Close();
				if(fileStream != null) {
					fileStream.Close();
				}
				if(memoryStream != null) {
					if(cloudFile) {
						// give the data to the steam cloud system
						byte[] dataToWrite = memoryStream.ToArray();
						SteamRemoteStorage.FileWrite(fileName, dataToWrite, dataToWrite.Length);
					}
					memoryStream.Close();
				}
				writer.Dispose();
				break;
			}
		}
		
		// Reset so Load or Save can be called again.
		mode = Mode.none;
	}

#region Write
	/// <summary>
	/// The Write overloads do nothing if no Save has ever created a writer.
	/// </summary>
	internal void Write(sbyte value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(char value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(short value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(int value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(byte value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(ushort value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(uint value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(float value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(bool value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	internal void Write(string value) {
		if(writer == null) { return; }
		
		writer.Write(value);
	}
	
	/// <summary>
	/// Written as x then y floats, the same order the Vector2 Read overload uses.
	/// </summary>
	internal void Write(UnityEngine.Vector2 value) {
		if(writer == null) { return; }
		
		writer.Write(value.x);
		writer.Write(value.y);
	}
	
	internal void Write(UnityEngine.Vector3 value) {
		if(writer == null) { return; }
		
		writer.Write(value.x);
		writer.Write(value.y);
		writer.Write(value.z);
	}
	
	/// <summary>
	/// Written as r, g, b, a floats, matching the Color Read overload.
	/// </summary>
	internal void Write(UnityEngine.Color color) {
		if(writer == null) { return; }
		
		writer.Write(color.r);
		writer.Write(color.g);
		writer.Write(color.b);
		writer.Write(color.a);
	}
	
	/// <summary>
	/// ReadBitfield reads this back as a UInt32 size followed by the data bytes, so the two must
	/// stay in step.
	/// </summary>
	internal void Write(BitField value) {
		if(writer == null) { return; }
		
		writer.Write(value.size);
		writer.Write(value.GetData());
	}
#endregion

#region Read
	/// <summary>
	/// The Read overloads share one rule. A field is read only from files whose version is in the
	/// range from version up to but not including deprecatedVersion. Otherwise defaultVal is
	/// returned and no bytes are consumed. A negative deprecatedVersion becomes Int32.MaxValue,
	/// meaning the field is never retired. Example: with version 5 and deprecatedVersion 80, a
	/// version-3 file or a version-91 file yields the default, while a version-40 file reads the
	/// field.
	/// </summary>
	internal void Read(out sbyte value, int version, int deprecatedVersion = -1, sbyte defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadSByte();
	}
	
	internal void Read(out char value, int version, int deprecatedVersion = -1, char defaultVal = '\0') {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadChar();
	}
	
	internal void Read(out short value, int version, int deprecatedVersion = -1, short defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadInt16();
	}
	
	/// <summary>
	/// Unlike some overloads here, version defaults to 1, so a field read with only the out
	/// argument is present in all versions from 1.
	/// </summary>
	internal void Read(out int value, int version = 1, int deprecatedVersion = -1, int defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadInt32();
	}
	
	internal void Read(out byte value, int version = 1, int deprecatedVersion = -1, byte defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadByte();
	}
	
	internal void Read(out ushort value, int version, int deprecatedVersion = -1, ushort defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadUInt16();
	}
	
	internal void Read(out uint value, int version, int deprecatedVersion = -1, uint defaultVal = 0) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadUInt32();
	}
	
	internal void Read(out float value, int version = 1, int deprecatedVersion = -1, float defaultVal = 0.0f) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadSingle();
	}
	
	internal void Read(out bool value, int version = 1, int deprecatedVersion = -1, bool defaultVal = false) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadBoolean();
	}
	
	internal void Read(out string value, int version = 1, int deprecatedVersion = -1, string defaultVal = null) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value = reader.ReadString();
	}
	
	/// <summary>
	/// The Vector2 is filled component by component over the default copied in first.
	/// </summary>
	internal void Read(out UnityEngine.Vector2 value, int version, int deprecatedVersion = -1, UnityEngine.Vector2 defaultVal = default(UnityEngine.Vector2)) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value.x = reader.ReadSingle();
		value.y = reader.ReadSingle();
	}
	
	internal void Read(out UnityEngine.Color value, int version, int deprecatedVersion = -1, UnityEngine.Color defaultVal = default(UnityEngine.Color)) {
		value = defaultVal;
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return; }
		
		if(myHeader.version < version) {
			return;
		}
		if(myHeader.version >= deprecatedVersion) {
			return;
		}
		
		value.r = reader.ReadSingle();
		value.g = reader.ReadSingle();
		value.b = reader.ReadSingle();
		value.a = reader.ReadSingle();
	}
	
	/// <summary>
	/// Returns null when the field is outside its version range or its stored size is 0. In both
	/// cases nothing beyond the size is consumed.
	/// </summary>
	internal BitField ReadBitfield(int version, int deprecatedVersion = -1) {
		deprecatedVersion = deprecatedVersion < 0 ? Int32.MaxValue : deprecatedVersion;
		if(reader == null) { return null; }
		
		if(myHeader.version < version) {
			return null;
		}
		if(myHeader.version >= deprecatedVersion) {
			return null;
		}
		
		uint size = reader.ReadUInt32();
		if(size == 0) {
			return null;
		}
		
		BitField bitfield = new BitField(size);
		// Reads BitField.length bytes, the byte count the bitfield derives from size, not size
		// itself.
		bitfield.SetData(reader.ReadBytes((int)bitfield.length));
		
		return bitfield;
	}
#endregion

	/// <summary>
	/// Moves whichever stream is open relative to its current position, for example to skip bytes.
	/// The reader and writer are each checked separately.
	/// </summary>
	internal void SeekFromCurrentPos(int offset) {
		if(reader != null && reader.BaseStream.CanSeek) {
			reader.BaseStream.Seek(offset, SeekOrigin.Current);
		}
		
		if(writer != null && writer.BaseStream.CanSeek) {
			writer.BaseStream.Seek(offset, SeekOrigin.Current);
		}
	}

	// nested classes
	public abstract class Header {
		public int version;
		public Int64 saveDate;
		public Int64 playTime;
		public string saveName;
		/// <summary>
		/// Set by SetFile from the SaveFile constructor.
		/// </summary>
		protected SaveFile<T> file;
		
		/// <summary>
		/// Called after the common fields. Read must consume fields in the same order Write
		/// produced them, using the same version bounds.
		/// </summary>
		public abstract void Write();
		public abstract void Read();
		
		protected Header() { }
		
		public void SetFile(SaveFile<T> f) {
			file = f;
		}
	}

	/// <summary>
	/// none means idle, read follows a successful Load, and write follows a successful Save.
	/// </summary>
	private enum Mode {
		none,
		read,
		write
	}
}
