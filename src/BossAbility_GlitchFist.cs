/// <summary>
/// A boss attack, limited only by its cooldown, that plays special action 1. Then, only where
/// NetworkManager reports it is not a client, it puts SE_GlitchFist on the entities ranked highest
/// in the boss's threat list. The target count grows as the boss loses health: 1 above 0.66
/// relative health, 2 at or below 0.66, and 3 at or below 0.33, capped by the size of the threat
/// list. A boss at 0.5 with one threatening entity therefore hits only that one.
/// </summary>
public class BossAbility_GlitchFist : BossAbilityHandler
{
    public BossAbility_GlitchFist(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.glitchFist;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 10.0f;
        executionTime = 0.75f;
        stationaryTime = 3.0f;
        actionDescription = "Attacking";
        aiTaskID = 700;
    }

    public override bool CanBeUsed(Boss user)
    { 
        return !IsInCooldown();
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(1);
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

        var threats = user.threat.GetAllEntitiesOrderedByThreat();

        int maximumTargets = 1;
        int usedTargets = 0;

        if (user.actualStatics.relativeHealth <= 0.33f) {
            maximumTargets = 3;
        }
        else if (user.actualStatics.relativeHealth <= 0.66f) {
            maximumTargets = 2;
        }

        if (threats.Count < maximumTargets) {
            maximumTargets = threats.Count;
        }

        foreach (GameEntity entity in threats)
        {
            if (usedTargets >= maximumTargets) { break; }
            entity.actualStatics.AddNewStatusEffect(new SE_GlitchFist(entity, user), false);
            usedTargets++;
        }
    }
}
