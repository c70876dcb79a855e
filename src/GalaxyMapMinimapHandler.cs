/*
 * Switches the galaxy map panel between the minimap and a scan message, and other code reaches it
 * through a static instance set in Awake. Activating hides the message and shows the scroll view
 * and border. Deactivating picks the message text from the type of the MapManager's inspected
 * target, then shows the label and hides the scroll view.
 */
using UnityEngine;

public class GalaxyMapMinimapHandler : MonoBehaviour {

	public GameObject minimapLabel;
	public GameObject minimapScrollView;
    public GameObject minimapBorder;
    public GameObject scanLabel;

    static GalaxyMapMinimapHandler myInstance;
    public static GalaxyMapMinimapHandler instance
    {
        get { return myInstance; }
    }
    void Awake()
    {
        myInstance = this;
    }

	void Start () {
	
	}
	
    public void ActivateMinimap()
    {
        NGUITools.SetActive(scanLabel, false);
        NGUITools.SetActive(minimapScrollView, true);
        NGUITools.SetActive(minimapBorder, true);
    }
    public void DeactivateMinimap()
    {
        // If there is no manager or no inspected target, the label keeps whatever text it last had
        // but is still shown below.
        if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.inspected != null)
        {
            if (Singleton<MapManager>.instance.inspected.targetType == MapTargetType.marketStation ||
                Singleton<MapManager>.instance.inspected.targetType == MapTargetType.shipYard ||
                Singleton<MapManager>.instance.inspected.targetType == MapTargetType.wormhole)
            {
                scanLabel.GetComponent<UILabel>().text = Language.GetTranslationByOriginal("Unable to scan target!");
            }
            else
            {
                scanLabel.GetComponent<UILabel>().text = Language.GetTranslationByOriginal("Map Data not available");
            }
        }
        NGUITools.SetActive(scanLabel, true);
        NGUITools.SetActive(minimapScrollView, false);
    }

    void Update()
    {

    }
}
