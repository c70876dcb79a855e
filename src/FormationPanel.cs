/*
 * Lets the player pick one of five landing-party formations and set a tightness for each, using a
 * panel of toggle buttons and sliders. Start loads each formation's saved tightness into its
 * slider, marks the current formation and hides the panel. The button handlers either send the
 * choice over the network, as client or host, or apply it locally through SetFormation. The slider
 * handlers save the tightness to SettingsManager and push it to the party only when that formation
 * is the active one. Show and Hide play the panel tween forward or back, and OnTweenFinished
 * deactivates the panel once a hide has finished.
 */
using UnityEngine;


public class FormationPanel : MonoBehaviour
{
    /// <summary>
    /// A slider position v in 0..1 maps to tightness as minTightness + maxTightness * v, so the
    /// reachable range is .075 to .575, and Start applies the inverse, (t - minTightness) /
    /// maxTightness. Example: a saved tightness of .325 gives slider .5, and slider .5 gives back
    /// .075 + .25 = .325.
    /// </summary>
    private const float minTightness = .075f;
    private const float maxTightness = .5f;

    /// <summary>
    /// Awake sets this with no duplicate check, so if several panels exist, the one that woke last
    /// is returned.
    /// </summary>
    private static FormationPanel myInstance;


    public UIWidget formationPanel;
    public UIFormationButton buttonLine1;
    public UIFormationButton buttonLine2;
    public UIFormationButton buttonLine3;
    public UIFormationButton buttonDart;
    public UIFormationButton buttonTriangle;

    public UISlider sliderLine1;
    public UISlider sliderLine2;
    public UISlider sliderLine3;
    public UISlider sliderDart;
    public UISlider sliderTriangle;

    public UIPlayTween tweenPlayer;

    /// <summary>
    /// Tracks the intended state rather than the tween: Hide clears it before the fade-out ends,
    /// and the GameObject stays active until OnTweenFinished.
    /// </summary>
    private bool formationPanelVisible = false;
    /// <summary>
    /// The button currently toggled on. SetFormation clears it before picking the new one, so at
    /// most one button tracked here is toggled.
    /// </summary>
    private UIFormationButton selectedButton = null;
    /// <summary>
    /// False until Start has run. While it is false, SetFormation does not call the party
    /// formation's SetFormation, and the slider handlers neither send the host message nor call
    /// formation.Update.
    /// </summary>
    private bool hasStarted = false;


    public static FormationPanel instance
    {
        get { return myInstance; }
    }

    public bool visible { get { return formationPanelVisible; } }


    /// <summary>
    /// Registering in Awake makes instance available to other components by the time Start methods
    /// run.
    /// </summary>
    void Awake()
    {
        myInstance = this;
    }

