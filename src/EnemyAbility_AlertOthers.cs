using UnityEngine;

public class EnemyAbility_AlertOthers : EnemyAbilityHandler
{
	private const byte ToolModeAlertOff = 0;
	private const byte ToolModeAlertOn = 1;

	public EnemyAbility_AlertOthers(GameEntity parent) : base(parent)
	{
		hasTarget = true;
		range = 0.3f; //distance the user of the ability can be from the target FOR THEM TO BE ALLOWED TO USE IT
		cooldownTime = 0f;
		executionTime = 1f;
		stationaryTime = 1f;

		castBarVisible = false;
		isInterrutable = false;

		usageType = ToolUsage.enemy_alert_others;
		aiTaskIDs = new int[1] { EnemyAITask.alertEnemies };
		
		// The animation state follows this entity's combat state through SetMode, independent of
		// whether the ability is used.
		parentEntity.OnEntityCombatStateChange += OnEntityCombatStateChange;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return
			!target.dead &&
			!target.disabled &&
			target.ai.state == EntityAI.State.idle &&	// EnemyAbility_AlertOthers is for alerting idle entities.
			user.IsFriendly(target) &&
			!target.IsType (GameEntityType.boss)	// Don't allow alerting another boss.
			;
	}

	public override void SetMode(byte mode, bool isSynced = false)
	{
		base.SetMode(mode, isSynced);

		if (parentEntity.entityAnimator != null)
		{
			// Any mode other than ToolModeAlertOff turns the special state on.
			if (mode == ToolModeAlertOff)
			{
				parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, false);
			}
			else
			{
				parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, true);
			}
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, true); //required for StatBar to be updated properly

		// Only the host registers the idle target as a threat, pulling it into combat.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			if(target != null)
				target.currentRoom.RegisterThreatEntity(target, true);
		}
	}

	void OnEntityCombatStateChange(Entity entity, bool enteredCombat)
	{
		if (entity == parentEntity)
		{
			SetMode(enteredCombat ? ToolModeAlertOn : ToolModeAlertOff);
		}
	}
}
