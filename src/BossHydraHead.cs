/*
 * Hydra head: a child enemy that BossHydra spawns onto one of its head anchors, recording which
 * head it is. Update pins it to its anchor every frame and, while not idle, keeps its target fresh
 * in the threat handler. It reports itself as not threatening and gives no loot or XP on death.
 */
using UnityEngine;

public class BossHydraHead : Enemy
{
	public HydraHead head
	{
		get
		{
			return this.bossHead;
		}
	}

	public override bool threatening
	{
		get
		{
			return false;
		}
	}

	protected override void Update()
	{
		base.Update();
		if (this.isDead)
		{
			return;
		}
		// Reset every frame so the head stays on its anchor whatever the base Update moved.
		this.headTransform.localPosition = Vector3.zero;
		if (!this.isDead && this.aiHandler.state != EntityAI.State.idle && this.targetEntity != null)
		{
			this.threatHandler.RefreshEntity(this.targetEntity);
		}
	}

	public static BossHydraHead Spawn(BossHydra parentEntity, HydraHead headID)
	{
		if (parentEntity.headPrefab == null)
		{
			Debug.LogError("Could not spawn hydra head, because the prefab does not exist!");
			return null;
		}
		GameObject headTransform = parentEntity.headTransforms[(int)headID];
		Vector3 position = headTransform.transform.position;
		Room room = parentEntity.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(position);
		BossHydraHead bossHydraHead = Enemy.Spawn(parentEntity.headPrefab, null, room, position, 0f, false, null, ushort.MaxValue, -1, null) as BossHydraHead;
		bossHydraHead.bossHead = headID;
		// Tinting is applied to the anchor's sprite renderer.
		bossHydraHead.tintEntity.overrideRenderer = headTransform.GetComponent<SpriteRenderer>();
		bossHydraHead.headTransform = bossHydraHead.transform;
		bossHydraHead.headTransform.parent = headTransform.transform;
		bossHydraHead.headTransform.localPosition = Vector3.zero;
		bossHydraHead.SetSpawnLootOnDeath(false);
		bossHydraHead.SetRewardsXpOnDeath(false);
		parentEntity.AddChildEntity(bossHydraHead);
		return bossHydraHead;
	}

	private HydraHead bossHead;
	private Transform headTransform;
}
