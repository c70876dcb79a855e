using UnityEngine;

/// <summary>
/// Holds a reference to a label for other code to reach.
/// </summary>
public class LabelTextContainer : MonoBehaviour {

    public UILabel label;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
}
