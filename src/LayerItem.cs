using UnityEngine;

/// <summary>
/// Holds only a prefab reference. Start and Update do nothing.
/// </summary>
public class LayerItem : MonoBehaviour {
	
	

	public  GameObject          prefab;

    void Start()
    {
       


    }

	// Update is called once per frame
	void Update () 
	{
		


	}
}
