/*
 * Runs the multiplayer chat window. Incoming lines and item links go into an NGUI text list, and
 * unread lines are counted while the window is closed. Submitted text goes out through the client
 * or host senders. Item links are written as url tags whose numbers are keys into itemTags, and
 * DisplayItemPopup reads them to fill one shared item popup. The window, its icon and the popup
 * survive scene loads until Destroy is called; Update opens the window with the chat input action
 * and closes it with Escape.
 */
using Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    public UITextList textList;
    public GameObject chatWindowGO;
    public GameObject chatIconGO;
    public UIInput mInput;
    public UILabel chatLabel;
    public GameObject itemPopupPrefab;
    public GameObject uiRoot;
    public UILabel messageCountLbl;
    public UIPlayTween chatIconTweener;
    public TweenScale iconScaleTweener;
    private UIItemInfoWindow itemInfoWindow;
    private GameObject itemInfoWindowGOInstance;
    /// <summary>
    /// Maps the url ids written into chat lines to their items. Ids count up from zero, and only
    /// the oldest are dropped.
    /// </summary>
    private Dictionary<int, InventoryItem> itemTags;
    private int currentTagID;
    private int unreadMessages;
    private bool iconTweenerPlaying;
    private static ChatManager myInstance;

    public static ChatManager instance
    {
        get
        {
            return ChatManager.myInstance;
        }
    }

    private void Awake()
    {
        // Only the first instance registers itself. Later ones stay alive but cannot be reached
        // through instance.
        if (ChatManager.myInstance != null)
            return;
        ChatManager.myInstance = this;
    }

    private void Start()
    {
        this.itemTags = new Dictionary<int, InventoryItem>();
        this.itemInfoWindowGOInstance = NGUITools.AddChild(this.uiRoot, this.itemPopupPrefab);
        this.itemInfoWindow = this.itemInfoWindowGOInstance.GetComponent<UIItemInfoWindow>();
        this.itemInfoWindow.is2D = true;
        this.itemInfoWindow.SetIconLayer("UITutorial");
        this.itemInfoWindowGOInstance.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(this.chatWindowGO);
        UnityEngine.Object.DontDestroyOnLoad(this.chatIconGO);
        UnityEngine.Object.DontDestroyOnLoad(this.itemInfoWindowGOInstance);
        this.chatLabel.UpdateAnchors();
    }

    private void Update()
    {
        if (!this.chatWindowGO.activeInHierarchy)
        {
            // While the window is closed, a nonzero unread count shows the counter and starts the
            // icon tween once. iconTweenerPlaying stops the tween restarting every frame until the
            // window opens.
            if (this.unreadMessages == 0)
            {
                NGUITools.SetActive(this.messageCountLbl.gameObject, false);
            }
            else
            {
                if (!this.messageCountLbl.gameObject.activeInHierarchy)
                    NGUITools.SetActive(this.messageCountLbl.gameObject, true);
                if (!this.iconTweenerPlaying)
                {
                    this.iconTweenerPlaying = true;
                    this.chatIconTweener.Play(true);
                }
            }
            // The chat action opens the window only when no input field has focus or the chat
            // input itself has it.
            if (Singleton<InputManager>.instance.GetButton(InputAction.chat) && (UIInput.selection == null || UIInput.selection == this.mInput))
                this.ToggleChatWindow();
        }
        else
        {
            // Escape closes the window only when a CombatPopupWindow exists and is hidden; without
            // such a window the key does nothing here.
            if (!Input.GetKeyUp(KeyCode.Escape) || MonoSingleton<CombatPopupWindow>.instance == null || MonoSingleton<CombatPopupWindow>.instance.visible)
                return;
            this.ToggleChatWindow();
        }
    }

    public bool HasFocus()
    {
        if (this.chatWindowGO.activeInHierarchy)
            return UIInput.selection == this.mInput;
        return false;
    }

    public void AddChatMessage(NetPlayer player, string message)
    {
        string timestamp = System.DateTime.Now.GetTimestamp2();
        string line = string.Empty;
        if (!this.chatWindowGO.activeInHierarchy)
        {
            ++this.unreadMessages;
            this.messageCountLbl.text = this.unreadMessages.ToString();
        }
        if (player == null)
            line = "[" + timestamp + "] " + message;
        else
            line = "[" + timestamp + "] [" + player.teamColor.ToHex() + "]" + player.name + ":[ffffff] " + message;
        this.textList.Add(line);
    }

    public void AddItemTagToChat(NetPlayer player, InventoryItem item)
    {
        string timestamp = System.DateTime.Now.GetTimestamp2();
        if (!this.chatWindowGO.activeInHierarchy)
        {
            ++this.unreadMessages;
            this.messageCountLbl.text = this.unreadMessages.ToString();
        }
        // Divides the quality colour from the table by 255 before turning it into a hex colour
        // tag.
        string qualityHex = (ItemQualityColors.Colors[(int) item.actualQuality] / 255f).ToHex();
        if (player == null)
            this.textList.Add(timestamp + "[url=" + this.currentTagID + "][" + qualityHex + "] [" + item.name + "][ffffff][/url]");
        else
            this.textList.Add("[" + timestamp + "] [" + player.teamColor.ToHex() + "]" + player.name + ": [url=" + this.currentTagID + "][" + qualityHex + "][" + item.name + "][ffffff]");
        // Stores the item under the current id, then advances the id. When more tags exist than
        // paragraphHistory, the oldest goes. For example, with paragraphHistory 2 and ids 0 to 2
        // stored, currentTagID is 3 and 3 - 3 removes id 0. The same subtraction always hits the
        // oldest because the ids stay consecutive.
        this.itemTags.Add(this.currentTagID++, item);
        if (this.itemTags.Count <= this.textList.paragraphHistory)
            return;
        this.itemTags.Remove(this.currentTagID - this.itemTags.Count);
    }

    public void DisplayItemPopup(int index)
    {
        // Ignores ids that have already been trimmed from itemTags.
        if (!this.itemTags.ContainsKey(index))
            return;
        this.itemInfoWindow.gameObject.SetActive(true);
        this.itemInfoWindow.SetItem(this.itemTags[index], null);
    }

    public void HideItemPopup()
    {
        if (!this.itemInfoWindowGOInstance.activeInHierarchy)
            return;
        this.itemInfoWindow.Hide();
    }

    public void ToggleChatWindow()
    {
        if (this.chatWindowGO.activeInHierarchy)
        {
            NGUITools.SetActive(this.chatWindowGO, false);
            NGUITools.SetActive(this.chatIconGO, true);
        }
        else
        {
            // Clears the unread count, so Update hides the counter after the window closes. It
            // also rewinds the icon tween so new messages can play it again.
            this.unreadMessages = 0;
            if (this.iconScaleTweener.enabled)
            {
                this.iconScaleTweener.ResetToBeginning();
                this.iconScaleTweener.enabled = false;
                this.iconTweenerPlaying = false;
            }
            NGUITools.SetActive(this.chatWindowGO, true);
            NGUITools.SetActive(this.chatIconGO, false);
            this.mInput.isSelected = true;
        }
    }

    /// <summary>
    /// These three objects were set to survive scene loads in Start, so they must be removed here.
    /// </summary>
    public void Destroy()
    {
        NGUITools.Destroy(this.chatWindowGO);
        NGUITools.Destroy(this.chatIconGO);
        NGUITools.Destroy(this.itemInfoWindowGOInstance);
    }

    public void OnSubmit()
    {
        if (this.textList == null)
            return;
        string chatText = NGUIText.StripSymbols(this.mInput.value);
        // Text that is empty after stripping sends nothing and leaves the field untouched.
        if (!string.IsNullOrEmpty(chatText))
        {
            // Outside multiplayer nothing is sent, though the field is still cleared below.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            {
                if (chatText[0] == '/')
                {
                    // Splits at the first space only: "/me waves hi" gives "/me" and "waves hi". A
                    // bare "/me" leaves msg null and sends nothing.
                    string[] parts = chatText.Split(new char[1]
                    {
            ' '
                    }, 2);
                    string command = parts[0];
                    string msg = parts.Length > 1 ? parts[1] : null;
                    // Commands matching no case are dropped, so text that starts with a slash
                    // never goes out as plain chat.
                    switch (command)
                    {
                        case "/me":
                            if (msg != null)
                            {
                                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                                {
                                    ClientSend.Misc.ChatAction(msg);
                                }
                                else
                                {
                                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                                        break;
                                    HostSend.Misc.ChatAction(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, msg);
                                }
                            }
                            break;
                        case "/say":
                            // /say works only in combat mode with a landing party, and speaks
                            // through the selected character if it is alive.
                            if (msg != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && MonoSingleton<LandingPartyHandler>.instance != null)
                            {
                                Character activeCharacter = MonoSingleton<CombatUI>.instance.selectedCharacter;
                                if (activeCharacter != null && !activeCharacter.dead)
                                {
                                    if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                                    {
                                        ClientSend.Misc.ChatCharacterSay(activeCharacter, msg);
                                        break;
                                    }
                                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                                        break;
                                    HostSend.Misc.ChatCharacterSay(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, activeCharacter, msg);
                                    break;
                                }
                                break;
                            }
                            break;
                    }
                }
                else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    ClientSend.Misc.Chat(chatText);
                else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                    HostSend.Misc.Chat(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, chatText);
            }
            this.mInput.value = string.Empty;
            this.mInput.isSelected = true;
        }
    }
}
