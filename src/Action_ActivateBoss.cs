/// <summary>
/// Event action that, during generation and only on an instance that is not a network client, asks
/// the galaxy to activate the closest boss of the configured type. An invalid type does nothing.
/// </summary>
public class Action_ActivateBoss : EventAction
{
    private BossType boss;
    private bool activate;

    public Action_ActivateBoss(BossType bossType)
    {
        boss = bossType;
    }

    public override void Generate()
    {
        if (!WillHappen())
            return;

        // Clients return here, so the activation request is made only where the network manager is
        // not a client.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        if (boss == BossType.invalid)
            return;

        Singleton<MapManager>.instance.galaxy.ActivateClosestBossOfType(boss);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ActivateBoss(boss);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
