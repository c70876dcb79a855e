/*
 * At construction, subscribes to the damage events of the other living entities in the room that
 * the entity is supposed to be friendly with. When not a client, it forwards each hit to
 * EnemyAbility_TurnIntoMonster.ListenToPain. Destroy unsubscribes from the same list, and Process
 * always returns false, so the work happens only in the handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyAITask_TurnIntoMonster : EntityAITask
{
	private List<Entity> listenedEntities;
	private bool turningIntoMonster;
	private GameEntity entity;
	private EnemyAbility_TurnIntoMonster turnIntoMonsterAbility;

	public EnemyAITask_TurnIntoMonster (EntityAI ai) : base (ai) 
	{
		taskType = EnemyAITask.turnIntoMonster;

		entity = (GameEntity)ai.entity;
		turnIntoMonsterAbility = entity.GetToolUsage<EnemyAbility_TurnIntoMonster> ();

		// The list is fixed at construction; entities that enter the room later are not listened
		// to.
		listenedEntities = entity.currentRoom.GetEntities (e => { return e != entity && !e.dead && entity.IsSupposedToBeFriendly(e); }, true, false); 
		listenedEntities.ForEach (e => { e.OnEntityDamage += OnFriendlyEntityDamage; });
	}

	public override void Destroy ()
	{
		base.Destroy ();
		listenedEntities.ForEach (e => { e.OnEntityDamage -= OnFriendlyEntityDamage; });
	}

	public override string GetDescription ()
	{
		return "Empathing";
	}

	private void OnFriendlyEntityDamage (Entity hurtEntity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
	{
		// Clients ignore the event, so pain is forwarded only where isClient is false.
		if(!NetworkManager.instance.isClient)
			turnIntoMonsterAbility.ListenToPain ((GameEntity)hurtEntity, (GameEntity)attacker, damage);
	}

	public override bool Process ()
	{
		return false;
	}
}
