/*
 * Drives one skill-bar button that shows either a character's tool (negative abilityIndex) or one
 * of its abilities (index 0 to 2), with an icon, key label, cooldown sweep, tooltip and click
 * handling. SetCharacter binds the button by caching the character's handler in usage, and in
 * ability as well for ability slots. Update then polls that handler every frame and restyles the
 * widgets only on frames where availability changes. The cooldown sweep is drawn through a
 * material instance owned by this button; SetCooldownAmount creates it lazily and OnDestroy
 * releases it. Left clicks use the tool or ability, and right clicks toggle auto-use or open the
 * tool-mode menu that UpdateToolModeList fills.
 */
using UnityEngine;
using System;

public class SkillBarAbilityButton : MonoBehaviour
{
    public UISprite     icon;
    public UISprite     lockIcon;
    public UISprite     border;
    public UITexture    cooldown;
    public UIGenericToolTipButton button;   // Script for the button object responsible for behaving like a button
    public UILabel      keyBind;            // Label that displays current keyboard input for this button
    public UILabel      stackRequirement;   // Label that displays the stack requirement for the ability
    public UILabel      cooldownTimerLabel; // Label that displays the exact amount of time remaining before this buttons cooldown is over.
    public ToolModeSelector toolModeSelector;   // Object that handles the listing of tool modes for the button (most buttons dont have a tool mode selector)

    public GameObject   AutoCastAnimation;
    public GameObject   CooldownFlash;

    //------------------------------------------------------------------------------------< PRIVATE >-----------------------------------------------------------------------------------//

    private Character              character;              // Character owning this ability / tool
    
    /// <summary>
    /// Null makes Update stop right after refreshing the key label and tooltip. For ability slots
    /// this holds the same object as ability, so the cooldown code reads the ability's own timers.
    /// </summary>
    private ToolUsageHandler        usage;          // Script for the tool of the character of this button.
    /// <summary>
    /// Non-null only on ability slots; Update uses it to choose between the ability and tool
    /// availability checks.
    /// </summary>
    private CharacterAbilityHandler ability;        // Script for the ability of the character of this button.
    /// <summary>
    /// Created on the first SetCooldownAmount call and destroyed in OnDestroy.
    /// </summary>
    private Material                dynamicMaterial;// Material instance created for this widget in script.
    private string                  tooltipText;    // Description for the button.

    /// <summary>
    /// Taken from the parent object in Start; the tooltip is anchored to it.
    /// </summary>
    private UIWidget                self;           // Brick widget responsible for displaying this button.

    private ActivatePopupMenu       modeMenu;       // menu for changing tool modes.

    /// <summary>
    /// Armed when the button becomes unavailable or enters cooldown, and consumed when the cooldown
    /// ends, so CooldownFlash plays once per cooldown.
    /// </summary>
    private bool canFlash;
    private bool buttonIsActive;
    /// <summary>
    /// Last availability seen for a tool, compared in Update to detect a change; ability slots
    /// compare against button.isActive instead.
    /// </summary>
    private bool toolCanBeUsed;
    private bool isToggled;
    /// <summary>
    /// Last tool mode seen; when usage.mode differs, Update swaps the icon sprite. Starts at 0.
    /// </summary>
    private byte toolMode;

    //------------------------------------------------------------------------------------< PUBLIC >-----------------------------------------------------------------------------------//

    public int abilityIndex = -1;           // Index of the ability. -1 = tool ability. Default value is therefore a tool ability.

    //------------------------------------------------------------------------------------< METHODS >----------------------------------------------------------------------------------//

    public bool toggled 
    {
        get { return isToggled; }
        set 
        { 
            isToggled = value; 
            // When off, the default color keeps only a near-zero alpha, so the button background
            // is practically invisible; Update copies this color onto the border.
            button.defaultColor = value ? Color.white : new Color(1, 1, 1, 0.004f);            
            
        }
    }

