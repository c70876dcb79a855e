/// <summary>
/// Melee attack for an enemy with two modes, a hit (0) and a kick (1). On the host, StartUsing
/// picks the mode before each swing. After a kick it always switches back to a hit; otherwise it
/// chooses a kick when Utils.FlipCoin(0.2f) succeeds, so two kicks never come in a row. The mode
/// chooses the animation trigger, and a kick adds one to stationarityEnds when usage stops. Use
/// ends usage and deals level × 25 physical damage on the host only (level 6 gives 150). It then
/// turns the user toward the target on every peer.
/// </summary>
public class EnemyAbility_ArbiterAttack : EnemyAbilityHandler
{
	private const byte ToolModeHit = 0;

	private const byte ToolModeKick = 1;

	public EnemyAbility_ArbiterAttack(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		cooldownTime = 1.25f;
		executionTime = 0.6f;
		stationaryTime = 0.4f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_arbiter_attack;
		aiTaskIDs = new int[1] { EnemyAITask.arbiterAttack };
		toolModeList.Add(0);
		toolModeList.Add(1);
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		if (!target.dead && !target.incapacitated)
		{
			return !user.IsFriendly(target);
		}
		return false;
	}

	public override void StartUsing(GameEntity user)
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			bool useKick = toolMode != 1 && Utils.FlipCoin(0.2f);
			if (useKick && toolMode != 1)
			{
				SetMode(1);
			}
			else if (!useKick && toolMode != 0)
			{
				SetMode(0);
			}
		}
		base.StartUsing(user);
		if (!(user.entityAnimator == null))
		{
			if (toolMode == 1)
			{
				user.entityAnimator.TriggerSpecialAttack();
			}
			else
			{
				user.entityAnimator.TriggerAttack();
			}
		}
	}

	public override void StopUsing(GameEntity caster, bool usedTool = false)
	{
		base.StopUsing(caster, usedTool);
		if (toolMode == 1)
		{
			stationarityEnds++;
		}
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, usedTool: true);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			float amt = user.stats.level * 25f;
			target.OnDamage(user, null, amt, DamageType.physical);
		}
		user.TurnTowards(target.transform.position);
	}
}
