using UnityEngine;

/// <summary>
/// Holds only a label reference, and its Start and Update do nothing.
/// </summary>
public class UILabelTestScript : MonoBehaviour {
	public UILabel label;

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
