/*
 * A short-range scream that hits every hostile, alive, targetable entity in the user's room
 * standing in front of it within range. Each victim gets an intense tinnitus status effect and 60
 * physical damage per user level. Special action 1 plays when use starts, and clients skip the hit
 * logic.
 */
using UnityEngine;

public class EnemyAbility_Scream : EnemyAbilityHandler
{
    public EnemyAbility_Scream(GameEntity parent) : base(parent)
	{
        hasTarget = true;
        cooldownTime = 8f;
        executionTime = 0f;
        stationaryTime = 2f;
        castBarVisible = false;

        range = 0.75f;
        usageType = ToolUsage.enemy_scream;

        aiTaskIDs = new int[] { EnemyAITask.scream };
	}

    public override void StartUsing(GameEntity caster) {
        base.StartUsing(caster);

        if (caster.entityAnimator != null) {
            caster.entityAnimator.TriggerSpecialAction(1);
        }
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);
        StopUsing(user, true);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) return;

        Vector3 cachedPosition = user.transform.position;
        user.currentRoom.ForEachEntity((Entity e) => {
            // Every entity the room yields is cast to GameEntity, so the room must hold only that
            // type.
            GameEntity victim = (GameEntity)e;
            if (victim.dead || victim.incapacitated || !victim.targetable || user.IsFriendly(victim)) {
                return;
            }
            // Keeps only victims on the side the user faces: facing left accepts only entities to
            // the left.
            if (user.IsFacingLeft() != user.IsToTheLeft(victim)) {
                return;
            }
            // Distance compares only x and y, so depth is ignored; with range 0.75, a victim 0.8
            // away is missed.
            if (Vector2.Distance(cachedPosition, victim.transform.position) > range) {
                return;
            }

            // A level 3 user deals 180 damage to each victim.
            float baseDamage = 60f * user.stats.level;

            victim.actualStatics.AddNewStatusEffect(new SE_IntenseTinnitus(victim, user));
            victim.OnDamage(user, null, baseDamage, DamageType.physical);

        }, true, true);
    }
}
