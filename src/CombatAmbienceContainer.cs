using UnityEngine;

/// <summary>
/// Holds the combat ambience sound assets behind a static accessor.
/// </summary>
public class CombatAmbienceContainer : MonoBehaviour {
	public FMODAsset[] soundAssets;
	private static CombatAmbienceContainer myInstance;
	public static CombatAmbienceContainer instance{
		get{return myInstance;}
	}
	public void Awake(){
		// Each Awake overwrites the instance, so the latest one loaded wins.
		myInstance=this;
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