    void Start()
    {
        self = transform.parent.gameObject.GetComponent<UIWidget>();

        // An amount of 0 gives a shader _Amount of 1 and creates the material instance before the
        // first frame.
        SetCooldownAmount(0);

        // Negative indices map to the tool binding and 0 to 2 to the three ability bindings; any
        // other index leaves the label text unchanged.
        if (abilityIndex < 0)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useTool));
        }
        else if (abilityIndex == 0)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility1));
        }
        else if (abilityIndex == 1)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility2));
        }
        else if (abilityIndex == 2)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility3));
        }

        // Added at runtime with automatic opening off, so the menu appears only through the
        // right-click path in OnPressButton.
        modeMenu = gameObject.AddComponent<ActivatePopupMenu>();
        modeMenu.openAutomatically = false;

        cooldownTimerLabel.text = String.Empty;
    }

    void Update()
    {
        // When the cooldown texture has no panel, one is looked up from its transform on its
        // layer; SetCooldownAmount skips pushing values to the draw call until one exists.
        if (cooldown.panel == null)
        {
            cooldown.panel = UIPanel.Find(cooldown.cachedTransform, true, cooldown.cachedGameObject.layer);
        }
        
        // Repeated every frame so that a rebound key shows up without rebinding the character.
        if (abilityIndex < 0)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useTool));
        }
        else if (abilityIndex == 0)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility1));
        }
        else if (abilityIndex == 1)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility2));
        }
        else if (abilityIndex == 2)
        {
            keyBind.text = InputManager.instance.GetButtonName(InputManager.instance.GetKeyBind(InputAction.useAbility3));
        }

        // Rebuilt every frame because the text depends on the auto-use state and the current tool
        // mode.
        RefreshTooltipText();

        if (usage == null)
        {
            return;
        }

        bool widgetNeedsUpdate = false;
        bool isAvailable = false;
        bool beingUsed = false;

        if (ability != null)
        {
            isAvailable = ability.CanBeUsed(character);

            // button.isActive serves as the stored availability, so the restyling below runs only
            // on the frame the ability's availability flips.
            widgetNeedsUpdate = button.isActive != isAvailable;

            beingUsed = ability.beingUsed;

            if (widgetNeedsUpdate)
            {
                ToggleButton(true, false);
                button.isEnabled = true;
                button.isActive = isAvailable;
                toggled = false;
                border.color = button.defaultColor;
                button.enabled = false;
                button.enabled = true;
                keyBind.color = isAvailable ? Color.white : Color.gray;
                icon.color = isAvailable ? Color.white : new Color(0.6f, 0.6f, 0.6f);
                // A usable ability gets a yellow stack label; an unusable one gets a translucent
                // grey label.
                stackRequirement.color = isAvailable ? new Color(0.78431f, 0.78431f, 0.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 0.65f);                
            }
        }
        else
        {                     
            // A tool counts as available only when it is not passive, not cooling down, and
            // CanBeUsed agrees.
            isAvailable = usage != null && !usage.passive && !usage.IsInCooldown() && usage.CanBeUsed() ? true : false;
            widgetNeedsUpdate = isAvailable != toolCanBeUsed;

            beingUsed = usage.beingUsed;

            if (widgetNeedsUpdate)
            {
                keyBind.color = isAvailable ? Color.white : Color.gray;
                toolCanBeUsed = isAvailable;
            }
        }

        // The sweep shows the fraction of cooldown left; for example, 3 of 10 seconds left gives
        // 0.3, which the shader receives as 0.7.
        if (usage.IsInCooldown())
        {
            // Availability changing while the cooldown runs means the cooldown has just started,
            // so the flash is armed for its end.
            if (widgetNeedsUpdate)
            {   cooldown.enabled = true;
                canFlash = true;
            }

            SetCooldownAmount(usage.cooldownLeft / usage.cooldown);
        }
        else
        {
            cooldownTimerLabel.text = String.Empty;
            
            // The flash plays only on the frame availability flips outside cooldown, and only if
            // it was armed earlier.
            if (widgetNeedsUpdate)
            {
                cooldown.enabled = false;

                if (CooldownFlash != null && canFlash)
                {
                    CooldownFlash.SetActive(true);
                    CooldownFlash.GetComponent<TweenAlpha>().ResetToBeginning();
                    CooldownFlash.GetComponent<TweenAlpha>().PlayForward();
                    canFlash = false;
                }

            }
            else if (beingUsed && !cooldown.enabled)
            {
                cooldown.enabled = true;
                SetCooldownAmount(1.0f);
            }
            else if (!beingUsed && cooldown.enabled)
            {
                cooldown.enabled = false;
            }
        }

        if (usage.mode != toolMode)
        {
            toolMode = usage.mode;
            icon.spriteName = usage.skillBarIcon;
        }

        // Runs for any slot with a character, mirroring the character's automatic tool use every
        // frame.
        if (AutoCastAnimation != null && character != null)
        {
            AutoCastAnimation.SetActive(character.usingToolAutomatically);
        }
    }

    void OnEnable()
    {
        if (AutoCastAnimation != null)
        {
            // On enable, the animation shows only for a tool slot whose non-passive tool is in
            // automatic use.
            AutoCastAnimation.SetActive(abilityIndex < 0 && character != null && character.usingToolAutomatically && character.tool != null && !character.tool.passive);
        }
    }

    void OnDisable()
    {
        if (AutoCastAnimation != null)
        {
            AutoCastAnimation.SetActive(false);
        }
    }

    /// <summary>
    /// amount is the fraction of cooldown remaining, and the shader receives its complement.
    /// </summary>
    private void SetCooldownAmount(float amount)
    {   
        if (dynamicMaterial == null)
        {
            //sharedMaterial will modify the shared material, so only do this if not done previously
            dynamicMaterial = new Material(Shader.Find("PixelMarines/UIButtonCD"));
            dynamicMaterial.CopyPropertiesFromMaterial(cooldown.material);
            cooldown.material = dynamicMaterial;
        }

        int timer = 0;
       
        if (usage != null)
        {
            // The remaining seconds are rounded up, so 2.1 seconds left displays as 3.
            timer = Mathf.CeilToInt(usage.cooldownLeft);
        }

        // Zeroing the timer empties the label, both when the setting is off and when no time is
        // left.
        if (!SettingsManager.instance.ShowCooldownNumbers)
        {
            timer = 0;
        }

        cooldownTimerLabel.text = string.Format("{0}", timer == 0 ? string.Empty : timer.ToString());

        dynamicMaterial.SetFloat("_Amount", (1.0f - amount));

        // Before NGUI creates a draw call, the value is kept only in dynamicMaterial and is copied
        // on a later call.
        if (cooldown.drawCall == null)
        {
            return;
        }

        // NGUI renders through the draw call's own material, so the values must be copied there to
        // affect what is drawn.
        cooldown.drawCall.dynamicMaterial.CopyPropertiesFromMaterial(dynamicMaterial);
    }

    public void SetCharacter(Character myCharacter)
    {
        // Clears the label, drops any previous binding state, and hides the auto-cast animation
        // before rebinding.
        cooldownTimerLabel.text = String.Empty;

        character = myCharacter;

        if (AutoCastAnimation != null)
        {
            AutoCastAnimation.SetActive(false);
        }

        // Handle un-setting a character. Mostly relevant since you cant deselect all characters right
        // now, and therefore the issue of null characters isnt handled very well in regards to some skillbar ability buttons
        if (myCharacter == null)
        {
            // With no character, the button is disabled and shows the lock icon.
            ToggleButton(false, true);
            ability = null;
            usage = null;
            stackRequirement.enabled = false;
            keyBind.color = Color.gray;
            return;
        }

        // The mode arrow is hidden first and shown again below only for a tool that can change
        // mode.
        if (toolModeSelector != null)
        {
            toolModeSelector.HideToggleArrow();
            toolModeSelector.currentTool = null;
        }       
        
        // Main tool ability button hence tool handling using usery input via the indexers default value.
        if (abilityIndex < 0)
        {
            stackRequirement.enabled = false;

            // A missing or passive tool is shown greyed out; only a missing tool gets the lock
            // icon and loses its tooltip.
            if (character.tool == null || character.tool.passive)
            {                
                ToolUsageHandler toolHandler = character.tool;
                usage       = null;
                ability     = null;

                bool toggleOn = toolHandler != null ? true : false;
                
                if (!toggleOn)
                {
                    button.isEnabled = false;
                    SetTooltipText(null);
                }

                // This disables the icon, which is re-enabled just below when a tool exists.
                ToggleButton(false, !toggleOn);

                if (toggleOn)
                {
                    icon.enabled = true;
                    icon.color = new Color(0.6f, 0.6f, 0.6f);
                    icon.spriteName = toolHandler.skillBarIcon;
                    RefreshTooltipText();
                    
                    // A passive tool that is not auto-usable still becomes usage, so Update keeps
                    // tracking its cooldown.
                    if (!character.tool.useAutomatically)
                    {
                        cooldown.enabled = true;
                        usage = character.tool;
                    }  
                }

                return;
            }

            ToggleButton(true, false);

            usage = character.tool;
            icon.color = Color.white;
            icon.spriteName = usage.skillBarIcon;
            button.isEnabled = true;
            button.isActive = true;

            if (AutoCastAnimation != null)
            {
                AutoCastAnimation.SetActive(character.usingToolAutomatically);
            }
            
            RefreshTooltipText();

            // Seeds the value that Update compares against. If the tool starts out unavailable,
            // the flash is armed so it plays once the tool becomes usable.
            toolCanBeUsed = usage != null && !usage.passive && !usage.IsInCooldown() && usage.CanBeUsed() ? true : false;
            canFlash = !toolCanBeUsed;                   

            keyBind.color = Color.white;

            // A tool that is already in use gets a fully covered overlay immediately, instead of
            // waiting for Update.
            if (usage.beingUsed)
            {
                cooldown.enabled = true;
                SetCooldownAmount(1.0f);
            }
            
            if (character.tool != null && character.tool.CanChangeMode() && toolModeSelector != null)
            {
                toolModeSelector.currentTool = character.tool;
                toolModeSelector.ShowToggleArrow();
            }

            // Rebuilds the right-click menu from the tool's mode list; usage is guaranteed
            // non-null on this path.
            UpdateToolModeList();
        }
        else
        {
            // Handle abilities
            CharacterAbilityHandler abilityHandler = character.GetAbility(abilityIndex);

            // An empty ability slot is disabled, greyed and shown locked.
            if(abilityHandler == null)
            {
                usage = null;
                ability = null;
                button.isEnabled = false;
                keyBind.color = Color.gray;
                stackRequirement.enabled = false;
                ToggleButton(false, true);
                return;
            }

            // Both fields point at the same handler, so the shared tool code in Update reads the
            // ability's cooldown.
            usage = abilityHandler;
            ability = abilityHandler;

            ToggleButton(true, false);

            bool canBeUsed = ability.CanBeUsed(character);

            button.isEnabled = true;
            button.isActive = canBeUsed;
            button.ResetDefaultColor();
            border.color = button.defaultColor;
            border.enabled = true;
            icon.spriteName = abilityHandler.skillBarIcon;
            icon.color = canBeUsed ? Color.white : new Color(0.6f, 0.6f, 0.6f);
            keyBind.color = canBeUsed ? Color.white : Color.gray;
            // The stack label shows only for a non-zero requirement.
            stackRequirement.enabled = ability.stackRequirement != 0 ? true : false;
            stackRequirement.text = ability.stackRequirement.ToString();            
            stackRequirement.color = canBeUsed ? new Color(0.78431f, 0.78431f, 0.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 0.5f);

            RefreshTooltipText();

            canFlash = !canBeUsed;
        }
    }

    // Retrieves the description text of the tool / ability this button is representing.
    private void RefreshTooltipText()
    {
        string newText = string.Empty;

        // A null tooltip makes OnTooltip ignore hover entirely.
        if (character == null)
        {
            SetTooltipText(null);
            return;
        }

        if (abilityIndex < 0 && character.tool != null)
        {
            ToolUsageHandler toolHandler = character.tool;
            
            string AutomaticText = string.Empty;            

            // The suffix reports, in this order of checks, whether the tool is passive, its
            // current auto-use state if it can auto-run, or that it cannot auto-run.
            if (toolHandler.passive)
            {
                AutomaticText = " - " + Language.GetTranslationByOriginal("Tool is passive.");
            }
            else if (character.tool.useAutomatically)
            {
                // The first argument opens a red color tag and the second closes it, so only the
                // word is colored.
                string AutoCastOffText = string.Format(Language.GetTranslationByOriginal("Right-click to {0}DISABLE{1} auto-use"), "[ff0000]", "[-]");
                string AutoCastOnText = string.Format(Language.GetTranslationByOriginal("Right-click to {0}ENABLE{1} auto-use"), "[ff0000]", "[-]");
                if (character.usingToolAutomatically)
                {
                    AutomaticText = " - " + AutoCastOffText;
                }
                else
                {
                    AutomaticText = " - " + AutoCastOnText;
                }
            }
            else
            {
                AutomaticText = " - " + Language.GetTranslationByOriginal("Tool can't be used automatically.");
            }

            // Assembles the green upper-case tool name, a switch back to white, the auto-use
            // suffix, a blank line, and the item description.
            newText = String.Format("{1}{2}{3}{4}{0}{0}{5}",
                Environment.NewLine,
                "[22FF22]",
                toolHandler.toolName.ToUpper(),
                "[FFFFFF]",
                AutomaticText,
                toolHandler.parentToolItem.baseStats.description);

            // Tools with modes get a usage hint and the current mode's description appended,
            // separated by blank lines.
            if (toolHandler.hasModes)
            {
                string autocastText = Language.GetTranslationByOriginal("The mode of the bot can be selected by right clicking the tool usage button while out of combat.");
                string currModeText = string.Format(Language.GetTranslationByOriginal("{0}Current mode:{1}"), "[0090DA]", "[FFFFFF]");
                currModeText += " " + toolHandler.GetModeDescription(toolHandler.mode);
                string space = Environment.NewLine;
                newText += space + space + autocastText + space + space + currModeText;
            }

            SetTooltipText(newText);
        }
        else if (abilityIndex >= 0)
        {
            CharacterAbilityHandler abilityHandler = character.GetAbility(abilityIndex);
            if (abilityHandler != null)
            {
                SetTooltipText("[FF7300]" + abilityHandler.name.ToUpper() + "[FFFFFF]\n" + abilityHandler.description);
            }
        }
    }

    private void UpdateToolModeList()
    {
        // Cleared first so that rebinding does not duplicate entries.
        modeMenu.ClearMenuItems();

        // Just load the list names, leveraging the existing "OnSelectToolMode" function, providing the given modes from the original list.
        foreach (byte key in usage.modeList)
        {
            // Each entry invokes OnSelectToolMode by name, with that mode's key as its single
            // argument.
            EventDelegate del = new EventDelegate(this, "OnSelectToolMode");
            del.parameters[0] = new EventDelegate.Parameter(key);
            modeMenu.AddMenuItem(usage.GetModeName(key), del, true);
        }
    }

    /// <summary>
    /// Must stay public because the menu delegates reach it by name.
    /// </summary>
    public void OnSelectToolMode(byte mode)
    {
        if (usage != null)
        {
            usage.SetMode(mode, false);
            // Updates the icon at once; Update would otherwise swap it only on the next frame once
            // it sees the mode change.
            icon.spriteName = usage.skillBarIcon;
        }
    }

    public void OnPressButton()
    {
        // Disallow spammy clicking.
        if (!LandingPartyControlUI.instance.canBeUsed) { return; }

        // NGUI reports the left mouse button as touch ID -1 and the right button as -2.
        if (UICamera.currentTouchID == -1)
        {
            // Abilities
            if (abilityIndex < 0)
            {
                // Use tool
                if (usage != null && !usage.passive && !usage.IsInCooldown() && usage.CanBeUsed() && !usage.beingUsed)
                {
                    // Reset control mode on tool button use
                    if (LandingPartyControlUI.instance.targetingTool)
                    {
                        LandingPartyControlUI.instance.ResetControlMode();
                    }
                    else if (usage.staticTool)
                    {
                        character.SetToolTarget(character.transform.position);
                    }
                    else
                    {
                        LandingPartyControlUI.instance.SetActiveTool(usage, null);
                    }
                }
                // Notify when trying to use the tool while it is on cooldown
                else if (usage != null && !usage.passive && usage.IsInCooldown())
                {
                    LandingPartyControlUI.instance.OnUnavailableAbilityUse();
                }
            }
            else
            {
                character.UseAbility(abilityIndex);
            }
        }

        // Right click for toggle auto or auto modes menu
        else if (UICamera.currentTouchID == -2)
        {
            if (abilityIndex < 0 && usage != null)
            {              
                if (usage.useAutomatically)
                {
                    // A client asks the server to flip the automatic-tool flag; a non-client flips
                    // it locally and clears the highlight.
                    if (NetworkManager.instance.isClient)
                    {
                        ClientSend.EntitySync.RequestEntityMovementFlag(character, ClientSend.EntitySync.MovementFlag.automaticTool, !character.usingToolAutomatically);
                    }
                    else
                    {
                        character.usingToolAutomatically = !character.usingToolAutomatically;
                        toggled = false;
                    }
                }
                else
                {
                    // A tool without auto-use opens the mode menu on right click, but only if it
                    // currently allows a mode change.
                    if (usage.CanChangeMode())
                    {
                        modeMenu.Open();
                    }
                }

            }
            else
            {
                return;
            }        
        }
    }

    private void ToggleButton(bool usable, bool isLocked)
    {
        button.enabled      = usable;
        icon.enabled        = usable;
        // The lock icon appears only when the button is unusable and the caller asks for it.
        lockIcon.enabled    = !usable && isLocked;
        cooldown.enabled    = usable;

        if (!usable)
        {
            // Making the button unusable also clears the toggled highlight.
            toggled = false;
        }
    }

    // Return the string name of the tool sprite based on class
    private static string GetToolIconName(CharacterClass charClass)
    {
        switch (charClass)
        {
            case CharacterClass.engineer:
                return "Engineer_Tool";
            case CharacterClass.marine:
                return "Marine_Tool";
            case CharacterClass.medic:
                return "Medic_Tool";
            case CharacterClass.scout:
                return "Scout_Tool";
            case CharacterClass.vanguard:
                return "Vanguard_Tool";
            default:
                return string.Empty;
        }
    }

    public void SetTooltipText(string text)
    {
        tooltipText = text;
    }

    private void OnTooltip(bool show)
    {
        // With no tooltip text, both the show and the hide events are ignored.
        if (tooltipText == null) { return; }

        if (show)
        {
            SkillBar.instance.tooltip.Show(self, tooltipText);
        }
        else
        {
            SkillBar.instance.tooltip.Hide();
        }
    }

    private void OnHover(bool hovered)
    {
        if (hovered)
        {
            if (abilityIndex < 0)
            {
                // Hovering shows the tool's or ability's range in the area visualizer; a zero
                // range shows nothing, while leaving the button always resets the area.
                if (usage != null && usage.toolRange != 0)
                {
                    AreaVisualizer.instance.SetArea(usage.toolRange);
                }
            }
            else
            {
                if (ability != null && ability.GetRange(character) != 0)
                {
                    AreaVisualizer.instance.SetArea(ability.GetRange(character));
                }
            }           
        }
        else
        {
            AreaVisualizer.instance.ResetArea();
        }
    }

    // Manually destroy the material instance for this object, since we dont use NGUI material management.
    public void OnDestroy()
    {
        Destroy(dynamicMaterial);
        dynamicMaterial = null;
    }
}