	// Use this for initialization
	void Start ()
    {
        // Runs while hasStarted is still false, so it only sets the party's tightness from the
        // current value of the saved formation's slider and toggles its button; the formation
        // shape is not reapplied to the party.
        SetFormation(Singleton<SettingsManager>.instance.landingPartyFormation, true);

        //Set tightness sliders
        sliderLine1.value = (Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line1) - minTightness) / maxTightness;
        sliderLine2.value = (Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line2) - minTightness) / maxTightness;
        sliderLine3.value = (Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line3) - minTightness) / maxTightness;
        sliderDart.value = (Singleton<SettingsManager>.instance.GetFormationTightness(Formation.dart) - minTightness) / maxTightness;
        sliderTriangle.value = (Singleton<SettingsManager>.instance.GetFormationTightness(Formation.triangle) - minTightness) / maxTightness;

        //Hide panel
        hasStarted = true;
        // The flag and the active state are reset together, so the first Show passes its
        // visibility check and reactivates the panel.
        formationPanelVisible = false;
        NGUITools.SetActive(gameObject, false);
	}



    /// <summary>
    /// Sets the landing party's formation to one of the prefab formations.
    /// </summary>
    /// <param name="formation">The new formation</param>
    public void SetFormation(Formation formation, bool lol = true)
    {
        //Deselect old
        if (selectedButton != null)
        {
            // Untoggling first means a formation value that matches no case below leaves no button
            // selected.
            selectedButton.toggled = false;
            selectedButton = null;
        }


        //Set new
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;
        // Each case reads the matching slider rather than SettingsManager and pairs the formation
        // with its button; the tightness is written even when lol is false.
        switch (formation)
        {
            case Formation.line1:
                party.formation.tightness = minTightness + maxTightness * sliderLine1.value;
                selectedButton = buttonLine1;
                break;
            case Formation.line2:
                party.formation.tightness = minTightness + maxTightness * sliderLine2.value;
                selectedButton = buttonLine2;
                break;
            case Formation.line3:
                party.formation.tightness = minTightness + maxTightness * sliderLine3.value;
                selectedButton = buttonLine3;
                break;
            case Formation.dart:
                party.formation.tightness = minTightness + maxTightness * sliderDart.value;
                selectedButton = buttonDart;
                break;
            case Formation.triangle:
                party.formation.tightness = minTightness + maxTightness * sliderTriangle.value;
                selectedButton = buttonTriangle;
                break;
        }
        if (selectedButton != null)
            selectedButton.toggled = true;

        // The shape is applied only after Start and only when lol is true; otherwise the call
        // changes tightness and the button alone.
        if (hasStarted && lol)
        {
            party.formation.SetFormation(formation);
        }



        // Choosing a formation always closes the panel; Hide does nothing if the panel is already
        // hidden.
        Hide();
    }



    /// <summary>
    /// Displays the formation panel.
    /// </summary>
    public void Show()
    {
        // The guard keeps repeated calls from restarting the tween. The GameObject, which Start or
        // OnTweenFinished may have deactivated, is reactivated before the tween plays forward.
        if (!formationPanelVisible)
        {
            NGUITools.SetActive(gameObject, true);
            formationPanelVisible = true;
            tweenPlayer.Play(true);
        }
    }


    /// <summary>
    /// Hides the formation panel.
    /// </summary>
    public void Hide()
    {
        // Only the flag changes here; the GameObject stays active while the tween plays in
        // reverse, and OnTweenFinished deactivates it.
        if (formationPanelVisible)
        {
            formationPanelVisible = false;
            tweenPlayer.Play(false);
        }
    }




    /// <summary>
    /// Button handler for line1. A client requests the formation with the saved tightness, and a
    /// host sends it for its local player with the number 1, which is the same number
    /// OnSliderMove_Line1 uses. Both do this only if line1 is not already active, and neither
    /// applies it locally here. Without a network role, the formation is set locally with no
    /// already-active check. The other four handlers follow this pattern with the numbers 2 to 5.
    /// </summary>
    public void SetFormationLine1()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line1)
            {
                // The tightness sent comes from SettingsManager, which the slider handlers keep
                // current even for inactive formations.
                ClientSend.EntitySync.RequestFormation(Formation.line1, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line1));
            }
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line1)
            {
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 1, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line1));
            }
            return;
        }

        // Offline path: SetFormation with lol defaulting to true applies the shape and then hides
        // the panel.
        SetFormation(Formation.line1);
    }
    /// <summary>
    /// Same flow as SetFormationLine1, for line2 with the number 2.
    /// </summary>
    public void SetFormationLine2()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line2)
            {
                ClientSend.EntitySync.RequestFormation(Formation.line2, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line2));
            }
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line2)
            {
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 2, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line2));
            }
            return;
        }

        SetFormation(Formation.line2);
    }
    /// <summary>
    /// Same flow as SetFormationLine1, for line3 with the number 3.
    /// </summary>
    public void SetFormationLine3()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line3)
            {
                ClientSend.EntitySync.RequestFormation(Formation.line3, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line3));
            }
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.line3)
            {
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 3, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.line3));
            }
            return;
        }

        SetFormation(Formation.line3);
    }
    /// <summary>
    /// Same flow as SetFormationLine1, for dart with the number 4.
    /// </summary>
    public void SetFormationDart()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.dart)
            {
                ClientSend.EntitySync.RequestFormation(Formation.dart, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.dart));
            }
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.dart)
            {
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 4, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.dart));
            }
            return;
        }

        SetFormation(Formation.dart);
    }
    /// <summary>
    /// Same flow as SetFormationLine1, for triangle with the number 5.
    /// </summary>
    public void SetFormationTriangle()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.triangle)
            {
                ClientSend.EntitySync.RequestFormation(Formation.triangle, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.triangle));
            }
            return;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (MonoSingleton<LandingPartyHandler>.instance.party.formation.formation != Formation.triangle)
            {
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 5, Singleton<SettingsManager>.instance.GetFormationTightness(Formation.triangle));
            }
            return;
        }

        SetFormation(Formation.triangle);
    }




    /// <summary>
    /// Slider callback for line1. It saves the new tightness for line1 every time, even when
    /// another formation is active, so a later switch to line1 sends that value. The change reaches
    /// the party only when line1 is active: a client requests it, and anyone else sets it locally.
    /// </summary>
    public void OnSliderMove_Line1()
    {
        // Example: a slider at .25 gives .075 + .5 * .25 = .2.
        float tightness = minTightness + maxTightness * sliderLine1.value;
        Singleton<SettingsManager>.instance.SetFormationTightness(Formation.line1, tightness);

        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if (formation.formation != Formation.line1)
        {
            return;
        }

        // A host takes the else branch here, changes its local formation and, once started, also
        // sends the change.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // A client never writes formation.tightness itself; it only sends the request.
            ClientSend.EntitySync.RequestFormation(Formation.line1, tightness);
        }
        else
        {
            formation.tightness = tightness;
            if (hasStarted && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 1, tightness);
            if (hasStarted)
                formation.Update();
        }
    }
    /// <summary>
    /// Same flow as OnSliderMove_Line1, for line2 with the number 2 in the host message.
    /// </summary>
    public void OnSliderMove_Line2()
    {
        float tightness = minTightness + maxTightness * sliderLine2.value;
        Singleton<SettingsManager>.instance.SetFormationTightness(Formation.line2, tightness);

        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if (formation.formation != Formation.line2)
        {
            return;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestFormation(Formation.line2, tightness);
        }
        else
        {
            formation.tightness = tightness;
            if (hasStarted && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 2, tightness);
            if (hasStarted)
                formation.Update();
        }
    }
    /// <summary>
    /// Same flow as OnSliderMove_Line1, for line3 with the number 3 in the host message.
    /// </summary>
    public void OnSliderMove_Line3()
    {
        float tightness = minTightness + maxTightness * sliderLine3.value;
        Singleton<SettingsManager>.instance.SetFormationTightness(Formation.line3, tightness);

        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if (formation.formation != Formation.line3)
        {
            return;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestFormation(Formation.line3, tightness);
        }
        else
        {
            formation.tightness = tightness;
            if (hasStarted && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 3, tightness);
            if (hasStarted)
                formation.Update();
        }
    }
    /// <summary>
    /// Same flow as OnSliderMove_Line1, for dart with the number 4 in the host message.
    /// </summary>
    public void OnSliderMove_Dart()
    {
        float tightness = minTightness + maxTightness * sliderDart.value;
        Singleton<SettingsManager>.instance.SetFormationTightness(Formation.dart, tightness);

        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if (formation.formation != Formation.dart)
        {
            return;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestFormation(Formation.dart, tightness);
        }
        else
        {
            formation.tightness = tightness;
            if (hasStarted && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 4, tightness);
            if (hasStarted)
                formation.Update();
        }
    }
    /// <summary>
    /// Same flow as OnSliderMove_Line1, for triangle with the number 5 in the host message.
    /// </summary>
    public void OnSliderMove_Triangle()
    {
        float tightness = minTightness + maxTightness * sliderTriangle.value;
        Singleton<SettingsManager>.instance.SetFormationTightness(Formation.triangle, tightness);

        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if (formation.formation != Formation.triangle)
        {
            return;
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestFormation(Formation.triangle, tightness);
        }
        else
        {
            formation.tightness = tightness;
            if (hasStarted && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SetFormation(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, 5, tightness);
            if (hasStarted)
                formation.Update();
        }
    }



    /// <summary>
    /// Called when the panel tween ends in either direction. After a forward play the flag is true
    /// and nothing happens. After Hide it deactivates the panel, unless Show has set the flag again
    /// in the meantime.
    /// </summary>
    public void OnTweenFinished()
    {
        if (formationPanelVisible)
            return;
        NGUITools.SetActive(gameObject, false);
    }
}
