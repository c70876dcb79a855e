/*
 * Makes every living crew member vanish and then reappear around the boss. Use gathers the crew
 * who are not dead and starts a coroutine on the GameManager. The coroutine incapacitates and
 * cloaks each of them with an effect and waits one second. On non-client instances it then places
 * each one 1.5 to 2.5 units to a random side of the boss, at that character's own height, and
 * finally restores them with a second effect. CanBeUsed returns true unconditionally, so this
 * class puts no limit on when the ability fires.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class EnemyAbility_ChaoticMassTunneling : BossAbilityHandler
{
    public EnemyAbility_ChaoticMassTunneling(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.executionTime = 0;
        this.stationaryTime = 2.0f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.range = 1.0f;
        this.usageType = ToolUsage.enemy_chaotic_mass_tunneling;
    }

    public override bool CanBeUsed()
    {
        return true;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);
        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack);
        }

        // The list is fixed at cast time, so a character who dies during the one-second wait is
        // still moved and has the incapacitated state cleared.
        List<Character> characters = MonoSingleton<LandingPartyHandler>.instance.crew.FindAll(delegate (Character c) {
            return !c.dead;
        });

        MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(TeleportCharacters(characters));
    }

    private IEnumerator TeleportCharacters(List<Character> characters)
    {
        foreach (Character character in characters)
        {
            character.SetState(Entity.State.incapacitated, true);
            character.tintEntity.SetMinCloakAlpha(0f);
            character.ApplyStealthEffect(true, true);

            EntityEffect.Create(character, MonoSingleton<EffectContainer>.instance.droneDeathPrefab);
        }

        yield return new WaitForSeconds(1.0f);

        // When this entity has an owner, the owner's position is used, so the crew land around the
        // owner rather than around this entity.
        Vector3 bossPosition = parentEntity.owner != null ? parentEntity.owner.transform.position : parentEntity.transform.position;
        foreach (Character character in characters)
        {
            // Only non-client instances choose and set positions; the state, cloak and effect are
            // restored on every instance.
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                Vector3 position = bossPosition;
                position.y = character.transform.position.y;
                // Example: with the boss at x=10, a coin flip giving -1 and a roll of 2.0, the
                // character lands at x=8.
                position.x += (Utils.FlipCoin() ? -1 : 1) * UnityEngine.Random.Range(1.5f, 2.5f);
                character.SetPosition(position);
            }

            character.SetState(Entity.State.incapacitated, false);
            character.tintEntity.SetMinCloakAlpha(0.2f);
            character.ApplyStealthEffect(false, true);

            EntityEffect.Create(character, MonoSingleton<EffectContainer>.instance.droneDeathPrefab);
        }
    }
}
