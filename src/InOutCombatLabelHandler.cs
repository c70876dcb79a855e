/*
 * Fades a combat label in when the landing party enters combat and out when it leaves, and hides
 * it while screenshot mode is on during combat. Start subscribes to both events.
 */
using UnityEngine;

public class InOutCombatLabelHandler : MonoBehaviour
{
    public UILabel label;

    public TweenAlpha alphaTweenIn;
    public TweenAlpha alphaTweenOut;
    public UIPlayTween alphaTweenInPlayer;
    public UIPlayTween alphaTweenOutPlayer;


	// Use this for initialization
	void Start ()
    {
        MonoSingleton<LandingPartyHandler>.instance.party.OnCombatStateChange += OnCombatStateChange;
        MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;
	}
	
	// Update is called once per frame
	void Update ()
    {
	}



    private void OnCombatStateChange(bool started)
    {
        // Combat changes during screenshot mode are ignored, so the label is not updated then.
        if (MonoSingleton<CombatUI>.instance.screenshotMode)
        {
            return;
        }

        if (started)
        {
            label.enabled = true;
            // Starting the fade-in from the fade-out's current alpha, and disabling the fade-out,
            // lets an interrupted fade reverse without a jump.
            alphaTweenIn.from = alphaTweenOut.value;
            alphaTweenOut.enabled = false;
            alphaTweenInPlayer.Play(true);
        }
        else
        {
            alphaTweenOut.from = alphaTweenIn.value;
            alphaTweenIn.enabled = false;
            alphaTweenOutPlayer.Play(true);
        }

    }
    private void OnScreenshotModeToggle(bool enabled)
    {
        if (enabled && MonoSingleton<LandingPartyHandler>.instance.party.inCombat)
        {
            label.enabled = false;
        }
        else if (!enabled && MonoSingleton<LandingPartyHandler>.instance.party.inCombat)
        {
            label.enabled = true;
        }
    }
}
