/*
 * Drives the in-mission skill bar HUD. It binds one selected Character to the tool, ability and
 * consumable buttons, the stat panels and the XP and health bars, and routes button presses to the
 * landing party, the game manager or the network layer. Start subscribes to pause,
 * screenshot-mode, random-event and room-change events and writes the tooltips. It then forces an
 * empty state through SetCharacter(null, true) and, outside map view mode, fills the consumable
 * slots. Update polls the bound character every frame. Consumable slot choices are kept in
 * InventoryManager.SkillBarConsumableButtonItemTemplateNames, written by
 * SaveConsumableButtonItemNames and read back by InitConsumables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Extensions;
using System.Linq;
using UnityEngine.SceneManagement;

public class SkillBar : MonoBehaviour
{

    /// <summary>
    /// Color prefixes in NGUI's bracketed hex form, placed in front of label and tooltip text.
    /// mouseButton colors each tooltip's header line and white colors the description under it.
    /// </summary>
    public const string blue = "[0090DA]";
    public const string green = "[56C25B]";
    public const string orange = "[FF7300]";
    public const string white = "[FFFFFF]";
    public const string mouseButton = "[22FF22]";

    /// <summary>
    /// Backing field for the static instance property. It is assigned in Awake, so callers must not
    /// read it before this component has awoken.
    /// </summary>
    private static SkillBar myInstance;

    /// <summary>
    /// Optional label. ShowAbilityUnavailableMessage does nothing when it is null and expects a
    /// TweenAlpha on the same object.
    /// </summary>
    public UILabel AbilityUnavailableMessageLabel;

    public UIPanel                     skillBarPanel;
    public UILabel                     nameLabel;
    public SkillBarCharacterStats      characterStats;
    public SkillBarEnemyStats          enemyStats;
    public StatusEffectIconPopup       popup;
    public StatusEffectIconPopup       popupNPC;
    public SimpleTooltip               tooltip;
    public FormationPanel              formationPanel;

    /// <summary>
    /// currentCharacterDead holds the dead flag as last seen. Update compares it with the live flag
    /// and reruns SetCharacter when they differ, so the bar rebuilds on a change in either
    /// direction.
    /// </summary>
    private Character currentCharacter;
    private bool      currentCharacterDead;

    public SkillBarAbilityButton                  toolUsageButton;
    public SkillBarAbilityButton                  ability1Button;
    public SkillBarAbilityButton                  ability2Button;
    public SkillBarAbilityButton                  ability3Button;
    public List<SkillBarConsumableButton>         consumableButtons = new List<SkillBarConsumableButton>();
    public SkillBarConsumableButton               missionConsumableButton;
    public GameObject                             missionConsumableGlowBorder;
    public SkillBarButton                         shipInventoryButton;
    public SkillBarButton                         characterPanelButton;
    public SkillBarButton                         holdPositionButton;
    public SkillBarButton						  attackMyTargetButton;
    public SkillBarButton						  stopButton;
    public SkillBarButton                         pauseButton;
    public SkillBarButton                         toggleFormationButton;
    public SkillBarButton                         formationPanelButton;
    public SkillBarButton                         returnToShipButton;
    public SkillBarButton                         openResearchInventoryButton;
    public List<ConsumableSelector>               consumableSelectors = new List<ConsumableSelector>();

    public UISprite                    xpBar;
    public UISprite                    healthBar;
    public UISprite                    moraleBar;
    public UILabel                     levelLabel;
    public UILabel                     healthLabel;
    public UILabel                     healthLabelNumbers;
    public UILabel                     errorLabel;
    public TweenAlpha                  errorLabelTweener;

    public GameObject                  creditsLabel;
    public GameObject				   fuelLabel;
    public GameObject                  matterLabel;
    public GameObject                  rpLabel;

    private float  healthBarStart;
    private float  healthBarWidth;
    private float  moraleBarStart;
    private float  moraleBarWidth;

    /// <summary>
    /// End color of the XP flash: UpdateXpBar lerps from white toward this tint as the fill catches
    /// up to the new value.
    /// </summary>
    private Color  xpBarColor;

    public UIPanel stupidToolAnimationPanelBecauseNGUISucks;

    /// <summary>
    /// The two status-effect roots expose the cached GameObjects inside the stat panels. Screenshot
    /// mode toggles the character root directly.
    /// </summary>
    public static SkillBar instance { get { return myInstance; } }
    public GameObject  characterStatusEffectRoot { get { return characterStats.statusEffectRoot.cachedGameObject; } }
    public GameObject  enemyStatusEffectRoot { get { return enemyStats.statusEffectRoot.cachedGameObject; } }

    public Character character { get { return currentCharacter; } }

    /// <summary>
    /// Press handlers for character-dependent buttons return early when this is false, so they
    /// never dereference a null currentCharacter.
    /// </summary>
    private bool       isUsable                  { get { return currentCharacter != null; } }

    /// <summary>
    /// Registers the singleton before any Start can read it, and hides the error label until
    /// DisplayError enables it.
    /// </summary>
    void Awake()
    {
        myInstance = this;
        errorLabel.enabled = false;
    }

    /// <summary>
    /// Depends on the GameManager, CombatUI, LandingPartyHandler, NetworkManager and
    /// InventoryManager singletons already existing. Tooltips and mode-specific button states are
    /// set before SetCharacter so that the empty-state pass starts from configured buttons.
    /// </summary>
    void Start()
    {
        MonoSingletonMultiScene<GameManager>.instance.OnPause += OnPause;
        MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;

        RandomEvent.OnComplete += OnRandomEventComplete;
        MonoSingleton<LandingPartyHandler>.instance.OnRoomChange += OnLandingPartyRoomChange;

        xpBarColor = xpBar.color;
        xpBar.spriteName = "Skill Bar_01 exp2";

        // This fixed tint becomes xpBarColor, the color the XP bar returns to once its flash ends.
        xpBarColor = new Color(0, 0.470588235f, 1);
        xpBar.color = xpBarColor;

        // Each tooltip is a colored header, a blank line, then a white description. The text
        // passes through Language.GetTranslationByOriginal, which takes the source string as its
        // key.
        shipInventoryButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("SHIP INVENTORY") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Opens the ship module inventory"));
        characterPanelButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("STATS") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Toggle character stats"));
        attackMyTargetButton.SetTooltipText(mouseButton + "DAMAGE METER" + "\n\n" + white + "- Displays the damage meter window.");
        holdPositionButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("HOLD POSITION") + "\n" + white + " - " + Language.GetTranslationByOriginal ("Hold current position for all selected characters. Can attack if hostile targets are in range."));
        stopButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("STOP") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Stop everything the selected character is doing"));
        pauseButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("TACTICAL MODE") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Toggle tactical mode (pauses the game)"));
        formationPanelButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("FORMATION SETTINGS") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Change landing party formation") + "\n- " + Language.GetTranslationByOriginal ("Sliders modify the looseness of the formation"));
        returnToShipButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP") + "\n");
        openResearchInventoryButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("INVENTORY") + "\n\n" + white + "- " + Language.GetTranslationByOriginal ("Manage items in the inventory"));



        shipInventoryButton.gameObject.SetActive(false);

        // In map view mode the formation button is disabled and untoggled, the stats button is
        // hidden and the return button gets ship-panel wording. UpdateMapCompletionStatus later
        // rewrites that tooltip.
        if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            formationPanelButton.isEnabled = false;
            formationPanelButton.Toggle(false);
            returnToShipButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP PANEL"));
            characterPanelButton.gameObject.SetActive(false);
        }

        // Pause is disabled in multiplayer. OnPressPauseButton also returns early there, in case
        // the button is pressed anyway.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            pauseButton.isEnabled = false;
        }


        // forceUpdate is needed because currentCharacter is already null. Without it,
        // SetCharacter's early return would skip clearing the buttons and bars.
        SetCharacter(null, true);
        // Mission consumables must exist before InitConsumables, because GetAllConsumables puts
        // InventoryManager.missionConsumables at the front of the list it returns.
        if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            Singleton<InventoryManager>.instance.CreateMissionConsumables();
            InitConsumables();
        }
    }

    /// <summary>
    /// Assigns consumableButtons in order from a list of distinct item names, and reserves the
    /// mission button for "Environment Scanner". Saved names take precedence. They are topped up
    /// from inventory names, skipping the scanner, until the list reaches min(distinct inventory
    /// names, 3). Example: saved [A], inventory names [Environment Scanner, B, C, D] gives a target
    /// of 3, so B and C are added and the buttons receive A, B, C. Saved names are kept even if
    /// they are no longer in the inventory.
    /// </summary>
    public void InitConsumables()
    {
        List<InventoryItem> allConsumables = GetAllConsumables();


        // A List is used as an ordered set, so first-seen order survives and mission consumables,
        // which sit at the front of allConsumables, come first.
        List<string> usableConsumableNameSet = new List<string>();
        foreach (var consumableInfo in allConsumables)
        {
            if (!usableConsumableNameSet.Contains(consumableInfo.name))
            {
                usableConsumableNameSet.Add(consumableInfo.name);
            }
        }

        if (Singleton<InventoryManager>.instance.SkillBarConsumableButtonItemTemplateNames.Count > 0)
        {
            // backup keeps the inventory-derived order for topping up, because the working list is
            // replaced by the saved names on the next line.
            List<string> backup = usableConsumableNameSet.Clone();
            usableConsumableNameSet = new List<string>(Singleton<InventoryManager>.instance.SkillBarConsumableButtonItemTemplateNames);

            // The target counts the scanner, so two distinct inventory names give a target of 2
            // even when one of them is the scanner. More than three saved names are all kept.
            int finalMissionCount = Mathf.Min(backup.Count, 3);

            // Each pass adds at most one name. When a pass adds nothing, no candidate remains and
            // the loop ends, even below the target.
            while (usableConsumableNameSet.Count < finalMissionCount)
            {
                bool added = false;
                foreach (var name in backup)
                {
                    if (!usableConsumableNameSet.Contains(name) && name != "Environment Scanner")
                    {
                        usableConsumableNameSet.Add(name);
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    break;
                }
            }
        }

        bool hasEnvironmentScanner = false;

        // The scanner is looked up in the full inventory, not in the chosen names. It therefore
        // reaches the mission button even if it was never saved, and it is taken out of the names
        // so it cannot also fill a regular slot.
        var envScanner = allConsumables.Find(x => x.name == "Environment Scanner");

        if (envScanner != null)
        {
            if (usableConsumableNameSet.Contains("Environment Scanner"))
            {
                usableConsumableNameSet.Remove("Environment Scanner");
            }
            hasEnvironmentScanner = true;
        }


        // Each button takes the head of the list. Names beyond the number of buttons are dropped,
        // and buttons beyond the number of names get SetItem(null).
        foreach (var button in consumableButtons)
        {
            if (usableConsumableNameSet.Count > 0)
            {
                button.SetItem(usableConsumableNameSet[0]);
                usableConsumableNameSet.RemoveAt(0);
            }
            else
            {
                button.SetItem(null);
            }
        }

        // With a scanner, the mission button's click handling is switched on. Without one, the
        // button is cleared, shows its lock icon and has clicks disabled.
        if (hasEnvironmentScanner)
        {
            missionConsumableButton.button.enabled = true;
            missionConsumableButton.SetItem("Environment Scanner");
        }
        else
        {
            missionConsumableButton.SetItem(null);
            missionConsumableButton.lockIcon.enabled = true;
            missionConsumableButton.button.enabled = false;
        }
    }

    /// <summary>
    /// Overwrites the saved list with each non-empty template name in button order. Empty slots are
    /// left out, so on the next InitConsumables the later names shift forward into the earlier
    /// buttons.
    /// </summary>
    public void SaveConsumableButtonItemNames()
    {
        Singleton<InventoryManager>.instance.SkillBarConsumableButtonItemTemplateNames.Clear();
        foreach (SkillBarConsumableButton button in consumableButtons)
        {
            if (!string.IsNullOrEmpty(button.ConsumableItemTemplateName))
            {
                Singleton<InventoryManager>.instance.SkillBarConsumableButtonItemTemplateNames.Add(button.ConsumableItemTemplateName);
            }
        }
    }

    public void UpdateConsumables()
    {
        RefreshConsumableButtons();
    }

    /// <summary>
    /// Used mission consumables are removed before missionConsumables is read, so spent items are
    /// not offered. The regular consumables come from GetMiscItems with a null second argument.
    /// </summary>
    public List<InventoryItem> GetAllConsumables()
    {
        List<InventoryItem> consumables = Singleton<InventoryManager>.instance.GetMiscItems(MiscItemType.consumable, null);

        Singleton<InventoryManager>.instance.RemoveUsedMissionConsumables();

        foreach (InventoryConsumableMiscItem consumable in Singleton<InventoryManager>.instance.missionConsumables)
        {
            // Inserting each item at index 0 reverses the mission items' order: [M1, M2] followed
            // by regular items R becomes [M2, M1, R...].
            consumables.Insert(0, consumable);
        }
        return consumables;
    }

    /// <summary>
    /// The tween is restarted from its beginning, so a new message replays the fade even while an
    /// earlier one is still running.
    /// </summary>
    public void ShowAbilityUnavailableMessage(string message)
    {
        if (AbilityUnavailableMessageLabel != null)
        {
            AbilityUnavailableMessageLabel.text = message;
            AbilityUnavailableMessageLabel.GetComponent<TweenAlpha>().ResetToBeginning();
            AbilityUnavailableMessageLabel.GetComponent<TweenAlpha>().PlayForward();
        }
    }

    /// <summary>
    /// GameManager is null-checked before unsubscribing. RandomEvent.OnComplete is a static event
    /// and is removed without a check.
    /// </summary>
    void OnDestroy()
    {

        if (MonoSingletonMultiScene<GameManager>.instance != null)
        {
            MonoSingletonMultiScene<GameManager>.instance.OnPause -= OnPause;
        }
        RandomEvent.OnComplete -= OnRandomEventComplete;
    }

    void Update()
    {
        // Polled before the null-character return so that the return button tracks teleport
        // permission even with no character selected. isEnabled is only written when it differs.
        bool canTeleport = MonoSingleton<LandingPartyHandler>.instance.IsTeleportingAllowed();

        if (canTeleport != returnToShipButton.isEnabled)
            returnToShipButton.isEnabled = canTeleport;

        if (currentCharacter == null)
        {
            return;
        }

        // A change in the dead flag forces a full rebind: on death the per-character buttons are
        // cleared, and on revival they are bound again.
        if (currentCharacterDead != currentCharacter.dead)
        {
            SetCharacter(currentCharacter, true);
        }

        UpdateBars();

        if (attackMyTargetButton.toggled != currentCharacter.attackingOtherTarget)
        {
            attackMyTargetButton.Toggle(currentCharacter.attackingOtherTarget);
        }

        // The stop tooltip is rewritten only when the toggle changes, so that it reads "Resume
        // tasks" while the character's tasks are stopped.
        if (stopButton.toggled != currentCharacter.stopAllTasks)
        {
            stopButton.Toggle (currentCharacter.stopAllTasks);
            stopButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("STOP") + "\n\n" + white + " - " + (character.stopAllTasks ? Language.GetTranslationByOriginal ("Resume tasks") : Language.GetTranslationByOriginal ("Stop everything the selected character is doing")));
        }

        UpdateHoldPositionButton();


        // The enemy panel follows the character's target unless enemyStats has an overrideTarget.
        // A target that is not a GameEntity is passed as null by the as-cast.
        if ((enemyStats.overrideTarget == null) && !currentCharacterDead && (currentCharacter.target != enemyStats.enemyTarget))
        {
            enemyStats.SetTarget(currentCharacter.target as GameEntity);
        }
    }

    /// <summary>
    /// Keeps the hold-position button in step with game state. It is disabled in map view mode and
    /// re-enabled otherwise. Its toggle and border mirror whether the party selection has hold
    /// position, and both are forced off when there is no living character. Each property is
    /// written only when it differs.
    /// </summary>
    public void UpdateHoldPositionButton()
    {
        if (MonoSingletonMultiScene<GameManager>.instance == null)
        {
            return;
        }

        if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            holdPositionButton.isEnabled = false;
        }
        else if (!holdPositionButton.isEnabled)
        {
            holdPositionButton.isEnabled = true;
        }

        // Side effect: this refreshes currentCharacterDead, which Update compares against on the
        // next frame.
        currentCharacterDead = (character == null || character.dead);

        if (MonoSingleton<LandingPartyHandler>.instance.party.SelectionHasHoldPosition && !currentCharacterDead)
        {
            if (!holdPositionButton.toggled)
            {
                holdPositionButton.toggled = true;
            }

            if (!holdPositionButton.borderToggled)
            {
                holdPositionButton.borderToggled = true;
            }
        }
        else
        {
            if (holdPositionButton.toggled)
            {
                holdPositionButton.toggled = false;
            }

            if (holdPositionButton.borderToggled)
            {
                holdPositionButton.borderToggled = false;
            }
        }
    }

    public void SetVisible(bool visible)
    {
        skillBarPanel.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Rebinds the whole bar to one character, or to none. It returns early for the same character
    /// unless forced; Update forces it when the dead flag flips. A null or dead character clears
    /// and disables every per-character control and hides the stats panel. A living one binds the
    /// buttons, stats panel and enemy panel to it.
    /// </summary>
    public void SetCharacter(Character character, bool forceUpdate = false)
    {
        if (currentCharacter == character && !forceUpdate)
            return;

        // Leaves any active targeting tool first, so a half-finished targeting action does not
        // carry over to a different character.
        if (LandingPartyControlUI.instance.targetingTool)
        {
            LandingPartyControlUI.instance.ResetControlMode();
        }

        // The previous character's status-effect icons are turned off before the switch, and the
        // new character's icons are turned on at the end.
        if (currentCharacter != null)
            currentCharacter.ToggleStatusEffectIcons(false);

        currentCharacter = character;

        nameLabel.text = (character != null && !character.dead) ? character.characterName : string.Empty;

        currentCharacterDead = (character == null || character.dead);

        string formationButtonTooltip = mouseButton + Language.GetTranslationByOriginal ("FORMATION")
                           + "\n\n"
                           + Language.GetTranslationByOriginal ("LEFT CLICK")
                           + white + " - "
                           + (MonoSingleton<LandingPartyHandler>.instance.party.formation.broken
                               ? Language.GetTranslationByOriginal ("Resume the use of formation")
                               : Language.GetTranslationByOriginal ("Disable formation for all characters"));

        if ((currentCharacter == null) || currentCharacterDead)
        {
            toolUsageButton.SetCharacter(null);

            ability1Button.SetCharacter(null);
            ability2Button.SetCharacter(null);
            ability3Button.SetCharacter(null);

            characterPanelButton.isEnabled = false;
            UpdateHoldPositionButton();

            attackMyTargetButton.isEnabled = false;
            attackMyTargetButton.Toggle(false);

            stopButton.isEnabled = false;
            stopButton.Toggle(false);

            characterStats.SetCharacter(null);
            characterStats.Hide();
        }
        else
        {
            toolUsageButton.SetCharacter(currentCharacter);

            ability1Button.SetCharacter(currentCharacter);
            ability2Button.SetCharacter(currentCharacter);
            ability3Button.SetCharacter(currentCharacter);

            characterPanelButton.isEnabled = !currentCharacter.dead;
            UpdateHoldPositionButton();

            attackMyTargetButton.isEnabled = true;
            attackMyTargetButton.Toggle(currentCharacter.attackingOtherTarget);

            stopButton.isEnabled = true;
            stopButton.Toggle(character.stopAllTasks);

            formationButtonTooltip += "\n" + mouseButton + Language.GetTranslationByOriginal ("RIGHT CLICK")
                                       + white + " - "
                                       + (currentCharacter.formation.actuallyBrokenFormation
                                             ? Language.GetTranslationByOriginal ("Return selected character to formation")
                                                : Language.GetTranslationByOriginal("Break selected character from formation"));

            stopButton.SetTooltipText(mouseButton + Language.GetTranslationByOriginal ("STOP") + "\n\n" + white + (character.stopAllTasks ? "- " + Language.GetTranslationByOriginal ("Resume tasks") : "- " + Language.GetTranslationByOriginal ("Stop everything the selected character is doing")));

            characterStats.SetCharacter(currentCharacter);
            // Sets the enemy panel directly. Unlike Update, this path does not check
            // overrideTarget.
            enemyStats.SetTarget(currentCharacter.target as GameEntity);

            if (currentCharacter.dead)
            {
                characterStats.Hide();
            }
        }

        if (currentCharacter != null)
            currentCharacter.ToggleStatusEffectIcons(true);
        // Instant update, so the XP bar snaps to the new character's value instead of animating
        // from the previous character's fill.
        UpdateBars(true);
        
    }

    private void UpdateBars(bool instantly = false)
    {
        // Skipped when a character exists but has no actualStatics, because SetHealthBar reads
        // from it. A null character still runs through, so the bars show empty.
        if ((currentCharacter != null) && (currentCharacter.actualStatics == null)) return;

        UpdateXpBar(instantly);

        SetHealthBar();

        SetMoraleBar();
    }

    /// <summary>
    /// Fill is experience divided by experienceToNextLvl, eased toward its target over frames. A
    /// null character zeroes the fill and the stored animation value and blanks the level label.
    /// </summary>
    private void UpdateXpBar(bool instantly)
    {
        if (currentCharacter == null)
        {
            xpBar.fillAmount = 0f;
            currentExpAmount = 0f;
            levelLabel.text = string.Empty;
            return;
        }

        var newExpAmount = currentCharacter.stats.experience / currentCharacter.stats.experienceToNextLvl;

        // When the fraction drops, the animation state resets to 0, so the bar grows from empty
        // instead of easing backward.
        if (newExpAmount < currentExpAmount)
        {
            currentExpAmount = 0f;
            lastExpAmount = 0f;
            targetDistance = newExpAmount;
        }
        targetDistance = Mathf.Abs(newExpAmount - lastExpAmount);

        // While the fill is more than 0.001 away from its target, lastExpAmount is moved to the
        // fill before this frame's step. The white end of the flash therefore starts where this
        // frame began.
        if (targetDistance > 0.001f)
        {
            lastExpAmount = currentExpAmount;
        }

        // An instant update snaps both stored values to the target, so no flash or easing follows.
        if (instantly)
        {
            lastExpAmount = newExpAmount;
            currentExpAmount = newExpAmount;
            xpBar.fillAmount = currentExpAmount;
        }
        else
        {
            // SmoothDamp with a 0.1 s smoothing time. currentVelocity carries its speed between
            // frames, which is why it is a field.
            currentExpAmount = Mathf.SmoothDamp(currentExpAmount, newExpAmount, ref currentVelocity, 0.1f);
            xpBar.fillAmount = currentExpAmount;
            // The flash amount comes from remapping the fill from the lastExpAmount..newExpAmount
            // range onto 0..1, clamped. The color runs from white at 0 to xpBarColor at 1.
            var flashAmount = Mathf.Clamp01(Utils.RemapValue(currentExpAmount, lastExpAmount, newExpAmount, 0f, 1f));
            xpBar.color     = Color.Lerp(Color.white, xpBarColor, flashAmount);
        }

        levelLabel.text = currentCharacter != null ? $"{Language.GetTranslationByOriginal("Lvl")} {currentCharacter.stats.level}" : String.Empty;
    }

    /// <summary>
    /// Animation state that persists across UpdateXpBar calls. It is shared by every character
    /// bound to this bar.
    /// </summary>
    private float lastExpAmount;
    private float currentExpAmount;
    private float currentVelocity;

    private float targetDistance;

    /// <summary>
    /// With no character, all three values stay 0, so the bar is empty and the labels read "0%" and
    /// "0 / 0".
    /// </summary>
    private void SetHealthBar()
    {
        var health         = 0f;
        var maxHealth      = 0f;
        var relativeHealth = 0f;

        if (currentCharacter != null)
        {
            health         = currentCharacter.actualStatics.health;
            maxHealth      = currentCharacter.actualStatics.TotalMaxHealth();
            relativeHealth = currentCharacter.actualStatics.relativeHealth;
        }

        healthBar.fillAmount = relativeHealth;
        // "N0" rounds to whole numbers, for example relativeHealth 0.456 shows as "46%".
        healthLabel.text     = (100f * relativeHealth).ToString("N0") + "%";
        // The int casts truncate, for example 99.7 health out of 150 shows as "99 / 150".
        healthLabelNumbers.text = $"{(int)health} / {(int)maxHealth}";
    }

    private void SetMoraleBar()
    {
    }

    /// <summary>
    /// Enables both the label and its tweener, then restarts the fade so repeated errors replay
    /// from full visibility.
    /// </summary>
    public void DisplayError(string error)
    {
        errorLabel.text         = error;
        errorLabel.enabled      = true;
        errorLabelTweener.enabled = true;
        errorLabelTweener.ResetToBeginning();
        errorLabelTweener.PlayForward();
    }

    /// <summary>
    /// Reads actuallyPaused from GameManager rather than the paused argument, and sets the button's
    /// toggle and border from it.
    /// </summary>
    private void OnPause(bool paused)
    {
        pauseButton.toggled = MonoSingletonMultiScene<GameManager>.instance.actuallyPaused;
        pauseButton.borderToggled = MonoSingletonMultiScene<GameManager>.instance.actuallyPaused;
    }

    /// <summary>
    /// Hides or restores the whole skill bar, the character status-effect root, the enemy panel and
    /// the tool animation panel together. The panel goes through NGUITools.SetActive rather than a
    /// direct SetActive.
    /// </summary>
    private void OnScreenshotModeToggle(bool enabled)
    {
        if (enabled)
        {
            gameObject.SetActive(false);
            characterStatusEffectRoot.SetActive(false);
            enemyStats.gameObject.SetActive(false);

            NGUITools.SetActive(stupidToolAnimationPanelBecauseNGUISucks.gameObject, false);
        }
        else
        {
            gameObject.SetActive(true);
            characterStatusEffectRoot.SetActive(true);
            enemyStats.gameObject.SetActive(true);

            NGUITools.SetActive(stupidToolAnimationPanelBecauseNGUISucks.gameObject, true);
            // On restore, the enemy panel is shown and then hidden, so it ends in its hidden
            // state.
            enemyStats.Show();
            enemyStats.Hide();
        }
    }

    /// <summary>
    /// Random-event completion and room changes both refresh the return button's tooltip and
    /// pulsing.
    /// </summary>
    public void OnRandomEventComplete(RandomEvent e)
    {
        UpdateMapCompletionStatus();
    }

    public void OnLandingPartyRoomChange(Room oldRoom, Room newRoom)
    {
        UpdateMapCompletionStatus();
    }

    /// <summary>
    /// Builds the return-to-ship tooltip from the map's completion fraction, truncated to a whole
    /// percent: 0.876 shows as 87. Map view mode uses plain menu wording. A claimed map pulses the
    /// button and marks progress as completed. An unclaimed map shows progress only. Main-ship maps
    /// say "Event progress", other maps say "Cleared".
    /// </summary>
    private void UpdateMapCompletionStatus()
    {
        GameMap map = MonoSingleton<IMap>.instance as GameMap;

        float completion = map.GetCompletionPercentage();

        if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
        {
            returnToShipButton.pulsating = true;
            returnToShipButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP MENU") + "\n\n");
        }
        else if (map.MapClaimed())
        {
            if (map.mapTarget.mapType == MapType.mainShip)
            {
                returnToShipButton.pulsating = true;
                returnToShipButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP MENU") + "\n\n" + white + " - " + string.Format (Language.GetTranslationByOriginal ("Event progress: {0}% (completed)"), (int)(100f * completion)));
            }
            else
            {
                returnToShipButton.pulsating = true;
                returnToShipButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP") + "\n\n" + white + " - " + string.Format (Language.GetTranslationByOriginal ("Cleared: {0}% (Map completed)"), (int)(100f * completion)));
            }
        }
        else
        {
            if (map.mapTarget.mapType == MapType.mainShip)
            {
                returnToShipButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP MENU") + "\n\n" + white + " - " + string.Format (Language.GetTranslationByOriginal ("Event progress: {0}%"), (int)(100f * completion)));
            }
            else
            {
                returnToShipButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("RETURN TO SHIP") + "\n\n" + white + " - " + string.Format (Language.GetTranslationByOriginal ("Cleared: {0}%"), (int)(100f * completion)));
            }
        }
    }

    /// <summary>
    /// Returns the first regular button whose usage matches the handler's consumableType, then
    /// tries the mission button, and returns null if neither matches. If two buttons share a type,
    /// the earlier one in the list wins.
    /// </summary>
    public SkillBarConsumableButton GetConsumableButton(ConsumableHandler handler)
    {
        foreach (SkillBarConsumableButton button in consumableButtons)
        {
            if ((button.usage != null) && (button.usage.consumableType == handler.consumableType))
            {
                return button;
            }
        }

        if (missionConsumableButton != null)
        {
            if ((missionConsumableButton.usage != null) && (missionConsumableButton.usage.consumableType == handler.consumableType))
            {
                return missionConsumableButton;
            }
        }

        return null;
    }

    /// <summary>
    /// Closes any open consumable selector on each button before refreshing it.
    /// </summary>
    public void RefreshConsumableButtons()
    {
        foreach (SkillBarConsumableButton button in consumableButtons)
        {
            if (button.consumableSelector != null)
                button.SetConsumableSelector(false);

            button.Refresh();
        }
    }

    /// <summary>
    /// The index is not range-checked, so a value outside consumableButtons throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void PressConsumableButton(int index)
    {
        consumableButtons[index].OnClickButton();
    }

    public void PressMissionConsumableButton()
    {
        missionConsumableButton.OnClickButton();
    }

    /// <summary>
    /// Does the same close-and-refresh as RefreshConsumableButtons, and also hides the tool mode
    /// selector window when one exists.
    /// </summary>
    public void MinimizeAllSelectors()
    {
        foreach (SkillBarConsumableButton button in consumableButtons)
        {
            if (button.consumableSelector != null)
                button.SetConsumableSelector(false);

            button.Refresh();
        }

        if ((toolUsageButton != null) && (toolUsageButton.toolModeSelector != null))
            toolUsageButton.toolModeSelector.HideWindow();
    }

    /// <summary>
    /// The character stats, formation panel and inventory act as mutually exclusive windows: each
    /// opener hides the other two before toggling its own.
    /// </summary>
    public void OnPressCharacterPanelButton()
    {
        if (!isUsable) return;

        InGameInventoryHandler.instance.Hide();

        if (formationPanel.visible)
        {
            formationPanel.Hide();
        }

        if (characterStats.visible)
        {
            characterStats.Hide();
        }
        else
        {
            characterStats.Show();
        }
    }

    /// <summary>
    /// A client sends a request for the opposite of the selection's current hold-position state. A
    /// host or single player toggles it locally and refreshes the button at once. On a client, the
    /// button follows later through Update's polling.
    /// </summary>
    public void OnPressHoldPositionButton()
    {
        if (!isUsable) return;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestEntityMovementFlag(null, ClientSend.EntitySync.MovementFlag.holdPosition,
                                                                   !MonoSingleton<LandingPartyHandler>.instance.party.SelectionHasHoldPosition);
        }
        else
        {
            MonoSingleton<LandingPartyHandler>.instance.party.ToggleHoldPositionForSelected();
            UpdateHoldPositionButton();
        }
    }

    public void OnPressDamageMeterButton()
    {
        if (DamageMeter.instance.IsVisible)
        {
            DamageMeter.instance.Hide();
        }
        else
        {
            DamageMeter.instance.Show();
        }
    }

    /// <summary>
    /// Only a left click reaches the rest of this method. A client sends a request and stops there.
    /// Otherwise a living target of the bound character becomes the party's global target and the
    /// button border lights. The toggle itself is synced in Update from attackingOtherTarget.
    /// </summary>
    public void OnPressAttackMyTargetButton()
    {
        if (!isUsable) return;

        if (UICamera.currentTouchID != -1) return; //-1 is left mouse button

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.RequestEntityMovementFlag(currentCharacter, ClientSend.EntitySync.MovementFlag.attackMyTarget, true);
            return;
        }

        Entity target = character.target;
        if (target != null && !target.dead)
        {
            attackMyTargetButton.borderToggled = true;
            MonoSingleton<LandingPartyHandler>.instance.party.SetGlobalTarget(target);
        }
    }

    public void OnPressStopButton()
    {
        if (!isUsable) return;

        // Touch IDs -2 and -3 are NGUI's right and middle mouse buttons, so only a left click
        // proceeds.
        if ((UICamera.currentTouchID == -2) || (UICamera.currentTouchID == -3))
            return;

        // A zombified character cannot be stopped or resumed from here.
        if (currentCharacter.GetState(Entity.State.zombified))
            return;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The new value is the inverse of the bound character's flag, applied to every
            // selected member. Example: the bound character is running, so every selected member
            // is set to stopped, including any already stopped. Clients only send requests, and
            // Update syncs the button once the flag changes.
            bool toggle = currentCharacter.stopAllTasks;
            foreach (Character party_member in MonoSingleton<LandingPartyHandler>.instance.party.selected)
            {
                ClientSend.EntitySync.RequestEntityMovementFlag(party_member, ClientSend.EntitySync.MovementFlag.stopAllTasks, !toggle);
            }
        }
        else
        {
            bool toggle = currentCharacter.stopAllTasks;
            foreach (Character party_member in MonoSingleton<LandingPartyHandler>.instance.party.selected)
            {
                party_member.stopAllTasks = !toggle;
            }
            stopButton.Toggle(currentCharacter.stopAllTasks);
            stopButton.SetTooltipText (mouseButton + Language.GetTranslationByOriginal ("STOP") + "\n\n" + white + " - " + (currentCharacter.stopAllTasks ? Language.GetTranslationByOriginal ("Resume tasks") : Language.GetTranslationByOriginal ("Stop everything the selected character is doing")));
        }
    }

    /// <summary>
    /// Pause is ignored in multiplayer, during a conversation, and while the transporter is not
    /// idle.
    /// </summary>
    public void OnPressPauseButton()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer) return;

        if (MonoSingleton<ConversationManager>.instance.HasConversation) return;

        if (MonoSingleton<LandingPartyHandler>.instance.teleportState == LandingPartyHandler.TransporterState.idle)
        {
            MonoSingletonMultiScene<GameManager>.instance.SetPaused(!MonoSingletonMultiScene<GameManager>.instance.actuallyPaused);
        }
    }

    public void OnPressToggleFormationButton()
    {
    }

    /// <summary>
    /// Same window exclusivity as the stats button, applied to the formation panel.
    /// </summary>
    public void OnPressFormationPanelButton()
    {
        InGameInventoryHandler.instance.Hide();
        if (characterStats.visible)
        {
            characterStats.Hide();
        }

        if (formationPanel.visible)
        {
            formationPanel.Hide();
        }
        else
        {
            formationPanel.Show();
        }
    }

    /// <summary>
    /// Checks three blocks in order before leaving the mission. First, uncollected rewards, unless
    /// the whole party is dead. Second, anyone still choosing rewards. Third, a dropped gem that
    /// has not been collected. Each block shows a popup and returns. After that, the pause button
    /// is disabled and the teleport either goes through the network or runs locally.
    /// </summary>
    public void OnPressReturnToShipButton()
    {
        GameMap map = ((GameMap)MonoSingleton<IMap>.instance);

        var rewardHandler = MonoSingleton<QuestRewardHandler>.instance;
        // rewardHandler is null-checked, so a map with no QuestRewardHandler skips this block.
        if ((rewardHandler != null) && rewardHandler.rewardAvailable && !rewardHandler.hasEveryoneCollectedRewards && !MonoSingleton<LandingPartyHandler>.instance.isEveryoneDead)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            {
                MonoSingleton<CombatPopupWindow>.instance.Display(Language.GetTranslationByOriginal ("All players must collect mission rewards first!"), 2);
            }
            else
            {
                MonoSingleton<CombatPopupWindow>.instance.Display(Language.GetTranslationByOriginal ("Mission rewards have not been collected!"), 2);
            }

            return;
        }

        NetPlayer player;

        // Short-circuit evaluation: when LandingPartyHandler already reports someone,
        // EventRewardWindow is not asked. A null player gets the generic message instead of a
        // name.
        if (MonoSingleton<LandingPartyHandler>.instance.IsSomeoneChoosingRewards(out player) || MonoSingleton<EventRewardWindow>.instance.IsSomeoneChoosingRewards(out player))
        {
            if (player != null)
            {
                MonoSingleton<CombatPopupWindow>.instance.Display(string.Format(Language.GetTranslationByOriginal ("{0} is still choosing rewards"), player.name), 3);
            }
            else
            {
                MonoSingleton<CombatPopupWindow>.instance.Display(Language.GetTranslationByOriginal ("You must select rewards first"), 2);
            }

            return;
        }

        if (((GameMap)MonoSingleton<IMap>.instance).hasGemBeenDropped)
        {
            MonoSingleton<CombatPopupWindow>.instance.Display(Language.GetTranslationByOriginal ("The Essence must be collected before teleporting out"), 3);
            return;
        }

        // Disabled before the teleport starts. Nothing in this class re-enables it afterwards.
        pauseButton.isEnabled = false;
        // In multiplayer, except in ship builder mode, the teleport is a request: the host
        // requests it for its own local player and a client sends its own request. Otherwise
        // ReturnToShip runs immediately.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.GameState.RequestTeleport(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
            }
            else
            {
                ClientSend.GameState.RequestTeleport();
            }
            return;
        }
        else
        {
            MonoSingleton<LandingPartyHandler>.instance.ReturnToShip();
        }
    }

    /// <summary>
    /// Toggles the inventory after hiding the stats and formation panels, completing the three-way
    /// window exclusivity.
    /// </summary>
    public void OnPressResearchInventoryButton()
    {
        if (characterStats.visible)
        {
            characterStats.Hide();
        }

        if (formationPanel.visible)
        {
            formationPanel.Hide();
        }

        if (InGameInventoryHandler.instance.IsVisible)
        {
            InGameInventoryHandler.instance.Hide();
        }
        else
        {
            InGameInventoryHandler.instance.Show();
        }
    }
}
