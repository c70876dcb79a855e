/*
 * Drives a screen-space tag that floats over a dropped loot item. SetupItemTag binds the tag to
 * its LootItem, UI camera, tag object and line renderer, and gives it an ID. Once hasStarted is
 * set, each LateUpdate runs a one-time grow-and-slide tween from startPosition to endPosition,
 * then keeps the tag over the item through UpdatePosition, offset by the delta that SetPosition
 * recorded. ShowFor10s makes the label visible, fades it out about ten seconds later and hands the
 * tag to ItemTagHandler.HideTag. TeleportItemToShipInventory sends the parent's item to credits,
 * storage, research, gems or quest handling by type, then destroys the loot object.
 */
using System;
using UnityEngine;

/// <summary>
/// Tags order by their parent item's world y, lowest first; equal heights compare as 0, and ID is
/// kept separately as a tie-breaker for stable sorting.
/// </summary>
public class ItemTag : MonoBehaviour, System.IComparable {
    public delegate void OnCollectItemCB(InventoryItem item);
    /// <summary>
    /// Static, so one subscriber list is shared by every tag; it is raised only from the quest-item
    /// branch of TeleportItemToShipInventory.
    /// </summary>
    public static OnCollectItemCB OnCollectQuestItem;

    /// <summary>
    /// The object that is activated, tweened and repositioned for display; SetPosition moves this
    /// component's own transform instead.
    /// </summary>
    public GameObject goInstance;
    
    public Rect rect;                  // Rect for the tag itself
    public Rect collisionRect;          // Rect that can be changed to accommodate
                                        // for things such as selection increasing the size
                                        // and still keeping it in colliding view.

    LootItem parent;
    
    public UnityEngine.Camera tagCamera;
    public UnityEngine.Vector3 itemTagOffset = UnityEngine.Vector3.zero;
    private bool tagVisible = false;
    /// <summary>
    /// Stays true until the first fade finishes or isVisible is assigned, and is exposed through
    /// firstTimeActivation.
    /// </summary>
    private bool firstTimeActivationInProcess = true;

    // Original screen position, used to determine how the tags have changed.
    public UnityEngine.Vector3 originalScreenPosition;
    
    public UnityEngine.Vector3 sortedPosition;
    public bool toBeRemoved = false;
    
    public UnityEngine.Vector3 unitToCenter;
    
    public UILabel label;
    public UISprite sprite;
    public UISprite specialIcon;
    public UISprite border;
    public UIButton button;
    public UnityEngine.Bounds bounds;
    GameObject collisionObj;
    public int numberOfOverlaps = 0;
    
    public float distanceFromCenter;

    public bool hasStarted;
    
    public ItemTag itemTagComp;
    
    public bool processing;
    
    // Start/Pause positions
    public Vector3 startPosition;
    public Vector3 endPosition;
    
    // Tween calculations
    private float timeSinceTweenStart = 0.0f;
    /// <summary>
    /// Because the tween runs on normalized time, a long move and a short move both finish in this
    /// many seconds.
    /// </summary>
    private float tweenDuration = 0.3f; // zipping takes 0.3s regardless of distance moved
    private bool startPositionTweenStarted = false;
    private bool startPositionTweenEnded = false;
    /// <summary>
    /// One evaluated value serves as both the position lerp weight and the tag's scale, so the
    /// curve shapes both.
    /// </summary>
    public AnimationCurve showUpCurve;
    private float timeActivated;

    public LootItem parentItem {
        get { return parent; }
    }

    public bool isVisible {
        get { return tagVisible; }
        // Assigning true forces the label fully opaque. While the first activation is still in
        // progress, any assignment, false included, also forces full opacity, cancels the pending
        // fade and ends the first-activation state.
        set { 
            tagVisible = value; 
            if(tagVisible)
            label.alpha = 1f;
            
            if (firstTimeActivationInProcess)
            {
                label.alpha = 1f;
                // Stopping by name works here because ShowFor10s starts the coroutine with the
                // same string name.
                StopCoroutine("FadeAfter10s");
                processingCoroutine = false;
                firstTimeActivationInProcess = false;
            }
            
        }
    }

    LineRenderer lineRenderer;

    public LineRenderer line {
        get { return lineRenderer; }
    }
    /// <summary>
    /// Set by a non-forced ShowFor10s call so that repeated calls don't restart the timer; cleared
    /// when the fade finishes.
    /// </summary>
    private bool firstActivationStarted;

