/*
 * Heal breaker: the user cloaks while casting, then on use teleports beside an enemy that is using
 * a healing tool and uncloaks. If that heal is still running, it interrupts it, knocks the target
 * back and raises its own threat on that target. Stopping always removes the cloak and, if the
 * entity also has the stealth ability, puts that ability on cooldown.
 */
using UnityEngine;

public class EnemyAbility_InterruptHeals : EnemyAbilityHandler
{
	private EnemyAbility_Stealth stealth;

	public EnemyAbility_InterruptHeals(GameEntity parent) : base(parent)
	{
		range = 3.5f;
		hasTarget = true;
		cooldownTime = 10.0f;
		executionTime = 1f;
		stationaryTime = 2f;

		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_stalk;
		aiTaskIDs = new int[1] { EnemyAITask.interruptHeals };

		stealth = parent.GetToolUsage<EnemyAbility_Stealth>();
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return
			!target.dead &&
			!target.incapacitated &&
			target.targetable &&
			!user.IsFriendly(target) &&
			target.usingTool &&
			target.toolBeingUsed.healingTool;
	}
		
	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		user.ApplyStealthEffect(true);
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		user.ApplyStealthEffect(false);
		if(stealth != null)
			stealth.ActivateCooldown();
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);

		//teleport out of the (semi) bubble
		Room room = target.currentRoom;
		Vector3 targetPos = target.transform.position;
		Vector3 userPos = targetPos;
		// Lands 0.15 units to one side of the target, chosen by IsToTheLeft, on the target's
		// platform and floor offset.
		userPos.x += user.IsToTheLeft(target) ? 0.15f : -0.15f;
		
		float floorHeight = room.FloorHeight(userPos.x, userPos.y, target.onPlatform);
		userPos.y = floorHeight + target.floorOffset;
		user.floorOffset = target.floorOffset;
		user.SetPosition(userPos);

		StopUsing(user, true); //required for StatBar to be updated properly

		// The target may have finished or changed tools during the cast, so the check is repeated.
		if (target.usingTool && target.toolBeingUsed.healingTool)
		{
			user.TurnTowards(targetPos);

			target.toolBeingUsed.Interrupt(target); 
		
			if(user.entityAnimator != null)
				user.entityAnimator.TriggerAttack();

			//knockback target a bit
			target.OnMeleeKnockback(user, null);

			user.SayLine("heal_interrupt");

				//threat modification
			float highestThreat;
			user.threat.GetMostThreateningEntity(out highestThreat);
			// Threat on the target becomes 10% above the user's current highest, so 100 becomes
			// 110.
			user.threat.SetThreat(target, 1.1f * highestThreat);
			user.threat.UpdateThreatEntity();
		}
	}
}
