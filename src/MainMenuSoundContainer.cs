using UnityEngine;

/// <summary>
/// Holds the main menu sound assets; instance is the most recent object to run Awake and is null
/// before any has.
/// </summary>
public class MainMenuSoundContainer : MonoBehaviour
{
    private static MainMenuSoundContainer myInstance;

    public static MainMenuSoundContainer instance
    {
        get
        {
            return myInstance;
        }
    }

    public FMODAsset[] soundAssets;

    public void Awake()
    {
        myInstance = this;
    }

	// Use this for initialization
	void Start () 
    {
	    
	}

    // Update is called once per frame
	void Update () 
    {
	    
	}
}
