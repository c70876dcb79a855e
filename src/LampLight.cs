/*
 * Shapes a lamp's light cone from the first child mesh and passes the cone height, a randomly
 * dimmed colour, linearity and strength to the first child renderer's material. Start pushes mesh
 * vertices 0 and 2 outward and places them lightConeHeight below vertex 1. SetRoom can later
 * shorten the cone so it fits above a room's floor, then updates the mesh and the shader bounds
 * again.
 */
using UnityEngine;

public class LampLight : MonoBehaviour {
	public float lightConeWidth = 0.25f;
	public float lightConeHeight = 2.5f;
	public float lightLinearity = 0.9f;

	public float lightStrength = 0.25f;
	public Color lightColour;

	// Use this for initialization
	void Start() {
		var mesh = GetComponentInChildren<MeshFilter>().mesh;
		if (mesh != null) {
			Vector3[] vertices = mesh.vertices;
			// Vertices 0 and 2 move apart by 1.3 times the width, so a width of 0.25 shifts each
			// one by 0.325.
			vertices[2].x += 1.3f * lightConeWidth;
			vertices[0].x -= 1.3f * lightConeWidth;
			vertices[0].y = vertices[1].y - lightConeHeight;
			vertices[2].y = vertices[1].y - lightConeHeight;

			mesh.vertices = vertices;
			mesh.RecalculateNormals();
		}

		var meshRenderer = GetComponentInChildren<MeshRenderer>();
		if (meshRenderer != null) {
			// A random factor between 0.36 and 1 dims each lamp by a different amount.
			Color colour = lightColour * Random.Range(0.36f, 1f);
			colour.a = 255f;
			meshRenderer.material.SetVector("_LightBounds", new Vector4(0f, 0f, 0f, lightConeHeight));
			meshRenderer.material.SetColor("_LightColour", colour);
			meshRenderer.material.SetFloat("_LightLinearity", lightLinearity);
			meshRenderer.material.SetFloat("_LightSrength", lightStrength);
		}
	}

	// Update is called once per frame
	void Update() {

	}

	public void SetRoom(Room room, bool corridorLight = false) {
		// Lamp at y 5 over a floor at y 3 gives 2, or 3 for a corridor light. The height is only
		// replaced when it is smaller, so the cone never grows.
		float newHeight = transform.position.y - room.floorBoundaries.y;
		if (corridorLight) {
			newHeight *= 1.5f;
		}
		if (newHeight < lightConeHeight) {
			lightConeHeight = newHeight;
		}
		SetHeight(lightConeHeight);
	}

	void SetHeight(float height) {

		var mesh = GetComponentInChildren<MeshFilter>().mesh;
		if (mesh == null) {
			return;
		}
		Vector3[] vertices = mesh.vertices; 
        vertices[0].y = vertices[1].y - lightConeHeight;
		vertices[2].y = vertices[1].y - lightConeHeight;

		mesh.vertices = vertices;
		mesh.RecalculateNormals();

		var meshRenderer = GetComponentInChildren<MeshRenderer>();
		if (meshRenderer != null) {
			meshRenderer.material.SetVector("_LightBounds", new Vector4(0f, 0f, 0f, lightConeHeight));
		}
	}
}
