/*
 * Holds FMOD sound assets on one object kept across scene loads; any later copy destroys its own
 * GameObject in Awake.
 */
using UnityEngine;

public class MusicContainer : MonoBehaviour {
		
	public FMODAsset[] soundAssets;
	
	private static MusicContainer myInstance;

	public static MusicContainer instance
	{
		get
		{
			return myInstance;
		}
	}

	public void Awake()
	{
		if(instance == null)
		{
			myInstance = this;
			DontDestroyOnLoad(gameObject);
		}else
			Destroy(gameObject);
	}



	void Start ()
	{
		
	}
	
	void Update () {
	
	}
}
