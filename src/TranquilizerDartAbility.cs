/*
 * A dart that knocks out one target at a time, chosen by clicking rather than taken from the
 * user's current target. On a client, SelectAbilityTarget sends an activation request for the
 * hovered entity. On a host or single player, it stores the entity through SetTargetEntity and
 * calls Activate, which queues the use or adds an AI task to approach first. Use prefers the
 * stored newDartTarget, fires a visual dart, and off-client moves the Knocked Out effect from the
 * previous victim to the new one before clearing the stored target.
 */
using UnityEngine;

public class TranquilizerDartAbility : CharacterAbilityHandler
{
    private GameEntity currentDartTarget;
    private GameEntity newDartTarget;

    public TranquilizerDartAbility(GameEntity parent)
        : base(parent)
    {
        cooldownTime = 20;
        hasTarget = true;
        hasTargetPos = true;

        range = 2;
        characterAbility = CharacterAbility.tranquilizerDart;

        abilityName = Language.GetTranslationByOriginal("Tranquilizer Dart");
        skillBarIconSprite = "Tranquilizer Dart";
        abilityDescription = Language.GetTranslationByOriginal("Puts a single target at a time to sleep until attacked. Tranquilizer Dart can be used while cloaked.");
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Unlike the other offensive abilities, this check requires no status-effect stacks.
        return !target.dead && target.targetable && !target.IsType(GameEntityType.npc) && !user.IsFriendly(target);
    }

    public override bool CanBeUsed(GameEntity user)
    {
        if (user.incapacitated)
        {
            return false;
        }

        return !IsInCooldown();
    }

    public override float GetRange(GameEntity user)
    {
        // The range is never below 2: a weapon range of 1.2 gives 2, and 3 gives 3.
        return Mathf.Max(2,user.actualStatics.TotalRange(user.weapon.actualStats));
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        StopUsing(user, true);

        // A clicked target stored by SetTargetEntity overrides the target that was passed in.
        target = newDartTarget ?? target;

        GameObject dartTrail = UnityEngine.GameObject.Instantiate(MonoSingleton<EffectContainer>.instance.traquilizerDartPrefab, user.transform.position, Quaternion.identity) as GameObject;
        SimpleBulletTweener tween = dartTrail.GetComponent<SimpleBulletTweener>();
        tween.SetupBullet(user, new Vector3(0, user.entityHeight / 2, 0), target, new Vector3(0, target.entityHeight / 2, 0), 4.5f);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.tranquilizerDart, dartTrail);
        
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        { 
            // All Knocked Out effects are removed from the previous victim, so only one dart
            // victim is held at a time.
            if(currentDartTarget != null)
            {
                //remove effect from previous
                currentDartTarget.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.knockedOut);
            }

            target.actualStatics.AddNewStatusEffect(new SE_KnockedOut(target, user));
            // Remembered across uses so the next dart can clear this effect.
            currentDartTarget = target;
        }

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_knockout, user.gameObject);

        // Cleared so that a later use without a fresh click falls back to the passed target.
        newDartTarget = null;
    }

    public void SetTargetEntity(GameEntity target)
    {
        newDartTarget = target;
    }

    public override void Activate(GameEntity user)
    {
        // Does nothing without a stored, living target that is an NPC.
        if (newDartTarget == null || newDartTarget.dead || !newDartTarget.isNPC)
        {
            return;
        }

        Character actor = (Character)user;
        actor.RemoveAllControlTasks();
        float range = GetRange(user);
        float distance = Mathf.Max(0f, Vector2.Distance(user.transform.position, newDartTarget.transform.position) - newDartTarget.stats.hitRadius);

        if (distance < range)
        {
            actor.actionQueue.AddAbilityAction(this, newDartTarget);
        }
        else
        {
            // Unlike the base Activate, the approach distances are not padded by hitRadius,
            // although the in-range test above subtracts it: range 2 gives 1.8 and 2.
            CharacterAITask_UseAbilityOnTarget task = new CharacterAITask_UseAbilityOnTarget(user.ai, this, newDartTarget, (0.9f * range), range, stationaryTime);
            user.ai.AddTask(task, 100, true);
        }
    }


    public override void RequestUse(GameEntity user, int abilityIndex)
    {
        // Sends the stored clicked target instead of the user's current target.
        ClientSend.EntitySync.RequestUseAbility((Character)user, newDartTarget, abilityIndex);
    }

    public override bool SelectAbilityTarget(out Vector3 clickPos)
    {
        GameEntity clickedEntity = MonoSingleton<CombatUI>.instance.hoveredEntity;
        Character user          = MonoSingleton<CombatUI>.instance.selectedCharacter;

        clickPos = Vector3.zero;

        if (user != null && !user.dead && clickedEntity != null &&
            !clickedEntity.dead && CanBeUsedOn(user, clickedEntity))
        {
            // The client path returns true without a local cooldown check.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) // Not good that this is here, but its better than adding it into the character controller composition ...
            {
                clickPos = clickedEntity.transform.position;
                ClientSend.EntitySync.ActivateTranquilizerDart(user, clickedEntity);
                return true;
            }
            else if (!IsInCooldown())
            {
                SetTargetEntity(clickedEntity);
                Activate(user);

                clickPos = clickedEntity.transform.position;
                return true;
            }
        }

        return false;
    }
}
