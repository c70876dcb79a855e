using UnityEngine;

public class WangMapColorPrefabHandler : MonoBehaviour {

	WangMap mapComp;

	// Use this for initialization
	void Start () {
		mapComp = Camera.main.GetComponent<WangMap>();
	}
	
	// Update is called once per frame
	void Update () {
		// Polls the map's colorsVisible switch each frame.
		foreach ( Renderer r in GetComponentsInChildren<Renderer>( true ) )
			r.enabled = mapComp.colorsVisible;
	}
}
