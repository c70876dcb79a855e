/*
 * Holds the FMOD assets for an elevator's start, stop and loop sounds.
 */
using UnityEngine;

public class ElevatorSoundContainer : MonoBehaviour
{
	public FMODAsset startSound;

	public FMODAsset stopSound;

	public FMODAsset loopSound;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
