/*
 * Base class for shouts that buff nearby allies. Subclasses set buffType and buffCastPrefab and
 * implement ConstructBuff. Use plays the cast effect, a voice line and a sound picked by usage
 * type. It then calls ConstructBuff for each other live, non-incapacitated ally in the room within
 * range that lacks buffType.
 */
using UnityEngine;

public abstract class EnemyAbility_ShoutOrders : EnemyAbilityHandler
{
	/// <summary>
	/// CanBeUsedOn checks this type so an ally already carrying the buff is not buffed again.
	/// </summary>
	protected StatusEffectType buffType;
	protected GameObject buffCastPrefab;

	public EnemyAbility_ShoutOrders (GameEntity parent) : base(parent) {
		hasTarget = false;
		isStaticTool = true;
		stationaryTime = 1;
		cooldownTime = 11;
		range = 1;
		// Subclass constructors run after this one, so their usage type and AI task replace these
		// defaults.
		usageType = ToolUsage.enemy_sergeants_orders;
		aiTaskIDs = new int[] { EnemyAITask.shoutSergeantsOrders };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
		return user != target && !target.dead && !target.incapacitated && user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(buffType);
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);

		EntityEffect.Create(user, buffCastPrefab);
		user.SayLine("shout_orders");

		// The sound follows usageType, so a usage type other than these two plays no shout sound.
		if(usageType == ToolUsage.enemy_sergeants_orders) {
			AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.imperium_sgt_shout);
		}
		else if(usageType == ToolUsage.enemy_captains_orders) {
			AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.imperium_captain_shout);
		}

		Vector3 myPos = user.transform.position;
		user.currentRoom.ForEachEntity(delegate(Entity e) {
			GameEntity target = (GameEntity)e;

			// Use has no client check, so ConstructBuff runs on clients as well.
			if(CanBeUsedOn(user, target)) {
				if(Vector2.Distance(myPos, target.transform.position) < range) {
					ConstructBuff(user, target);
				}
			}
		});
	}

	protected abstract void ConstructBuff (GameEntity caster, GameEntity target);
}
