/*
 * A passive enemy skill that fires one missile per use, with six uses per volley followed by an 8
 * second cooldown.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissileVolley : EnemySkillHandler {
	public MissileVolley(GameEntity parent) : base(parent) {
		cooldownTime = 8.0f;
		executionTime = 0.75f;
		charges = 6;
		chargesUsed = 0;
		hasTarget = false;
		isPassive = true;
		enemySkill = EnemySkill.missileVolley;
		aiTaskID = 508;
	}

	public override void Use (GameEntity caster){
		base.Use(caster);
		StopUsing(caster, false);
		this.chargesUsed++;
		// After the sixth use the counter resets and the cooldown starts; Interrupt also resets
		// it, so an interrupted volley starts over with six uses.
		if(chargesUsed>=charges){
			chargesUsed = 0;
			cooldownEnds = Time.time + cooldownTime;
		}
		// Charge and cooldown bookkeeping runs on clients too; only the non-client side picks a
		// target and fires.
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient){
			return;
		}

		//Definir alvo
		Vector3 target = caster.transform.position;
		// Targets are living hostile entities from the caster's threat list that are between 0.5
		// and 3.5 units away in 2D.
		List<Entity> targets = caster.threat.GetEntities(e => Vector2.Distance(
			target,
			e.transform.position) > 0.5f
		                                                 && !e.dead
		                                                 && !caster.IsFriendly(e)
			  && Vector2.Distance(target, e.transform.position) <3.5f);
		if (targets.Count > 0) {
			//Se tiver alvos na sala, atirar em pessoas
			target = targets[Random.Range(0, targets.Count)].transform.position;
			target.z = 0f;
		}else{
			//Se não tiver alvos na sala, atirar em um ponto aleatório
			Room room = caster.currentRoom;
			// With no target, it aims at a random point inside the room's walls and floor area.
			float xPosition = Random.Range(room.boundaries.x + room.thicknessOfWalls,
			                               room.boundaries.x + room.boundaries.width - 2.0f*room.thicknessOfWalls);
			float yPosition = Random.Range(room.floorBoundaries.y, room.floorBoundaries.y + room.floorBoundaries.height - 0.1f);
			target = new Vector3(xPosition, yPosition, 0.0f);
		}
		// Damage grows with caster level, e.g. level 3 gives 50 + 75 = 125.
		float damage = 50 + 25f*caster.stats.level;
		
		Projectile missile = Projectile.Spawn(caster, ProjectileModel.cyborgMissile, caster.transform.position, false);
		if(missile != null)
		{
			missile.FireMissile(caster, target, damage, false);
		}
		caster.TurnTowards(target);
	}
	
	public override void Interrupt(GameEntity user) {
		base.Interrupt(user);
		this.chargesUsed = 0;
	}
}
