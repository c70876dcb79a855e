/*
 * Plays UI sounds on click, hover enter and hover leave, using the methods named after the event
 * messages NGUI sends. Update keeps a cached enabled state of the watched button, and both
 * handlers stay silent while it is off and NoSoundWhenButtonDisabled is set. SoundContainer's
 * DebugMode chooses between the GenericSound fields and the in-game MetagameSound fields.
 */
using UnityEngine;

public class PlayUISound : MonoBehaviour
{
    public bool OnLeftClick;
    public GenericSound ClickSound;
    public MetagameSound ingameClickSound;

    public bool OnHoverEnter;
    public GenericSound HoverEnterSound;
    public MetagameSound ingameHoverEnterSound;

    public bool OnHoverLeave;
    public GenericSound HoverLeaveSound;
    public MetagameSound ingameHoverLeaveSound;

    public bool FindUIButtonAutomatically = true;

    public UIButton WatchButton;
    public bool NoSoundWhenButtonDisabled = true;

    private bool watchButtonEnabled;
    private bool currentlyBeingHovered;

    /// <summary>
    /// Automatic lookup replaces any WatchButton set in the inspector, possibly with null when the
    /// object has no UIButton.
    /// </summary>
    public void Start()
    {
        if (FindUIButtonAutomatically)
        {
            WatchButton = GetComponent<UIButton>();
        }

        if (WatchButton != null)
        {
            watchButtonEnabled = IsWatchButtonEnabled();
        }
    }

    /// <summary>
    /// Nothing plays while AudioHandler.instance is null, even in debug mode. That check comes
    /// before SoundContainer is used.
    /// </summary>
    public void OnClick()
    {
        if (AudioHandler.instance == null)
        {
            return;
        }

        if (NoSoundWhenButtonDisabled && !watchButtonEnabled)
        {
            return;
        }

        if (OnLeftClick)
        {
            if (SoundContainer.instance.DebugMode)
            {
                SoundContainer.instance.PlaySound(ClickSound);
            }
            else
            {
                AudioHandler.instance.PlayUISound(ingameClickSound);
            }
        }
    }

    /// <summary>
    /// Refreshing every frame lets the click and hover handlers rely on the cached state.
    /// </summary>
    public void Update()
    {
        bool enabled = IsWatchButtonEnabled();

        if (watchButtonEnabled != enabled)
        {
            watchButtonEnabled = enabled;
        }
    }

    /// <summary>
    /// With no button watched, this returns true, so sounds are never suppressed. Tab and tooltip
    /// buttons must also be active.
    /// </summary>
    private bool IsWatchButtonEnabled()
    {
        if (WatchButton != null)
        {
            if (!WatchButton.isEnabled)
            {
                return false;
            }

            if (WatchButton is UIMainWindowTab && !(WatchButton as UIMainWindowTab).isActive)
            {
                return false;
            }

            if (WatchButton is UIToolTipButton && !(WatchButton as UIToolTipButton).isActive)
            {
                return false;
            }
        }

        return true;
    }

    public void OnHover(bool hovered)
    {
        if (AudioHandler.instance == null)
        {
            return;
        }

        if (NoSoundWhenButtonDisabled && !watchButtonEnabled)
        {
            return;
        }
        
        // The enter sound plays only on a change from not hovered to hovered.
        if (hovered && !currentlyBeingHovered)
        {
            currentlyBeingHovered = true;

            if (OnHoverEnter)
            {
                if (SoundContainer.instance.DebugMode)
                {
                    SoundContainer.instance.PlaySound(HoverEnterSound);
                }
                else
                {
                    AudioHandler.instance.PlayUISound(ingameHoverEnterSound);
                }
            }
        }
        else
        {
            // Any other call takes this branch and plays the leave sound. That includes hovered
            // being true while the flag is already set.
            currentlyBeingHovered = false;

            if (OnHoverLeave)
            {
                if (SoundContainer.instance.DebugMode)
                {
                    SoundContainer.instance.PlaySound(HoverLeaveSound);
                }
                else
                {
                    AudioHandler.instance.PlayUISound(ingameHoverLeaveSound);
                }
            }
        }
    }
}
