/*
 * Boss ability that, on the host, spawns a tele-barrage object on first use and on later uses
 * gives that object one of two AI tasks chosen by coin flip. Clients run only the base use and
 * stop steps.
 */
using System.Collections.Generic;

public class BossAbility_SpawnTeleBarrageObject : BossAbility_SpawnEntropyObject
{
	public BossAbility_SpawnTeleBarrageObject(GameEntity parent) : base(parent)
	{
		this.bossAbility = BossAbility.spawnTeleBarrageObject;
		this.actionDescription = "Tunneling";
		this.activeStageName = "entropy_stage4";
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		// Base use and stop run on every peer before the client check, so clients still go through
		// them.
		base.StopUsing(user, true);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		// Later uses take the branches below once spawnedObject is set.
		if (this.spawnedObject == null)
		{
			base.SpawnObject(user, EntityModelManager.instance.GetModel("final_boss_tele_barrage_object"));
		}
		else if (Utils.FlipCoin(0.5f))
		{
			this.spawnedObject.ai.AddTask(new EnemyAITask_UseChaoticMassTunneling(this.spawnedObject.ai), 10, true);
		}
		else
		{
			// Only living crew members are passed as barrage targets.
			List<Character> crewMembers = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll((Character c) => !c.dead);
			this.spawnedObject.ai.AddTask(new EnemyAITask_EntropyBarrage(this.spawnedObject.ai, crewMembers, 6, 2f), 10, true);
		}
	}

	protected override void OnObjectSpawn(GameEntity obj)
	{
		this.parentEntity.SayLine("final_boss_summon_teleporter", false, false, false, null);
	}
}
