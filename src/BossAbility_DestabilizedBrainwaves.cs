/// <summary>
/// A boss ability with no target and no visible cast bar, usable whenever it is off cooldown.
/// StartUsing plays special action 3. Use ends the ability itself through StopUsing and then, only
/// where NetworkManager reports it is not a client, gives an SE_Fear status effect, built with 8.0f
/// and the boss as its source, to every landing party crew member who is not dead.
/// </summary>
public class BossAbility_DestabilizedBrainwaves : BossAbilityHandler
{
    public BossAbility_DestabilizedBrainwaves(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.destabilizeBrainwaves;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 10.0f;
        executionTime = 0.5f;
        stationaryTime = 5.0f;
        actionDescription = "Destabilizing brainwaves";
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
            user.entityAnimator.TriggerSpecialAction(3);
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }

        foreach (var crew in MonoSingleton<LandingPartyHandler>.instance.crew) 
        {
            if (crew.dead) { continue; }

            crew.actualStatics.AddNewStatusEffect(new SE_Fear(crew, user, 8.0f), false);
        }
    }

}
