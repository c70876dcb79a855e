/// <summary>
/// Wraps a TileMapNode with an x/y offset that starts at zero and a fixed array of six neighbor
/// slots, initially null.
/// </summary>
public class YetAnotherMapNode
{
	private TileMapNode tileNode;

	public YetAnotherMapNode[] connections;

	private float offSetX;

	private float offSetY;

	public TileMapNode node => tileNode;

	public float offsetX => offSetX;

	public float offsetY => offSetY;

	public YetAnotherMapNode(TileMapNode _node)
	{
		tileNode = _node;
		offSetX = 0f;
		offSetY = 0f;
		connections = new YetAnotherMapNode[6];
	}

	public void SetNodeOffset(float x, float y)
	{
		offSetX = x;
		offSetY = y;
	}
}