    private bool processingCoroutine;

    public bool coroutineActive {
        get {return processingCoroutine;}
    }
    
    public bool firstTimeActivation {
        get {return firstTimeActivationInProcess;}
    }

    // ID for stable sorting.
    public int ID;
    public bool toBeDestroyed;

    /// <summary>
    /// Static counter shared by all tags; each SetupItemTag takes the current value and increments
    /// it, so IDs go 0, 1, 2 in setup order.
    /// </summary>
    public static int count = 0;

    // position stuff.
    public Vector3 oldPosition;
    public Vector3 nextPosition;

    /// <summary>
    /// Without forceShow, a second call during a running show returns at once. With forceShow, the
    /// guard is skipped and the ten-second timer restarts from now. An inactive tag is activated
    /// and positioned before the label is shown.
    /// </summary>
    public void ShowFor10s(bool forceShow = false) {
        if (!forceShow) {
            if (firstActivationStarted) {
                return;
            }
            firstActivationStarted = true;
        }

        if (!goInstance.activeInHierarchy) {
            goInstance.SetActive(true);
            UpdatePosition();
        }

        label.alpha = 1f;
        StopCoroutine("FadeAfter10s");
        processingCoroutine = false;

        tagVisible = true;
        StartCoroutine("FadeAfter10s");
        
    }

    /// <summary>
    /// Waits ten seconds, then lowers alpha by each frame's deltaTime, so the label fades linearly
    /// over about one second; at 60 fps, about 0.017 per frame.
    /// </summary>
    System.Collections.IEnumerator FadeAfter10s()
    {
        // fade after 10s.
        processingCoroutine = true;
        yield return new WaitForSeconds(10f);
        float timeElapsed = 0f;
        do
        {
            timeElapsed += Time.deltaTime;
            label.alpha = 1f - timeElapsed;

            yield return null;
        }
        while (timeElapsed < 1f);

        firstTimeActivationInProcess = false;
        
        // Tags already marked for destruction are not handed back to the handler to hide.
        if (!toBeDestroyed)
        {
            ItemTagHandler.instance.HideTag(this);
        }

        firstActivationStarted = false;

        processingCoroutine = false;

    }
    // Sorting.
    public int CompareTo(System.Object obj) {
        // The argument is cast with as and then used directly, so callers must pass only ItemTag
        // instances whose parentItem is set.
        ItemTag other = obj as ItemTag;
        if (other.parentItem.transform.position.y < parentItem.transform.position.y) return 1;
        if (other.parentItem.transform.position.y > parentItem.transform.position.y) return -1;
        return 0;
    }

    

    /// <summary>
    /// The caller must assign sprite and label, and parentItem and its item must be non-null,
    /// because both are dereferenced unconditionally further down.
    /// </summary>
    public void SetupItemTag(LootItem parentItem, GameObject prefab, GameObject tagObject, LineRenderer LR) {

        tagCamera = NGUITools.FindCameraForLayer(prefab.layer);

        goInstance = tagObject;
        parent = parentItem;
        originalScreenPosition = tagCamera.WorldToScreenPoint(parentItem.transform.position);
        nextPosition = originalScreenPosition;
        lineRenderer = LR;

        sprite.depth = 3;
        label.depth = 4;
        if (specialIcon != null && parentItem != null) {
            if (parentItem.item != null) {
                specialIcon.depth = 4;
                // The five checks are independent, and a misc item has one miscType, so at most
                // one icon is set; any other type leaves spriteName unchanged.
                if (parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parentItem.item).stats.miscType == MiscItemType.questItem) {
                    specialIcon.spriteName = "QuestItem";
                }

                if (parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parentItem.item).stats.miscType == MiscItemType.alienItem) {
                    specialIcon.spriteName = "Research";
                }

                if (parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parentItem.item).stats.miscType == MiscItemType.matterPacket) {
                    specialIcon.spriteName = "Matter";
                }

