/// <summary>
/// Represents a single room defined by a row of numbers in the room table CSV file
/// </summary>
public class BaseRoom  {
	/// <summary>
	/// Position and size of a room, given as floats.
	/// </summary>
	public float x;
	public float y;
	public float w;
	public float h;
}
