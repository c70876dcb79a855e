using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds only inspector-assigned lists; it has no behaviour.
/// </summary>
public class SerializeTest : MonoBehaviour 
{
	public GameObject[] gameObjects;
	
	public List<GameObject> moreGameObjects = new List<GameObject>();

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