                if (parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parentItem.item).stats.miscType == MiscItemType.fuelPacket) {
                    specialIcon.spriteName = "Fuel";
                }

                if (parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parentItem.item).stats.miscType == MiscItemType.consumable) {
                    specialIcon.spriteName = "Consumable";
                }
            }

        }

        if (border != null) {
            border.depth = 5;
        }
        parentItem.readyToBeCollected = true;
        
        // The quality table holds 0–255 channels, so dividing scales them to 0–1, and alpha is
        // then forced to 1; for example, 255,128,0 becomes 1,0.502,0.
        Color c = ItemQualityColors.Colors[(int)parentItem.item.actualQuality] / 255;
        c.a = 1;
        parentItem.nirppu.startColor = c;
        ID = count++;
    }

    /// <summary>
    /// Draws a two-point line from the tag to its item. The tag's UI-camera screen position is
    /// projected back into main-camera world space so that both endpoints share one space, and z is
    /// pinned to -8 on both.
    /// </summary>
    private void LineRendererChangeItem() {
        if (parentItem == null) {
            return;
        }

        Vector3 tag = parentItem.transform.position;
        tag.z = -8;

        // calculating back from tag position and centering the origin
        Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);
        Vector3 a = camera.WorldToScreenPoint(goInstance.transform.position);
        Vector3 tagTranslatedBack = UnityEngine.Camera.main.ScreenToWorldPoint(a);

        Vector3 Ast = tagTranslatedBack;
        Ast.z = -8;
        lineRenderer.enabled = true;

        int index = 0;

        // The vertex count grows before each SetPosition, ending at two vertices: tag first, item
        // second.
        lineRenderer.SetVertexCount(index + 1);
        lineRenderer.SetPosition(index, Ast);
        index++;

        lineRenderer.SetVertexCount(index + 1);
        lineRenderer.SetPosition(index, tag);

    }


    /// <summary>
    /// On hover-in, the line is drawn and the item becomes the outline target; hover-out only hides
    /// the line, and the outline target is left unchanged.
    /// </summary>
    public void OnHover(bool hovered) {
        if (hovered) {
            LineRendererChangeItem();
            MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(parentItem.outline);
        } else {
            lineRenderer.enabled = false;
           
        }
    }

    /// <summary>
    /// After a branch has run, the loot object is destroyed. Each storage-full branch returns early
    /// with an error, so the item stays in the world and can be collected again later. Once
    /// destroyed, parent is null and later calls return at the top.
    /// </summary>
    public void TeleportItemToShipInventory() {
        if (parent == null) {
            return;
        }
        if (Singleton<InventoryManager>.instance != null) {
            if (parent == null || parent.item == null) {
                Debug.LogError("Parent item == null!");
            }
            // Credits are paid to the ship, with a sound, a floating label and the combat counter,
            // and are never stored as an item.
            if (parent.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.credits)
            {
                int amount = ((CreditsMiscItem)((InventoryCreditsMiscItem)parent.item).stats).creditsBaseAmount;
                MonoSingletonMultiScene<GameManager>.instance.ship.AddCredits(amount);
                AudioHandler.instance.PlaySoundFromGO(parent.gameObject, CombatSound.pickupMoney);
                MessageDisplay.instance.AddMoneyLabel(parent.gameObject, "+" + amount, 0.55f);
                CombatMoneyCounter.instance.AddMoney(amount);
            }
            else if (parent.item.type == InventoryItem.Type.misc && 
                (((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.consumable ||
                ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.shipConsumable ||
                ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.shipModule)) {
                // A refusal needs both conditions, so a full storage still accepts any item that
                // CanShipStorageFitItem approves.
                if (Singleton<InventoryManager>.instance.IsShipStorageFull && !Singleton<InventoryManager>.instance.CanShipStorageFitItem(parent.item))
                {
                    SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Can't teleport item, ship storage is full!"));
                    return;
                }

                Singleton<InventoryManager>.instance.AddToInventory(parent.item);
                SkillBar.instance.UpdateConsumables();
            }
            else if (parent.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.abyssGem) {
                InventoryAbyssGemMiscItem inventoryAbyssGemMiscItem = (InventoryAbyssGemMiscItem)parent.item;
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                    MonoSingletonMultiScene<GameManager>.instance.gems.OnGemPickedUp(inventoryAbyssGemMiscItem.gemStats.gemType);
                }
            }
            else if (parent.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.questItem) {
                
                // Subscribers and the event counter are notified before storage placement, and the
                // collectible handler after it.
                if (OnCollectQuestItem != null)
                {
                    OnCollectQuestItem(parent.item);
                }

                ItemTagHandler.instance.TryIncrementItemCounterForEvents(parent.item.baseName);

                // Only quest items flagged for the ship inventory are stored, in the unidentified
                // list or the inventory depending on their state.
                if (((QuestMiscItem)((InventoryMiscItem)parent.item).stats).shownInShipInventory) {
                    if (parent.item.unidentified) {
                        Singleton<InventoryManager>.instance.AddToUnidentifiedItems(parent.item);

                    } else {
                        Singleton<InventoryManager>.instance.AddToInventory(parent.item);
                    }
                }
                InventoryQuestMiscItem questItem = parent.item as InventoryQuestMiscItem;
                
                if (questItem != null) {
                    if (questItem.IsQuestCollectible()) {
                        questItem.itemHandler.OnItemCollected(questItem, false);
                    }
                }

            } else {
                
                // Non-misc items with quality index below 4 become identified on pickup; for
                // example, index 3 is identified, while index 4 or higher keeps its unidentified
                // flag. Fuel and matter packets are always identified.
                if (parent.item.type != InventoryItem.Type.misc) {
                    if ((int)parent.item.actualQuality < 4) {
                        parent.item.unidentified = false;
                    }
                } else if (parent.item.type == InventoryItem.Type.misc) {
                    if (((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.fuelPacket || ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.matterPacket) {
                        parent.item.unidentified = false;
                    }
                }

                // Unidentified items go to research storage, and identified ones to ship storage.
                if (parent.item.unidentified) {
                    if (Singleton<InventoryManager>.instance.IsResearchStorageFull)
                    {
                        SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Can't teleport item, research lab storage is full!"));
                        return;
                    }
                    Singleton<InventoryManager>.instance.AddToUnidentifiedItems(parent.item);
                    if (parent.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)parent.item).stats.miscType == MiscItemType.alienItem) {
                        NotifyParticleSystem.instance.CreateTrail(gameObject, SkillBar.instance.rpLabel, NotifyParticleSystem.Effects.Research);
                        InventoryAlienMiscItem inventoryAlienMiscItem = (InventoryAlienMiscItem)parent.item;
                        // A guaranteed alien drop lowers the map's count of artifacts still to be
                        // generated.
                        if (inventoryAlienMiscItem.isGuarateedDrop) {
                            Singleton<MapManager>.instance.map.artifactsToBeGenerated--;
                        }
                    }
                    // If the in-game inventory is open, Show is called again, presumably so that
                    // it lists the new entry.
                    if (InGameInventoryHandler.instance.IsVisible) {
                        InGameInventoryHandler.instance.Show();
                    }
                } else {
                    if (Singleton<InventoryManager>.instance.IsShipStorageFull && !Singleton<InventoryManager>.instance.CanShipStorageFitItem(parent.item))
                    {
                        SkillBar.instance.DisplayError(Language.GetTranslationByOriginal("Can't teleport item, ship storage is full!"));
                        return;
                    }
                    Singleton<InventoryManager>.instance.AddToInventory(parent.item);
                }
                
                ItemTagHandler.instance.TryIncrementItemCounterForEvents(parent.item.baseName);

            }

        }
        // Clearing parent stops UpdatePosition and UpdateStartPositionTween from reading the
        // destroyed item.
        if (parent != null) {
            parent.CreateEffectAndDestroyItem();
            parent = null;
        }
    }

    // Set instance position with current world position
    public void ResetPosition() {
        // Converts the item's screen position into coordinates centred on the screen; for example,
        // on 1920×1080 a point at 1000,600 becomes 40,60 before DPI adjustment, and z is
        // truncated.
        Vector3 itemTagPosition = UnityEngine.Camera.main.WorldToScreenPoint(parentItem.transform.position) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Vector3 adjusted = new Vector3(NGUIMath.AdjustByDPI(itemTagPosition.x), NGUIMath.AdjustByDPI(itemTagPosition.y), (int)itemTagPosition.z);
        SetPosition(adjusted.x, adjusted.y);
    }

    /// <summary>
    /// The item's screen position minus the tag's last placed position; UpdatePosition subtracts it
    /// so that the tag keeps that offset.
    /// </summary>
    Vector3 lastSetDeltaScreenSpace;

    /// <summary>
    /// Moves the tag only after hasStarted is set, but the delta is recorded on every call. Before
    /// start, nextPosition keeps its earlier value, which is originalScreenPosition after setup.
    /// </summary>
    public void SetPosition(float x, float y) {
        if (hasStarted) {
            
            nextPosition = new Vector3(x, y, -8);
            // The collision rect is resized to the sprite only when the widths differ, then
            // centred on x,y; for example, width 100 at x 40 gives rect.x -10.
            if (collisionRect.width != sprite.localSize.x) {
                collisionRect.width = sprite.localSize.x;
                collisionRect.height = sprite.localSize.y;
            }
            
            collisionRect.x = x - collisionRect.width / 2;
            collisionRect.y = y - collisionRect.height / 2;

            Camera uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            Vector3 worldPosition = uiCamera.ScreenToWorldPoint(nextPosition);

            transform.position =  new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
        }
        lastSetDeltaScreenSpace = UnityEngine.Camera.main.WorldToScreenPoint(parentItem.transform.position) - nextPosition;
    }

    /// <summary>
    /// Keeps the tag at the item's current screen position minus the recorded delta; for example,
    /// with the item at 500,300 and a delta of 5,-3, the tag goes to 495,303.
    /// </summary>
    public void UpdatePosition() {
        if (parent == null) {
            return;
        }
        Vector3 screenPosition = UnityEngine.Camera.main.WorldToScreenPoint(parentItem.transform.position) ;
        // Adjust the position of the image with the difference in screen space of the lastset position and the parent position
        // (for example: because of screenshake the screen position of this tag shouldn't have changed but because of the screen shake the position
        //  in world space did change and it would mean that the tags get updated and move (which looks bad)
        screenPosition -= lastSetDeltaScreenSpace;

        if (hasStarted) {
           
            nextPosition = new Vector3(screenPosition.x, screenPosition.y, -8);
            // Same sizing and centring as in SetPosition, applied to the delta-corrected point.
            if (collisionRect.width != sprite.localSize.x) {
                collisionRect.width = sprite.localSize.x;
                collisionRect.height = sprite.localSize.y;
            }
            collisionRect.x = screenPosition.x - collisionRect.width / 2;
            collisionRect.y = screenPosition.y - collisionRect.height / 2;
            

            // A tween to move from start to end is taking place, postpone setting the actual position of the object, the tween will do this
            if (startPositionTweenEnded) {
                Camera camera210 = NGUITools.FindCameraForLayer(goInstance.layer);
                Vector3 v1 = camera210.ScreenToWorldPoint(screenPosition);
                goInstance.transform.position = new Vector3(v1.x, v1.y, goInstance.transform.position.z);
            }
            

        }
    }

    public void SetUnitToCenter(Vector3 UtC) {
        unitToCenter = UtC;
    }

    void Start() {
    }

    /// <summary>
    /// Adds the item's screen drift since setup to the interpolated point, so the tween follows an
    /// item that moves or a camera that pans; for example, an item now 10 px right of
    /// originalScreenPosition shifts every tween frame 10 px right.
    /// </summary>
    void UpdateStartPositionTween() {
        if (parent == null) {
            return;
        }
        Vector3 itemTagPosition = UnityEngine.Camera.main.WorldToScreenPoint(parentItem.transform.position);
        Vector3 adjusted = itemTagPosition - originalScreenPosition;

        // Calculate in/out position
        timeSinceTweenStart += Time.deltaTime;
        float lerpWeight = showUpCurve.Evaluate(timeSinceTweenStart / tweenDuration);
        Vector3 targetScreenPosition = (1 - lerpWeight) * startPosition + lerpWeight * endPosition + adjusted;

        Camera camera = NGUITools.FindCameraForLayer(goInstance.layer);
        Vector3 worldPosition = camera.ScreenToWorldPoint(targetScreenPosition);

        goInstance.transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);


        // Because the scale equals the curve weight, the tag grows as it slides in.
        goInstance.transform.localScale = new UnityEngine.Vector3(lerpWeight, lerpWeight, 1f);
        // Stop the move
        if (timeSinceTweenStart > tweenDuration) {
            startPositionTweenEnded = true;
            goInstance.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
        }
    }
    public void OnDestroy() {
    }

    /// <summary>
    /// Runs after every Update of the frame, so the positions read here reflect this frame's
    /// movement.
    /// </summary>
    void LateUpdate() {
        if (hasStarted) {

            if (hasStarted) {
                UpdatePosition();
            }

            // The tween starts on the first frame that hasStarted is true and runs every frame
            // until it ends.
            if (!startPositionTweenStarted) {
                startPositionTweenStarted = true;
            }

            if (startPositionTweenStarted && !startPositionTweenEnded) {
                UpdateStartPositionTween();
            }
        }
    }
}
