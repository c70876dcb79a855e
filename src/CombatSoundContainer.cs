/*
 * Holds FMOD sound and atmosphere asset arrays assigned in the inspector, reachable through a
 * static instance set by the latest Awake call.
 */
using UnityEngine;

public class CombatSoundContainer : MonoBehaviour 
{
	public FMODAsset[] soundAssets;
	public FMODAsset[] atmoAssets;

	private static CombatSoundContainer myInstance;
	
	public static CombatSoundContainer instance
	{
		get 
		{ 
			return myInstance;
		}
	}
	
	public void Awake()
	{
        myInstance = this;
	}
	
	private void Start() 
	{
	}
	
	private void Update() 
	{
	}
}
