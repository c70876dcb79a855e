/*
 * A grid cell for one crew member. It shows the name, level, an XP bar or a hire cost, the class
 * icon and a team-colour marker, and it turns clicks and drags into moves between the crew grid
 * and the landing party or into crew-screen selection. Assigning crewMember refreshes every widget
 * through UpdateData. Awake creates the item list that the item methods share, Start subscribes to
 * credit and network events, and OnDestroy removes those subscriptions. Behaviour is chosen by
 * asking MetaGameHandler which panel is visible, and work is handed to the QuestScreen or
 * CrewScreen singletons.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICharacterGridListItem : UIDragDropItem
{
    bool toggle = false;
    [HideInInspector]
    public bool draggable;
    [HideInInspector]
    public bool landingPartyLabel;
    public SpriteRenderer leftHand;
    public SpriteRenderer rightHand;

    public OnHoverCB OnMouseHover;

    public OnClickCB OnMouseClick;

    public delegate void OnHoverCB(UICharacterGridListItem item, bool over);
    /// <summary>
    /// OnPress invokes this with true on press and false on release.
    /// </summary>
    public delegate void OnClickCB(UICharacterGridListItem item, bool pressed);
    private bool actuallyDraggable
    {
        get
        {
            return draggable && !QuestScreen.instance.readyToTeleport;
        }
    }

    #region Properties

    protected CrewMember character;

    /// <summary>
    /// The setter calls UpdateData straight away, so the labels, sprites and paperdoll must already
    /// be assigned, and the value must not be null because UpdateData dereferences it.
    /// </summary>
    public CrewMember crewMember 
    { 
        get
        {
            return character;
        }
        set
        {
            character = value;
            UpdateData();
        }
    }

    /// <summary>
    /// Null until Awake runs. The Add and Remove methods keep it free of duplicates.
    /// </summary>
    protected List<UIInventoryItem> items;
    public List<UIInventoryItem> itemList
    {
        get
        {
            return items;
        }
    }
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Use for initialization
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        items = new List<UIInventoryItem>();
    }

    public CrewMemberPaperdoll gridListItemPaperdoll;

    /// <summary>
    /// Use for data initialization/updates.
    /// </summary>
    public void UpdateData()
    {
        nameLabel.text = character.name;
        // Members who are part of the crew, are clones or have an owner show level and XP. Every
        // other member shows a hire cost instead. Toggle and OnCreditChange sort members with the
        // same test.
        if (crewMember.partOfCrew || crewMember.cloneGeneration > 0 || crewMember.owner != null) {
            levelLabel.text = character.stats.level.ToString() + "  " + (character.dead ? Language.GetTranslationByOriginal("[ff0000]DEAD") : string.Empty);
            // The bar is 100 units wide at a full level, so experience 300 with 150 needed gives
            // 200, which the check below clamps to 100.
            xpSprite.width = (int)(character.stats.experience / character.stats.experienceToNextLvl * 100f);
            if (xpSprite.width < 0)
            {
                xpSprite.width = 0; // This can happen due to catchup mode where crew you acquire may start at level 6, so the next
                // reported xp is huge so the level drops to zero until it catches up.  Eventually, it catches up and the level and
                // xp bar get fixed.
            }

            if (xpSprite.width > 100)
            {
                xpSprite.width = 100;
            }
        } else {
            float cost = crewMember.GetHireCost();
            // Green when the cost is at most the ship's credits, including exactly equal, and red
            // otherwise. "N0" adds group separators and drops decimals.
            levelLabel.text = character.stats.level.ToString() + "  " + (cost <= MonoSingletonMultiScene<GameManager>.instance.ship.credits ? "[00ff00]" : "[ff0000]") + "$" + cost.ToString("N0");
            NGUITools.SetActive(xpSprite.gameObject, false);
        }
        // The marker is switched off first because OnPlayerConnectOrDisconnect only turns it on
        // when it is currently off, so this forces a fresh check.
        playerSprite.enabled = false;
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer) {
            OnPlayerConnectOrDisconnect(null);
        }
        classIcon.spriteName = GetClassIconName(character.stats.characterClass);
        // The free-TP badge appears only for unowned members with a nonzero freeTP.
        tpAvailableSprite.enabled = (character.stats.freeTP != 0 && crewMember.owner == null);
        gridListItemPaperdoll.ApplyTextures();

        // Uses the tech tree of the character's owner. When that tree has mechanoArm and the class
        // is engineer, the left hand sprite is swapped.
        if (TechTree.GetPlayerTechTree(character.owner).mechanoArm.achieved && character.stats.characterClass == CharacterClass.engineer) {
            leftHand.sprite = mechanoArmSprite;
        }
    }

    protected override void Start()
    {
        base.Start();
        // These subscriptions are removed in OnDestroy. Without that, the events would keep
        // calling a destroyed cell.
        MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange += OnCreditChange;
        MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin += OnPlayerConnectOrDisconnect;
        MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect += OnPlayerConnectOrDisconnect;
        // Passes the current credits as both arguments so the hire-cost colour is right before any
        // change arrives.
        OnCreditChange(MonoSingletonMultiScene<GameManager>.instance.ship.credits, MonoSingletonMultiScene<GameManager>.instance.ship.credits);
    }

    private void OnCreditChange(int oldCredits, int newCredits) {
        // Only unhired members show a price, and the colour is worked out from newCredits.
        if (!crewMember.partOfCrew && crewMember.cloneGeneration == 0 && crewMember.owner == null) {
            float cost = crewMember.GetHireCost();
            levelLabel.text = character.stats.level.ToString() + "  " + (cost <= newCredits ? "[00ff00]" : "[ff0000]") + "$" + cost.ToString("N0");
        }
    }

    public UISprite xpSprite;
    public UISprite classIcon;
    public UISprite tpAvailableSprite;
    public UISprite playerSprite;

    public Sprite mechanoArmSprite;

    /// <summary>
    /// Ignores its argument and works from current state. Outside multiplayer it hides the marker.
    /// In multiplayer it shows the marker only on landing-party cells whose member is owned or part
    /// of the crew, and own crew takes the local player's colour.
    /// </summary>
    private void OnPlayerConnectOrDisconnect(NetPlayer player) {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && playerSprite.enabled) {
            playerSprite.enabled = false;
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !playerSprite.enabled && landingPartyLabel) {
            if (crewMember.owner != null || crewMember.partOfCrew) {
                NetPlayer owner = crewMember.owner ?? MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;
                if (owner != null) {
                    playerSprite.color = owner.teamColor;
                    playerSprite.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Sprite names that Toggle picks from, one selected and one unselected pair per category.
    /// </summary>
    [HideInInspector]
    public string selectedSprite_own, selectedSprite_multiplayer, selectedSprite_hire, notSelectedSprite_own, notSelectedSprite_multiplayer, notSelectedSprite_hire;

    void OnDestroy() {
        // Guarded because either singleton may already be null when this object is destroyed.
        if (MonoSingletonMultiScene<GameManager>.instance != null) {
            MonoSingletonMultiScene<GameManager>.instance.ship.OnCreditsChange -= OnCreditChange;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance != null) {
            MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin -= OnPlayerConnectOrDisconnect;
            MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= OnPlayerConnectOrDisconnect;
        }
    }
    #endregion

    #region Events

    /// <summary>
    /// Position the items as needed
    /// </summary>
    public void SetItemPositions(bool primarySlots)
    {
        // All slot surfaces are cleared before the items are placed again, so nothing is left from
        // an earlier character.
        UICharacterInfoPanel.instance.ClearSlotSurfaces(true);

        foreach (UIInventoryItem item in items)
        {
            bool primaryWeapon = (item.item == character.secondaryWeapon);
            UICharacterInfoPanel.instance.SetItemButtonPosition(item, primarySlots, primaryWeapon);
            item.gameObject.SetActive(true);
        }
    }

    public void ToggleItemVisibility(bool visible)
    {
        foreach (UIInventoryItem item in items)
        {
            item.gameObject.SetActive(visible);

            if (item.CurrentDragDropSurface != null)
            {
                // Hiding clears the surface's dropped item, and showing registers the item there
                // again.
                item.CurrentDragDropSurface.SetDroppedItem( visible ? item : null);
            }
        }
    }

    public void AddItemRef(UIInventoryItem item)
    {
        if (!items.Contains(item))
        {
            items.Add(item);
        }
    }

    public void RemoveItemRef(UIInventoryItem item)
    {
        if (items.Contains(item))
        {
            items.Remove(item);
        }
    }

    public void RemoveUIItems()
    {
        // Goes backwards so RemoveAt never shifts an index that has not been visited yet.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            Destroy(items[i].gameObject);
            items.RemoveAt(i);
        }
    }

    protected override void OnPress(bool down)
    {
        base.OnPress(down);
        if (OnMouseClick != null)
        {
            OnMouseClick(this, down);
        }
    }

    private void OnClick()
    {
        // On the quest screen a click stands in for a drag. A locally owned member in the crew
        // grid moves to the landing party when it isn't full and the class fits. Any other locally
        // owned member is dropped on the crew scroll view, with a message when the class limit was
        // the blocker. Either way, the method returns here.
        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.questScreenPanel) {
            if (character.IsOwnedByLocalPlayer()) {
                if (transform.parent == QuestScreen.instance.crewGrid.transform && !MonoSingletonMultiScene<LandingPartyInstantiator>.instance.IsLandingPartyFull(null) && MonoSingletonMultiScene<LandingPartyInstantiator>.instance.CanLandingPartyFitClass(character)) {
                    OnDragDropRelease(QuestScreen.instance.landingPartyScrollView.transform.parent.gameObject);
                }
                else {
                    if (transform.parent == QuestScreen.instance.crewGrid.transform && !MonoSingletonMultiScene<LandingPartyInstantiator>.instance.CanLandingPartyFitClass(character)) {
                        MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage("Class limit for landing party is full!");
                    }
                    OnDragDropRelease(QuestScreen.instance.crewScrollView.transform.parent.gameObject);
                }
            }
            return;
        }
        // A subscriber to OnMouseClick already receives presses through OnPress, so the
        // crew-screen handling below is skipped.
        if (OnMouseClick != null)
        {
            return;
        }

        if (character == null)
        {
            return;
        }

        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.crewScreenPanel)
        {
            // Crew members open in display mode, and others open in compare mode with false.
            if (character.partOfCrew)
            {
                CrewScreen.instance.DisplayCrewMember(character, this);
            }
            else
            {
                CrewScreen.instance.CompareCrewMember(character, this, false);
            }

            toggle = !toggle;
        }
    }

    public void Toggle(bool toggled)
    {
        // The own, multiplayer and hire categories use the same test as UpdateData.
        if (toggled) {
            if (crewMember.partOfCrew) {
                button.normalSprite = selectedSprite_own;
            }
            else if (crewMember.cloneGeneration > 0 || crewMember.owner != null) {
                button.normalSprite = selectedSprite_multiplayer;
            }
            else {
                button.normalSprite = selectedSprite_hire;
            }
		}
        else {
            if (crewMember.partOfCrew) {
                button.normalSprite = notSelectedSprite_own;
            }
            else if (crewMember.cloneGeneration > 0 || crewMember.owner != null) {
                button.normalSprite = notSelectedSprite_multiplayer;
            }
            else {
                button.normalSprite = notSelectedSprite_hire;
            }
		}
    }

    #endregion

    public UIButton button;
    public UILabel nameLabel, levelLabel;

    /// <summary>
    /// Returns the first item of the given type, or null if there is none.
    /// </summary>
    public UIInventoryItem GetItem(InventoryItem.Type type)
    {
        foreach (UIInventoryItem item in items)
        {
            if (item.item.type == type)
            {
                //found an item!
                return item;
            }
        }

        return null;
    }

    public void ToggleItemBackgrounds(bool toggle)
    {
    }

    protected override void OnDragDropStart()
    {
        // Drags are ignored for cells that can't be dragged and for members owned by another
        // player.
        if (!draggable)
        {
            return;
        }
        if (crewMember.owner != null) {
            return;
        }
        // Any ready state is cancelled before the drag changes the party. The base drag starts
        // only after the screen has processed it.
        QuestScreen.instance.CancelReadyStateIfNecessary();
        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
        {
            QuestScreen.instance.ProcessCrewMemberDrag(this);
        }
        else if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.crewScreenPanel)
        {
            CrewScreen.instance.ProcessCrewMemberDrag(this);
        }

        base.OnDragDropStart();
    }

    /// <summary>
    /// For making testing bots autoclick it!
    /// </summary>
    public void OnDragDropReleaseForAutists(GameObject surfaceObj) {
        OnDragDropRelease(surfaceObj);
    }

    /// <summary>
    /// Uses the same guards as OnDragDropStart. On the quest screen the base release runs only when
    /// ProcessCrewMemberDrop accepts the drop.
    /// </summary>
    protected override void OnDragDropRelease(GameObject surfaceObj)
    {
        if (!draggable)
        {
            return;
        }
        if (crewMember.owner != null) {
            return;
        }
        QuestScreen.instance.CancelReadyStateIfNecessary();
        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
        {
            if (QuestScreen.instance.ProcessCrewMemberDrop(this, surfaceObj))
            {
                base.OnDragDropRelease(surfaceObj);

                if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true)
                {
                    // The tutorial flag is true only when the team grid holds as many children as
                    // the crew has members.
                    if (QuestScreen.instance.teamGrid.GetChildList().Count == Singleton<CrewManager>.instance.crew.Count)
                    {
                        TutorialManager.instance.shipManagementTutorial.hasSelectedAllTeamMembers = true;
                    }
                    else
                    {
                        TutorialManager.instance.shipManagementTutorial.hasSelectedAllTeamMembers = false;
                    }
                }
            }
        }
        else
        {
            //only allow to drop onto the grid
            if (surfaceObj != null && surfaceObj.GetComponent<UISortableGrid>() == null)
            {
                // A null surface makes the base release treat the drop as landing on no surface.
                surfaceObj = null;
            }

            base.OnDragDropRelease(surfaceObj);
        }

        //reset z position to draw in matching ui
        Vector3 pos = transform.localPosition;
        pos.z = 0;
        transform.localPosition = pos;

        // On the crew screen the crew is re-ordered and the grid repositioned before CrewScreen
        // handles the drop.
        if (MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.crewScreenPanel)
        {
            CrewScreen.instance.OrderCrew();

            CrewScreen.instance.RepositionCrewGrid();

            CrewScreen.instance.ProcessCrewMemberDrop(this, surfaceObj);
        }
    }

    protected override void OnDragDropMove(Vector2 delta)
    {
        //need to handle unprojecting from the current drag and drop surface back to the world
        if (crewMember.owner != null || !draggable) {
            return;
        }
        Vector3 invertedMousePosition = Input.mousePosition;
        Ray ray = MetaGame3DUIHandler.instance.metaGameUICamera.ScreenPointToRay(invertedMousePosition);
        // This works out to -origin.z / direction.z. For example, origin z = -10 and direction z =
        // 1 give dist 10, so the hit point lies at z = 0.
        float dist = -Vector3.Dot(ray.origin, -Vector3.forward) / Vector3.Dot(ray.direction, -Vector3.forward);  //Intersection with plane at z=0
        Vector3 collisionOnPlane = ray.origin + ray.direction * dist;

        Vector3 v = collisionOnPlane;
        Vector3 r = ray.origin - collisionOnPlane;
        // a is the angle between the hit point's direction from the world origin and the direction
        // back to the ray origin.
        float cosA = Vector3.Dot(v.normalized, r.normalized);
        float a = Mathf.Acos(cosA);   //Angle between A and B
        float l = 0.1f / Mathf.Sin(a);

        // Moves the item from the hit point back along the ray toward its origin by 0.1 / sin(a).
        Vector3 result = (l * r.normalized) + collisionOnPlane;
        transform.position = result;
    }

    /// <summary>
    /// Maps each class to its icon sprite name. Any value not listed gives an empty string.
    /// </summary>
    private string GetClassIconName(CharacterClass charClass)
    {
        switch(charClass)
        {
            case CharacterClass.engineer:
                return "Engineer2";
            case CharacterClass.marine:
                return "Marine2";
            case CharacterClass.medic:
                return "Medic2";
            case CharacterClass.scout:
                return "Scout2";
            case CharacterClass.vanguard:
                return "Vanguard2";
            case CharacterClass.none:
                return "No Class2";
        }
        return string.Empty;
    }

    /// <summary>
    /// Only recolours the marker, without enabling it. It falls back to the local player and does
    /// nothing when neither player exists.
    /// </summary>
    public void RefreshTeamColor() {
        NetPlayer player = crewMember.owner ?? MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;
        if (player != null) {
            playerSprite.color = player.teamColor;
        }
    }
}
