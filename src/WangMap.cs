/*
 * Builds a random grid of edge-coloured tiles and draws it. A set of tiles covering every
 * combination of four edge colours is created first. A grid is then filled row by row from the
 * bottom-left corner, and each cell keeps drawing random tiles until its left and bottom edges
 * match the neighbours already placed. Each cell then creates its rooms and is drawn as four
 * coloured edge bars plus one cube per room. The random offsets written to WangTile's static
 * arrays are shared by every tile, so each new map replaces them.
 */
using System;
using UnityEngine;
using Random = System.Random;
using Object = UnityEngine.Object;

public class WangMap : MonoBehaviour {

	public GameObject tilePrefab;
	public bool colorsVisible = true;
	
	/// <summary>
	/// Indices 0 and 2 range over N and indices 1 and 3 over M, so the tile at index i has i =
	/// ((n*M+m)*N+n2)*M+m2. For N=4 and M=4 that gives 256 tiles.
	/// </summary>
	WangTile[] CreateWangTilesSet (int N, int M) {
		//create the full set of WangTiles
		WangTile[] tiles = new WangTile[N*N*M*M];
		int i = 0;
		for (int t=0; t<tiles.Length; t++) {
			tiles[t] = new WangTile();
		}
		for (int n = 0; n <N; n++) {
			for (int m = 0; m <M; m++) {
				for (int n2 = 0; n2 <N; n2++) {
					for (int m2 = 0; m2 <M; m2++) {
						tiles[i].colors[0] = n;
						tiles[i].colors[1] = m;
						tiles[i].colors[2] = n2;
						tiles[i].colors[3] = m2;
						i++;
					}
				}
			}
		}
		return tiles;
	}

	/// <summary>
	/// The bars for colours 0 and 2 sit at x−0.3 and x+0.3, and those for colours 1 and 3 at y+0.3
	/// and y−0.3. This makes 0, 1, 2 and 3 the left, top, right and bottom edges, which the
	/// matching in CreateRandomWangMap relies on.
	/// </summary>
	void InstantiateMapNode ( Vector3 pos, MapNode node ) {
		GameObject o;
		o = (GameObject)Instantiate(tilePrefab, pos + new Vector3(-0.3f, 0, 0), Quaternion.identity);
		o.transform.localScale += new Vector3(0.2f, 0.6f, 1.0f);
		o.GetComponent<SpriteRenderer> ().color = node.wangTile.GetColor (0);
		
		o = (GameObject)Instantiate(tilePrefab, pos + new Vector3(0.0f, 0.3f, 0), Quaternion.identity);
		o.transform.localScale += new Vector3(0.6f, 0.2f, 1.0f);
		o.GetComponent<SpriteRenderer> ().color = node.wangTile.GetColor (1);
		
		o = (GameObject)Instantiate(tilePrefab, pos + new Vector3(0.3f, 0, 0), Quaternion.identity);
		o.transform.localScale += new Vector3(0.2f, 0.6f, 1.0f);
		o.GetComponent<SpriteRenderer> ().color = node.wangTile.GetColor (2);
		
		o = (GameObject)Instantiate(tilePrefab, pos + new Vector3(0.0f, -0.3f, 0), Quaternion.identity);
		o.transform.localScale += new Vector3(0.6f, 0.2f, 1.0f);
		o.GetComponent<SpriteRenderer> ().color = node.wangTile.GetColor (3);



		
		GameObject p;
		foreach (WangRoom room in node.rooms) {
			// Cubes use the room's own x and y and ignore pos. The z of −0.1 places them in front
			// of the edge bars.
			p = GameObject.CreatePrimitive (PrimitiveType.Cube);
			p.transform.position = new Vector3(room.x, room.y, -0.1f);
			p.transform.localScale = new Vector3(room.width, room.height, 1);

			if (room.type == RoomType.corridor) {
				p.name = "corridor " + room.ID + " (" + room.doors.Count + ") " + room.isConnected;
			} else {
				p.name = "room " + room.ID + " (" + room.doors.Count + ") " + room.isConnected;
			}
		}
	}

	MapNode[,] CreateRandomWangMap (int width, int height, WangTile[] tileSet, int N, int M) {
		MapNode[,] map = new MapNode[width, height];
		//set random values to offsets to make spiral lines go to a different direction
		for (int o=0; o<4; o++) {
			WangTile.colorsXoffset[o] = UnityEngine.Random.Range(-0.35f, 0.35f);
			WangTile.colorsYoffset[o] = UnityEngine.Random.Range(-0.35f, 0.35f);
		}
		// Cells are filled left to right and bottom to top, so the left and lower neighbours
		// always exist before they are compared.
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				MapNode node = new MapNode(x,y);
				if (x > 0 && y > 0) {
					Debug.Log("generoidaan loput mapista");
					// A random draw matches both edges with chance 1/(N*M), about 16 tries for
					// 4×4. A match always exists because the full set contains every pair of left
					// and bottom colours.
					do {
						node.wangTile = tileSet[UnityEngine.Random.Range(0, tileSet.Length)];
					} while (node.wangTile.colors[0] != map[x-1,y].wangTile.colors[2] || node.wangTile.colors[3] != map[x,y-1].wangTile.colors[1]);
					node.CreateRooms();
					map[x,y] = node;
				} else if (x == 0 && y > 0) {
					Debug.Log("generoidaan rivin eka pala");
					do {
						node.wangTile = tileSet[UnityEngine.Random.Range(0, tileSet.Length)];
					} while (node.wangTile.colors[3] != map[x,y-1].wangTile.colors[1]);
					node.CreateRooms();
					map[x,y] = node;
				} else if (x > 0 && y == 0) {
					Debug.Log("generoidaan loput ekasta rivistä");
					do {
						node.wangTile = tileSet[UnityEngine.Random.Range(0, tileSet.Length)];
					} while (node.wangTile.colors[0] != map[x-1,y].wangTile.colors[2]);
					node.CreateRooms();
					map[x,y] = node;
				} else if (x == 0 && y == 0) {
					Debug.Log("generoidaan eka palikka");
					// The corner cell has no neighbours, so any tile is accepted.
					node.wangTile = tileSet[UnityEngine.Random.Range(0, tileSet.Length)];
					node.CreateRooms();
					map[x,y] = node;
				}
			}
		}
		return map;
	}

	void Start() {
		Debug.Log ("startataan");
		WangTile[] tileSet = CreateWangTilesSet (4, 4);
		// The 5×5 size must agree with the loop bounds below, and cells are drawn one unit apart.
		MapNode[,] map = CreateRandomWangMap(5, 5, tileSet, 4, 4);
		Debug.Log (tileSet.Length);
		for (int y = 0; y < 5; y++) {
			for (int x = 0; x < 5; x++) {
				InstantiateMapNode(new Vector3(x, y), map[x,y]);
			}
		}
	}

	void Update () {
	}
	
}
