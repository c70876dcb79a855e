/// <summary>
/// When triggered, shakes the landing party camera with the stored intensity and duration, which
/// default to 0.05 and 0.5.
/// </summary>
public class Action_ShakeCamera : EventCinematicAction
{
    private float shakeIntensity;
    private float shakeDuration;

    public Action_ShakeCamera(float intensity = 0.05f, float duration = 0.5f)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // Both values are passed on unchanged, with no clamping here.
        LandingPartyCamera.instance.ShakeCamera(shakeIntensity, shakeDuration);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ShakeCamera(shakeIntensity, shakeDuration);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
