/*
 * Runs the chat panel. It builds timestamped NGUI labels for chat lines and item links, and keeps
 * at most ChatHistoryLimit of them in a queue. It switches between a faded view, where lines fade
 * out on their own timers, and a full window, where lines stay shown and take hovers and clicks.
 * AddChatMessage only sets RefreshContent, and the next Update does the table layout. Item links
 * carry an integer tag in an NGUI url; the chat line passes that tag back to DisplayItemPopup,
 * which looks the item up in itemTags.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class ChatWindow : MonoSingletonMultiScene<ChatWindow>
{
    public enum ViewStates
    {
        FadeMessages,
        FullWindow
    }

    public Camera uiCamera;
    public UIRect ScrollViewRect;
    /// <summary>
    /// Oldest line is at the front. AddChatMessage dequeues and destroys from here once the count
    /// reaches ChatHistoryLimit, so with the default of 50 the 51st message removes the first.
    /// </summary>
    public Queue<ChatMessage> chatMessageQueue = new Queue<ChatMessage>();

    public int ChatHistoryLimit = 50;

    public UIInput chatInput;
    public UITable chatMessagesTable;
    public GameObject chatLabelPrefab;
    public UIWidget dragResizeWidget;

    public UISprite windowBackground;
    public UISprite chatBackground;
    public List<BoxCollider> chatWindowColliders = new List<BoxCollider>();

    public GameObject ChatButton;
    public UIWidget ChatWindowWidget;

    public bool RefreshContent = false;

    /// <summary>
    /// Only ever incremented, so each linked item gets its own key in itemTags and earlier links
    /// keep resolving.
    /// </summary>
    private int currentTagID;
    public GameObject itemPopupPrefab;

    private Dictionary<int, InventoryItem> itemTags = new Dictionary<int, InventoryItem>();
    private UIItemInfoWindow itemInfoWindow;
    private GameObject itemInfoWindowGOInstance;

    /// <summary>
    /// Static, so the typed history and its cursor are shared by every ChatWindow instance.
    /// </summary>
    private static List<string> oldCommands = new List<string>();
    private static int oldCommandsIndex = 0;

    public GameObject uiRoot;

    public ViewStates ViewState = ViewStates.FadeMessages;

    private bool previousSelected;
    private string previousInput;
    private List<string> autocompleteList = new List<string>();
    private int autocompleteListIndex;
    private bool inputChanged;

    public float windowVisibleAlpha = 1;
    /// <summary>
    /// Set by OnChatButtonPressed and cleared in Update, so the click that opened the window is not
    /// also taken as a click outside it.
    /// </summary>
    private bool buttonPressedThisFrame;

    // Use this for initialization
    void Start()
    {
        // The item popup is created once under uiRoot and left inactive; DisplayItemPopup shows
        // it, and OnDestroy destroys it explicitly.
        itemInfoWindowGOInstance = NGUITools.AddChild(uiRoot, itemPopupPrefab);
        itemInfoWindow = itemInfoWindowGOInstance.GetComponent<UIItemInfoWindow>();
        itemInfoWindow.is2D = true;
        itemInfoWindow.SetIconLayer("UITutorial");
        itemInfoWindowGOInstance.SetActive(false);

        // Re-lays out the message table whenever the resizable widget changes, so wrapped lines
        // follow the new size.
        dragResizeWidget.onChange += delegate () { chatMessagesTable.Reposition(); };
        // Applies the state chosen in the inspector, so backgrounds, colliders and message
        // visibility match ViewState from the start.
        SetViewState(ViewState);
        // Calls SetAnchor with a null transform, detaching the widget from any anchor target.
        Transform t = null;
        ChatWindowWidget.SetAnchor(t);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        NGUITools.Destroy(itemInfoWindowGOInstance);
    }

    public bool IsMouseOverActiveWindow
    {
        get
        {
            if (ViewState == ViewStates.FullWindow)
            {
                return IsMouseOverWindow;
            }
            return false;
        }
    }

    public bool IsMouseOverWindow
    {
        get
        {
            // Converts the mouse to world space at depth 10. It then tests that point against
            // corner 0 (bottom-left) and corner 2 (top-right) of the widget, which is an
            // axis-aligned box check.
            Vector3 mousePos = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 10));
            Vector3 lowLeft = ChatWindowWidget.worldCorners[0];
            Vector3 topRight = ChatWindowWidget.worldCorners[2];
            if (mousePos.x >= lowLeft.x && mousePos.x <= topRight.x &&
                mousePos.y >= lowLeft.y && mousePos.y <= topRight.y)
            {
                return true;
            }
            return false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A click outside the full window closes it. This only happens when the input is empty, so
        // half-typed text is kept, and not when the chat button set the flag.
        if (ViewState == ViewStates.FullWindow && Input.GetMouseButtonUp(0) && !IsMouseOverWindow && string.IsNullOrEmpty(chatInput.value) && !buttonPressedThisFrame)
        {
            SetViewState(ChatWindow.ViewStates.FadeMessages);
        }
        buttonPressedThisFrame = false;

        previousSelected = chatInput.isSelected;

        // Layout is deferred to here, so several messages added in one frame cost only one
        // reposition.
        if (RefreshContent)
        {
            RefreshContent = false;
            RefreshWindow();
        }

        if (InputManager.instance == null)
            return;

        // The chat action or Return opens the full window, unless some other input field holds the
        // selection.
        if (InputManager.instance.GetButton(InputAction.chat) || Input.GetKeyDown(KeyCode.Return))
        {
            if (UIInput.selection == null || UIInput.selection == chatInput)
            {
                SetViewState(ViewStates.FullWindow);
            }
        }
        if (ViewState == ChatWindow.ViewStates.FullWindow)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow) && gameObject.activeSelf)
            {
                // Walks history from newest to oldest and wraps past 0 back to the newest. For
                // example, with three entries the lines shown are 2, 1, 0, then 2 again.
                if (oldCommands.Count > 0)
                {
                    chatInput.value = oldCommands[oldCommandsIndex];
                    oldCommandsIndex--;
                    if (oldCommandsIndex < 0)
                    {
                        oldCommandsIndex = oldCommands.Count - 1;
                    }
                }
            }
        }
    }

    public bool HasFocus()
    {
        // True only while this window is active and its input holds the shared UIInput.selection.
        return gameObject.activeInHierarchy && chatInput == UIInput.selection;
    }

    void RefreshWindow()
    {
        chatMessagesTable.Reposition();
        ScrollViewRect.GetComponent<UIScrollView>().ResetPosition();
    }

    void AddRandomSpamToChat()
    {
        List<string> spam = new List<string>();
        spam.Add("This is some message that takes one line");
        spam.Add("This text is a little longer than the other one, but not so extremely long that it would be--END");
        spam.Add("This is some message that probably takes several lines because it is so incredibly long that you are already getting bored of reading this and OMG when is it going to end?!");

        spam.Add("[ff0000]SYSTEM MESSAGE: This message supposedly displays in red.[-]");
        spam.Add("[ff0000]SYSTEM MESSAGE: Some red text is being displayed, but don\'t you worry your pretty little head about it because this text is all FILLER TO TEST THE LAYOUT![-]");
        // Random.Range with int bounds excludes the upper bound, so any of the five samples can be
        // picked.
        AddChatMessage(null, spam[UnityEngine.Random.Range(0, spam.Count)]);
        RefreshContent = true;
    }

    public void AddChatMessage(NetPlayer player, string message)
    {
        string time = Extensions.Extensions.GetTimestamp2(DateTime.Now);
        string chatMessage = String.Empty;
        // System lines get only the timestamp. Player lines add the team colour as an NGUI hex tag
        // before the name, then reset to white before the text.
        if (player == null)
        {
            chatMessage = "[" + time + "] " + message;
        }
        else
        {
            chatMessage = "[" + time + "] [" + player.teamColor.ToHex() + "]" + player.name + ":[ffffff] " + message;
        }

        var chatLine = NGUITools.AddChild(chatMessagesTable.gameObject, chatLabelPrefab);
        // Puts the newest line first among the table's children.
        chatLine.transform.SetAsFirstSibling();

        // Anchoring both sides to the scroll view makes the label span its width.
        chatLine.GetComponent<UILabel>().leftAnchor.target = ScrollViewRect.transform;
        chatLine.GetComponent<UILabel>().rightAnchor.target = ScrollViewRect.transform;

        chatLine.GetComponent<UILabel>().text = chatMessage;
        // In the full window a new line stays shown. In the faded view its collider is turned off
        // so it takes no hovers, and it fades after its own timer.
        if (ViewState == ViewStates.FullWindow)
        {
            chatLine.GetComponent<ChatMessage>().OverrideShow = true;
        }
        else
        {
            chatLine.GetComponent<BoxCollider>().enabled = false;
        }
        if (chatMessageQueue.Count >= ChatHistoryLimit)
        {
            ChatMessage mess = chatMessageQueue.Dequeue();
            Destroy(mess.gameObject);
        }
        chatMessageQueue.Enqueue(chatLine.GetComponent<ChatMessage>());
        RefreshContent = true;
    }

    public void AddItemTagToChat(NetPlayer player, InventoryItem item)
    {
        // Dividing by 255 turns the stored quality colour into the 0 to 1 range that Color uses
        // before it is converted to hex.
        string hexc = (ItemQualityColors.Colors[(int)item.actualQuality] / 255f).ToHex();
        // An unidentified item outside an inventory shows in white, unless the local tech tree has
        // parahistoricEval achieved.
        if (item.unidentified && !item.inInventory && !TechTree.local.parahistoricEval.achieved)
        {
            hexc = Extensions.Extensions.ToHex(Color.white);
        }
        if (player == null)
        {
            // The url holds currentTagID. The chat line reads it on hover and passes it to
            // DisplayItemPopup.
            AddChatMessage(null, "[url=" + currentTagID + "][" + hexc + "] [" + (item.unidentified ? ("Unidentified " + item.baseName) : item.name) + "][ffffff][/url]");
        }
        else
        {
            AddChatMessage(player, "[" + player.teamColor.ToHex() + "][url=" + currentTagID + "][" + hexc + "][" + (item.unidentified ? ("Unidentified " + item.baseName) : item.name) + "][ffffff]");
        }
        // Post-increment stores the item under the id just written into the url and then advances.
        // For example, the first link is stored under 0 and the next link uses 1.
        itemTags.Add(currentTagID++, item);
    }

    public void DisplayItemPopup(int index)
    {
        // Unknown ids are ignored, so a link with no stored item shows nothing.
        if (itemTags.ContainsKey(index))
        {
            itemInfoWindow.gameObject.SetActive(true);
            itemInfoWindow.SetItem(itemTags[index], null);
        }
    }

    public void HideItemPopup()
    {
        if (itemInfoWindowGOInstance.activeInHierarchy)
        {
            itemInfoWindow.Hide();
        }
    }

    public void OnChatMessageSubmit()
    {
        // NGUI markup is stripped first, so colour or url tags typed by the player are not sent.
        // Text that strips to nothing just closes the window.
        string message = NGUIText.StripSymbols(chatInput.value);
        if (String.IsNullOrEmpty(message))
        {
            SetViewState(ViewStates.FadeMessages);
            chatInput.RemoveFocus();
            return;
        }

        // In multiplayer, a leading slash routes the text to HandleChatCommands and other text
        // goes out through the client or host sender. Outside multiplayer, the raw input is only
        // added to the up-arrow history. Indexing message[0] is fine because empty text returned
        // above.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            if (message[0] == '/')
            {
                HandleChatCommands(message);
            }
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                ClientSend.Misc.Chat(message);
            }
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.Misc.Chat(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, message);
            }
        }
        else
        {
            oldCommands.Add(chatInput.value);
            oldCommandsIndex = oldCommands.Count - 1;
        }

        SetViewState(ChatWindow.ViewStates.FadeMessages);
        chatInput.value = String.Empty;
        chatInput.RemoveFocus();
    }

    void HandleChatCommands(string text)
    {
        // Splits at the first space only. For "/say hello there", the command is "/say" and data
        // is "hello there"; a bare command leaves data null and is ignored.
        string[] splitText = text.Split(new char[] { ' ' }, 2);
        string command = splitText[0];
        string data = splitText.Length > 1 ? splitText[1] : null;
        if (command == "/me" && data != null)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                ClientSend.Misc.ChatAction(data);
            }
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.Misc.ChatAction(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, data);
            }
        }
        else if (command == "/say" && data != null)
        {
            // only in combat mode, with a selected character
            if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && MonoSingleton<LandingPartyHandler>.instance != null && !MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
            {
                // The text is only sent when the selected character exists and is alive; otherwise
                // it is dropped.
                Character selected = MonoSingleton<CombatUI>.instance.selectedCharacter;
                if (selected != null && !selected.dead)
                {
                    if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    {
                        ClientSend.Misc.ChatCharacterSay(selected, data);
                    }
                    else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                    {
                        HostSend.Misc.ChatCharacterSay(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, selected, data);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both states set the same things in mirror: background alpha, each queued line's OverrideShow
    /// and collider, and the window colliders. Only the full state also selects the input.
    /// </summary>
    public void SetViewState(ViewStates newState)
    {
        if (newState == ViewStates.FadeMessages)
        {
            windowBackground.alpha = 0;
            chatBackground.alpha = 0;
            foreach (ChatMessage message in chatMessageQueue)
            {
                message.OverrideShow = false;
                message.GetComponent<BoxCollider>().enabled = false;
            }
            foreach (BoxCollider collider in chatWindowColliders)
            {
                collider.enabled = false;
            }
        }
        else if (newState == ViewStates.FullWindow)
        {
            windowBackground.alpha = windowVisibleAlpha;
            chatBackground.alpha = windowVisibleAlpha;
            foreach (ChatMessage message in chatMessageQueue)
            {
                message.OverrideShow = true;
                message.GetComponent<BoxCollider>().enabled = true;
            }
            foreach (BoxCollider collider in chatWindowColliders)
            {
                collider.enabled = true;
            }
            chatInput.isSelected = true;
        }
        ViewState = newState;
    }

    public void OnMinimizeButtonPressed()
    {
        SetViewState(ViewStates.FadeMessages);
    }

    public void OnChatButtonPressed()
    {
        SetViewState(ViewStates.FullWindow);
        // Set after SetViewState, so this frame's mouse-up is not treated as a click outside the
        // window.
        buttonPressedThisFrame = true;
    }
}
