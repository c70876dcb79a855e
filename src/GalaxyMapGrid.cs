/*
 * Builds a 100 by 100 field of quad tiles at start and marks each tile with a 15 percent chance as
 * a red obstacle with a collider. It then adds one collider covering the whole field and has the
 * A* pathfinder scan the result. Finally it spawns a yellow mobile element at the field's corner.
 * Update does nothing.
 */
using UnityEngine;

public class GalaxyMapGrid : MonoBehaviour
{
    public AstarPath aStar;
    public GameObject mobileElementPrefab;
    int mapWidth = 100;
    int mapHeight = 100;
    float nodeSize = 0.5f;
    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                GameObject node = GameObject.CreatePrimitive(PrimitiveType.Quad);
                // Each tile is offset half a node back from its index position, so with nodeSize
                // 0.5 tile (0,0) sits at (-0.25, 0, -0.25).
                node.transform.position = new Vector3(i * nodeSize - nodeSize / 2, 0, j * nodeSize - nodeSize / 2);
                node.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
                // Shrinking each tile by 0.05 leaves a visible gap between neighbours.
                node.transform.localScale = new Vector3(nodeSize - 0.05f, nodeSize - 0.05f, 1);
                node.transform.renderer.material.color = new Color(0.4f, 0.4f, 0.4f, 1);

                if (UnityEngine.Random.Range(0, 100) < 15)
                {
                    node.transform.renderer.material.color = new Color(0.7f, 0, 0, 1);
                    BoxCollider coll = node.AddComponent<BoxCollider>();

                    // Keeps the collider's x and y size and gives it a depth of 1 along the quad's
                    // local z axis, which after the 90 degree x rotation points vertically in the
                    // world.
                    coll.size = new Vector3(coll.size.x, coll.size.y, 1);
                }
            }
        }

        transform.localPosition = new Vector3(-nodeSize / 2, 0, -nodeSize / 2);

        BoxCollider collider = gameObject.AddComponent<BoxCollider>();
        // The collider lies in this object's local x-y plane. With 100 nodes of 0.5 its centre is
        // (24.75, 24.75, 0.5) and its size is (50, 50, 1).
        collider.center = new Vector3((mapWidth * nodeSize) / 2 - nodeSize / 2, (mapHeight * nodeSize) / 2 - nodeSize / 2, 0.5f);
        collider.size = new Vector3(mapWidth * nodeSize, mapHeight * nodeSize, 1);

        // Scanning comes after every obstacle collider has been added, so the graph is built from
        // the finished field.
        aStar.Scan();

        GameObject newElement = (GameObject)Instantiate(mobileElementPrefab, new Vector3(-nodeSize / 2, 0.1f, -nodeSize / 2), Quaternion.Euler(90, 0, 0));
        newElement.renderer.material.color = Color.yellow;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
