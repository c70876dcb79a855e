/*
 * Sets up the gas chamber effect. It centres itself on the parent room's interior at z -6,
 * instantiates the effect prefab as a child, and stretches each child particle system to the
 * interior size. It then shows or hides itself according to activeAtStart.
 */
using UnityEngine;

public class EEffect_GasChamber : EnvironmentalEffect {

	public override void SetupEffect(bool activeAtStart, Room parent)
	{
		base.SetupEffect(activeAtStart, parent);
		// Wall thickness is taken off the width only for the x centre. For example, x 0, width 10
		// and walls 1 give x 4.5.
		transform.position = new Vector3(parent.boundaries.x + (parent.boundaries.width - parent.thicknessOfWalls) / 2f, parent.boundaries.y + parent.boundaries.height / 2f, -6f);
		GameObject newEffect = Instantiate(effectPrefab, transform.position, Quaternion.identity);
		newEffect.transform.parent = transform;
		ParticleSystem[] allParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem each in allParticleSystems)
		{
			ScaleParticleEmitterToRoomBounds(each);
		}
		gameObject.SetActive(activeAtStart);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
