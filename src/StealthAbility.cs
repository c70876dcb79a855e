/*
 * A toggle ability that cloaks or decloaks the user; with scout_XI it also applies or removes a
 * Stealth Field effect on the other selected members of the user's landing party. The name,
 * description and skill-bar icon follow toolMode through the two mode constants. A cloaked user
 * can always use it, so decloaking ignores the cooldown and incapacitation. Changes to entity
 * state happen only off-client, while the sound and button state update on every peer.
 */
using UnityEngine;

public class StealthAbility : CharacterAbilityHandler
{
    public const byte AbilityModeStealthOff = 0;
    public const byte AbilityModeStealthOn = 1;

    protected string abilityDescription2;

    public StealthAbility(GameEntity parent) : base(parent)
    {
        cooldownTime        = 15;
        hasTarget           = false;
        characterAbility    = CharacterAbility.stealth;
        abilityName         = Language.GetTranslationByOriginal("Stealth");
        skillBarIconSprite  = "Stealth";


        if(parent.techs.scout_XI.achieved)
        {
            abilityDescription = Language.GetTranslationByOriginal("Turns all the selected characters invisible. While using stealth, the characters can not be seen by enemies.");
            // This second text is shown while toolMode is AbilityModeStealthOn.
            abilityDescription2 = Language.GetTranslationByOriginal("Turns all the selected characters visible. While using stealth, the characters can not be seen by enemies.");
        }
        else
        {
            abilityDescription = Language.GetTranslationByOriginal("Turns the character invisible. While using stealth, the character can not be seen by enemies.");
            abilityDescription2 = Language.GetTranslationByOriginal("Turns the character visible. While using stealth, the character can not be seen by enemies.");
        }
    }

    public static CharacterAbilityInfo GetAbilityInfo(byte thingFlag)
    {
        return new CharacterAbilityInfo(Language.GetTranslationByOriginal("Stealth"), "Stealth", Language.GetTranslationByOriginal("This is a placeholder text"));
    }

    public override string name
    {
        get { return toolMode == AbilityModeStealthOn ? "Decloak" : Language.GetTranslationByOriginal("Stealth"); }
    }

    public override string description
    {
        get { return toolMode == AbilityModeStealthOn ? abilityDescription2 : abilityDescription; }
    }
    
    public override bool CanBeUsed(GameEntity user)
    {
        if (user.cloaked)
        {
            return true;
        }

        return !user.incapacitated && !IsInCooldown();
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, user.cloaked); //toggle button look

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_stealth, user.gameObject);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The direction of the toggle is decided before ApplyStealthEffect changes
            // user.cloaked, so the party loop below uses this saved value.
            bool applyStealth = !user.cloaked;
            user.ApplyStealthEffect(applyStealth, true, false);

            if (parent.techs.scout_XI.achieved)

            {
                LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty((Character)user);

                if (party != null)
                {
                    // Only living, non-incapacitated selected characters other than the user are
                    // affected.
                    foreach (Character character in party.selected)
                    {
                        if (character != user && !character.dead && !character.incapacitated)
                        {
                            // Characters that already carry a Stealth Field are skipped, so the
                            // effect is not added twice. Removal runs for each eligible member,
                            // whether or not they have one.
                            if (applyStealth && !character.actualStatics.HasDebuffOfType(StatusEffectType.stealthField))
                            {
                                character.actualStatics.AddNewStatusEffect(new SE_StealthField(character, user));
                            }
                            else if (!applyStealth)
                            {
                                character.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.stealthField);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mode 0 maps to "Stealth", mode 1 to "Stealth2", and any other mode to the default sprite.
    /// </summary>
    public override string GetModeSkillBarIcon(int mode)
    {
        switch (mode)
        {
            case AbilityModeStealthOff:
                return "Stealth";
            case AbilityModeStealthOn:
                return "Stealth2";
            default:
                return skillBarIconSprite;
        }
    }
}
