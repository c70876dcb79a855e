/*
 * Moves the hover tooltip to the galaxy map's hover position on every frame while something on the
 * map is hovered.
 */
using UnityEngine;
using System.Collections.Generic;

// Tooltips that show when mousing over Galaxy Map targets
public class GalaxyMapTargetInfo : MonoBehaviour {

    public UISprite popupBackground;

    public UISprite[] stars;
    public UISprite[] offence;
    public List<GameObject> militarySprites;

    public UI2DSprite market1Icon;
    public UI2DSprite market2Icon;
    public UI2DSprite market3Icon;

    void Start()
    {
        // Any list assigned in the inspector is replaced here with an empty one.
        militarySprites = new List<GameObject>();
    }

    void Update()
    {
        if (this.enabled && GalaxyMap.instance.somethingHovered)
        {
            // While nothing is hovered, the tooltip stays where it was last placed.
            Vector3 newPos = GalaxyMap.instance.GetGalaxyMapHoverTooltipPosition();
            this.transform.position = newPos;
        }
    }
}
