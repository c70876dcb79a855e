/*
 * Each frame moves this object to the parent camera's x and y, multiplied by offsetScale, while
 * keeping its own z.
 */
using UnityEngine;

public class ParallaxCameraController : MonoBehaviour
{
	public Camera parentCamera;
	public float offsetScale = 1f;

	void Start ()
	{
	
	}
	
	void Update ()
	{
		transform.position = new Vector3 (parentCamera.transform.position.x * offsetScale, parentCamera.transform.position.y * offsetScale, transform.position.z);
	}
}
