/*
 * Keeps one instance alive. While its chat label is hovered, it shows an item popup for a link
 * whose target parses as an integer id, and hides the popup otherwise.
 */
using UnityEngine;
using System;

public class ItemChatLinkHandler : MonoBehaviour
{
    private static ItemChatLinkHandler myInstance;

    public UILabel lbl;

    public static ItemChatLinkHandler instance
    {
        get { return myInstance; }
    }



	// Use this for initialization
	void Awake ()
    {
        if (myInstance == null)
        {
            myInstance = this;
        }
        else
        {
            // A duplicate removes the hierarchy three levels above itself, so only the first
            // instance's UI remains.
            NGUITools.Destroy(transform.parent.parent.parent.gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        if (myInstance == this)
        {
            NGUITools.SetActive(transform.parent.parent.gameObject, false);
        }
    }

    private bool hovered = false;
    private void OnHover(bool hovering)
    {
        hovered = hovering;

        if (hovered)
            Debug.Log("Hovering!");
    }


    // Update is called once per frame
    void Update ()
    {
        if (hovered)
        {
            string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
            // A link at character index 0 is treated like no link and hides the popup; a link that
            // is not an integer leaves the popup as it is.
            if (url != null && lbl.GetCharacterIndexAtPosition(UICamera.lastWorldPosition, true) != 0)
            {
                int id;

                if (Int32.TryParse(url, out id))
                {
                    MonoSingletonMultiScene<ChatWindow>.instance.DisplayItemPopup(id);
                }
            }
            else
            {
                MonoSingletonMultiScene<ChatWindow>.instance.HideItemPopup();
            }
        }
        else
        {
            MonoSingletonMultiScene<ChatWindow>.instance.HideItemPopup();
        }
    }
}
