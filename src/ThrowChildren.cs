/*
 * While the entity's AI is in the aggro state, runs a repeating throw cycle: it snares the entity
 * in place, plays the special-attack animation, spawns and launches one child 0.7 s later, frees
 * the entity after 1 s, then waits out the rest of throwInterval. The float fields hold absolute
 * Time.time deadlines, and 0 means "not scheduled". Spawning is skipped on clients; a host also
 * sends a spawn message carrying the position, height and random seed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowChildren : MonoBehaviour {

	public int maxChildren = 3;
	public float throwInterval = 5f;
	public GameObject childEntityPrefab;
	List<GameEntity> children;
	GameEntity entity;
	float canMoveAgain;
	float canThrowAgain;
	float spawnChild;
	
	void Start()
	{
		children = new List<GameEntity>();
		entity = GetComponent<GameEntity>();
	}
	
	void Update()
	{
		if (entity.ai.state != EntityAI.State.aggro)
			return;
			
		// Removing dead children first means the cap below counts only live ones.
		children.RemoveAll(x => x.dead);
		
		// The cap is only checked between cycles (canMoveAgain == 0), so a cycle that has started
		// always finishes.
		if (children.Count > maxChildren && canMoveAgain == 0f)
			return;
		
		float time = Time.time;

		// For a cycle started at t=10 with the default interval: the child spawns after 10.7, the
		// snare is lifted after 11 and the next cycle may start after 15. Because of the else-if,
		// the snare is only lifted on a frame after the spawn has run.
		if (canMoveAgain != 0f)
		{
			if (spawnChild != 0f && time > spawnChild)
			{
				ThrowChild();
				spawnChild = 0f;
			}
			else if (time > canMoveAgain)
			{
				canMoveAgain = 0f;
				entity.SetState(Entity.State.snare, false);
			}
				
			return;
		}
		else if (canThrowAgain != 0f)
		{
			if (time > canThrowAgain)
				canThrowAgain = 0f;
				
			return;
		}

		entity.SetState(Entity.State.snare, true);

		if (entity.entityAnimator != null && entity.entityAnimator.SupportsAnimation(EntityAnimation.specialAttack))
			entity.entityAnimator.TriggerSpecialAttack();
		
		canThrowAgain = time + throwInterval;
		canMoveAgain = time + 1f;
		spawnChild = time + 0.7f;
	}
	
	void ThrowChild()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		Vector3 position = transform.position + new Vector3(0, 0.3f, 0);
		float height = Random.Range(0.13f, entity.currentRoom.floorBoundaries.height - 0.13f);
		// The seed is read after the height roll and sent with the spawn message.
		int rngSeed = Random.seed;

		GameEntity child = Enemy.Spawn(childEntityPrefab, null, entity.currentRoom, position, height) as GameEntity;
		children.Add(child);
		entity.currentRoom.randomEvent.AddEntity(child);

		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			ModelInfo modelInfo = child.GetComponent<ModelInfo>();
			HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, child.id, position, height, rngSeed, null);
		}

		// The child must be enabled and non-kinematic for the launch velocity to take effect.
		child.disabled = false;
		child.rigidbody.isKinematic = false;
		// The sign of the rotation quaternion's y component picks the side: zero throws toward +x,
		// anything else toward -x, always with an upward component of 1.
		Vector3 launchDir = new Vector3(transform.rotation.y == 0 ? 0.7f : -0.7f, 1f, 0);
		child.SetVelocity(launchDir);
		entity.currentRoom.RegisterThreatEntity(child);
	}
}
