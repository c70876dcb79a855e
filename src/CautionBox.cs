/*
 * A modal prompt that persists across scenes and has two modes. The confirm mode shows accept and
 * cancel buttons and an optional checkbox; the notice mode shows a single OK button. Display fills
 * the labels, stores the callbacks, shows the box and the input blocker, and fades in. Each button
 * handler runs its stored callback and then Hide. While the box is visible, Escape stands in for
 * OK or cancel, and any scene load hides the box. The first Hide call neither fades out nor
 * schedules removal of the blocker; later calls do both.
 */
using System;
using System.Collections;
using UnityEngine;

public class CautionBox : MonoBehaviour
{
    private static CautionBox myInstance;
    public GameObject boxGameObject;
    public UIToggleableButton checkbox;
    public UILabel titleLabel;
    public UILabel messageLabel;
    public UILabel acceptButton;
    public UILabel cancelButton;
    public UILabel okButton;
    public GameObject uiBlocker;
    public UIPlayTween playAlphaTween;
    public TweenAlpha alphaTweener;
    /// <summary>
    /// These callbacks belong to the last Display call. Each overload leaves the other mode's
    /// callbacks in place, but their buttons stay hidden.
    /// </summary>
    private System.Action<bool> OnDoIt;
    private System.Action OnDontDoIt;
    private System.Action OnOK;
    private bool firstFadeout = true;

    public static CautionBox instance
    {
        get
        {
            return CautionBox.myInstance;
        }
    }

    public bool visible
    {
        get
        {
            return this.boxGameObject.activeInHierarchy;
        }
    }

    public bool blockerActive
    {
        get
        {
            // Reports the blocker owned by MetaGameHandler, not this box's own uiBlocker, and
            // gives false when that handler does not exist.
            if (MonoSingleton<MetaGameHandler>.instance != null)
                return MonoSingleton<MetaGameHandler>.instance.UIBlocker.activeInHierarchy;
            return false;
        }
    }

    private void Awake()
    {
        // A later copy destroys its whole parent object, not just itself. The first instance keeps
        // its parent across scene loads.
        if (CautionBox.myInstance != null)
        {
            UnityEngine.Object.Destroy(this.transform.parent.gameObject);
        }
        else
        {
            CautionBox.myInstance = this;
            UnityEngine.Object.DontDestroyOnLoad(this.transform.parent.gameObject);
        }
    }

    private void Start()
    {
        NGUITools.SetActive(this.boxGameObject, false);
    }

    public void Display(string title, string message, System.Action<bool> onDoIt, System.Action onDontDoIt = null, string acceptText = "JUST DO IT", string cancelText = "DON'T DO IT", bool showCheckbox = true)
    {
        this.titleLabel.text = title;
        this.messageLabel.text = message;
        this.OnDoIt = onDoIt;
        this.OnDontDoIt = onDontDoIt;
        this.acceptButton.text = acceptText;
        this.cancelButton.text = cancelText;
        // Every confirm prompt starts with the checkbox unticked, and its state at acceptance is
        // what OnDoIt receives.
        this.checkbox.toggled = false;
        NGUITools.SetActive(this.acceptButton.transform.parent.gameObject, true);
        NGUITools.SetActive(this.cancelButton.transform.parent.gameObject, true);
        NGUITools.SetActive(this.okButton.transform.parent.gameObject, false);
        NGUITools.SetActive(this.checkbox.gameObject, showCheckbox);
        NGUITools.SetActive(this.boxGameObject, true);
        NGUITools.SetActive(this.uiBlocker, true);
        this.playAlphaTween.Play(true);
        AudioHandler.instance.PlayUISound(MetagameSound.warningBox);
        this.playAlphaTween.GetComponent<BoxCollider>().enabled = true;
    }

    public void Display(string title, string message, System.Action onOK, string okText = "OK")
    {
        this.titleLabel.text = title;
        this.messageLabel.text = message;
        this.OnOK = onOK;
        this.okButton.text = okText;
        NGUITools.SetActive(this.acceptButton.transform.parent.gameObject, false);
        NGUITools.SetActive(this.cancelButton.transform.parent.gameObject, false);
        NGUITools.SetActive(this.okButton.transform.parent.gameObject, true);
        NGUITools.SetActive(this.checkbox.gameObject, false);
        NGUITools.SetActive(this.boxGameObject, true);
        NGUITools.SetActive(this.uiBlocker, true);
        this.playAlphaTween.Play(true);
        AudioHandler.instance.PlayUISound(MetagameSound.warningBox);
        this.playAlphaTween.GetComponent<BoxCollider>().enabled = true;
    }

    public void OnPressDoItButton()
    {
        // The callback runs before Hide, so if a callback opens another prompt through this box,
        // that prompt is hidden straight afterwards.
        if (this.OnDoIt != null)
            this.OnDoIt(this.checkbox.toggled);
        this.Hide();
    }

    public void OnPressDontDoItButton()
    {
        if (this.OnDontDoIt != null)
            this.OnDontDoIt();
        this.Hide();
    }

    public void OnPressOKButton()
    {
        if (this.OnOK != null)
            this.OnOK();
        this.Hide();
    }

    public void OnPressCheckbox()
    {
        this.checkbox.toggled = !this.checkbox.toggled;
    }

    public void Update()
    {
        // Escape acts only while the box is shown. In notice mode it counts as OK, otherwise as
        // cancel, so OnDoIt never fires from the keyboard.
        if (!Input.GetKeyDown(KeyCode.Escape) || !this.visible)
            return;
        if (this.okButton.gameObject.activeInHierarchy)
            this.OnPressOKButton();
        else
            this.OnPressDontDoItButton();
    }

    private void Hide()
    {
        NGUITools.SetActive(this.boxGameObject, false);
        if (!this.firstFadeout)
        {
            this.playAlphaTween.Play(false);
            this.StartCoroutine(this.DeactivateBlockerLater());
        }
        this.playAlphaTween.GetComponent<BoxCollider>().enabled = false;
        this.firstFadeout = false;
    }

    private IEnumerator DeactivateBlockerLater()
    {
        // Waits for the fade tween's duration, so the blocker keeps catching input until the box
        // has faded.
        yield return new WaitForSeconds(this.alphaTweener.duration);
        NGUITools.SetActive(this.uiBlocker, false);
    }

    /// <summary>
    /// Hides the box without running any callback.
    /// </summary>
    private void OnLevelWasLoaded(int iDontCareWhichLevelItIsJustHideTheDamnWindow)
    {
        this.Hide();
    }
}
