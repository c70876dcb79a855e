/*
 * Follows one game entity with a floating bar of buttons, each grouping helpers of one kind:
 * consumables and allies' abilities for a player character, allies' abilities for an NPC. Each
 * frame ShouldBeVisible decides visibility and refreshes the buttons, invalidating or removing
 * stale ones and, no more than every half second, adding new ones. LateUpdate pins the bar above
 * the entity on screen; while the bar is hovered it draws a line and a ball to the entity's top
 * instead. When the hover ends, a coroutine eases the bar back. SetParent supplies the entity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanicBar : MonoBehaviour
{
    #region Constants
    private const float HelperUpdateInterval = 0.5f;
    #endregion

    #region Public Properties
    /// <summary>
    /// World offset above the entity where the bar sits; SetParent replaces y with a value based on
    /// the entity's height.
    /// </summary>
    public Vector3 offset = new Vector3(0f, 0.45f, -5f);
    #endregion

    #region Public Fields
    public GameObject buttonPrefab;
    public GameObject ballPrefab;
    public GameObject backgroundGO;
    public UISprite background;
    public UISprite lights;
    public UIGrid grid;
    
    public LineRenderer line;
    public Color panicLineColour;
    public Color offensiveLineColour;
    public Color panicBallColour;
    public Color offensiveBallColour;
    #endregion

    #region Private Fields
    private Transform myTransform;
    private Transform charTransform;
    private GameEntity character;
    private bool isVisible;
    private bool isHovered;
    private bool isBarHovered;
    private bool isButtonHovered;
    private List<PanicButton> buttons;
    /// <summary>
    /// Unscaled time before which GetAllValidHelpers skips the search for new helpers.
    /// </summary>
    private float nextHelperUpdate;
    /// <summary>
    /// Set while LerpBackToPosition runs, so LateUpdate neither snaps the bar nor draws the line.
    /// </summary>
    private bool isLerping;
    /// <summary>
    /// Two sprites parented under the UI root rather than this object, which is why OnDestroy
    /// removes them explicitly; index 0 marks the entity's top and index 1 the line's midpoint.
    /// </summary>
    private UISprite[] balls;
    #endregion

    #region MonoBehaviour Functions
    private void Awake()
    {
        buttons = new List<PanicButton>();
        balls = new UISprite[2];

        myTransform = transform;

        UIEventForwarder eventForwarder = backgroundGO.GetComponent<UIEventForwarder>();
        eventForwarder.OnHoverEvent += OnBarHover;

        grid.sorting = UIGrid.Sorting.Custom;
        // Buttons are ordered by CompareButtons, highest index first.
        grid.onCustomSort = CompareButtons;

        for (int i = 0; i < 2; i++)
        {
            GameObject go = NGUITools.AddChild(BarManager.instance.uiRoot, ballPrefab);
            balls[i] = go.GetComponent<UISprite>();
        }
    }

    private void Start()
    {
        // The midpoint ball starts hidden, and the whole bar starts hidden until Update finds it
        // should show.
        balls[1].gameObject.SetActive(false);
        ToggleVisible(false);
    }

    private void OnDestroy()
    {
        foreach (UISprite b in balls)
        {
            if (b != null)
            {
                NGUITools.Destroy(b.gameObject);
            }
        }
    }

    private void Update()
    {
        bool shouldBeVisible = ShouldBeVisible();

        if (!isVisible && shouldBeVisible)
        {
            ToggleVisible(true);
        }
        else if (isVisible && !shouldBeVisible)
        {
            ToggleVisible(false);
        }

        // The hover ends only once neither the background nor any button is hovered; the line is
        // hidden and the bar slides back to its follow position.
        if (isVisible && isHovered && !isBarHovered && !isButtonHovered)
        {
            isHovered = false;
            ToggleLineVisible(false);
            StartCoroutine(LerpBackToPosition());
        }
    }

    private void LateUpdate()
    {
        if (charTransform == null || !isVisible)
            return;

        Vector3 pos = charTransform.position;
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

        // Follow mode: projects the entity point through the main camera to the screen, back into
        // the UI camera's world, and keeps the bar's own z.
        if (!isHovered && !isLerping)
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(pos + offset);
            Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
            Vector3 worldPos = cam.ScreenToWorldPoint(screenPos);
            transform.position = new Vector3(worldPos.x, worldPos.y, transform.position.z);
            Debug.DrawLine(transform.position, (transform.position + new Vector3(1, 1, 0)), Color.red);
        }
        else
        {
            // The line runs from the bar to half the entity height above its position. The five
            // points go bottom, middle, top, middle, bottom, so the line retraces itself. The
            // bar's UI position is converted through the main camera so both ends share one space.
            Vector3 top = new Vector3(pos.x, pos.y + 0.5f * character.entityHeight, -5f);

            Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
            Vector3 botScreen = cam.WorldToScreenPoint(transform.position);
            Vector3 bot = Camera.main.ScreenToWorldPoint(botScreen);
            bot.z = -5f;
            Vector3 mid = new Vector3(bot.x, (bot.y + top.y) / 2, bot.z);
            line.SetPosition(0, bot);
            line.SetPosition(1, mid);
            line.SetPosition(2, top);
            line.SetPosition(3, mid);
            line.SetPosition(4, bot);

            balls[0].transform.position = top;
            balls[1].transform.position = mid;
        }
    }
    #endregion

    #region Properties
    private bool ShouldBeVisible()
    {
        // Outside combat the bar appears only for an incapacitated entity.
        if (!LandingPartyHandler.instance.party.inCombat)
        {
            if (character == null || !character.incapacitated)
                return false;
        }

        if (character == null || character.dead || character.disabled)
        {
            return false;
        }

        // RefreshHelpers runs here every frame as part of the check, and the bar shows only while
        // at least one button exists.
        if (character.IsPanicBarAvailable())
        {
            RefreshHelpers();
            return buttons.Count != 0;
        }
        else
        {
            return false;
        }
    }
    #endregion

    #region Member Functions
    public void ToggleVisible(bool visible)
    {
        backgroundGO.SetActive(visible);
        isVisible = visible;

        if (!visible)
        {
            isHovered = false;
            isBarHovered = false;
            isButtonHovered = false;
            ToggleLineVisible(false);
        }

        // Destroys from a copy because DestroyButton removes entries from buttons.
        if (!visible && buttons.Count != 0)
        {
            PanicButton[] buttoons = buttons.ToArray();
            for (int i = 0, cnt = buttoons.Length; i < cnt; i++)
            {
                DestroyButton(buttoons[i]);
            }
        }
    }

    private void ToggleLineVisible(bool visible)
    {
        // Avoids toggling the ball when the line state is unchanged.
        if (line.enabled == visible)
            return;
        
        line.enabled = visible;
        balls[0].gameObject.SetActive(visible);
    }
    
    /// <summary>
    /// An invalidated button is revalidated if it has usable helpers again, or destroyed once it is
    /// marked toBeRemoved. A valid button that has lost every usable helper is invalidated.
    /// Destruction waits until after the loop because DestroyButton edits the list being iterated.
    /// </summary>
    private void RefreshHelpers()
    {
        List<PanicButton> buttonsToDestroy = null;
        foreach (PanicButton button in buttons)
        {
            if (button.invalidated)
            {
                if (button.HasUsableHelpers(character))
                {
                    button.Revalidate();
                }
                else if (button.toBeRemoved)
                {
                    if (buttonsToDestroy == null)
                        buttonsToDestroy = new List<PanicButton>();
                    buttonsToDestroy.Add(button);
                }
            }
            else if (!button.HasUsableHelpers(character))
            {
                button.Invalidate();
            }
        }

        if (buttonsToDestroy != null)
        {
            foreach (PanicButton button in buttonsToDestroy)
            {
                DestroyButton(button);
            }
        }

        GetAllValidHelpers();
    }
    
    private void GetAllValidHelpers()
    {
        // Unscaled time keeps the half-second throttle working when timeScale is zero or changed.
        float time = Time.unscaledTime;
        if (time < nextHelperUpdate)
            return;

        if (!character.isNPC)
        {
            GetConsumables();
            GetHelperAbilities();
        }
        else
        {
            GetOffensiveAbilities();
        }

        nextHelperUpdate = time + HelperUpdateInterval;
    }

    private void GetConsumables()
    {
        // Consumables are offered only to a player character owned by the local player.
        if (character.isNPC || !((Character)character).IsOwnedByLocalPlayer())
            return;
        
        List<InventoryItem> items = Singleton<InventoryManager>.instance.GetMiscItems(MiscItemType.consumable);

        List<PanicButton> newButtons = null;
        // The foreach casts each misc item to InventoryConsumableMiscItem.
        foreach (InventoryConsumableMiscItem consumable in items)
        {
            ConsumableHandler handler = consumable.consumableStats.usage;
            bool alreadyAdded = false;
            if (!handler.panicConsumable || !handler.IsUsableBy((Character)character))
                continue;

            // ButtonContainsConsumable also attaches this item to a button of the same kind.
            // Buttons created earlier in this pass are checked too, so two items of one consumable
            // type share a button.
            foreach (PanicButton button in buttons)
            {
                if (ButtonContainsConsumable(button, consumable))
                {
                    alreadyAdded = true;
                    break;
                }
            }

            if (!alreadyAdded && newButtons != null)
            {
                foreach (PanicButton button in newButtons)
                {
                    if (ButtonContainsConsumable(button, consumable))
                    {
                        alreadyAdded = true;
                        break;
                    }
                }
            }
            
            if (!alreadyAdded) // if the concrete consumable doesn't exist on a panic button yet
            {
                PanicConsumable helper = new PanicConsumable(consumable);
                PanicButton button = InstantiateButton();
                button.AddHelper(helper);
                if (newButtons == null)
                    newButtons = new List<PanicButton>();
                newButtons.Add(button);
            }
        }

        if (newButtons != null)
        {
            // New buttons are collected separately and appended only after the loop.
            buttons.AddRange(newButtons);
        }
    }

    private void GetHelperAbilities()
    {
        // Unlike consumables, ability buttons go into buttons at once, so a later ability of the
        // same kind joins the earlier button.
        foreach(Character c in LandingPartyHandler.instance.party.members)
        {
            // Skips dead or incapacitated allies and the entity itself, whose own abilities are
            // handled below.
            if (c.dead || c.incapacitated || c == character)
                continue;

            for (int i = 0, cnt = c.abilityArray.Length; i < cnt; i++)
            {
                CharacterAbilityHandler ability = c.abilityArray[i];
                bool alreadyAdded = false;
                if (ability == null || !ability.IsHelpfulFor(character))
                    continue;

                foreach (PanicButton button in buttons)
                {
                    if (ButtonContainsAbility(button, ability))
                    {
                        alreadyAdded = true;
                        break;
                    }
                }

                if (!alreadyAdded)
                {
                    PanicAbility helper = new PanicAbility(ability);
                    PanicButton button = InstantiateButton();
                    button.AddHelper(helper);
                    buttons.Add(button);
                }

            }
        }

        Character p = (Character) character;
        // The entity's own abilities are offered only when the local player owns it.
        if (p.IsOwnedByLocalPlayer()) // 'self-use' ability
        {
            for (int i = 0, cnt = p.abilityArray.Length; i < cnt; i++)
            {
                CharacterAbilityHandler ability = p.abilityArray[i];
                bool alreadyAdded = false;
                if (ability == null || !ability.IsHelpfulFor(character))
                    continue;

                foreach (PanicButton button in buttons)
                {
                    if (ButtonContainsAbility(button, ability))
                    {
                        alreadyAdded = true;
                        break;
                    }
                }

                if (!alreadyAdded)
                {
                    PanicAbility helper = new PanicAbility(ability);
                    PanicButton button = InstantiateButton();
                    button.AddHelper(helper);
                    buttons.Add(button);
                }
            }
        }
    }
    
    /// <summary>
    /// For an NPC, allies' abilities that IsHelpfulFor accepts against the NPC are offered, so the
    /// same check picks offensive uses.
    /// </summary>
    private void GetOffensiveAbilities()
    {
        foreach (Character c in LandingPartyHandler.instance.party.members)
        {
            if (c.dead || c.incapacitated || c == character)
                continue;

            for (int i = 0, cnt = c.abilityArray.Length; i < cnt; i++)
            {
                CharacterAbilityHandler ability = c.abilityArray[i];
                bool alreadyAdded = false;
                if (ability == null || !ability.IsHelpfulFor(character))
                    continue;

                foreach (PanicButton button in buttons)
                {
                    if (ButtonContainsAbility(button, ability))
                    {
                        alreadyAdded = true;
                        break;
                    }
                }

                if (!alreadyAdded)
                {
                    PanicAbility helper = new PanicAbility(ability);
                    PanicButton button = InstantiateButton();
                    button.AddHelper(helper);
                    buttons.Add(button);
                }

            }
        }
    }

    /// <summary>
    /// A button holds helpers of one kind, judged by its first helper. A match returns true and
    /// adds the item as a new helper if that exact item is not yet on the button. Other helpers are
    /// cast to PanicConsumable, which relies on buttons not mixing types.
    /// </summary>
    private bool ButtonContainsConsumable(PanicButton button, InventoryConsumableMiscItem consumable)
    {
        if (button.helpers[0].type != PanicHelper.Type.consumable)
            return false;

        if (!((PanicConsumable) button.helpers[0]).HasSameTypeAs(consumable))
            return false;

        PanicHelper helper = button.helpers.Find(h => ((PanicConsumable) h).IsSameAs(consumable));
        if (helper == null)
        {
            helper = new PanicConsumable(consumable);
            button.AddHelper(helper);
        }

        return true;
    }

    /// <summary>
    /// Same as the consumable check, matched on the ability kind; returns true and adds this
    /// ability instance if the button lacks it.
    /// </summary>
    private bool ButtonContainsAbility(PanicButton button, CharacterAbilityHandler ability)
    {
        if (button.helpers[0].type != PanicHelper.Type.ability)
            return false;

        if (!((PanicAbility) button.helpers[0]).HasSameTypeAs(ability))
            return false;

        PanicHelper helper = button.helpers.Find(h => ((PanicAbility) h).IsSameAs(ability));
        if (helper == null)
        {
            helper = new PanicAbility(ability);
            button.AddHelper(helper);
        }

        return true;
    }

    /// <summary>
    /// The button is bound to the entity and has hover forwarding, but it has no helper yet and is
    /// not in buttons. Callers add a helper before any check reads helpers[0].
    /// </summary>
    private PanicButton InstantiateButton()
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, buttonPrefab);
        PanicButton button = go.GetComponent<PanicButton>();
        button.SetCharacter(character);

        UIEventForwarder eventForwarder = button.button.GetComponent<UIEventForwarder>();
        eventForwarder.OnHoverEvent += OnButtonHover;

        ResizeBackground();
        return button;
    }

    private void DestroyButton(PanicButton button)
    {
        buttons.Remove(button);
        NGUITools.Destroy(button.gameObject);
        ResizeBackground();

        // Clears the button hover flag because the hovered button may be the one just removed.
        OnButtonHover(false);
    }

    private void ResizeBackground()
    {
        grid.Reposition();
        // For example, a cellHeight of 40 and 3 children give 28 + 120 = 148; with no children it
        // still sizes for one row, 68.
        background.topAnchor.absolute = 28 + Mathf.Max(1, grid.transform.childCount)*((int)grid.cellHeight);
    }

    /// <summary>
    /// A null entity hides the bar. Otherwise the bar, lights, line and balls are styled as
    /// offensive for an NPC or panic for a player. The offset clears the entity's height: a height
    /// of 1 gives 1.27, or 1.39 for a bounty target.
    /// </summary>
    public void SetParent(GameEntity dude)
    {
        character = dude;
        charTransform = dude == null ? null : dude.transform;
  
        if (dude == null)
        {
            ToggleVisible(false);
        }
        else
        {
            background.spriteName = dude.isNPC ? "Emergent Skill Bar" : "Emergency bar";
            lights.enabled = !dude.isNPC;

            Color lineColour = dude.isNPC ? offensiveLineColour : panicLineColour;
            line.SetColors(lineColour, lineColour);

            Color ballColour = dude.isNPC ? offensiveBallColour : panicBallColour;
            for (int i = 0; i < balls.Length; i++)
            {
                balls[i].color = ballColour;
            }

            offset.y = dude.IsBountyTarget ? (dude.entityHeight + 0.39f) : (dude.entityHeight + 0.27f);
        }
    }

    public void DestroySelf()
    {
        NGUITools.Destroy(gameObject);
    }

    /// <summary>
    /// Eases localPosition over 0.15 seconds toward the entity's screen point, measured in whole
    /// pixels from the screen centre and recomputed each frame so a moving entity is followed.
    /// Short moves run faster: a distance of 40 gives 0.15 - 0.05 * 0.4 = 0.13 seconds. A new hover
    /// or hiding stops the move.
    /// </summary>
    private IEnumerator LerpBackToPosition()
    {
        float time = 0f;
        float lerpTime = 0.15f;
        Vector3 start = myTransform.localPosition;
        Vector3 pos = charTransform.position;
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos + offset) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Vector3 screenCenter = new Vector3(screenPos.x, screenPos.y, screenPos.z);
        // end is used only to measure the distance that sets the duration.
        Vector3 end = new Vector3((int)screenCenter.x, (int)screenCenter.y, (int)screenCenter.z);

        float distance = (end - start).magnitude;
        if (distance < 100f)
        {
            lerpTime -= 0.05f*Mathf.Clamp01(distance/100f);
        }

        isLerping = true;
        do
        {
            if (isHovered || !isVisible)
            {
                isLerping = false;
                yield break;
            }

            time += Time.unscaledDeltaTime;

            pos = charTransform.position;
            screenPos = Camera.main.WorldToScreenPoint(pos + offset) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            screenCenter = new Vector3(screenPos.x, screenPos.y, screenPos.z);
            Vector3 target = new Vector3((int)screenCenter.x, (int)screenCenter.y, (int)screenCenter.z);

            myTransform.localPosition = Vector3.Lerp(start, target, time / lerpTime);
            yield return null;
        } while (time < lerpTime);

        isLerping = false;
    }

    /// <summary>
    /// Ignored while hidden. Entering sets isHovered; leaving only clears the bar flag, and Update
    /// decides when the hover as a whole has ended.
    /// </summary>
    private void OnBarHover(bool over)
    {
        if (!isVisible)
            return;
        isBarHovered = over;

        if (over)
        {
            isHovered = true;
            ToggleLineVisible(true);
        }
    }

    private void OnButtonHover(bool over)
    {
        if (!isVisible)
            return;
        isButtonHovered = over;

        if (over)
        {
            isHovered = true;
            ToggleLineVisible(true);
        }
    }

    /// <summary>
    /// Reversed comparison, so a larger index sorts first.
    /// </summary>
    private int CompareButtons(Transform t1, Transform t2)
    {
        PanicButton x1 = t1.GetComponent<PanicButton>();
        PanicButton x2 = t2.GetComponent<PanicButton>();

        if (x1.index < x2.index)
            return 1;
        if (x1.index > x2.index)
            return -1;
        return 0;

    }
    #endregion
}
