/*
 * Displays one technology in the tree as a clickable icon with three states: Unavailable,
 * Available and Selected. SetState sets the button, indicators and greyscale flag for each state.
 * Update applies the flag to a per-instance copy of the icon material, but only when it changes.
 * Hover and press events are forwarded through the OnMouseHover and OnMouseClick delegates to
 * whoever subscribes.
 */
using UnityEngine;

public class UITechnology : MonoBehaviour
{
    public enum UIStates
    {
        Unavailable,
        Available,
        Selected
    }

    public delegate void OnHoverCB(UITechnology tech, bool over);
    public OnHoverCB OnMouseHover;

    public delegate void OnClickCB(UITechnology tech, bool pressed);
    public OnClickCB OnMouseClick;

    public UIButton button;
    public UI2DSprite Icon;
    public UISprite backgroundSprite;
    public UISprite SelectionIndicator;
    public UISprite SelectionIndicatorFill;
    public TweenAlpha AlphaTweener;
    public GameObject disabledIndicator;
    public GameObject hoverBorder;

    /// <summary>
    /// Created the first time Update runs and destroyed in OnDestroy, so each icon can turn
    /// greyscale on its own.
    /// </summary>
    Material dynamicMaterial;
    [HideInInspector]
    public bool Greyscale;
    /// <summary>
    /// The greyscale value last applied to the material; Update only touches the material when
    /// Greyscale differs from it.
    /// </summary>
    bool pGreyscale;

    public int TechIndex = 1;
    public Technology tech;
    public TechBundle bundle;
    public bool PrimaryTech;

    private bool initialized;

    [HideInInspector]
    public UIStates State;
    /// <summary>
    /// ID of a tech that must be selected before this one; negative means there is none.
    /// </summary>
    public int techRequirement = -1;


    void Start()
    {
    }

    public void Flash(bool makeAvailable)
    {
        // For minor techs, availability is worked out again from techRequirement before the flash
        // plays.
        if (makeAvailable && !PrimaryTech)
        {
            if (techRequirement < 0 || UITechTree.instance.IDSelected(techRequirement))
            {
                SetState(UIStates.Available);
            }
            else
            {
                SetState(UIStates.Unavailable);
            }
        }

        // Unavailable techs never flash.
        if (State != UIStates.Unavailable)
        {
            AlphaTweener.enabled = true;
            AlphaTweener.ResetToBeginning();
            AlphaTweener.PlayForward();
        }
    }

    public void SetState(UIStates newState)
    {
        UIStates oldState = State;
        State = newState;
        switch (newState)
        {
            case UIStates.Unavailable:
                Greyscale = true;
                button.isEnabled = false;
                disabledIndicator.SetActive(true);
                hoverBorder.SetActive(false);
                Icon.color = Color.white;
                if (SelectionIndicator != null)
                {
                    SelectionIndicator.gameObject.SetActive(false);
                }

                break;
            case UIStates.Available:
                Greyscale = false;
                button.isEnabled = true;
                disabledIndicator.SetActive(false);
                hoverBorder.SetActive(true);
                if (SelectionIndicator != null)
                {
                    SelectionIndicator.gameObject.SetActive(false);
                }

                break;
            case UIStates.Selected:
                // Flashes only on a real Available to Selected change, and for a primary tech also
                // starts flashing the minor techs in its bundle.
                if (oldState == UIStates.Available)
                {
                    Flash(false);
                }

                Greyscale = false;
                button.isEnabled = false;
                hoverBorder.SetActive(false);
                disabledIndicator.SetActive(false);
                if (SelectionIndicator != null)
                {
                    SelectionIndicator.gameObject.SetActive(true);
                }
                if (PrimaryTech && oldState == UIStates.Available)
                {
                    StartCoroutine(bundle.FlashMinors());
                }
                break;
        }
    }

