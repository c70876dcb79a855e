/*
 * Shows or hides an indicator sprite every frame, depending on whether the galaxy map reports
 * available missions. With OtherQuestGivers set it checks every quest giver except the current
 * one; otherwise it checks only the current one. When there is no map, the sprite is hidden.
 */
using UnityEngine;

public class AvailableMissionsIndicator : MonoBehaviour
{
    public UISprite indicatorSprite;
    public bool OtherQuestGivers;
    
    void Start()
    {
        UpdateIndicator();
    }

    void Update()
    {
        UpdateIndicator();
    }

    private void UpdateIndicator()
    {
        if (GalaxyMap.instance != null && indicatorSprite != null)
        {
            if (OtherQuestGivers)
            {
                indicatorSprite.enabled = GalaxyMap.instance.AnyNonCurrentQuestGiverHasAvailableMissions;
            }
            else
            {
                indicatorSprite.enabled = GalaxyMap.instance.CurrentQuestGiverHasAvailableMissions;
            }
        }
        else if (indicatorSprite != null)
        {
            indicatorSprite.enabled = false;
        }
    }
}
