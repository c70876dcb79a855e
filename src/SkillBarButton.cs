using UnityEngine;

/// <summary>
/// Generic skill bar button that shows toggle, border and pulse states through sprite names and
/// effects.
/// </summary>
public class SkillBarButton : MonoBehaviour
{
    // Public values (properties are private only to prevent accidental overwrite)
    public UIButton               button;               //The script for the UI Button
    public UISprite               sprite;               //The sprite handling script
    public UISprite               border;               //The sprite for the border of the button
    public TweenAlpha             pulsateTweener;       //The tween for pulsating the border values
    public ParticleSystem         pulsateParticleEffect;//The particle effect for pulsating
    public string                 normalSprite;         //The button image to use for normal non toggle mode

    // This text will display when the mouse is over this button
    private string                tooltipText;

    // Widget is the brick that holds this, and is where sprites will be added so that they are below (using depth)
    private UIWidget self;

    //Privates
    private string toggleSpriteName;
    private bool isToggled;
    private bool isBorderToggled;
    private bool isPulsating;
    private bool isButtonEnabled;

    //Property getters and setters
    public string toggleSprite
    {
        get { return toggleSpriteName; }
        set { toggleSpriteName = value; }
    }
    public bool toggled 
    {
        get { return isToggled; }
        set 
        {
            isToggled = value;
            if (value)
            {
                // The toggled look uses toggleSprite if set, otherwise the normal sprite name with
                // "2" appended, for both normal and hover.
                button.normalSprite = toggleSpriteName != null ? toggleSpriteName : normalSprite + "2";
                button.hoverSprite = toggleSpriteName != null ? toggleSpriteName : normalSprite + "2";
            }
            else
            {  
                button.normalSprite = normalSprite;
                button.hoverSprite = normalSprite + "2";                
            }
                 
        }
    }
    public bool borderToggled 
    {
        get { return isBorderToggled; }
        set 
        {
            isBorderToggled = value;
            if(border != null)
                border.enabled = value || isPulsating;
        }
    }
    public bool pulsating 
    {
        get { return isPulsating; }
        set 
        {
            isPulsating = value;
            if (pulsateTweener != null)
            {
                // Assumes a border is assigned whenever a pulse tweener is.
                border.enabled = value || isBorderToggled;
                pulsateTweener.enabled = value;
            }
            if (pulsateParticleEffect != null)
            {
                pulsateParticleEffect.enableEmission = isPulsating;
            }
        }
    }
    public bool isEnabled 
    {
        get { return isButtonEnabled; }
        set
        {
            isButtonEnabled = value;
            button.isEnabled = value;
            button.normalSprite = value && isToggled && toggleSpriteName != null ? toggleSpriteName : normalSprite + (value && isToggled ? "2" : string.Empty);
            if (border != null){ border.enabled = value && isBorderToggled;}
            if (pulsateTweener != null)
            {
                // Disabling hides the border and stops the pulse, but the flags are kept, so
                // enabling again restores them.
                if (border != null) { border.enabled = (value && (isPulsating || isBorderToggled)); }                
                pulsateTweener.enabled = value && isPulsating;
            }
        }
    }

    // Called when the widget is about to become visible.
    void Start()
    {
        self = GetComponent<UIWidget>();
    }

    // Sets a description for this button that will display on mouseover.
    public void SetTooltipText(string text)
    {
        tooltipText = text;
    }

    // Hover
    private void OnTooltip(bool show)
    {
        if (tooltipText == null){ return; }

        if (show)
        {            
            SkillBar.instance.tooltip.Show(self, tooltipText);
        }
        else
        {
            SkillBar.instance.tooltip.Hide();
        }
    }

    // Toggles all effects used on this button based on a boolean value, for ease of use.
	public void Toggle(bool toggle)
    {
        toggled         = toggle;
        borderToggled   = toggle;
    }
}
