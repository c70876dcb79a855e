/*
 * A melee finisher usable on an enemy that carries enough Strike Combination stacks from the user
 * or, with marine_I, enough Sniper's Aim stacks from any single caster. CanBeUsedOn records that
 * caster in associatedSniper, and Use relies on the value left by the latest CanBeUsedOn call to
 * choose which stacks to consume. Visuals and sounds play on every peer, while damage, debuffs,
 * interrupts and stack consumption run only off-client. The marine_VI and marine_VII techs both
 * extend the description at construction and add effects on hit.
 */
using UnityEngine;

public class CrushingBlowAbility : CharacterAbilityHandler
{
    private GameEntity associatedSniper;

    public CrushingBlowAbility(GameEntity parent)
        : base(parent)
    {
        cooldownTime                = 10;
        hasTarget                   = true;
        stationaryTime              = 1;
        characterAbility            = CharacterAbility.crushingBlow;
        statusEffectStackRequirement= 3;
        statusEffectStackType       = StatusEffectType.strikeCombination;
        abilityName                 = Language.GetTranslationByOriginal("Crushing Blow");
        skillBarIconSprite          = "Crushing Blow";
        abilityFlags                = CharacterAbilityFlags.offensive;

        // The text is built once from the techs held at construction, and it does not change if
        // the techs are gained later.
        if (parent.techs.marine_VI.achieved)
        {
            abilityDescription = Language.GetTranslationByOriginal("Massive damage swing. Applies 400% damage to the target and leaves a +5% damage debuff.");
        }
        else
        {
            abilityDescription = Language.GetTranslationByOriginal("Massive damage swing which applies 400% damage to the target.");
        }

        string interruptText = Language.GetTranslationByOriginal("Also interrupts tools, abilities and weapon reloads.");

        if (parent.techs.marine_VII.achieved)
        {
            abilityDescription += " " + interruptText;
        }

        string requirementText = string.Format(Language.GetTranslationByOriginal("Requires {0} Strike Combinations."), statusEffectStackRequirement);

        abilityDescription += string.Format("\n\n{0}", requirementText);
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        int count = 0;
        // Reset on each check, so it stays null without marine_I or without Sniper's Aim stacks on
        // the target.
        associatedSniper = null;

        if (user.techs.marine_I.achieved && target.actualStatics != null)
        {
            // The entry for Sniper's Aim maps each caster to their stacks. The caster with
            // strictly the most wins and ties keep the first seen: A with 2 and B with 4 gives B,
            // and 4 ≥ 3 qualifies.
            foreach(var sniperStacks in target.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim])
            {
                if(sniperStacks.Value.Count > count)
                {
                    count = sniperStacks.Value.Count;
                    associatedSniper = sniperStacks.Key;
                }
            }
        }
        return !target.dead && target.targetable && !user.IsFriendly(target) && target.actualStatics != null &&( target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) >= statusEffectStackRequirement
            || count >= statusEffectStackRequirement);
    }

    public override bool CanBeUsed(GameEntity user)
    {
        if (user.target == null || user.incapacitated)
        {
            return false;
        }

        GameEntity target = (GameEntity)user.target;

        if (!CanBeUsedOn(user, target))
        {
            return false;
        }

        return !IsInCooldown();
    }

    public override float GetRange(GameEntity user)
    {
        // A fixed melee reach of 0.5, whatever the weapon.
        return 0.5f;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        StopUsing(user, true);

        user.TurnTowards(user.IsToTheLeft(target));

        Weapon weapon = user.weapon;

        weapon.ResetWeaponTimers();
        EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.crushingBlowPrefab);

        user.ProcessMeleeAttack(user.weapon);
        AudioHandler.instance.PlayWeaponFireSound(weapon, user);
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.crushingBlow);
        LandingPartyCamera.instance.ShakeCamera(0.09f, 0.5f);

        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        { 
            // With a 100% block chance and the target facing the user, no damage is dealt and a
            // Blocked droplet is shown instead, unless droplets are hidden.
            bool targetIsBlocking = target.actualStatics != null && target.actualStatics.TotalBlockChance() == 1.0f && target.IsInFront(user);

            if(!targetIsBlocking)
            {
                // Four times the average hit, times the fire rate: min 8, max 12 and rate 1.5 give
                // 4 * 10 * 1.5 = 60.
                float damage = 4f * ((user.actualStatics.TotalMaxDmg(weapon.actualStats) + user.actualStatics.TotalMinDmg(weapon.actualStats)) / 2) * user.actualStatics.TotalFireRate(weapon.actualStats);

                target.OnDamage(user, weapon, damage, DamageType.physical, false);
                // Elemental damage uses the same factor of 4.
                user.ProcessWeaponElementalDamage(target, weapon, 0, 4);
                weapon.actualStats.ApplyOnWeaponHitModifiers(user, target);
                target.PushBackToolsAndReloads(0.3f);

                if (user.techs.marine_VI.achieved)
                {
                    target.actualStatics.AddNewStatusEffect(new SE_CrushingBlow(target, user));
                }

                // marine_VII stops an interruptable tool in use and any weapon reload on the
                // target.
                if (user.techs.marine_VII.achieved)
                {
                    if (target.usingTool && target.toolBeingUsed != null && target.toolBeingUsed.interruptable)
                    {
                        target.toolBeingUsed.Interrupt(target);
                    }

                    if (target.weapon.reloading)
                    {
                        target.weapon.InterruptReload();
                    }
                }
            }
            else if (!target.hideDropletMessages)
            {
                MessageDisplay.instance.AddDropletLabel(target, user.transform.position.x < target.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f));
            }


            // When the user's own Strike Combination stacks fall short and a sniper was recorded,
            // that sniper's Sniper's Aim stacks are spent, with the same count of 3. Otherwise the
            // user's stacks are spent. Either way this happens even if the hit was blocked.
            if (target.actualStatics.NumStatusEffectsInStack(user, statusEffectStackType) < stackRequirement && associatedSniper != null)
            {
                if (target != null && target.actualStatics != null)
                {
                    target.actualStatics.ConsumeStatusEffectsFromStack(associatedSniper, StatusEffectType.snipersAim, statusEffectStackRequirement);
                }
            }
            else
            {
                if (target != null && target.actualStatics != null)
                {
                    target.actualStatics.ConsumeStatusEffectsFromStack(user, statusEffectStackType, statusEffectStackRequirement);
                }
            }
        }
    }
}
