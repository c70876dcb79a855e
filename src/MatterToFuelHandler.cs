/*
 * Controls the matter-to-fuel toggle button and exposes the toggle state and a read-only
 * conversion constant through a static instance. The button starts hidden, and Update reveals it
 * once the host's tech tree has mattConvFueInj achieved and this machine is not a client. Toggle
 * flips the state only while the ship is stationary and shows it as a yellow or white default
 * color.
 */
using UnityEngine;

public class MatterToFuelHandler : MonoBehaviour
{
    public GameObject buttonGO;
    public UIButton buttonComp;

    static MatterToFuelHandler myInstance;
    public static MatterToFuelHandler instance
    {
        get { return myInstance; }
    }

    bool isToggled;
    public bool toggled { get { return isToggled; } }

    bool hasBeenSetActive;

    float convConst = 6.2f;
    public float conversionConstant { get { return convConst; } }

    public void Toggle()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary)
        {
            isToggled = !isToggled;

            if (isToggled)
            {
                buttonComp.defaultColor = Color.yellow;
            }
            else
            {
                buttonComp.defaultColor = Color.white;
            }
        }
    }

    void Awake()
    {
        myInstance = this;
        hasBeenSetActive = false;
    }

	// Use this for initialization
	void Start ()
    {
        NGUITools.SetActive(buttonGO, false);
        isToggled = false;


	}
	
	// Update is called once per frame
	void Update ()
    {
        if (TechTree.local == null)
        {
            return;
        }
		if (!hasBeenSetActive && TechTree.host.mattConvFueInj.achieved && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            NGUITools.SetActive(buttonGO, true);
            // This flag limits the reveal to one time, so this script never shows the button again
            // after that.
            hasBeenSetActive = true;
        }
	}
}
