/*
 * Holds the meta-game FMOD sound assets and exposes the most recently awakened instance
 * statically.
 */
using UnityEngine;

public class MetagameSoundContainer : MonoBehaviour {

    private static MetagameSoundContainer myInstance;
    public static MetagameSoundContainer instance { get { return myInstance; } }

    public FMODAsset[] soundAssets;

	// Use this for initialization
	public void Awake () {
        myInstance = this;
	}
	

}
