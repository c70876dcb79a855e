/*
 * Shows the current map's target name in an animated label, then plays an end tween and destroys
 * the label.
 */
using UnityEngine;

public class CombatLocationLabel : MonoBehaviour
{
    private static CombatLocationLabel myInstance;
    public UIPlayTween locationTweener;
    public UILabel locationLabel;
    public UIPlayTween endTweener;

    public static CombatLocationLabel instance
    {
        get
        {
            return CombatLocationLabel.myInstance;
        }
    }

    public void StartLocationTweener()
    {
        // Sets the text on the label beside the tween player, not on locationLabel. "Testscene" is
        // used when no MapManager exists.
        if (Singleton<MapManager>.instance != null)
            this.locationTweener.gameObject.GetComponent<UILabel>().text = Singleton<MapManager>.instance.map.targetName;
        else
            this.locationTweener.gameObject.GetComponent<UILabel>().text = "Testscene";
        this.locationTweener.Play(true);
    }

    public void DestroyLocationLabel()
    {
        this.endTweener.Play(true);
        Object.Destroy(this.gameObject, 5.75f);
    }

    private void Awake()
    {
        // Each new label replaces the static reference.
        CombatLocationLabel.myInstance = this;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
