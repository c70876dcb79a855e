using UnityEngine;

/// <summary>
/// Gives the particles of this object's particle system a push once, after they are emitted: a
/// hit's blood spray flies away from the attacker. directionLeft mirrors the spray, which is
/// authored to the right.
/// </summary>
public class ParticleAddVelocity : MonoBehaviour
{
	private Vector3 addedVelocity;
	private bool mirror;
	private bool pending;

	public void AddOnce(Vector3 velocity, bool directionLeft)
	{
		addedVelocity = velocity;
		mirror = directionLeft;
		pending = true;
	}

	/// <summary>
	/// Runs after the particle system has emitted this frame's particles.
	/// </summary>
	private void LateUpdate()
	{
		if (!pending)
			return;

		pending = false;
		ParticleSystem ps = particleSystem;
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
		int count = ps.GetParticles(particles);
		for (int i = 0; i < count; i++)
		{
			Vector3 velocity = particles[i].velocity;
			if (mirror)
				velocity.x = -velocity.x;
			particles[i].velocity = velocity + addedVelocity;
		}
		ps.SetParticles(particles, count);
	}
}
