/*
 * Builds a fixed editing grid at start: one LineRenderer polyline traces every cell outline and a
 * copy of doorPositionPrefab is placed along each cell edge. The lower half, y 0 to 8, holds 8
 * rows of eight 2-by-1 cells; the upper half, y 8 to 16, holds 4 rows of sixteen 1-by-2 cells,
 * both spanning x 0 to 16. Start runs GenerateGrid once, and no other state is kept.
 */
using UnityEngine;

public class MapNodeEditor : MonoBehaviour 
{
	public GameObject gridGO;
	/// <summary>
	/// Its SpriteRenderer bounds give xSize and ySize, which are used to pull markers inside cell
	/// edges.
	/// </summary>
	public GameObject doorPositionPrefab;
	

	
	/// <summary>
	/// After each SetPosition the vertex count is raised to one past the index just written, so the
	/// next write has a slot. The first write happens before any count change, so the LineRenderer
	/// must already hold one position. A second call would redraw the line but add another full set
	/// of markers.
	/// </summary>
	void GenerateGrid(){

		LineRenderer li = gridGO.GetComponent<LineRenderer>();	
		int vertexCounter = 0;
		int x,y;
		float xSize = doorPositionPrefab.GetComponent<SpriteRenderer>().bounds.max.x - doorPositionPrefab.GetComponent<SpriteRenderer>().bounds.min.x ; 
		float ySize = doorPositionPrefab.GetComponent<SpriteRenderer>().bounds.max.y - doorPositionPrefab.GetComponent<SpriteRenderer>().bounds.min.y;
		for (y = 0; y < 8; y++) {


			// Six vertices per cell: around the rectangle from bottom-left, then along the bottom
			// again to bottom-right, which is the next cell's start, so the line never jumps. For
			// x = 0, y = 0 this gives (0,0), (2,0), (2,1), (0,1), (0,0), (2,0).
			for (x = 0; x < 8; x++) {


                li.SetPosition(vertexCounter, new Vector3(2 * x, y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((2 * (x+1)), y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3(2 * (x+1), y + 1, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3(2 * x, y + 1, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3(2 * x, y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3(2 * (x+1), y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

            }

            // x is now 8, so this is (16, y+1), the row's top-right corner; the line then returns
            // to (0, y+1) to start the next row. Each row uses 50 vertices.
            li.SetPosition(vertexCounter, new Vector3(2 * (x-1) + 2, y + 1, 0));
			vertexCounter++;
			li.SetVertexCount(vertexCounter + 1);
            li.SetPosition(vertexCounter, new Vector3(0, y + 1, 0));
			vertexCounter++;
			li.SetVertexCount(vertexCounter + 1);
		}
		
		for (y = 4; y < 8; y++){

			for (x = 0; x < 16; x++) {


                li.SetPosition(vertexCounter, new Vector3(x, 2 * y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((x+1), 2 * y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((x+1), (2 * y) + 2, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((x), (2 * y) + 2, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((x), 2 * y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

                li.SetPosition(vertexCounter, new Vector3((x+1), 2 * y, 0));
                vertexCounter++;
				li.SetVertexCount(vertexCounter + 1);

            }

            // (1 + 1) / 2 is integer 1, so with x at 16 this is (16, 2y+2), the row's top-right
            // corner.
            li.SetPosition(vertexCounter, new Vector3(x - 1 + (1 * ((1 + 1) / 2)), (2 * y) + 2, 0));
			vertexCounter++;
			li.SetVertexCount(vertexCounter + 1);
            li.SetPosition(vertexCounter, new Vector3(0, (2 * y) + 2, 0));
			vertexCounter++;
			li.SetVertexCount(vertexCounter + 1);
		}

        GameObject doorMarker;
        // Each lower cell gets six markers: two on the bottom, two on the top and one per side.
        // Top markers drop a sprite height and right ones move left a sprite width, so an edge
        // shared by two cells carries a marker on each side. Cell (0,0)'s right marker lands at (2
        // − xSize, 0.5 − ySize/2).
        for (y = 0; y < 8; y++)
        {
            for (x = 0; x < 8; x++)
            {
                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2 * x + 0.5f, (y), 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize/2, doorMarker.transform.position.y, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2 * x + 1.5f, (y), 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize/2, doorMarker.transform.position.y, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2*x + 0.5f, ((y + 1)), 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize/2, doorMarker.transform.position.y - ySize, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2*x + 1.5f, ((y + 1)), 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize/2, doorMarker.transform.position.y - ySize, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2 * x, (y + 0.5f - ySize/2), 0), Quaternion.identity);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(2 * x + 2, y + 0.5f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize, doorMarker.transform.position.y - ySize/2, doorMarker.transform.position.z);

            }
        }

		// Upper cells lie on their side: two markers on each long vertical edge and one on the top
		// and bottom, offset inward the same way.
		for (y = 4;y < 8; y++) {
            for (x = 0; x < 16; x++)
            {
                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x, 2 * y + 0.5f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x, doorMarker.transform.position.y - ySize / 2, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x, 2 * y + 1.5f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x, doorMarker.transform.position.y - ySize / 2, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x + 1, 2 * y + 0.5f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize, doorMarker.transform.position.y - ySize / 2, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x + 1, 2 * y + 1.5f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize, doorMarker.transform.position.y - ySize / 2, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x + 0.5f, 2 * y + 2f, 0), Quaternion.identity);
                doorMarker.transform.position = new Vector3(doorMarker.transform.position.x - xSize / 2, doorMarker.transform.position.y - ySize, doorMarker.transform.position.z);

                doorMarker = (GameObject)Instantiate(doorPositionPrefab, new Vector3(x + 0.5f - xSize/2, 2 * y, 0), Quaternion.identity);


            }
        }
	}

	/// <summary>
	/// Only writes a fixed message to the console.
	/// </summary>
	public void Lollauta()
	{
		Debug.Log("loller");
	}

	// Use this for initialization
	void Start () 
	{
		GenerateGrid();
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
}
