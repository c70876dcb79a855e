/// <summary>
/// A panic ability with no target and a cooldown of 60. It adds a Second Wind status effect, cast
/// by the user on itself, and attaches its sound. Its CanBeUsed checks only the cooldown, so it
/// stays usable while the user is incapacitated.
/// </summary>
public class SecondWindAbility : CharacterAbilityHandler
{
    public SecondWindAbility(GameEntity parent)
        : base(parent)
    {
        cooldownTime        = 60;
        hasTarget           = false;
        characterAbility    = CharacterAbility.secondWind;
        abilityName         = Language.GetTranslationByOriginal("Second Wind");
        skillBarIconSprite  = "SecondWind";
        abilityDescription  = Language.GetTranslationByOriginal("Temporary health bonus.");
        abilityFlags        = CharacterAbilityFlags.panic;
    }

    public override bool CanBeUsed(GameEntity user)
    {
        return !IsInCooldown();
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, true);

        user.actualStatics.AddNewStatusEffect(new SE_SecondWind(user, user));

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_secondWind, user.gameObject);
    }
}
