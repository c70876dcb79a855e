using UnityEngine;

public class UICooldownSector : MonoBehaviour {

	public UIWidget containingWidget;
	public MeshFilter meshFilter;
	
	void Start () {
		SetProgress(0.25f);
	}
	

	/// <summary>
	/// The progress argument is unused; the mesh is always the same fixed shape.
	/// </summary>
	public void SetProgress(float progress) {
		Vector3[] vertices = new Vector3[6];
		// 0 - 90
		vertices[0] = new Vector3(-0.5f, -0.5f, 0);
		vertices[1] = new Vector3(0.5f, -0.5f, 0);
		vertices[2] = new Vector3(0.5f, 0.25f, 0);
		
		vertices[3] = new Vector3(0, 0, 0);
		vertices[4] = new Vector3(0, 0.5f, 0);
		vertices[5] = new Vector3(-0.5f, 0.5f, 0);
		
		// Four triangles fanned from the bottom-left corner.
		int[] triangles = new int[] { 0, 1, 2,
									  0, 2, 3,
									  0, 3, 4,
									  0, 4, 5	};

		// Vertices go in before triangles, so that every triangle index is within the vertex count.
		meshFilter.mesh.vertices = vertices;
		meshFilter.mesh.triangles = triangles;
	}
}
