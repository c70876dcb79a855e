/*
 * Fires a shot at an enemy that carries enough Sniper's Aim stacks from the user, then lets the
 * bullet bounce to nearby enemies, with each hop dealing less damage. On non-clients, Use builds
 * an ordered array that starts with the user and the target and adds extra targets depending on
 * the user's techs. It then hands that array to CreateBulletRicochetChain, which fixes the damage
 * and starts the chain. CreateBullet flies a bullet from entities[0] to entities[1]; on impact,
 * OnHitFunction drops the first element and calls CreateBullet again, until fewer than two entries
 * remain. The fields curEntities, chainIndex, originalTargetCount and originalDamage are shared
 * across these calls, so one instance tracks a single chain at a time.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class AssassinateAbility : CharacterAbilityHandler
{
    private GameEntity[] nextEntities;
    private GameEntity[] curEntities;

    private float originalDamage;
    private float originalDamageMultiplier = 1;

    private int chainIndex;
    private int originalTargetCount;

    public AssassinateAbility(GameEntity parent)
        : base(parent)
    {
        cooldownTime                = 15;
        hasTarget                   = true;
        characterAbility            = CharacterAbility.assassinate;
        statusEffectStackRequirement= 5;
        statusEffectStackType       = StatusEffectType.snipersAim;
        abilityName                 = Language.GetTranslationByOriginal("Assassinate");
        skillBarIconSprite          = "StealthAmbush";

        string description1 = "Deals 700% weapon damage to the selected target.";
        string description2 = Language.GetTranslationByOriginal("If used from stealth, turns into an {0}Ambush{1} shot which rewards 500 % more damage.");
        string description3 = Language.GetTranslationByOriginal("Requires a stack of {0} Sniper's Aims.");
        // description3 receives the stack requirement of 5, and description2 gets its two
        // bracketed colour codes around the word Ambush.
        string description  = string.Format("{0} {1}\n\n{2}", description1, string.Format(description2, "[0090DA]", "[FFFFFF]"), string.Format(description3, statusEffectStackRequirement));

        abilityDescription = description;
        abilityFlags = CharacterAbilityFlags.offensive;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Only stacks cast by this user count, and at least statusEffectStackRequirement (5) are
        // needed.
        return !target.dead && target.targetable && !user.IsFriendly(target) && target.actualStatics != null && target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement;
    }

    public override bool CanBeUsed(GameEntity user)
    {
        if (user.incapacitated)
        {
            return false;
        }

        GameEntity target = (GameEntity)user.target;

        if (target == null || !CanBeUsedOn(user, target))
        {
            return false;
        }

        return !IsInCooldown();
    }

    public override float GetRange(GameEntity user)
    {
        return user.actualStatics.TotalRange(user.weapon.actualStats);
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        StopUsing(user, true);

        Weapon weapon = user.weapon;

        weapon.ResetWeaponTimers();

        // Both values are read before the user's state changes below; userIsCloaked later selects
        // the ambush multiplier.
        bool userIsCloaked  = user.cloaked;
        bool userIsMelee    = weapon.actualStats.baseStats.isMelee;

        user.ApplyStealthEffect(false, true);
        user.TurnTowards(user.IsToTheLeft(target));
        
        // Only a non-client builds the chain and consumes stacks; clients receive the same entity
        // array from the host through AmbushRicochetChain.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            List<GameEntity> entities = new List<GameEntity>();
            entities.Add(user);
            entities.Add(target);

            List<Entity> ricochetCandidates = target.currentRoom.GetEntities(e => !user.IsFriendly(e) && !e.dead && target != e && !e.isCritter, true);
            int targetHitCount = 0;
            
            // The techs cap the extra hops: with neither scout tech the loop breaks before adding
            // anyone, scout_VIII alone allows 1 extra target, and scout_XVI allows 2. Candidates
            // are taken in room order and accepted only when horizontally within 1.5 of the last
            // entity added, so each hop is measured from the previous victim.
            foreach(Entity ent in ricochetCandidates)
            {
                if(user.techs.scout_XVI.achieved && targetHitCount >=2)
                {
                    break;
                }
                else if (user.techs.scout_VIII.achieved && !user.techs.scout_XVI.achieved && targetHitCount >= 1)
                {
                    break;
                }
                else if(!user.techs.scout_XVI.achieved && !user.techs.scout_VIII.achieved)
                {
                    break;
                }

                if(Mathf.Abs(ent.transform.position.x - entities[entities.Count - 1].transform.position.x) < 1.5f)
                {
                    entities.Add(ent as GameEntity);
                    targetHitCount++;
                }
            }

            // Counts the primary target plus the extras, for example 3 when two extras were added;
            // OnHitFunction divides by this for damage falloff.
            originalTargetCount = targetHitCount+1;
            CreateBulletRicochetChain(entities.ToArray(), userIsCloaked);

            // Stacks are consumed after the chain is created, so the damage values are already
            // fixed.
            if (target != null && target.actualStatics != null)
            {
                target.actualStatics.ConsumeStatusEffectsFromStack(user, statusEffectStackType, statusEffectStackRequirement);
            }

        }
        


        // Plays the normal attack visuals for the weapon type: melee weapons run a melee attack,
        // and ranged weapons fire their tweener if they have one.
        if (userIsMelee)
        {
            user.ProcessMeleeAttack(weapon);
        }
        else if (weapon.tweenHandler != null)
        {
            weapon.tweenHandler.FireTweener(user, weapon.instance, weapon);
        }
                
        AudioHandler.instance.PlaySoundFromGO(target.gameObject, CombatSound.assassinateImpact);
    }
    
    public void CreateBulletRicochetChain(GameEntity[] entities, bool fromStealth = false)
    {
        // Damage is worked out at chain creation from whether the user was in stealth when Use
        // began, since Use removes stealth before building the chain.
        float originalDamageMultiplier = fromStealth ? 11f : 6f;
        // Example: outside stealth, with max damage 10 and fire rate 2, the damage is 6 * 10 * 2 =
        // 120; from stealth it is 11 * 10 * 2 = 220.
        float originalDamage = originalDamageMultiplier * parent.actualStatics.TotalMaxDmg(parent.weapon.actualStats) * parent.actualStatics.TotalFireRate(parent.weapon.actualStats);
        // Stored in fields because OnHitFunction applies the damage later, when each bullet lands.
        this.originalDamage = originalDamage;
        this.originalDamageMultiplier = originalDamageMultiplier;
        chainIndex = 0;

        CreateBullet(entities, OnHitFunction);

        // The host forwards the whole chain so clients replay the same hops visually.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.AmbushRicochetChain(parentEntity, entities);
        }
    }

    private void CreateBullet(GameEntity[] entities, Action<GameEntity, GameEntity> onHit)
    {
        // This is the stopping point of the chain: with fewer than two entries there is no next
        // hop.
        if (entities.Length < 2)
        {
            return;
        }

        // A single null entry ends the remaining chain entirely.
        if(!entities.IsTrueForAll(e => e != null))
        {
            return;
        }

        // Saved so OnHitFunction can slice off the entity just reached.
        curEntities = entities;
        GameEntity caster = entities[0];
        GameEntity target = entities[1];

        GameObject bulletObj = UnityEngine.GameObject.Instantiate(MonoSingleton<EffectContainer>.instance.assassinateBulletPrefab, caster.transform.position, Quaternion.identity) as GameObject;
        SimpleBulletTweener ambushBullet = bulletObj.GetComponent<SimpleBulletTweener>();
        // The bullet is aimed from the caster's mid-height to the target's mid-height, and onHit
        // is invoked when it arrives.
        ambushBullet.SetupBullet(caster, new Vector3(0, caster.entityHeight / 2, 0), target, new Vector3(0, target.entityHeight / 2, 0), 6.5f, onHit, true);
    }

    private void OnHitFunction(GameEntity c, GameEntity t)
    {
        AudioHandler.instance.PlaySoundFromGO(t.gameObject, CombatSound.assassinateImpact);
        EntityEffect.Create(t, MonoSingleton<EffectContainer>.instance.assassinateHitPrefab);
        LandingPartyCamera.instance.ShakeCamera(0.1f, 0.5f);

        // Dropping the first element makes the entity just hit the shooter of the next bullet.
        nextEntities = new GameEntity[curEntities.Length - 1];
        Array.Copy(curEntities, 1, nextEntities, 0, curEntities.Length - 1);

        // Incremented before damage, so the first hit uses chainIndex 1.
        chainIndex++;

        // The next hop is launched before this hit's damage is applied, and it runs on clients as
        // well.
        CreateBullet(nextEntities, OnHitFunction);

        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        { 
            // With originalTargetCount 3, the hits deal 1 - (1/3)*0 = 100%, then 1 - 1/3 ≈ 67%,
            // then 1 - 2/3 ≈ 33% of originalDamage.
            float damageMultiplier = 1.0f - (1.0f / originalTargetCount) * (chainIndex-1);

            // A hit counts as blocked only when the block chance is exactly 1 and the victim is
            // facing c, the previous entity in the chain.
            bool targetIsBlocking = t.actualStatics != null && t.actualStatics.TotalBlockChance() == 1.0f && t.IsInFront(c);

            if(!targetIsBlocking)
            {
                t.OnDamage(parent, parent.weapon, originalDamage * damageMultiplier, DamageType.physical, false);
                // Elemental damage scales with the same falloff, using the 6 or 11 multiplier as
                // its base.
                parent.ProcessWeaponElementalDamage(t, parent.weapon, 0, originalDamageMultiplier * damageMultiplier);
                parent.weapon.actualStats.ApplyOnWeaponHitModifiers(parent, t);
                t.PushBackToolsAndReloads(0.3f);
            }
        }
    }

    /// <summary>
    /// Ignores thingFlag and returns the same fixed info as StealthAbility.GetAbilityInfo.
    /// </summary>
    public static CharacterAbilityInfo GetAbilityInfo(byte thingFlag)
    {
        return new CharacterAbilityInfo(Language.GetTranslationByOriginal("Stealth"), "Stealth", Language.GetTranslationByOriginal("This is a placeholder text"));
    }
}
