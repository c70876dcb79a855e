using UnityEngine;

/// <summary>
/// Scrolls the object left along world x at movementSpeed units per second, with no wrap or limit.
/// </summary>
public class MoveStars : MonoBehaviour
{
	public float movementSpeed = 12f;

	private Vector3 pos;

	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		pos = transform.position;
		pos.x -= (Time.deltaTime * movementSpeed);
		transform.position = pos;
	}
}
