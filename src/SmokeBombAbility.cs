/*
 * Throws a smoke bomb at a clicked point and turns its explosion into a smoke trap.
 * SelectAbilityTarget stores the target through SetGrenadeTarget and either sends it to the server
 * or calls Activate. Activate queues the throw when in range, or adds a jetpack task or a walking
 * task otherwise. Use spawns the projectile only where NetworkManager is not a client and
 * subscribes OnSmokeBombExplode, which places the trap. smokeBombTargetPosition is shared state
 * and must be set before Activate or Use reads it.
 */
using UnityEngine;

// Tool ability to create a smoke cover which provides invisibility to landing party and blocks actions (if Thermal Goggles upgrade has not been unlocked from tech tree)
public class SmokeBombAbility : CharacterAbilityHandler
{
	// Variables ---------------------------------------------------

	Vector3 smokeBombTargetPosition;

	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public SmokeBombAbility(GameEntity parent) : base(parent)
	{
		this.cooldownTime = 80.0f;
		this.hasTarget = false;
		this.hasTargetPos = true;
		this.range = 3.0f;     
		this.characterAbility = CharacterAbility.smokeBomb;
		this.abilityName = Language.GetTranslationByOriginal("Smoke Bomb");
		this.skillBarIconSprite = "Engineer_SmokeBomb";
		this.abilityDescription = Language.GetTranslationByOriginal("Deploys a smoke bomb which covers the landing party. Entities behind or inside a smoke cover can't be targeted, unless Thermal Goggles has been unlocked from the technology tree.");
		this.abilityFlags = CharacterAbilityFlags.panic | CharacterAbilityFlags.assist;
	}

	/// <summary>
	/// Determines whether this instance can be used.
	/// </summary>
	public override bool CanBeUsed(GameEntity user)
	{
		// Only the cooldown is checked, not the user's state.
		return !IsInCooldown();
	}

	/// <summary>
	/// Use this class instance to use given ability.
	/// </summary>
	public override void Use(GameEntity user)
	{
		base.Use(user);

		StopUsing( user, true);

		if (NetworkManager.instance.isClient)
			return;

		// Spawned at the user's position, raised by the user's entity height.
		Projectile bang = Projectile.Spawn(user, ProjectileModel.smokeBomb, user.transform.position + new Vector3(0f, user.entityHeight, 0f), false);

		if (bang != null)
		{
			bang.FireProjectile(user, this.smokeBombTargetPosition, null);
			bang.OnExplode += OnSmokeBombExplode;
		}       
	}

	void OnSmokeBombExplode(Projectile projectile)
	{
		Vector3 position = projectile.transform.position;

		float floorH, ceilingH;
		// The trap is centred vertically between floor and ceiling at the blast point, and a blast
		// outside any room creates no trap.
		Room room = IMap.instance.GetRoom(position);
		if (room == null)
			return;
		room.FloorBoundaries(position.x, position.y, false, out floorH, out ceilingH);
		position.y = 0.5f * (floorH + ceilingH);

		// The trap's level follows the thrower's level.
		Trap.Create("trap_smokebomb", parentEntity.stats.level, ItemQuality.common, position, parentEntity, false);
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
			// Unlike the EMP target, no z value is computed here.
			SetGrenadeTarget(clickPos);

			if (NetworkManager.instance.isClient)
				ClientSend.EntitySync.ActivateSmokeBomb(character, (Vector2)this.smokeBombTargetPosition);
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
		Room room = IMap.instance.GetRoom(position);
		if (room != null)
		{
			float floorH, ceilingH;
			// y becomes the midpoint between floor and ceiling at that point, so a floor at 1 and
			// a ceiling at 3 give 2. Without a room the position is kept as it is.
			room.FloorBoundaries(position.x, position.y, false, out floorH, out ceilingH);
			position.y = 0.5f * (floorH + ceilingH);
		}

		this.smokeBombTargetPosition = position;
	}

	/// <summary>
	/// Activates the ability.
	/// </summary>
	public override void Activate(GameEntity user)
	{
		Character character = (Character)user;
		character.RemoveAllControlTasks();

		float range = GetRange(user); 
		float distance = Vector2.Distance((Vector2)user.transform.position, (Vector2)this.smokeBombTargetPosition);

		// Within range the throw is queued at once. The default range is 3.
		if (distance < range)
		{
			character.actionQueue.AddAbilityAction(this, null);
		}
		else if (character.hasJetpack)
		{
			user.SetToolTarget(this.smokeBombTargetPosition);
			HackerAITask_JetpackUseSmokeBomb jetpackUseTask = new HackerAITask_JetpackUseSmokeBomb(user.ai);
			jetpackUseTask.permanentTask = false;
			user.ai.AddTask(jetpackUseTask, 100, true);
		}
		else
		{
			// Approaches to 0.9 of range, which is 2.7 for the default range of 3, before using
			// the ability at the stored position.
			CharacterAITask_UseAbilityOnTargetPosition useCharacterAbilityTask = new CharacterAITask_UseAbilityOnTargetPosition(user.ai, this, this.smokeBombTargetPosition, 0.9f * this.range, this.range, this.stationaryTime);
			user.ai.AddTask(useCharacterAbilityTask, 100, true);
		}
	}
}
