/*
 * Enemy ability that frenzies its user and affects everyone close by. Use applies SE_Frenzy to the
 * user and strips a loose-matched group of status effects, off the client only. It then runs
 * ProcessFrenzy for each entity in the room and plays the cast effect and sound. ProcessFrenzy
 * heals nearby allies and fears nearby grounded hostiles; visuals run on every peer, health and
 * status changes only off the client.
 */
using UnityEngine;

public class EnemyAbility_MimicFrenzy : EnemyAbilityHandler
{
	public EnemyAbility_MimicFrenzy (GameEntity parent) : base(parent) {
		range = 1.2f;
		hasTarget = false;
		cooldownTime = 15f;
		executionTime = 0f;
		stationaryTime = 1f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_mimic_frenzy;
		aiTaskIDs = new int[] { EnemyAITask.mimicFrenzy };
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);

		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			user.actualStatics.AddNewStatusEffect(new SE_Frenzy(user, user));
			user.actualStatics.RemoveStatusEffectLooseGroupMatch(new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, true, true, false, false, false, false, false));
		}

		user.currentRoom.ForEachEntity(new System.Action<Entity>(ProcessFrenzy), true, true);

		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.frenzyCastPrefab);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.battleFrenzy, user.gameObject);
	}

	void ProcessFrenzy (Entity ent) {
		// Assumes every entity the room passes in is a GameEntity.
		GameEntity target = (GameEntity)ent;

		if(target.dead || target.disabled) {
			return;
		}

		float distance = Vector2.Distance(parentEntity.transform.position, target.transform.position);
		if(parentEntity.IsFriendly(target) && distance < range) {			// heal allies
			// The heal is the smaller of the level- and crew-size-based cap from
			// Entity.MaxHealingAmount and half the target's total max health; e.g. a 400-health
			// target gets at most 200.
			float healAmount = Mathf.Min(Entity.MaxHealingAmount(parentEntity.stats.level, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount), 0.5f * target.actualStatics.TotalMaxHealth());

			if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				ent.OnHeal(parentEntity, healAmount, false, false);
			}
			EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.frenzyHealPrefab);
			target.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f);
		}
		else if(!parentEntity.IsFriendly(target) && !target.inAir && distance < range && !target.IsType(GameEntityType.AcidSlug | GameEntityType.flyingKamikaze)) {		// fear enemies
			if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				target.actualStatics.AddNewStatusEffect(new SE_Fear(target, parentEntity, 8f));
			}
		}
	}
}
