/// <summary>
/// A taunt with no target. Use plays a voice line, an effect and a sound, then runs Taunt for each
/// entity in the user's room. Taunt affects living, non-critter hostiles within range of the user,
/// which is 2, or 3 with optimiXenoprof. It sets their threat toward the user to 5% above their
/// current highest threat plus 50, so a highest threat of 200 becomes 260, and adds a Taunt status
/// effect whose value is 11 with the tech and 8 without. A muted user cannot use it.
/// </summary>
public class UniversalProfanophoneAbility : CharacterAbilityHandler
{
    public UniversalProfanophoneAbility(GameEntity parent)
        : base(parent)
    {
        cooldownTime = 30;
        hasTarget = false;
        range = parent.techs.optimiXenoprof.achieved ? 3f : 2f;
        characterAbility = CharacterAbility.profanophone;
        abilityName = Language.GetTranslationByOriginal("Universal Profanophone");
        skillBarIconSprite = "Taunt";
        abilityDescription = Language.GetTranslationByOriginal("Taunt all nearby enemies. This causes a lot of threat.");
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.isCritter && !user.IsFriendly(target);
    }

    public override bool CanBeUsed(GameEntity user)
    {
        if(user.actualStatics.HasDebuffOfType(StatusEffectType.muted))
        {
            return false;
        }
        return !IsInCooldown() && !user.incapacitated;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, true);

        user.SayLine("taunt");
        EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.universalProfanophonePrefab);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.profanophone2, user.gameObject);

        user.currentRoom.ForEachEntity(Taunt);
    }

    private void Taunt(Entity ent)
    {
        GameEntity gameEnt = (GameEntity)ent;

        if (CanBeUsedOn(parentEntity, gameEnt) && UnityEngine.Vector2.Distance(ent.transform.position, parentEntity.transform.position) < range)
        {
            float threatLvl;
            gameEnt.threat.GetMostThreateningEntity(out threatLvl);
            gameEnt.threat.SetThreat(parentEntity, 1.05f * threatLvl + 50);

            gameEnt.actualStatics.AddNewStatusEffect(new SE_TauntEffect(gameEnt, parentEntity, parentEntity.techs.optimiXenoprof.achieved ? 11f : 8f));
        }
    }
}
