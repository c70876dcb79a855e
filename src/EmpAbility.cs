/*
 * Throws an EMP grenade at a clicked point and, when it explodes, applies status effects to
 * hostile entities near the blast. SelectAbilityTarget stores the target through SetGrenadeTarget,
 * then either sends it to the server on a client or calls Activate. Activate queues the throw when
 * in range, and otherwise hands it to a jetpack task or a walk-to-position task. Use spawns the
 * grenade only where NetworkManager is not a client and subscribes OnGrenadeExplode, which visits
 * the room at the blast through ProcessEmpEffect. grenadeTargetPosition is shared state and must
 * be set before Activate or Use reads it.
 */
using UnityEngine;

// Tool ability to disable electronic devices in the environment (cyborgs, pacifiers, drones, turrets)
public class EmpAbility : CharacterAbilityHandler
{
	// Parameters --------------------------------------------------

	const float EmpRange = 1.25f;

	// Variables ---------------------------------------------------

	Vector3 grenadeTargetPosition;
	/// <summary>
	/// Copied from the projectile when it explodes, so that ProcessEmpEffect, which runs as a
	/// per-entity callback, can measure distances from it.
	/// </summary>
	Vector3 explosionPosition;

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public EmpAbility(GameEntity parent) : base( parent)
	{
		this.cooldownTime = 30.0f;
		this.hasTarget = false;
		this.hasTargetPos = true;
		this.range = 2f;       
		this.characterAbility = CharacterAbility.emp;
		this.abilityName = Language.GetTranslationByOriginal("EMP");
		this.skillBarIconSprite = "Engineer_Emp";
		this.abilityDescription = Language.GetTranslationByOriginal("A grenade which incapacitates nearby electronic devices (cyborgs, pacifiers, drones, turrets) for 5 seconds.");        
	}

	/// <summary>
	/// Use this class instance to use given ability.
	/// </summary>
	public override void Use( GameEntity user)
	{
		base.Use(user);

		StopUsing( user, true);

		// Clients stop here after the shared base and StopUsing steps, so the grenade and its
		// explosion handler exist only on the non-client side.
		if (NetworkManager.instance.isClient)
			return;

		user.SayLine("throw_emp_grenade", false, false, false, null);

		Projectile grenade = Projectile.Spawn(user, ProjectileModel.empGrenade, user.transform.position + new Vector3(0f,user.entityHeight,0f), false);
		if(grenade != null)
		{
			grenade.FireProjectile(user, this.grenadeTargetPosition, null);
			// The handler is attached only when Spawn returned a grenade, so a null spawn applies
			// no EMP effect.
			grenade.OnExplode += OnGrenadeExplode;
		}
	}

	/// <summary>
	/// Grenade exploded.
	/// </summary>
	void OnGrenadeExplode(Projectile projectile)
	{
		this.explosionPosition = projectile.transform.position;

		// Only entities in the room that contains the blast point are visited, and a blast outside
		// any room affects nobody.
		Room room = IMap.instance.GetRoom(this.explosionPosition);
		if (room == null)
			return;

		room.ForEachEntity(ProcessEmpEffect, true, true);
	}

