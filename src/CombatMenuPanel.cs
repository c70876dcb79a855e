/*
 * Drives the in-combat menu panel. OnPress opens and closes it with a tween, and its buttons lead
 * to options or to exit prompts shown through CautionBox. While the panel is open, it polls
 * whether the landing party can teleport back and tints the exit button red when it cannot. That
 * state decides whether exiting shows a refusal or a confirmation. Cancelling a confirmation calls
 * Show, which reopens the panel.
 */
using System;
using UnityEngine;

public class CombatMenuPanel : MonoBehaviour
{
    private static System.Action bmm;
    private static CombatMenuPanel myInstance;
    public UIPlayTween tweenPlayer;
    public ExitWindowHandler exitWindowHandler;
    public UIButton exitGameButton;
    public UILabel exitGameButtonLabel;
    public UI2DSprite exitGameButtonFrame;
    public UI2DSprite exitGameButtonHighlight;
    public GameObject OptionsMenuWindow;
    private bool isExitButtonClickable = true;
    /// <summary>
    /// The panel's logical state; the tween may still be playing after it changes.
    /// </summary>
    private bool panelVisible;

    public static CombatMenuPanel instance
    {
        get
        {
            return CombatMenuPanel.myInstance;
        }
    }

    public bool visible
    {
        get
        {
            return this.panelVisible;
        }
    }

    private void Awake()
    {
        CombatMenuPanel.myInstance = this;
    }

    private void Start()
    {
        this.Hide();
    }

    private void Update()
    {
        // The teleport check runs only while the panel is visible, so isExitButtonClickable keeps
        // its last value while the panel is hidden.
        if (!this.panelVisible)
            return;
        bool canTeleportBack = MonoSingleton<LandingPartyHandler>.instance.CanTeleportBack();
        if (canTeleportBack != this.isExitButtonClickable)
        {
            this.isExitButtonClickable = canTeleportBack;
            // White when teleporting back is possible and red when not, applied to label, frame
            // and highlight together.
            Color color = canTeleportBack ? Color.white : Color.red;
            this.exitGameButtonLabel.color = color;
            this.exitGameButtonFrame.color = color;
            this.exitGameButtonHighlight.color = color;
            this.isExitButtonClickable = canTeleportBack;
        }
    }

    public void OnPress(bool down)
    {
        // Reacts only when the press is released, so one click toggles once.
        if (down)
            return;
        if (this.panelVisible)
        {
            this.panelVisible = false;
            this.tweenPlayer.Play(false);
            this.SetColliders(false);
        }
        else
        {
            this.panelVisible = true;
            this.tweenPlayer.Play(true);
            this.SetColliders(true);
        }
    }

    public void Hide()
    {
        if (this.panelVisible)
        {
            this.panelVisible = false;
            this.tweenPlayer.Play(false);
        }
        // Sets the colliders even when the visible state did not change.
        this.SetColliders(false);
    }

    public void Show()
    {
        if (!this.panelVisible)
        {
            this.panelVisible = true;
            this.tweenPlayer.Play(true);
        }
        this.SetColliders(true);
    }

    /// <summary>
    /// Turns every child BoxCollider on or off, so a closing or hidden panel's buttons cannot be
    /// clicked.
    /// </summary>
    private void SetColliders(bool value)
    {
        BoxCollider[] componentsInChildren = this.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider boxCollider in componentsInChildren)
            boxCollider.enabled = value;
    }

    public void OnPressMainMenu()
    {
        // The checkbox is hidden, so GoToMainMenu always receives false.
        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
            CautionBox.instance.Display("EXIT DURING TUTORIAL", "If you leave the game during the tutorial, all of your progress in the tutorial will be lost. You can still continue your game without the tutorial by loading the save file which will be created after quitting. Are you sure you want to continue?", new System.Action<bool>(this.GoToMainMenu), new System.Action(this.Show), "YES", "OOPS", false);
        else
            CautionBox.instance.Display("EXIT TO MAIN MENU", "Are you sure you want to exit to main menu? Your progress will be saved automatically.", new System.Action<bool>(this.GoToMainMenu), new System.Action(this.Show), "YES", "NO", false);
    }

    /// <summary>
    /// The bool is there only to fit the accept callback and is not used. The game is unpaused
    /// before autosaving and loading the main menu.
    /// </summary>
    private void GoToMainMenu(bool lol = false)
    {
        if (MonoSingletonMultiScene<GameManager>.instance.paused)
            MonoSingletonMultiScene<GameManager>.instance.SetPaused(false);
        MonoSingletonMultiScene<GameManager>.instance.AutoSave();
        MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.mainMenu, false);
    }

    public void OnPressOptions()
    {
        Debug.Log((object) "lol implemented");
        this.Hide();
        this.OptionsMenuWindow.SetActive(true);
        this.OptionsMenuWindow.GetComponent<MainMenuOptionsHandler>().SetCurrentValues();
        MonoSingleton<CombatUI>.instance.SetScreenshotMode(true);
    }

    public void OnPressExitGame()
    {
        // The panel closes first. Cancelling a confirmation reopens it through Show, while the
        // refusal's empty OK callback leaves it closed.
        this.Hide();
        if (!this.isExitButtonClickable)
        {
            CautionBox.instance.Display("EXIT DURING COMBAT", "Can't exit during combat!", (System.Action) (() => {}), "OK");
        }
        else
        {
            if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
                CautionBox.instance.Display("EXIT DURING TUTORIAL", "If you leave the game during the tutorial, all of your progress in the tutorial will be lost. You can still continue your game without the tutorial by loading the save file which will be created after quitting. Are you sure you want to continue?", new System.Action<bool>(this.GoToMainMenu), new System.Action(this.Show), "YES", "OOPS", false);
            else
                CautionBox.instance.Display("EXIT GAME", "Are you sure you want to exit the game? Your progress will be saved automatically.", new System.Action<bool>(this.GoToMainMenu), new System.Action(this.Show), "YES", "NO", false);
        }
    }
}
