using UnityEngine;

public class EEffect_PlasmaFurnace : EnvironmentalEffect
{
	public override void SetupEffect(bool activeAtStart, Room parent)
	{
		base.SetupEffect(activeAtStart, parent);
		// For a room at y 2 with height 8, the centre y is 6. The x centre subtracts wall
		// thickness from the width before halving.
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