    void Update()
    {
        if (dynamicMaterial == null)
        {
            // Copies the existing material's properties so that only the greyscale switch differs
            // from the original.
            dynamicMaterial = new Material(Shader.Find("Hidden/Unlit/Transparent Colored Greyscale 1"));
            if (Icon.material != null)
            {
                dynamicMaterial.CopyPropertiesFromMaterial(Icon.material);
            }
            Icon.material = dynamicMaterial;
        }
        if (Greyscale != pGreyscale)
        {
            if (Greyscale)
            {
                // _ColorOn at 0 turns the shader's greyscale on and 1 turns it off; the panel
                // refresh redraws the change.
                Icon.material.SetFloat("_ColorOn", 0);
                Icon.MarkAsChanged();
                if (Icon.panel != null)
                {
                    Icon.panel.Refresh();
                }
            }
            else
            {
                Icon.material.SetFloat("_ColorOn", 1);
                Icon.MarkAsChanged();
                if (Icon.panel != null)
                {
                    Icon.panel.Refresh();
                }
            }
        }

        pGreyscale = Greyscale;
    }

    public void OnDestroy()
    {
        Destroy(dynamicMaterial);
        dynamicMaterial = null;
    }

    void OnHover(bool over)
    {
        if (OnMouseHover != null)
        {
            OnMouseHover(this, over);
        }
    }

    void OnPress(bool pressed)
    {
        // Disabled buttons do not forward clicks; only Unavailable techs play the refusal sound,
        // and only on release.
        if (!button.isEnabled)
        {
            if (State == UIStates.Unavailable)
            {
                if (!pressed)
                {
                    AudioHandler.instance.PlayUISound(MetagameSound.techtree_unable_to_select);
                }
            }

            return;
        }

        if (OnMouseClick != null)
        {
            OnMouseClick(this, pressed);
        }
    }

    string GetIconName(Technology.Science category)
    {
        // A category with no mapping gives an empty string.
        switch (category)
        {
            case Technology.Science.chemistry:
                return "icon4";
            case Technology.Science.sociology:
                return "icon5";
            case Technology.Science.biology:
                return "icon2";
            case Technology.Science.physics:
                return "icon1";
            case Technology.Science.information:
                return "icon3";
            default:
                return string.Empty;
        }
    }

    public bool GetCategories(Technology tech, out Technology.Science primary, out Technology.Science secondary)
    {
        // Primary is the first flag present in this order: information, biology, physics,
        // chemistry, sociology; secondary is all the other flags. For information|physics it
        // returns false with physics as secondary, and with no flags at all both are none and it
        // returns true.
        Technology.Science categories = tech.techCategory, result;
        primary = Technology.Science.none;
        secondary = Technology.Science.none;

        if ((result = primary = categories & Technology.Science.information) != Technology.Science.none)
            secondary = categories & ~(primary);
        else if ((result = primary = categories & Technology.Science.biology) != Technology.Science.none)
            secondary = categories & ~(primary);
        else if ((result = primary = categories & Technology.Science.physics) != Technology.Science.none)
            secondary = categories & ~(primary);
        else if ((result = primary = categories & Technology.Science.chemistry) != Technology.Science.none)
            secondary = categories & ~(primary);
        else if ((result = primary = categories & Technology.Science.sociology) != Technology.Science.none)
            secondary = categories & ~(primary);
        // True when the tech belongs to at most one category.
        return secondary == Technology.Science.none;
    }

    public void SetIcon()
    {
        // Depends on ScienceLabScreen.instance already existing.
        Icon.sprite2D = ScienceLabScreen.instance.GetIcon(tech);

        if (tech.achieved)
        {
            Icon.color = new Color(1, 1, 1, 1);
            if (backgroundSprite != null)
                backgroundSprite.color = new Color(backgroundSprite.color.r, backgroundSprite.color.g, backgroundSprite.color.b, 1);
        }
        else
        {
            // Unachieved techs are drawn at half brightness, and the background at half alpha.
            Icon.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            if (backgroundSprite != null)
                backgroundSprite.color = new Color(backgroundSprite.color.r, backgroundSprite.color.g, backgroundSprite.color.b, 0.5f);
        }
    }
}
