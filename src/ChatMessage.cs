using UnityEngine;

/// <summary>
/// A single chat line that fades out after a delay unless the full chat window forces it visible,
/// and shows an item popup when a link is hovered.
/// </summary>
public class ChatMessage : MonoBehaviour
{
    public UILabel label;
    public TweenAlpha alphaTweener;
    public bool OverrideShow;
    public bool FadeOut = false;
    public float TimeBeforeFadeout = 10f;
    bool hovered;
    HoverStates hoverState = HoverStates.notHovering;

    enum HoverStates
    {
        notHovering,
        hovering
    }
    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// The popup is hidden only on the change from hovered to not hovered, not on every exit event.
    /// </summary>
    void OnHover(bool hovering)
    {
        hovered = hovering;
        if (hoverState == HoverStates.hovering && hovering == false)
        {
            HideItemPopup();
        }
        if (hovering)
        {
            hoverState = HoverStates.hovering;
        }
        else
        {
            hoverState = HoverStates.notHovering;
        }
    }
    void HideItemPopup()
    {
        ChatWindow.instance.HideItemPopup();
    }
    void HandleItemLinkHover()
    {
        if (hovered)
        {
            string url = label.GetUrlAtPosition(UICamera.lastWorldPosition);
            // A character index of 0 is treated like no link, which also hides the popup.
            if (url != null && label.GetCharacterIndexAtPosition(UICamera.lastWorldPosition, true) != 0)
            {
                int index;
                // if int.TryParse (no errors) && ChatMessageAlpha > 0 
                if (int.TryParse(url, out index) && label.alpha > 0)
                {
                    // get chatMessage (from our dictionary), 
                    // pass to our ChatWindow -our Master Class for Item Info Window
                    ChatWindow.instance.DisplayItemPopup(index);
                }
            }
            else
            {
                ChatWindow.instance.HideItemPopup();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        HandleItemLinkHover();
        // The countdown keeps running while OverrideShow is set, so a message older than the delay
        // starts fading as soon as the window returns to fade mode.
        if (!FadeOut)
        {
            TimeBeforeFadeout -= Time.deltaTime;
        }

        if (OverrideShow)
        {
            alphaTweener.enabled = false;
            label.alpha = 1;
        }
        else
        {
            if (TimeBeforeFadeout <= 0 && !FadeOut)
            {
                alphaTweener.enabled = true;
                alphaTweener.PlayForward();
                FadeOut = true;
            }
            else
            {
                // Once the fade has finished, a message left at alpha 1 by OverrideShow is set
                // back to invisible instead of being shown again.
                if (FadeOut && !alphaTweener.enabled && label.alpha == 1)
                {
                    // incase we hover over something, go into override show and stop tweening, 
                    // Message will have FadeOut == true, and an alpha of 0
                    // stop tweening alpha, if tween is over, set alpha to 0
                    label.alpha = 0;
                }
            }
        }
    }
}
