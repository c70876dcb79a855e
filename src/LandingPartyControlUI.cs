/*
 * Turns mouse and keyboard input during a landing-party mission into party commands: selecting
 * crew by click or drag box, right-click orders to move, attack, talk to NPCs or use room
 * controls, and targeting for tools, abilities and consumables. Update drives everything each
 * frame. When controls are usable it calls ProcessEntityHovering and then ProcessControls, which
 * caches the mouse position, the room under it and the button edges in fields that the later
 * handlers read. A non-null toolUsage switches ProcessControls into targeting mode:
 * ProcessToolTargeting picks the cursor, a left release dispatches to OnUseConsumable or
 * OnUseToolOrAbility, and ResetControlMode leaves the mode. Cutscene events turn controls off and
 * on through ToggleActive. Sprint state is kept for the local player and for each networked player
 * id, and local changes are sent to the other players.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene component that exposes itself through the static instance property; several handlers below
/// call instance.usage rather than the field directly.
/// </summary>
public class LandingPartyControlUI : MonoBehaviour
{
    /// <summary>
    /// Seconds allowed between two left releases on the same hovered character for a double click.
    /// For example, releases at 10.00 and 10.25 give 0.25, which is under 0.3, so the party is
    /// selected as a whole.
    /// </summary>
    private const float doubleClickWindow = .3f;

    /// <summary>
    /// Assigned in Awake, so it holds whichever component ran Awake most recently.
    /// </summary>
    private static LandingPartyControlUI myInstance;

    public GameObject uiArrowPrefab;

    /// <summary>
    /// Indexed directly by the handlers below. Index 0 is the move marker, index 1 is the attack
    /// marker attached to a target, and index 4 is the action or tool indicator, so the array needs
    /// at least five entries.
    /// </summary>
    public GameObject[] arrowPrefabs;
    /// <summary>
    /// Door and vertical-exit arrows created by SpawnNewArrows; CleanupOldArrows destroys them and
    /// empties the list.
    /// </summary>
    List<UIArrow> arrowList;

    /// <summary>
    /// Spawned at the clicked world point one unit further along z. Its child SpriteRenderer gets
    /// one of the materials below depending on the outcome of the click.
    /// </summary>
    public GameObject clickFeedbackPrefab;
    public Material clickFeedbackMovementMaterial;
    public Material clickFeedbackNoActionMaterial;
    /// <summary>
    /// Also used for any click the formation leader cannot reach, not only for attacks.
    /// </summary>
    public Material clickFeedbackAttackMaterial;
    public Material clickFeedbackActionMaterial;

    /// <summary>
    /// Cleared while a cutscene plays (OnCutscenePlay to ToggleActive); canBeUsed and
    /// OnClickRoomControl both require it.
    /// </summary>
    private bool isActive = true;
    /// <summary>
    /// Set only by OnHover, which reports whether the pointer is over this widget's collider. It
    /// stays false while the pointer is over other UI, and most click handling checks it before
    /// acting on the game world.
    /// </summary>
    bool isMouseHovering = false;
    public static LandingPartyControlUI instance
    {
        get
        {
            return myInstance;
        }
    }

    bool isVisible = false;
    bool isCutscenePlaying = false;
    /// <summary>
    /// Holds the event only while isCutscenePlaying is true; it is reset to null when the cutscene
    /// ends.
    /// </summary>
    RandomEvent cutsceneRandomEvent = null;

    /// <summary>
    /// The tool, ability or consumable currently being aimed. Non-null means targeting mode, which
    /// reroutes ProcessControls to ProcessToolTargeting.
    /// </summary>
    ToolUsageHandler toolUsage;
    /// <summary>
    /// When set, ProcessToolUsage acts for this character instead of CombatUI's selected character;
    /// ResetControlMode clears it through SetActiveTool(null, null).
    /// </summary>
    Character overrideToolUser;

    public bool IsMouseOverGameArea
    {
        get
        {
            return isMouseHovering;
        }
    }

    public bool controlsActive
    {
        get
        {
            return isActive;
        }
    }

    public bool canBeUsed
    {
        get
        {
            // Controls also need a party leader, so Update skips hovering and input processing
            // while LandingPartyHandler has none.
            return isActive && MonoSingleton<LandingPartyHandler>.instance.leader != null;
        }
    }

    public bool cutscenePlaying
    {
        get
        {
            return isCutscenePlaying;
        }
    }

    public RandomEvent cutsceneEvent
    {
        get
        {
            return cutsceneRandomEvent;
        }
    }

    public ToolUsageHandler usage
    {
        get
        {
            return toolUsage;
        }
    }

    public bool targetingTool
    {
        get
        {
            return toolUsage != null;
        }
    }

    public bool dragging
    {
        get
        {
            return isDragging;
        }
    }

    List<GameObject> crewSelectionCircles = new List<GameObject>();

    /// <summary>
    /// Publishes the singleton and allocates the lists before any Start or Update can read them.
    /// </summary>
    void Awake()
    {
        myInstance = this;
        arrowList = new List<UIArrow>();

        // One sprint flag per remote player, indexed by player id, so ids must fall in 0..3.
        playersSprinting = new bool[4];
    }


    // Use this for initialization
    void Start()
    {
        isVisible = true;

        // Registers with InputManager as a click listener; this pairs with the NGUI OnClick
        // callback below that forwards to InputHandler.
        Singleton<InputManager>.instance.RegisterClickListener();

        // Cutscene start and stop switch controls off and back on through OnCutscenePlay.
        RandomEvent.OnCutscenePlay += OnCutscenePlay;
        MonoSingleton<LandingPartyHandler>.instance.OnRoomChange += OnLandingPartyChangeRoom;

        // Sizes the input widget to the screen before the first frame, and keeps the selection box
        // hidden until a drag begins.
        ResizeCollider();
        selectionBox.enabled = false;

        crewSelectionCircles.Clear();

    }

    private void OnDestroy()
    {
        RandomEvent.OnCutscenePlay -= OnCutscenePlay;
    }

    /// <summary>
    /// Enters targeting mode for handler, or leaves it when handler is null, and picks the cursor
    /// to match. Tools that need a target and all character abilities start on their default
    /// cursor, which ProcessToolTargeting swaps for the hover cursor over a valid target. Tools
    /// with no target show the hover cursor at once. A null handler gives the plain blue cursor.
    /// </summary>
    public void SetActiveTool(ToolUsageHandler handler, Character toolUser = null)
    {
        toolUsage = handler;
        overrideToolUser = toolUser;

        CursorType cursorType = CursorType.blue;

        if(handler != null)
        {
            if(handler.targetNeeded || handler.specialTargetNeeded || handler is CharacterAbilityHandler)
            {
                cursorType = toolUsage.defaultCursor;
            }
            else
            {
                cursorType = toolUsage.hoverCursor;
            }
        }

        MonoSingletonMultiScene<CursorManager>.instance.SetCursor(cursorType);

        // Turret tools also show an object cursor for the turret model of the tool's current mode.
        if(handler is MultiTurretTool)
        {
            MonoSingletonMultiScene<CursorManager>.instance.SetObjectCursor(((MultiTurretTool)handler).GetTurretModelName(toolUsage.mode));
        }
    }

    /// <summary>
    /// Leaves targeting mode, restores the blue cursor and removes any object cursor set for a
    /// turret tool.
    /// </summary>
    public void ResetControlMode()
    {
        SetActiveTool(null, null);

        MonoSingletonMultiScene<CursorManager>.instance.ResetObjectCursor();
    }

    /// <summary>
    /// Handler for RandomEvent.OnCutscenePlay. Controls are off exactly while a cutscene plays, and
    /// ending one re-enables them.
    /// </summary>
    void OnCutscenePlay(RandomEvent e, bool isPlaying)
    {
        isCutscenePlaying = isPlaying;
        cutsceneRandomEvent = isPlaying ? e : null;
        ToggleActive(!isPlaying);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so the input collider follows resolution or window size changes.
        ResizeCollider();
        if (isDragging)
        {
            // While a drag box is open, crew outlines are refreshed at most ten times a second.
            // For example, at time 5.03 with nextHoverUpdate 5.00 the outlines update and the next
            // update waits until after 5.13.
            float time = Time.time;
            if (time > nextHoverUpdate)
            {
                HoverDudesInsideBox();

                nextHoverUpdate = time + 0.1f;
            }
        }
        if (canBeUsed)
        {
            ProcessEntityHovering();
            ProcessControls();

            // Holding the sprint button and the auto-run setting both count as sprinting.
            bool isSprintingNowI = Singleton<InputManager>.instance.GetButtonPressed(InputAction.sprint) || Singleton<SettingsManager>.instance.autoRun;

            bool multiplayerClientI = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
            bool multiplayerHostI = MonoSingletonMultiScene<NetworkManager>.instance.isHost;

            // Only the change between frames is acted on, so a network toggle goes out once per
            // start or stop rather than every frame; a host sends as its local player.
            if(isSprintingNowI && !isSprinting)
            {
                isSprinting = true;

                //send to other players that you are starting to sprint
                if(multiplayerClientI)
                {
                    ClientSend.EntitySync.ToggleSprint(true);
                }
                if(multiplayerHostI)
                {
                    HostSend.EntitySync.ToggleSprint(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, true);
                }
            }
            else if(!isSprintingNowI && isSprinting)
            {
                isSprinting = false;

                //send to other players that you are stopping to sprint
                if(multiplayerClientI)
                {
                    ClientSend.EntitySync.ToggleSprint(false);
                }
                if(multiplayerHostI)
                {
                    HostSend.EntitySync.ToggleSprint(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, false);
                }
            }

        }

        // Runs whether or not controls are usable. The else-if chain handles at most one of pause,
        // minimap, inventory or Escape per frame, in that order.
        if (Singleton<InputManager>.instance.GetButton(InputAction.pause))
        {
            SkillBar.instance.OnPressPauseButton();
        }
        else if(Singleton<InputManager>.instance.GetButton(InputAction.minimap))
        {
            // The combat menu is closed before the large minimap is toggled so the two are not
            // shown together.
            if (CombatMenuPanel.instance.visible)
            {
                CombatMenuPanel.instance.Hide();
            }
            CombatMiniMap.instance.SetLargeMap(!CombatMiniMap.instance.largeMinimap);
        }
        else if(Singleton<InputManager>.instance.GetButton(InputAction.toggleCombatInventory))
        {
            if (InGameInventoryHandler.instance.IsVisible)
            {
                InGameInventoryHandler.instance.Hide();
            }
            else
            {
                // Character stats are hidden before the inventory opens so only one of the two
                // panels is on screen.
                if(SkillBar.instance.characterStats.visible)
                {
                    SkillBar.instance.characterStats.Hide();
                }

                InGameInventoryHandler.instance.Show();
            }
        }
        else if (Input.GetKeyUp(KeyCode.Escape) && !MonoSingleton<CombatPopupWindow>.instance.visible)
        {
            bool actionTaken = false;

            // A large minimap consumes Escape by shrinking. A visible caution box consumes it
            // without closing anything. Otherwise every open panel among inventory, formation,
            // character stats, full chat and damage meter is closed in the same press.
            if(CombatMiniMap.instance.largeMinimap)
            {
                CombatMiniMap.instance.SetLargeMap(false);
                actionTaken = true;
            }
            else if (CautionBox.instance.visible)
            {
                actionTaken = true;
            }
            else
            {
                if(InGameInventoryHandler.instance.IsVisible)
                {
                    InGameInventoryHandler.instance.Hide();
                    actionTaken = true;
                }

                if(FormationPanel.instance.visible)
                {
                    FormationPanel.instance.Hide();
                    actionTaken = true;
                }

                if(SkillBar.instance.characterStats.visible)
                {
                    SkillBar.instance.characterStats.Hide();
                    actionTaken = true;
                }

                if(MonoSingletonMultiScene<ChatWindow>.instance.ViewState == ChatWindow.ViewStates.FullWindow)
                {
                    MonoSingletonMultiScene<ChatWindow>.instance.SetViewState(ChatWindow.ViewStates.FadeMessages);
                    actionTaken = true;
                }

                if(DamageMeter.instance.IsVisible)
                {
                    DamageMeter.instance.Hide();
                    actionTaken = true;
                }
            }

            // Escape opens the combat menu only when it closed nothing else.
            if(!actionTaken)
            {
                CombatMenuPanel.instance.OnPress(false);
            }
        }
    }

    /// <summary>
    /// Tracks which hoverable object is under the cursor and sends CombatUI enter and leave
    /// notifications. It reads mouseWorldPosition before ProcessControls updates it, so the
    /// position is the one cached on the previous frame. Dark rooms, a cursor outside any room, or
    /// a cursor off the game area all clear the hover.
    /// </summary>
    private void ProcessEntityHovering()
    {
        roomAtMousePosition = MonoSingleton<IMap>.instance.GetRoom(mouseWorldPosition);

        if(roomAtMousePosition != null && IsMouseOverGameArea && !roomAtMousePosition.IsDark)
        {
            // Searches within 0.25 world units of the cursor, and the first result returned by the
            // room wins.
            List<IHoverable> hoverables = roomAtMousePosition.GetIHoverablesAroundPosition(mouseWorldPosition, 0.25f, true);

            if(hoverables.Count > 0)
            {
                IHoverable hoverable = hoverables[0];

                // When the object under the cursor changes, the old one gets a leave notification
                // before the new one gets an enter.
                if(currentHoverable != null)
                {
                    if(currentHoverable != hoverable)
                    {
                        // Skips the leave notification when the old hoverable no longer has a
                        // collider object to report.
                        if(currentHoverable.hoverCollider != null && currentHoverable.hoverCollider.gameObject != null)
                        {
                            MonoSingleton<CombatUI>.instance.OnCursorLeave(currentHoverable.hoverCollider.gameObject);
                        }

                        currentHoverable = null;
                    }
                }

                currentHoverable = hoverable;
                // Runs every frame while something is under the cursor, so CombatUI gets
                // OnCursorEnter repeatedly for the same object.
                MonoSingleton<CombatUI>.instance.OnCursorEnter(currentHoverable.hoverCollider.gameObject, currentHoverable.hoverObjectType);
            }
            else if(currentHoverable != null)
            {
                if(currentHoverable.hoverCollider != null && currentHoverable.hoverCollider.gameObject != null)
                {
                    MonoSingleton<CombatUI>.instance.OnCursorLeave(currentHoverable.hoverCollider.gameObject);
                }
                currentHoverable = null;
            }
        }
        else if(currentHoverable != null)
        {
            if(currentHoverable.hoverCollider != null && currentHoverable.hoverCollider.gameObject != null)
            {
                MonoSingleton<CombatUI>.instance.OnCursorLeave(currentHoverable.hoverCollider.gameObject);
            }
            currentHoverable = null;
        }
    }

    /// <summary>
    /// Local player's sprint state as last broadcast by Update; IsSprinting returns it for the
    /// local or a null player.
    /// </summary>
    private bool isSprinting = false;
    /// <summary>
    /// Remote players' sprint flags, written by SetSprinting and sized to four in Awake.
    /// </summary>
    private bool[] playersSprinting;

    /// <summary>
    /// Visual drag rectangle in UI space, shown only between OnDragStart and OnDragEnd.
    /// </summary>
    public UISprite selectionBox;
    /// <summary>
    /// Full-screen widget whose size ResizeCollider keeps equal to the screen.
    /// </summary>
    public UIWidget parentWidget;
    public BoxCollider boxCollider;
    /// <summary>
    /// Camera used to turn the drag corners into world space for selectionRect, separate from the
    /// NGUI camera that positions the box sprite.
    /// </summary>
    public Camera mainCamera;
    bool isDragging = false;
    Vector2 dragStart;
    /// <summary>
    /// World-space rectangle of the current drag, compared with each character's OverlapRect for
    /// hovering and selection.
    /// </summary>
    Rect selectionRect;
    float nextHoverUpdate = 0;

    public GameObject selectionCirclePrefab;

    /// <summary>
    /// When set, ResizeCollider passes the screen size through NGUIMath.AdjustByDPI.
    /// </summary>
    public bool scaleByDPI = false;

    /// <summary>
    /// NGUI click callback on this widget, forwarded unchanged to InputHandler.
    /// </summary>
    void OnClick()
    {
        MonoSingleton<InputHandler>.instance.OnClick();
    }

    /// <summary>
    /// Records the screen-space anchor and calls OnDrag with a zero delta so the box and
    /// selectionRect are valid before the first real drag event.
    /// </summary>
    void OnDragStart()
    {
        isDragging = true;
        selectionBox.enabled = true;
        dragStart = Input.mousePosition;
        OnDrag(Vector2.zero);
    }

    /// <summary>
    /// Rebuilds both drag rectangles from the anchor and the current mouse position; the delta
    /// argument is not read. For example, anchor (100,200) and mouse (300,120) give a midpoint of
    /// (200,160) and a box 200 wide and 80 high.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        Vector2 screenMousePos = Input.mousePosition;
        Vector3 mPos = Input.mousePosition;

        // The box sprite lives on this object's UI layer, so it is placed with that layer's NGUI
        // camera, not the game camera.
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        Vector3 camMousPos = cam.ScreenToWorldPoint(mPos);

        Vector2 dif = screenMousePos - dragStart;
        Vector2 mid = dragStart + dif / 2;

        Vector3 worldMid = cam.ScreenToWorldPoint(mid);
        selectionBox.transform.position = new Vector3(worldMid.x, worldMid.y, this.transform.position.z);
        selectionBox.width = (int)Mathf.Abs(screenMousePos.x - dragStart.x);
        selectionBox.height = (int)Mathf.Abs(screenMousePos.y - dragStart.y);
        Vector3 worldDif = new Vector3((parentWidget.width - selectionBox.width) / 2, (parentWidget.height + selectionBox.height) / 2, 0);
        Vector3 worldStart = mainCamera.ScreenToWorldPoint(dragStart);
        Vector3 worldEnd = mainCamera.ScreenToWorldPoint(screenMousePos);
        // Uses the lower-left corner and absolute sizes so the rectangle has positive width and
        // height whichever way the mouse was dragged.
        selectionRect = new Rect(Mathf.Min(worldStart.x, worldEnd.x), Mathf.Min(worldStart.y, worldEnd.y), Mathf.Abs(worldStart.x - worldEnd.x), Mathf.Abs(worldStart.y - worldEnd.y));
    }

    /// <summary>
    /// Closes the box and commits the selection from the last selectionRect computed by OnDrag.
    /// </summary>
    void OnDragEnd()
    {
        isDragging = false;
        selectionBox.enabled = false;
        SelectDudesInsideBox();
    }

    private void ResizeCollider()
    {
        if (scaleByDPI)
        {
            parentWidget.width = NGUIMath.AdjustByDPI(Screen.width);
            parentWidget.height = NGUIMath.AdjustByDPI(Screen.height);
        }
        else
        {
            parentWidget.width = Screen.width;
            parentWidget.height = Screen.height;
        }
    }

    /// <summary>
    /// Previews the drag selection. Living members overlapping selectionRect get the hovered
    /// outline and a highlighted health bar. Every other living member has its outline values reset
    /// to the selected look (the skill-bar look for CombatUI's selected character), then its
    /// outline and health-bar highlight turned off. Dead members are skipped.
    /// </summary>
    void HoverDudesInsideBox()
    {
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;

        foreach (Character c in party.members)
        {
            if (c.dead)
                continue;
            Vector3 entPos = c.transform.position;
            entPos.y += c.entityHeight / 2;

            if (selectionRect.Overlaps(c.OverlapRect))
            {
                c.SetOutlineValues(GameEntity.OutlineValuesType.Hovered);
                c.ToggleOutline(true);

                c.HealthBar.SetSelected(true);
            }
            else
            {
                if (c.selected) // if its selected and not hovering, set it to pink
                {
                    if (MonoSingleton<CombatUI>.instance.selectedCharacter == c)
                        c.SetOutlineValues(GameEntity.OutlineValuesType.SelectedSkillbar);
                    else
                        c.SetOutlineValues(GameEntity.OutlineValuesType.Selected);
                }

                c.HealthBar.SetSelected(false);
                c.ToggleOutline(false);
            }
        }
    }

    /// <summary>
    /// Commits a drag selection of every living member whose OverlapRect overlaps selectionRect,
    /// and clears the hover flag on each living member's health bar.
    /// </summary>
    void SelectDudesInsideBox()
    {
        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;
        List<Character> choice = new List<Character>();

        foreach (Character c in party.members)
        {
            if (c.dead)
                continue;

            Vector3 entPos = c.transform.position;
            entPos.y += c.entityHeight / 2;

            c.HealthBar.SetHovered(false);
            if (selectionRect.Overlaps(c.OverlapRect))
            {
                choice.Add(c);
            }
        }

        // An empty box leaves the old selection in place and re-shows its outlines and health-bar
        // highlights, which the hover preview may have switched off.
        if (choice.Count == 0)
        {
            // keep old selection active
            foreach(Character c in party.members)
            {
                if (c.dead)
                    continue;

                if (party.IsSelected(c))
                {
                    c.HealthBar.SetSelected(true);
                    c.ToggleOutline(true);
                }
            }
        }
        else
        {
            // A non-empty box replaces the current selection rather than adding to it.
            party.SelectMembers(choice, false);
        }
    }

    /// <summary>
    /// NGUI hover callback. Entering the widget re-sends the enter notification for whatever
    /// CombatUI still marks as hovered. Leaving it outside targeting mode restores the blue cursor,
    /// hides and detaches the hover circle and clears the hover highlight on the hovered entity and
    /// room control. In targeting mode the cursor is left for ProcessToolTargeting to set.
    /// </summary>
    public void OnHover(bool over)
    {
        isMouseHovering = over;

        if (over && MonoSingleton<CombatUI>.instance.hovered != null)
        {
            MonoSingleton<CombatUI>.instance.OnCursorEnter(MonoSingleton<CombatUI>.instance.hovered, MonoSingleton<CombatUI>.instance.hoveredType);
        }

        if(!over && !targetingTool)
        {
            MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
            MonoSingleton<CombatUI>.instance.hoverCircleGO.SetActive(false);
            MonoSingleton<CombatUI>.instance.hoverCircleGO.transform.parent = null;
            
            if(MonoSingleton<CombatUI>.instance.hoveredEntity != null && MonoSingleton<CombatUI>.instance.hoveredEntity.HealthBar != null)
            {
                MonoSingleton<CombatUI>.instance.hoveredEntity.HealthBar.SetHovered(false);
            }

            if (MonoSingleton<CombatUI>.instance.hoveredRoomControl != null)
            {
                MonoSingleton<CombatUI>.instance.hoveredRoomControl.ToggleHover(false);
            }

            
        }
    }

    /// <summary>
    /// With previousClick, remembers the target of the last left release for double-click
    /// detection; it may be null when the release hit no character.
    /// </summary>
    private Character lastClickedCharacter = null;

    private float previousClick;

    /// <summary>
    /// Per-frame input handling while controls are usable. It first caches the mouse state in the
    /// fields read by ProcessEntityHovering, ProcessToolTargeting and OnRightMouseButtonDown. In
    /// targeting mode it only aims the tool. Otherwise it checks, in order, a multiplayer signal
    /// ping, a left-click crew selection, a right-click order, a release that hides the combat
    /// menu, and hotkeys for the selected character, returning after the first that applies.
    /// </summary>
    private void ProcessControls()
    {
        mousePosition = Input.mousePosition;
        mouseWorldPosition = Camera.main.ScreenToWorldPoint(mousePosition);

        roomAtMousePosition = MonoSingleton<IMap>.instance.GetRoom(mouseWorldPosition);

        leftMouseButtonDown = Input.GetMouseButtonDown((int)MouseButton.left);
        leftMouseButtonUp = Input.GetMouseButtonUp((int)MouseButton.left);

        rightMouseButtonDown = Input.GetMouseButtonDown((int)MouseButton.right);
        rightMouseButtonUp = Input.GetMouseButtonUp((int)MouseButton.right);

        // frameDelay is re-armed on every non-targeting frame, so the first frame after entering
        // targeting mode only clears it and skips ProcessToolTargeting. A mouse release in that
        // same frame is therefore not taken as the target click.
        if(!targetingTool)
        {
            frameDelay = true;
        }

        if (targetingTool)
        {
            if (frameDelay)
            {
                frameDelay = false;
            }
            else
            {
                ProcessToolTargeting();
            }

            return;
        }

        bool doubleClick = false;
        float now = Time.time;

        // Two releases within doubleClickWindow on the same hovered character form a double click.
        // A release on a different character only records it, and every release restarts the
        // timer.
        if(leftMouseButtonUp)
        {
            Character newClickedCharacter = MonoSingleton<CombatUI>.instance.hoveredCharacter;

            if(newClickedCharacter == lastClickedCharacter)
            {
                doubleClick = (now - previousClick) < doubleClickWindow;
            }
            else
            {
                lastClickedCharacter = newClickedCharacter;
            }

            previousClick = now;
        }

        // In multiplayer, a left release over the game area while the signal button is held sends
        // a ping at the cursor's world point. It also ends any targeting and skips selection for
        // this frame.
        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && leftMouseButtonUp && Singleton<InputManager>.instance.GetButtonPressed(InputAction.signal) && IsMouseOverGameArea)
        {
            Vector3 mousePos = Input.mousePosition;
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.Misc.Signal(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, mouseWorldPos);
            }
            else if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                ClientSend.Misc.Signal(mouseWorldPos);
            }

            ResetControlMode();

            return;
        }

        // A left release on a crew member owned by the local player changes the selection and
        // returns, so no other click handling runs this frame.
        if (leftMouseButtonUp && IsMouseOverGameArea && !targetingTool && roomAtMousePosition != null)
        {
            Character character = null;

            if(MonoSingleton<CombatUI>.instance.hoveredEntity is Character)
            {
                character = MonoSingleton<CombatUI>.instance.hoveredEntity as Character;
            }

            if (character != null && character.IsOwnedByLocalPlayer())
            {
                if(character.currentRoom.HasHostileEntityAtPosition(mouseWorldPosition))
                {
                    Debug.Log("Clicked on a crew member in a pile of enemies!");
                }

                LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;

                // Either left Shift or left Ctrl toggles the clicked member in or out of the
                // current selection, building the new list from a copy.
                if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
                {
                    if(party.selected.Contains(character))
                    {
                        List<Character> choice = new List<Character>(party.selected);
                        choice.Remove(character);
                        party.SelectMembers(choice, false);
                    }
                    else
                    {
                        List<Character> choice = new List<Character>(party.selected);
                        choice.Add(character);
                        party.SelectMembers(choice, false);
                    }
                }
                else
                {
                    // A plain double click selects the whole party; a plain single click selects
                    // only the clicked member.
                    if(doubleClick)
                    {
                        party.SelectAll();
                    }
                    else
                    {
                        party.SelectMembers(character, false);
                    }
                }

                return;
            }
        }

        // A right press issues an order, any release hides the combat menu, and only when neither
        // happens are the hotkeys below read, so a mouse event and a hotkey are never handled in
        // one frame.
        if (rightMouseButtonDown && IsMouseOverGameArea)
        {
            OnRightMouseButtonDown();
        }
        else if (Input.GetMouseButtonUp((int)MouseButton.left) || Input.GetMouseButtonUp((int)MouseButton.right))
        {
            CombatMenuPanel.instance.Hide();
        }
        else
        {
            Character selectedCrewMember = MonoSingleton<CombatUI>.instance.selectedCharacter;

            // The hotkeys act on CombatUI's selected character and need it alive. The else-if
            // order means only the first pressed action runs.
            if (selectedCrewMember != null && !selectedCrewMember.dead)
            {
                if (Singleton<InputManager>.instance.GetButton(InputAction.useAbility1))
                {
                    selectedCrewMember.UseAbility(0);
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useAbility2))
                {
                    selectedCrewMember.UseAbility(1);
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useAbility3))
                {
                    selectedCrewMember.UseAbility(2);
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useTool))
                {
                    if (targetingTool)
                    {
                        ResetControlMode();
                    }
                    else if (selectedCrewMember.tool != null && !selectedCrewMember.tool.passive && !selectedCrewMember.tool.IsInCooldown())
                    {
                        if(selectedCrewMember.tool.staticTool)
                        {
                            selectedCrewMember.SetToolTarget(selectedCrewMember.transform.position);
                        }
                        else
                        {
                            SetActiveTool(selectedCrewMember.tool);
                        }
                    }
                    else if (selectedCrewMember.tool != null && !selectedCrewMember.tool.passive && selectedCrewMember.tool.IsInCooldown())
                    {
                        OnUnavailableAbilityUse();
                    }
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.holdPosition))
                {
                    SkillBar.instance.OnPressHoldPositionButton();
                }
                else if (Singleton<InputManager>.instance.GetButtonPressed(InputAction.focusCamera))
                {
                    MonoSingleton<LandingPartyGrid>.instance.OnFocusCameraButtonClicked();
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.stopEverything))
                {
                    SkillBar.instance.OnPressStopButton();
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useConsumable1))
                {
                    SkillBar.instance.PressConsumableButton(0);
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useConsumable2))
                {
                    SkillBar.instance.PressConsumableButton(1);
                }
                else if (Singleton<InputManager>.instance.GetButton(InputAction.useConsumable3))
                {
                    SkillBar.instance.PressConsumableButton(2);
                }
                else if(Singleton<InputManager>.instance.GetButton(InputAction.useSkillbarSlot4))
                {
                    SkillBar.instance.PressMissionConsumableButton();
                }
            }
        }
    }
    /// <summary>
    /// Error sound plus a skill-bar message for an action that cannot be used now.
    /// </summary>
    public void OnUnavailableAbilityUse()
    {
        Debug.Log("Trying to use unavailable or on-cooldown ability!");
        AudioHandler.instance.PlayUISound(MetagameSound.notification3_more_errorish);
        SkillBar.instance.ShowAbilityUnavailableMessage("Can't use that right now!");
    }

    /// <summary>
    /// Runs each frame in targeting mode. Over a room in the game area, the cursor shows whether
    /// the tool can be used on what is under it. Over the game area outside any room it shows the
    /// nope sign, and off the game area the tool's default cursor. A left release then tries the
    /// tool and a right press cancels it.
    /// </summary>
    private void ProcessToolTargeting()
    {
        if (IsMouseOverGameArea && roomAtMousePosition != null)
        {
            ToolUsageHandler toolUsage = instance.usage;

            bool canClick = false;
            CursorType newCursor;

            Entity newEntity = null; // The final thing we want to set hovered.

            // The tool is first offered CombatUI's hovered object directly; if it accepts, the
            // cursor counts as on a valid target.
            if(toolUsage.OnHoverObject(MonoSingleton<CombatUI>.instance.hovered))
            {
                canClick = true;
            }
            else if(MonoSingleton<CombatUI>.instance.hoveredEntity != null && toolUsage.targetNeeded)
            {
                //we need to do lots of stuff in order to test if there's a valid target under our cursor
                List<Entity> filteredEntities = roomAtMousePosition.GetEntitiesAtPosition(mouseWorldPosition, 0.0f);

                foreach(Entity filteredEntity in filteredEntities)
                {
                    if(toolUsage.CanBeUsedOn(toolUsage.parent, filteredEntity as GameEntity))
                    {
                        canClick = true;

                        if(newEntity == null || (newEntity != null && filteredEntity.gameObject.transform.position.z < newEntity.gameObject.transform.position.z))
                        {
                            newEntity = filteredEntity;
                        }
                    }
                }
            }

            //do this regardless of whether we jsut clicked on a menu, or whether we clicked in the game world
            if (canClick)
            {
                // Moves CombatUI's hover onto the chosen entity so the later click targets the
                // same thing the cursor reports.
                if (newEntity != null && newEntity != MonoSingleton<CombatUI>.instance.hoveredEntity)
                {
                    MonoSingleton<CombatUI>.instance.OnCursorEnter(newEntity.gameObject, HoveredObjectType.entity);
                }

                string error = null;
                bool cursorVersion = true;

                // A target the tool may act on can still be refused by IsTargetActuallyAllowed,
                // which turns the cursor into the nope sign; the error text is not shown here.
                if (MonoSingleton<CombatUI>.instance.hoveredEntity != null)
                {
                    if (!toolUsage.IsTargetActuallyAllowed(toolUsage.parent, MonoSingleton<CombatUI>.instance.hoveredEntity, out error))
                    {
                        cursorVersion = false;
                    }
                }

                newCursor = cursorVersion ? toolUsage.hoverCursor : CursorType.nopeSign;
            }
            else
            {
                newCursor = toolUsage.defaultCursor;
            }

            MonoSingletonMultiScene<CursorManager>.instance.SetCursor(newCursor);
        }
        else if(IsMouseOverGameArea && roomAtMousePosition == null)
        {
            MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.nopeSign);
        }
        else if (!IsMouseOverGameArea)
        {
            ToolUsageHandler toolUsage = instance.usage;

            if(toolUsage != null)
            {
                MonoSingletonMultiScene<CursorManager>.instance.SetCursor(toolUsage.defaultCursor);
            }
        }

        // The left release is handled whichever cursor branch ran above, so the use handlers make
        // their own room and target checks.
        if (leftMouseButtonUp)
        {
            if(toolUsage is ConsumableHandler)
            {
                OnUseConsumable(roomAtMousePosition, mouseWorldPosition);
            }
            else
            {
                OnUseToolOrAbility(roomAtMousePosition, mouseWorldPosition);
            }
            
        }
        else if (rightMouseButtonDown)
        {
            ResetControlMode();
        }
    }

    /// <summary>
    /// Edge flags refreshed by ProcessControls each frame and read by ProcessToolTargeting and
    /// OnRightMouseButtonDown.
    /// </summary>
    private bool leftMouseButtonDown;
    private bool leftMouseButtonUp;
    private bool rightMouseButtonDown;
    private bool rightMouseButtonUp;

    private Vector3 mousePosition;
    /// <summary>
    /// Camera.main projection of mousePosition, cached by ProcessControls and used for room lookup,
    /// hovering and order targets.
    /// </summary>
    private Vector3 mouseWorldPosition;

    /// <summary>
    /// Guards the first targeting frame; see ProcessControls.
    /// </summary>
    private bool frameDelay = false;

    /// <summary>
    /// Room under the cursor from the last ProcessControls call; null when the cursor is outside
    /// every room.
    /// </summary>
    private Room roomAtMousePosition;

    /// <summary>
    /// The hoverable last reported to CombatUI by ProcessEntityHovering; null when nothing is
    /// hovered.
    /// </summary>
    private IHoverable currentHoverable = null;

    /// <summary>
    /// Turns a right press into one order for the party. It tries, in this order, a hovered room
    /// control, an enemy to attack, a friendly NPC, a destroyable object, and finally a plain move
    /// to the cursor. The first that applies returns. Each order checks validPath, a clear path
    /// from the controlled character to the cursor. When there is none it shows attack-coloured
    /// click feedback and a message instead of acting.
    /// </summary>
    private void OnRightMouseButtonDown()
    {
        if (Camera.main == null)
        {
            return;
        }

        bool hasPath = true;

        if(roomAtMousePosition == null)
        {
            return;
        }

        // A right press while a loot item is hovered gives no order at all.
        if(currentHoverable != null && currentHoverable is LootItem)
        {
            return;
        }

        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;
        Character controlledCharacter = MonoSingleton<LandingPartyHandler>.instance.party.GetControlledCharacter();

        if (controlledCharacter == null)
        {
            return;
        }

        Room currentRoom = controlledCharacter.currentRoom;
        bool validPath = MonoSingleton<IMap>.instance.IsPathBetweenTwoPointsClear(controlledCharacter.transform.position, mouseWorldPosition, currentRoom, roomAtMousePosition);

        //if player is an elevator
        bool isOnElevator = currentRoom.IsElevator();
        // While an elevator platform is moving, orders are ignored for a character on the platform
        // or in a shaft whose platform fills it.
        if(isOnElevator)
        {
            //change this if the elevator platform can move while a section of the elevator in a full size
            ElevatorShaft elevatorShaft = (ElevatorShaft)currentRoom;
            if(elevatorShaft.IsPlatformMoving())
            {
                if (elevatorShaft.fullSizePlatform || controlledCharacter.specialPlatform == elevatorShaft.elevatorPlatform)
                {
                    return;
                }
            }
        }

        if (rightMouseButtonDown)
        {
            // The first hovered room control the local player may use takes the click; the order
            // goes through OnClickRoomControl.
            foreach (RoomControl item in roomAtMousePosition.controls)
            {
                if (item.hovered && item.canBeUsedByLocalPlayer)
                {
                    if (!validPath)
                    {
                        GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                        click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;

                        SkillBar.instance.ShowAbilityUnavailableMessage("Formation leader can't get to that location!");
                        return;
                    }

                    OnClickRoomControl(item);
                    ResetControlMode();
                    return;
                }
            }
        }

        //default interactable: enemies
        Entity entity = null;

        // Resolves to CombatUI's hovered entity when it is a GameEntity, otherwise null; the type
        // checks below handle null.
        GameEntity controlledEntity = (entity == null) ? MonoSingleton<CombatUI>.instance.hoveredEntity as GameEntity : entity as GameEntity;

        DestroyableObject destroyable = MonoSingleton<CombatUI>.instance.hoveredDestroyable;

        // Attack order. An intact formation first drops any object target. With a path, the party
        // gets the entity as target, a client also sends the attack to the host, and an attack
        // marker is parented to the target.
        if (!targetingTool && IsEntityEnemy(controlledEntity) && controlledEntity.canbeAttacked && controlledEntity.IsClickable && rightMouseButtonDown)
        {
            bool multiplayerClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;

            if (!controlledCharacter.formation.broken)
            {
                MonoSingleton<LandingPartyHandler>.instance.SetTargetObject(null, null);
            }

            if (validPath)
            {
                MonoSingleton<LandingPartyHandler>.instance.SetTargetEntity(controlledEntity, null);

                if (multiplayerClient)
                {
                    ClientSend.EntitySync.AttackTarget(controlledEntity);
                }

                {
                    // The marker sits above the target's midpoint. For example, entityHeight 2
                    // gives a local offset of (0.25, 1.25, -1), and KeepEffectOffset receives the
                    // same offset.
                    Vector3 localOffset = new Vector3(0.25f, 0.25f + (0.5f * controlledEntity.entityHeight), -1f);

                    GameObject effect = (GameObject)Instantiate(arrowPrefabs[1], Vector3.zero, Quaternion.identity);
                    effect.transform.parent = controlledEntity.transform;
                    effect.transform.localPosition = localOffset;
                    effect.GetComponent<KeepEffectOffset>().offset = localOffset;
                }
                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
            }
            else
            {
                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
                SkillBar.instance.ShowAbilityUnavailableMessage("Formation leader can't get to that location!");
            }


            ResetControlMode();

            return;
        }

        // NPC order. The static OnNPCClicked callback fires before the path check, so it runs even
        // when the party cannot reach the NPC.
        if (!targetingTool && IsEntityNPC(controlledEntity) && controlledEntity.IsClickable && rightMouseButtonDown)
        {
            if (NPC.OnNPCClicked != null)
            {
                NPC.OnNPCClicked(controlledEntity);
            }

            if (validPath)
            {
                // The party walks to the NPC and the click feedback uses the action material.
                party.MoveToNPC(controlledEntity);

                Vector3 pos = controlledEntity.transform.position;

                if (!hasPath)
                    Instantiate(arrowPrefabs[4], new Vector3(pos.x + .23f, pos.y + .23f, -7f), Quaternion.identity);

                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackActionMaterial;
            }
            else
            {
                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
                SkillBar.instance.ShowAbilityUnavailableMessage("Formation leader can't get to that location!");
            }

            ResetControlMode();

            return;
        }

        // Destroyable objects that are not yet destroyed are attacked only when they are in the
        // character's room or the room's open doors lead to them, searched with a depth of 6.
        if (!targetingTool && destroyable != null && !destroyable.destroyed)
        {
            bool multiplayerClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;

            //check if the mouse location is in the room, or if we are in a room with a door that opens to the hovered object's room
            if (roomAtMousePosition == currentRoom || currentRoom.DoorsOpenToRoom(roomAtMousePosition, 6) == roomAtMousePosition)
            {
                // Passing the object as target with no entity makes the party attack it; a client
                // also sends the order to the host.
                MonoSingleton<LandingPartyHandler>.instance.SetTargetObject(null, destroyable);

                if (multiplayerClient)
                {
                    ClientSend.EntitySync.AttackObject(destroyable);
                }
                {
                    // Marker offset is fixed because a destroyable has no entityHeight to centre
                    // on.
                    Vector3 localOffset = new Vector3(0.25f, 0.3f, -1f);
                    GameObject effect = (GameObject)Instantiate(arrowPrefabs[1], Vector3.zero, Quaternion.identity);
                    effect.transform.parent = destroyable.transform;
                    effect.transform.localPosition = localOffset;
                    effect.GetComponent<KeepEffectOffset>().offset = localOffset;
                }
                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
            }

            if(!validPath)
            {
                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
                SkillBar.instance.ShowAbilityUnavailableMessage("Formation leader can't get to that location!");
            }

            ResetControlMode();

            return;
        }

        //default interactable: basic move
        bool isClickValid = roomAtMousePosition.IsInRoomAndNotInAWall(mouseWorldPosition) || currentRoom.IsInRoomAndNotInAWall(mouseWorldPosition);
        if (isClickValid && validPath) //at game click location
        {
            // Queued control tasks are dropped and stopAllTasks is cleared so the new move is not
            // blocked by an earlier stop.
            controlledCharacter.RemoveAllControlTasks();

            controlledCharacter.stopAllTasks = false;

            if (!controlledCharacter.formation.broken)
            {
                MonoSingleton<LandingPartyHandler>.instance.SetTargetObject(null, null);
            }

            GameObject arrowPrefab = null;
            Vector3 arrowPosition = Vector3.zero;

            Vector3 targetPosition = Vector3.zero;

            if (rightMouseButtonDown && !targetingTool) //Set Target for player and NPC
            {
                ElevatorShaft elevatorShaft = roomAtMousePosition as ElevatorShaft;

                // Under the loss-of-direction debuff the destination is mirrored by
                // Utils.GetMirroredPositionFromEntity instead of the cursor point.
                targetPosition = controlledCharacter.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection)
                    ? Utils.GetMirroredPositionFromEntity(controlledCharacter, mouseWorldPosition)
                    : mouseWorldPosition;

                // A destination on the platform of a partial elevator shaft uses MoveToPlatform so
                // the party rides the platform.
                if (elevatorShaft != null && !elevatorShaft.fullSizePlatform && elevatorShaft.IsOnPlatform(targetPosition))
                {
                    party.MoveToPlatform(elevatorShaft, targetPosition);
                }
                else
                {
                    party.MoveToPosition(targetPosition);
                }

                // Feedback height stays inside the floor band at the cursor. A lone or
                // broken-formation character clamps the cursor y, and a formation group uses the
                // band's middle. For example, floor 1.0 to 1.6 with cursor y 2.0 gives 1.6 alone
                // or 1.3 in a group.
                float floorLower;
                float floorUpper;
                roomAtMousePosition.FloorBoundaries(mouseWorldPosition.x, mouseWorldPosition.y, false, out floorLower, out floorUpper);

                float feedbackY = controlledCharacter.formation.broken || controlledCharacter.formation.group == null || controlledCharacter.formation.group.members.Count == 1
                    ? Mathf.Clamp(mouseWorldPosition.y, floorLower, floorUpper)
                    : (floorLower + floorUpper) / 2;

                arrowPrefab = arrowPrefabs[0];
                arrowPosition = new Vector3(mouseWorldPosition.x, feedbackY + .1f, -7f);

                GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
                click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackMovementMaterial;
                // Starts the glow fade from the movement material's tint alpha, so the tween
                // begins at the material's own opacity.
                click.GetComponentInChildren<TweenAlphaGlow>().from = click.GetComponentInChildren<SpriteRenderer>().material.GetColor("_TintColor").a;
            }

            if (arrowPrefab != null && !hasPath)
            {
                Instantiate(arrowPrefab, arrowPosition, Quaternion.identity);
            }
        }
        else if(isClickValid && !validPath)
        {
            GameObject click = (GameObject)Instantiate(clickFeedbackPrefab, mouseWorldPosition + new Vector3(0, 0, 1), Quaternion.identity);
            click.GetComponentInChildren<SpriteRenderer>().material = clickFeedbackAttackMaterial;
            SkillBar.instance.ShowAbilityUnavailableMessage("Formation leader can't get to that location!");
        }
    }

    /// <summary>
    /// Uses the active tool or ability after a left release in targeting mode, then leaves
    /// targeting mode on every path. An ability with a target position chooses its own target, and
    /// an indicator appears only when it finds one. Everything else goes to ProcessToolUsage.
    /// </summary>
    public void OnUseToolOrAbility(Room room, Vector3 worldPos)
    {
        if (toolUsage is CharacterAbilityHandler)
        {
            CharacterAbilityHandler handler = (CharacterAbilityHandler)toolUsage;

            if (handler.hasTargetPosition)
            {
                Vector3 targetWorldPos;

                if (handler.SelectAbilityTarget(out targetWorldPos))
                {
                    //display the target indicator
                    Vector3 localOffset = new Vector3(0.23f, 0.28f, -1f);

                    GameObject arrow = (GameObject)Instantiate(arrowPrefabs[4], targetWorldPos + localOffset, Quaternion.identity);
                }

                ResetControlMode();
                return;
            }
        }

        ProcessToolUsage(room, worldPos);
        ResetControlMode();
    }

    /// <summary>
    /// Uses the aimed consumable for the skill bar's current character at worldPos. Callers only
    /// reach it when toolUsage is a ConsumableHandler. An invalid position shows the handler's
    /// error. A valid one stores the position and fires the matching skill-bar button so its normal
    /// use path runs. Targeting mode ends either way.
    /// </summary>
    public void OnUseConsumable(Room room, Vector3 worldPos)
    {
        ConsumableHandler consumable = (ConsumableHandler)toolUsage;

        Character selectedCrewMember = SkillBar.instance.character;

        string error;

        if(!consumable.IsTargetPositionValid(selectedCrewMember, worldPos, out error))
        {
            SkillBar.instance.DisplayError(error);
        }
        else
        {
            SkillBarConsumableButton button = SkillBar.instance.GetConsumableButton(consumable);

            if(button != null)
            {
                consumable.SetTargetPosition(worldPos);
                button.ActuallyUseConsumable(selectedCrewMember);
            }
            else
            {
                Debug.LogError("Bad shit happened and skill bar consumable button was no longer available! As a result, consumable could not be activated.");
            }
        }

        ResetControlMode();
    }

    /// <summary>
    /// Applies the selected character's own tool at the clicked room and point. It bails out when
    /// the user is missing or dead, or the tool is missing, passive, cooling down, in use or not
    /// the tool being aimed. It then clears old orders and uses one of three branches: special
    /// target, entity target, or a plain position.
    /// </summary>
    private void ProcessToolUsage(Room room, Vector3 worldPos)
    {
        // overrideToolUser, set through SetActiveTool, takes precedence over the selected
        // character.
        Character selectedCrewMember = overrideToolUser ?? MonoSingleton<CombatUI>.instance.selectedCharacter;

        //this should probably never fail
        if (selectedCrewMember == null || selectedCrewMember.dead)
            return;

        ToolUsageHandler tool = selectedCrewMember.tool;

        if (tool == null || tool.passive || tool.IsInCooldown() || tool.beingUsed)
            return;

        //we might want to do some extra stuff if the tools are different, because right now you might be able to activate an invalid skill
        if (tool != toolUsage)
            return;

        Room currentRoom = selectedCrewMember.currentRoom;

        if (!selectedCrewMember.formation.broken)
        {
            MonoSingleton<LandingPartyHandler>.instance.SetTargetObject(null, null);
        }

        selectedCrewMember.RemoveAllControlTasks();

        selectedCrewMember.stopAllTasks = false;

        if (tool.specialTargetNeeded && tool.IsHoveredSpecialTargetValid())
        {
            // When the target room is neither the user's room nor joined to it by an open door,
            // grenades and assault frames are refused unless the hovered door belongs to the
            // user's room. Other special-target tools go ahead.
            if (currentRoom != room && !currentRoom.IsDoorBetweenRoomsOpen(room))
            {
                if((tool.type == ToolUsage.grenades || tool.type == ToolUsage.assault_frame) &&
                    (MonoSingleton<CombatUI>.instance.hoveredDoor == null || MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.getRooms[0] != currentRoom && MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.getRooms[1] != currentRoom))
                {
                    selectedCrewMember.SayLine("cant_move_to_position");
                    return;
                }
            }

            Vector3 targetPosition;

            // The tool reports where it will act so the indicator can be placed there.
            tool.ActivateForUseOnSpecialTarget(selectedCrewMember, out targetPosition);

            //display "activate tool on target" indicator relative to the target position
            Vector3 localOffset = new Vector3(0.23f, 0.28f, -1f);

            GameObject arrow = (GameObject)Instantiate(arrowPrefabs[4], targetPosition + localOffset, Quaternion.identity);
        }
        else if (tool.targetNeeded)
        {
            // Entity-target tools act on CombatUI's hovered entity. It must pass CanBeUsedOn, be
            // in the same or an open-door-joined room, and pass IsTargetActuallyAllowed, whose
            // error, if any, is shown on the skill bar.
            GameEntity temp = MonoSingleton<CombatUI>.instance.hoveredEntity;

            if (temp == null || !tool.CanBeUsedOn(selectedCrewMember, temp))
                return;

            if (currentRoom != room && !currentRoom.IsDoorBetweenRoomsOpen(room))
            {
                selectedCrewMember.SayLine("cant_move_to_position");
                return;
            }

            string error;

            if (!tool.IsTargetActuallyAllowed(selectedCrewMember, temp, out error))
            {
                if (error != null)
                {
                    SkillBar.instance.DisplayError(error);
                }

                return;
            }
            
            selectedCrewMember.SetToolTarget(temp);

            //display "activate tool on target" indicator relative to the target position
            Vector3 localOffset = new Vector3(0.23f, 0.28f, -1f);

            GameObject effect = (GameObject)Instantiate(arrowPrefabs[4], Vector3.zero, Quaternion.identity);

            // The indicator is parented to the target so it follows it, with KeepEffectOffset
            // holding the same local offset.
            effect.transform.parent = temp.transform;
            effect.transform.localPosition = localOffset;
            effect.GetComponent<KeepEffectOffset>().offset = localOffset;
        }
        else if (!tool.specialTargetNeeded && !tool.targetNeeded)
        {
            if (currentRoom != room && !currentRoom.IsDoorBetweenRoomsOpen(room))
            {
                selectedCrewMember.SayLine("cant_move_to_position");
                return;
            }

            // Position tools target the clicked point even when it is off the floor; only the
            // indicator is moved into the floor band.
            selectedCrewMember.SetToolTarget(worldPos);

            //display "activate tool on target" indicator relative to the target position
            Vector3 localOffset = new Vector3(0.23f, 0.28f, -1f);
            float floorLower;
            float floorUpper;
            room.FloorBoundaries(worldPos.x, worldPos.y, false, out floorLower, out floorUpper);
            // The indicator y is clamped to the floor band. For example, band 1.0 to 1.6 and click
            // y 0.7 give 1.0, so the arrow appears at (x + 0.23, 1.28, 7).
            worldPos.y = Mathf.Clamp(worldPos.y, floorLower, floorUpper);

            GameObject arrow = (GameObject)Instantiate(arrowPrefabs[4], new Vector3(worldPos.x + localOffset.x, worldPos.y + localOffset.y, 7f), Quaternion.identity);
        }
    }

    /// <summary>
    /// Sends the controlled character's party to a room control when the control's room is the
    /// current room or open doors reach it within a depth of 6. The action indicator goes at the
    /// control's click-effect anchor, or above its centre by half its height plus 0.32. If the room
    /// cannot be reached nothing happens and the control mode is kept.
    /// </summary>
    private void OnClickRoomControl(RoomControl control)
    {
        if (!isActive || MonoSingleton<LandingPartyHandler>.instance.leader == null)
        {
            return;
        }

        LandingParty party = MonoSingleton<LandingPartyHandler>.instance.party;
        Character targetCharacter = party.GetControlledCharacter();
        Room currentRoom = targetCharacter.currentRoom;
        Room newRoom = control.room;

        //If the crew member can see the object and there are no obstacles in the way,
        //or if the crew member cannot see the player and the open doors lead directly to the target.
        //Ultimately, this cannot be true if there is a closed door in the way.
        bool hasVisibility = (currentRoom.DoorsOpenToRoom(newRoom, 6) == newRoom);

        if (hasVisibility)
        {
            party.MoveToControl(control);
            if(control.clickEffectPosition != null)
            {
                Instantiate(arrowPrefabs[4], new Vector3(control.clickEffectPosition.position.x + .25f, control.clickEffectPosition.position.y + .25f, -7), Quaternion.identity);
            }
            else
            {
                Instantiate(arrowPrefabs[4], new Vector3(control.position.x + 0.25f, control.position.y + 0.32f + control.height / 2,
                        -7f), Quaternion.identity);
            }

            ResetControlMode();
        }
    }

    /// <summary>
    /// Uses the selected character's tool directly on a given character rather than on the hovered
    /// one. Failed usability checks reset the control mode. The target gets the same parented
    /// indicator as ProcessToolUsage, and ordering works as it does there.
    /// </summary>
    public void OnUseToolOnTarget(Character target)
    {
        Character selectedCrewMember = MonoSingleton<CombatUI>.instance.selectedCharacter;

        if (selectedCrewMember == null || selectedCrewMember.dead || selectedCrewMember.usingToolAutomatically)
        {
            ResetControlMode();
            return;
        }

        ToolUsageHandler tool = selectedCrewMember.tool;

        if (tool == null || tool.passive || tool.IsInCooldown() || tool.beingUsed || !tool.targetNeeded || !tool.CanBeUsedOn(selectedCrewMember, target))
        {
            ResetControlMode();
            return;
        }

        Room currentRoom = selectedCrewMember.currentRoom;

        if (!selectedCrewMember.formation.broken)
        {
            MonoSingleton<LandingPartyHandler>.instance.SetTargetObject(null, null);
        }

        if (target == null || !tool.CanBeUsedOn(selectedCrewMember, target))
            return;

        // Unlike the earlier guards, this exit says the line and returns with targeting mode still
        // active.
        if (currentRoom != target.currentRoom && !currentRoom.IsDoorBetweenRoomsOpen(target.currentRoom))
        {
            selectedCrewMember.SayLine("cant_move_to_position");
            return;
        }

        selectedCrewMember.SetToolTarget(target);

        selectedCrewMember.RemoveAllControlTasks();
        selectedCrewMember.stopAllTasks = false;

        //display "activate tool on target" indicator relative to the target position
        Vector3 localOffset = new Vector3(0.23f, 0.28f, -1f);

        GameObject effect = (GameObject)Instantiate(arrowPrefabs[4], Vector3.zero, Quaternion.identity);
        effect.transform.parent = target.transform;
        effect.transform.localPosition = localOffset;
        effect.GetComponent<KeepEffectOffset>().offset = localOffset;

        ResetControlMode();
    }

    /// <summary>
    /// Subscribed to LandingPartyHandler.OnRoomChange in Start; a null new room returns at once.
    /// </summary>
    public void OnLandingPartyChangeRoom(Room oldRoom, Room newRoom)
    {
        if (newRoom == null)
        {
            return;
        }
    }

    /// <summary>
    /// Destroys every arrow object from the list and empties it, so RefreshArrows can rebuild
    /// without duplicates.
    /// </summary>
    private void CleanupOldArrows()
    {
        foreach(UIArrow arrow in arrowList)
        {
            Destroy(arrow.gameObject);
        }

        arrowList.Clear();
    }

    /// <summary>
    /// Places exit arrows for room. Each door the leader can access gets one arrow, 0.45 above the
    /// door and shifted 0.5 toward the neighbouring room, pointing left (180 degrees) or right (0).
    /// Vertical exits add a down arrow 0.2 below and an up arrow 1.65 above the position the room
    /// reports.
    /// </summary>
    private void SpawnNewArrows(Room room)
    {
        Character controlledCharacter = MonoSingleton<LandingPartyHandler>.instance.leader;

        foreach (Door door in room.doors)
        {
            if (!door.CanBeAccessedBy(controlledCharacter))
            {
                continue;
            }

            Vector3 pos = new Vector3(door.position.x, door.position.y + 0.45f, -5);
            Vector3 direction = new Vector3();
            Room targetRoom;
            // A door joins two rooms; the one that is not room is the destination the arrow points
            // to.
            if (door.getRooms[0] != room)
            {
                targetRoom = door.getRooms[0];
            }
            else
            {
                targetRoom = door.getRooms[1];
            }

            if (door.IsRoomToLeft(targetRoom))
            {
                pos.x -= 0.5f;
                direction.z = 180;
            }
            else
            {
                pos.x += 0.5f;
                direction.z = 0;
            }

            GameObject doorArrow = (GameObject)Instantiate(uiArrowPrefab, pos, Quaternion.Euler(direction));
            arrowList.Add(doorArrow.GetComponent<UIArrow>());
        }

        Vector3 roomVerticalPos;
        RoomDirections vDir = room.GetVerticalDirections(out roomVerticalPos);

        // RoomDirections is tested as bit flags, so a room with both exits gets both arrows.
        if ((vDir & RoomDirections.down) != 0)
        {
            Vector3 pos = new Vector3(roomVerticalPos.x, roomVerticalPos.y - 0.2f, -5);
            Vector3 direction = new Vector3(0, 0, 270);
            GameObject doorArrow = (GameObject)Instantiate(uiArrowPrefab, pos, Quaternion.Euler(direction));
            arrowList.Add(doorArrow.GetComponent<UIArrow>());
        }

        if ((vDir & RoomDirections.up) != 0)
        {
            Vector3 pos = new Vector3(roomVerticalPos.x, roomVerticalPos.y + 1.65f, -5);
            Vector3 direction = new Vector3(0, 0, 90);
            GameObject doorArrow = (GameObject)Instantiate(uiArrowPrefab, pos, Quaternion.Euler(direction));
            arrowList.Add(doorArrow.GetComponent<UIArrow>());
        }
    }

    /// <summary>
    /// Stores the visibility flag only; repeating the current value returns at once.
    /// </summary>
    public void ToggleVisible(bool visible)
    {
        if (visible == isVisible)
        {
            return;
        }

        isVisible = visible;
    }

    /// <summary>
    /// Deactivating also cancels any tool targeting so it cannot resume when controls come back.
    /// </summary>
    public void ToggleActive(bool active)
    {
        isActive = active;
        ToggleVisible(active);

        if(!active)
        {
            ResetControlMode();
        }
    }

    /// <summary>
    /// Rebuilds the exit arrows for the room LandingPartyHandler currently reports.
    /// </summary>
    public void RefreshArrows()
    {
        if (arrowList.Count > 0)
        {
            CleanupOldArrows();
        }

        Room room = MonoSingleton<LandingPartyHandler>.instance.room;
        SpawnNewArrows(room);
    }

    /// <summary>
    /// Living entities not friendly to the player count as enemies, except a boss whose AI is idle,
    /// which cannot be right-clicked to attack until it leaves idle.
    /// </summary>
    bool IsEntityEnemy(GameEntity entity)
    {
        return entity != null && !entity.dead && !entity.IsFriendlyTowardsPlayer() && (!entity.IsType(GameEntityType.boss) || entity.ai.state != EntityAI.State.idle);
    }

    /// <summary>
    /// Living friendly entities that are of NPC type or flagged isNPC can be right-clicked to
    /// approach.
    /// </summary>
    bool IsEntityNPC(GameEntity entity)
    {
        return entity != null && !entity.dead && entity.IsFriendlyTowardsPlayer() && (entity.IsType(GameEntityType.npc) || entity.isNPC);
    }

    /// <summary>
    /// A null or local player reads the local sprint flag; any other player is looked up by id in
    /// the four-slot array.
    /// </summary>
    public bool IsSprinting(NetPlayer player)
    {
        if(player == null || player.local)
        {
            return isSprinting;
        }
        else
        {
            return playersSprinting[(int)player.id];
        }
    }

    /// <summary>
    /// Writes the remote flag only; the player id must be 0..3, and the local player's state lives
    /// in isSprinting instead.
    /// </summary>
    public void SetSprinting(NetPlayer player, bool sprinting)
    {
        playersSprinting[(int)player.id] = sprinting;
    }
}
