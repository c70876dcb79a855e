/*
 * Tractor beam ability with a 20 second cooldown and a 1.5 range. It can hold one to three
 * targets, depending on vanguard techs. SelectAbilityTarget reads the hovered entity: a client
 * sends an activation request, while a non-client stores it through SetTargetEntity and calls
 * Activate. Activate either queues the action when the target is in range or adds an AI task that
 * walks into range. Use, on non-clients only, applies SE_TractorBeam, tracks the targets
 * oldest-first, drops the oldest once the cap is exceeded, and clears the stored target.
 */
using System.Collections.Generic;
using UnityEngine;

public class TractorBeamAbility : CharacterAbilityHandler {

    private GameEntity targetEntity;
    private List<GameEntity> currentTractoredTargets;
    /// <summary>
    /// Starts at 1 and gains one for each of vanguard_IV and vanguard_V, giving a range of 1 to 3.
    /// </summary>
    private int maxNumberOfTractoredTargets;

    public TractorBeamAbility(GameEntity parent) : base(parent){
        cooldownTime = 20f;
        hasTarget = true;
        hasTargetPos = true;
        range = 1.5f;

        characterAbility = CharacterAbility.tractorBeam;
        abilityName = Language.GetTranslationByOriginal("Tractor Beam");
        skillBarIconSprite = "Tractor Beam";
        abilityDescription = Language.GetTranslationByOriginal("Pulls the target towards the vanguard constantly.");
        currentTractoredTargets = new List<GameEntity>();
        defaultCursorType = CursorType.tractorBeamGrey;
        hoverCursorType = CursorType.tractorBeam;
        abilityFlags = CharacterAbilityFlags.offensive;

        //variables
        maxNumberOfTractoredTargets = 1;

        if (parent.techs.vanguard_IV.achieved) {
            maxNumberOfTractoredTargets += 1;
        }

        if (parent.techs.vanguard_V.achieved) {
            maxNumberOfTractoredTargets += 1;
        }
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        if (target is Enemy) {
            Enemy enemy = (Enemy)target;

            // Bosses and elites are always refused, before any other check.
            if (enemy.enemyQuality == EnemyQuality.boss || enemy.enemyQuality == EnemyQuality.elite) {
                return false;
            }
        }

        //target cannot be kinematic
        if (target.shouldBeKinematic) return false;

        // The target must be alive and able to act, must not resist knockbacks or be static, and
        // must not be a champion, crystal target or NPC. It must also be hostile to the user and
        // not already carry a tractor beam debuff.
        return !target.dead && !target.incapacitated && !target.ignoreKnockbacks && !target.isStatic && !target.isChampion &&
            !target.IsType(GameEntityType.crystalTarget | GameEntityType.npc) && !user.IsFriendly(target) &&
            target.actualStatics != null && !target.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam);
    }

    public override void Use(GameEntity user, GameEntity target) { 
        base.Use(user, target);
        StopUsing(user, true);
        // The target stored by SetTargetEntity takes precedence over the one passed in.
        target = targetEntity != null ? targetEntity : target;

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && target != null) {

            //remove the dead targets from the list
            currentTractoredTargets.RemoveAll((GameEntity e) => {
                // Entries whose tractor beam debuff has already gone are pruned, so they no longer
                // count toward the cap.
                return !e.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam);
            });

            //if you already had max amount, remove a previous target
            while (currentTractoredTargets.Count > (maxNumberOfTractoredTargets - 1)) {
                GameEntity prevTargetEntity = currentTractoredTargets[0];
                currentTractoredTargets.RemoveAt(0);

                prevTargetEntity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.tractorBeam);
            }

            target.actualStatics.AddNewStatusEffect(new SE_TractorBeam(target, user), false);
            currentTractoredTargets.Add(target);
        }


        // Cleared on every call, including on clients, so a later use does not reuse this target.
        targetEntity = null;
    }

    public override bool IsHelpfulFor(GameEntity target) {
        // The AI considers the ability only for the parent's current target, while the parent can
        // act and the ability is off cooldown.
        if (parentEntity.incapacitated || parentEntity.dead || target != parentEntity.target || IsInCooldown() || parentEntity.GetState(Entity.State.unableToUseTools)
            || parentEntity.stopAllTasks) {
            return false;
        }

        //if the parent is not using a melee weapon or the target is not long enough in the air, it's not helpful
        if (!parent.weapon.actualStats.baseStats.isMelee || !target.inAir || target.timeInAir < 1f) {
            return false;
        }

        if (!CanBeUsedOn(parentEntity, target)) {
            return false;
        }

        // Distance here is centre to centre, while Activate subtracts the target's hit radius.
        float distance = Vector2.Distance(parentEntity.transform.position, target.transform.position);
        return distance < GetRange(parentEntity);
    }

    public override void RequestUse(GameEntity user, int abilityIndex) {
        // The request carries the stored targetEntity, not a target passed in.
        ClientSend.EntitySync.RequestUseAbility((Character)user, targetEntity, abilityIndex);
    }

    public void SetTargetEntity(GameEntity target) {
        targetEntity = target;
    }

    public override void Activate(GameEntity user) {
        if (targetEntity == null || !CanBeUsedOn(user, targetEntity)) return;
        Character character = (Character)user;
        character.RemoveAllControlTasks();

        float range = GetRange(user);
        // The hit radius is subtracted and the result floored at zero. At a centre distance of 2
        // with hitRadius 0.6, the distance is 1.4, below range 1.5, so the action is queued
        // directly.
        float distance = Mathf.Max(0f, Vector2.Distance(user.transform.position, targetEntity.transform.position) - targetEntity.stats.hitRadius);
        if (distance < range) {
            character.actionQueue.AddAbilityAction(this, targetEntity);
        } else {
            CharacterAITask_UseAbilityOnTarget useAbilityOnTarget = new CharacterAITask_UseAbilityOnTarget(user.ai, this, targetEntity,
                0.9f * range, range, stationaryTime);
            user.ai.AddTask(useAbilityOnTarget, 100, true);
        }
    }

    public override bool SelectAbilityTarget(out Vector3 clickPos) {

        GameEntity target = CombatUI.instance.hoveredEntity;
        Character character = CombatUI.instance.selectedCharacter;
        clickPos = Vector3.zero;


        if (character != null && !character.dead && target != null && CanBeUsedOn(character, target)) {

            // Clients send the request without checking the cooldown locally. Non-clients check
            // the cooldown before activating.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                clickPos = target.transform.position;
                ClientSend.EntitySync.ActivateTractorBeam(character, target);
                return true;
            } else if (!IsInCooldown()) {
                SetTargetEntity(target);
                Activate(character);

                clickPos = target.transform.position;
                return true;
            }
        }

        return false;
    }
}
