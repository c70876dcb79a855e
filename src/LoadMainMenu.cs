using UnityEngine;

public class LoadMainMenu : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Loads the main menu scene straight away, so this scene only serves as a start point.
		Application.LoadLevel("testmainmenu");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
