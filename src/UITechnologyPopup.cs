/*
 * Shows the hover popup for a technology, with display and hide delays. Display and Hide only set
 * displayTimer, and Update flips visibility when that time has passed. A timer of 0 means no
 * change is pending. The ShowTechnology overloads fill the labels with a requirement message or
 * with the tech's science values.
 */
using UnityEngine;

public class UITechnologyPopup : MonoBehaviour
{
    public UIWidget nguiSicksWidget;
    public UIWidget widget;
    public UIWidget sizeDefiningWidget;
    public UILabel nameLabel;
    public UILabel requirementLabel;
    public UILabel descriptionLabel;
    public UI2DSprite TechIcon;

    /// <summary>
    /// Seconds before a requested show or hide takes effect.
    /// </summary>
    static float displayDelay = 0.15f;
    static float hideDelay = 0.05f;
    float displayTimer = 0.0f;

    public bool visible
    {
        get;
        set;
    }

    void Start()
    {
        visible = false;
        NGUITools.SetActive(widget.gameObject, false);
    }

    void Update()
    {
        // Zero means no change is pending.
        if (displayTimer == 0.0f)
        {
            return;
        }

        if (displayTimer < Time.time)
        {
            if (visible)
            {
                displayTimer = 0.0f;
                // Pop offscreen
                transform.localPosition = new Vector3(Screen.width * 100, Screen.height * 100, -110);
                visible = false;
                NGUITools.SetActive(widget.gameObject, false);
                gameObject.SetActive(false);
            }
            else
            {
                displayTimer = 0.0f;
                visible = true;
                NGUITools.SetActive(widget.gameObject, true);
                // Puts the popup at the cursor in the same frame it becomes visible.
                ScienceLabScreen.instance.ForceUpdate();
            }
        }
    }

    public void Display()
    {
        if (visible)
        {
            // Showing while already visible cancels a pending hide.
            displayTimer = 0.0f;
        }
        else
        {
            displayTimer = Time.time + displayDelay;
        }
    }

    public void Hide()
    {
        if (visible)
        {
            // Starts the hide delay; if a timer is already running it is cleared instead.
            if (displayTimer == 0.0f)
            {
                displayTimer = Time.time + hideDelay;
            }
            else
            {
                displayTimer = 0.0f;
            }
        }
        else
        {
            // Hiding while not visible cancels a pending show.
            displayTimer = 0.0f;
        }
    }

    public void ShowTechnology(Technology tech, string message)
    {

        nameLabel.text = tech.name;
        nameLabel.ProcessText();
        nameLabel.UpdateAnchors();
        nameLabel.UpdateAnchors();

        requirementLabel.text = string.Format("{0}", message);
        requirementLabel.ProcessText();
        requirementLabel.UpdateAnchors();
        requirementLabel.UpdateAnchors();

        if (string.IsNullOrEmpty(message))
        {
            // The icon is anchored under the lowest text present: the requirement label when there
            // is a message, otherwise the name label.
            TechIcon.topAnchor.target = nameLabel.transform;
        }
        else
        {
            TechIcon.topAnchor.target = requirementLabel.transform;
        }
        // Uses the icon from the tree's UITechnology so that both always match.
        TechIcon.sprite2D = ScienceLabScreen.instance.uiTechTree.GetUITechnology(tech).Icon.sprite2D;
        TechIcon.UpdateAnchors();
        TechIcon.UpdateAnchors();

        descriptionLabel.text = tech.description;
        descriptionLabel.ProcessText();
        descriptionLabel.UpdateAnchors();
        descriptionLabel.UpdateAnchors();

        widget.UpdateAnchors();
    }


    public void ShowTechnology(Technology tech)
    {
        nameLabel.text = tech.name;
        descriptionLabel.text = tech.description;

        string temp = "[005578][";
        // True until the first value is written, so the " - " separator goes only between values;
        // chemistry 2 and physics 1 give "CHE: 2 - PHY: 1" with colour tags.
        bool prevDrawn = true;
        if (tech.chemistry > 0)
        {
            temp += (prevDrawn ? string.Empty : " [005578]- ") + "CHE: [00FEFB]" + tech.chemistry;
            prevDrawn = false;
        }
        if (tech.sociology > 0)
        {
            temp += (prevDrawn ? string.Empty : " [005578]- ") + "SOC: [00FEFB]" + tech.sociology;
            prevDrawn = false;
        }
        if (tech.biology > 0)
        {
            temp += (prevDrawn ? string.Empty : " [005578]- ") + "BIO: [00FEFB]" + tech.biology;
            prevDrawn = false;
        }
        if (tech.physics > 0)
        {
            temp += (prevDrawn ? string.Empty : " [005578]- ") + "PHY: [00FEFB]" + tech.physics;
            prevDrawn = false;
        }
        if (tech.information > 0)
        {
            temp += (prevDrawn ? string.Empty : " [005578]- ") + "IT: [00FEFB]" + tech.information;
            prevDrawn = false;
        }
        temp += "[005578]]";
        requirementLabel.text = temp;

    }
}