	void ProcessEmpEffect(Entity e)
	{
		GameEntity entity = (GameEntity)e;

		//hackers shouldn't be disabled by emp
		if (entity.IsType(GameEntityType.boss))
			return;

		// Entities friendly to the thrower are skipped, and so are crew members whose owner is not
		// an NPC, even when they are hostile.
		if (parentEntity.IsFriendly(entity) || (entity.IsType(GameEntityType.crewMember) && entity.owner != null && !entity.owner.isNPC))
			return;

		float distance = Vector2.Distance((Vector2)entity.transform.position, (Vector2)this.explosionPosition);
		// The distance test uses only x and y and is strict, so an entity exactly 1.25 away is
		// untouched.
		if (distance < EmpRange)
		{
			if (entity.actualStatics.HasDebuffOfType(StatusEffectType.castShield))
				entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.castShield);

			// Agnosia depends on the local TechTree and is applied before the mechanical filter
			// below, so non-mechanical targets can still be affected.
			if (TechTree.local.engineer_XX.achieved && !entity.IsType(GameEntityType.mechanical))
				entity.actualStatics.AddNewStatusEffect(new SE_Agnosia(entity, parentEntity), false);

			// Only mechanical entities or members of the cyborg faction get the EMP effect, so a
			// non-mechanical cyborg can receive both Agnosia and the EMP effect.
			if (!entity.IsType(GameEntityType.mechanical) && entity.faction != Faction.cyborg)
				return;

			entity.actualStatics.AddNewStatusEffect(new SE_EmpEffect(entity, this.parentEntity), false);
		}
	}

	//--------------------------------------------------------------

	public override bool SelectAbilityTarget(out Vector3 clickPos)
	{
		clickPos = MonoSingleton<CombatUI>.instance.hoveredPosition;
		Room targetRoom = IMap.instance.GetRoom(clickPos);
		if (targetRoom == null)
			return false;

		Character character = this.parentEntity as Character;
		if (character != null && !character.dead && !character.incapacitated)
		{
			// z is derived from the room's floor offset at the clicked x and y.
			clickPos.z = targetRoom.CalculateZFromFloorOffset(clickPos.x, targetRoom.CalculateFloorOffset(clickPos.x, clickPos.y, false, true), false);

			SetGrenadeTarget(clickPos);

			// A client sends only the x and y of the stored target, while a host calls Activate
			// directly.
			if (NetworkManager.instance.isClient)
				ClientSend.EntitySync.ActivateEMP(character, (Vector2)this.grenadeTargetPosition);
			else
				Activate(character);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets target of grenade.
	/// </summary>
	public void SetGrenadeTarget(Vector3 position)
	{
		// Caps y at the floor height plus EmpRange. For example, a floor at 2.0 and a click at y
		// 4.0 gives 3.25, while a click at y 2.5 stays as it is. Without a room the position is
		// stored unchanged.
		Room room = IMap.instance.GetRoom(position);
		if (room != null)
		{
			//Ensure that position is on the ground
			position.y = Mathf.Min(position.y, room.FloorHeight(position.x, position.y, false) + EmpRange);
		}

		this.grenadeTargetPosition = position;
	}

	/// <summary>
	/// Activates the ability.
	/// </summary>
	public override void Activate( GameEntity user)
	{
		Character character = (Character)user;
		character.RemoveAllControlTasks();

		float range = GetRange(user); 
		float distance = Vector2.Distance((Vector2)user.transform.position, (Vector2)this.grenadeTargetPosition);

		// Within range the throw is queued at once. With a range of 2, a target 1.9 away is
		// queued, while one 2.5 away is not.
		if (distance < range)
		{
			character.actionQueue.AddAbilityAction(this, null);
		}
		else if (character.hasJetpack)
		{
			// The jetpack task gets its target through SetToolTarget rather than through a
			// constructor argument.
			user.SetToolTarget(this.grenadeTargetPosition);
			HackerAITask_JetpackUseEMP jetpackUseTask = new HackerAITask_JetpackUseEMP(user.ai);
			jetpackUseTask.permanentTask = false;
			user.ai.AddTask(jetpackUseTask, 100, true);
		}
		else
		{
			// Walks until within 0.9 of range, which is 1.8 for the default range of 2, and then
			// uses the ability at the stored position.
			CharacterAITask_UseAbilityOnTargetPosition useCharacterAbilityTask = new CharacterAITask_UseAbilityOnTargetPosition(user.ai, this, this.grenadeTargetPosition, 0.9f * this.range, this.range, this.stationaryTime);
			user.ai.AddTask(useCharacterAbilityTask, 100, true);
		}
	}    
}
