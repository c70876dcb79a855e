/*
 * Drives a pooled NGUI number label that pops up over a GameEntity or a world point and then
 * fades. SetupDroplet places it from the projected world position and restarts its tweens.
 * AddDamage adds to the shown amount and restarts the animation. Update runs a timer that either
 * starts a final rise-and-fade phase or deactivates the object, handing it back to MessageDisplay
 * when it belongs to an entity. LateUpdate re-projects the position each frame so the label tracks
 * its owner while the camera or the entity moves.
 */
using UnityEngine;

public class DropletLabelController : MonoBehaviour
{
    protected float timeSinceStartup = 0;
    /// <summary>
    /// Seconds the label lives after each setup or restart before Update either ends it or moves it
    /// to the final phase.
    /// </summary>
    protected float duration = .65f;
    protected Vector3 veloCity;
    /// <summary>
    /// Shared by every instance; each SetupDroplet call stamps ID with the current value and then
    /// increments it.
    /// </summary>
    protected static int newID = 0;
    protected int ID = 0;
    public TweenScale scaleTweener;
    public TweenPosition positionTweener;
    public TweenAlpha alphaTweener;
    protected bool hasLolled = false;
    public UILabel label;
    private Vector3 worldPos;

    private Vector3 scaleTweenerFromOriginal;
    private Vector3 scaleTweenerToOriginal;
    private bool scaleTweenerOriginalsCaptured = false;

    public float displayDamage;
    public GameEntity ownerEntity;
    public Vector3 worldOffset;
    public Color defaultColor;
    public bool damageAdded;
    public bool displayCrit;
    /// <summary>
    /// Set to 1 by the entity overload of SetupDroplet and to 0 by the position overload. Update
    /// counts it down. Once it falls below zero it triggers FinalPhase. If it is still positive
    /// when duration runs out, a label that received damage enters FinalPhase instead of closing.
    /// </summary>
    public float additionDuration = 1.0f;

    // The tween ends are read once, on the first setup, so the intensity scaling in SetupDroplet
    // does not compound across reuse.
    private void CaptureScaleTweenerOriginals()
    {
        if (!scaleTweenerOriginalsCaptured)
        {
            scaleTweenerFromOriginal = scaleTweener.from;
            scaleTweenerToOriginal = scaleTweener.to;
            scaleTweenerOriginalsCaptured = true;
        }
    }

    /// <summary>
    /// Intensity multiplies the captured tween ends: an original 'to' of (1,1,1) with intensity 1.5
    /// gives (1.5,1.5,1.5), which is applied at once as the starting scale.
    /// </summary>
    public virtual void SetupDroplet(GameEntity ownerEntity, Vector3 velocity, float intensity = 1, bool isCrit = false)
    {
        CaptureScaleTweenerOriginals();
        timeSinceStartup = 0;
        damageAdded = false;

        this.ownerEntity = ownerEntity;

        //  Randomize #s to position of damage cloud to appear more spread out
        float scale = .04f;
        // A jitter of up to 0.04 world units on x and y keeps several labels on one entity from
        // stacking exactly on top of each other.
        worldOffset = new Vector3(Random.Range(-scale, scale), Random.Range(-scale, scale), 0);

        worldOffset += new Vector3(0, ownerEntity.entityHeight / 2, 0);

        worldPos = ownerEntity.transform.position + worldOffset;

        // Subtracting half the screen size measures the position from the screen centre instead of
        // the bottom-left corner, before AdjustByDPI scales it for NGUI.
        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos) - new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        Vector3 localPos = new Vector3(NGUIMath.AdjustByDPI(screenPos.x), NGUIMath.AdjustByDPI(screenPos.y), (int)screenPos.z);
        localPos.z = -8;

        if (positionTweener != null)
        {
            positionTweener.from = Vector3.zero;
            positionTweener.to = new Vector3(0, 20f, 0);
            if (isCrit)
            {
                Vector3 dir = Vector3.up;
                // Rotating straight up about z by 45 to 315 degrees sends a crit in a random
                // direction at least 45 degrees away from vertical.
                Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(45.0f, 315.0f)));
                dir = rotation * dir;
                // Distance grows with entity height and is clamped to 50..100: height 0.5 gives
                // 75, and height 1 gives 150, which clamps to 100.
                float mag = Mathf.Clamp(150f * ownerEntity.entityHeight, 50, 100);
                dir.Scale(new Vector3(mag, mag, 0));
                positionTweener.to = dir;
            }
            positionTweener.ResetToBeginning();
            positionTweener.PlayForward();
        }
        transform.localPosition = localPos;

        veloCity = velocity;
        scaleTweener.to = scaleTweenerToOriginal * intensity;
        scaleTweener.from = scaleTweenerFromOriginal * intensity;
        scaleTweener.transform.localScale = scaleTweener.to;

        additionDuration = 1.0f;

        if (isCrit)
        {
            label.depth = 2;
        }
        else
        {
            label.depth = 0;
        }

        // Only z is forced to 1; x and y keep the object's current scale.
        Vector3 newScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
        transform.localScale = newScale;

        displayDamage = 0;
        ID = newID++;
    }

    /// <summary>
    /// Position variant with no owner. LateUpdate keeps the label at the fixed world point, and
    /// Update deactivates it without returning it to MessageDisplay. Because additionDuration is 0,
    /// the countdown never leads it into the final phase.
    /// </summary>
    public virtual void SetupDroplet(Vector3 worldPosition, Vector3 velocity, float intensity = 1)
    {
        CaptureScaleTweenerOriginals();
        timeSinceStartup = 0;

        ownerEntity = null;

        // Randomize #s to position of damage cloud to appear more spread out
        float scale = .04f;
        worldOffset = new Vector3(Random.Range(-scale, scale), Random.Range(-scale, scale), 0);

        worldPos = worldPosition + worldOffset;

        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos) - new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        Vector3 localPos = new Vector3(NGUIMath.AdjustByDPI(screenPos.x), NGUIMath.AdjustByDPI(screenPos.y), (int)screenPos.z);
        localPos.z = -8;

        if (positionTweener != null)
        {
            positionTweener.from = Vector3.zero;
            positionTweener.to = new Vector3(0, 20f, 0);
            positionTweener.ResetToBeginning();
            positionTweener.PlayForward();
        }
        transform.localPosition = localPos;

        veloCity = velocity;
        scaleTweener.to = scaleTweenerToOriginal * intensity;
        scaleTweener.from = scaleTweenerFromOriginal * intensity;

        additionDuration = 0;

        label.depth = 0;

        Vector3 newScale = new Vector3(transform.localScale.x, transform.localScale.y, 1);
        transform.localScale = newScale;

        displayDamage = 0;
        ID = newID++;
    }

    public virtual void Start()
    {

    }

    /// <summary>
    /// Amounts add up across calls: 120 and then 35.6 shows "156", since N0 rounds to whole units
    /// with group separators. Any pending crit colour is dropped, and the restarted timer extends
    /// the label's life with each hit.
    /// </summary>
    public void AddDamage(float damage)
    {
        displayDamage += damage;
        label.text = displayDamage.ToString("N0");
        ResetAnimation();
        if (displayCrit)
        {
            displayCrit = false;
            label.color = defaultColor;
        }
        damageAdded = true;
    }

    //  Resets all tweeners
    private void ResetAnimation()
    {
        timeSinceStartup = 0;
        if (positionTweener != null)
        {
            positionTweener.enabled = false;
        }

        if (scaleTweener != null)
        {
            scaleTweener.ResetToBeginning();
            scaleTweener.to = scaleTweenerToOriginal;
            scaleTweener.from = scaleTweenerFromOriginal;
            scaleTweener.PlayForward();
        }

        if (alphaTweener != null)
        {
            alphaTweener.ResetToBeginning();
            alphaTweener.PlayForward();
            alphaTweener.enabled = false;
        }

    }

    /// <summary>
    /// Final rise and fade: moves the label 30 units up from its current local position, freezes
    /// scale and plays alpha. Zeroing additionDuration means the countdown cannot trigger this
    /// phase again.
    /// </summary>
    private void FinalPhase(bool resetAnimation = true)
    {
        if(resetAnimation)
        {
            ResetAnimation();
        }
        label.color = defaultColor;
        timeSinceStartup = 0;
        positionTweener.from = label.transform.localPosition;
        positionTweener.to = label.transform.localPosition + new Vector3(0, 30, 0);
        positionTweener.ResetToBeginning();
        positionTweener.PlayForward();
        scaleTweener.enabled = false;
        alphaTweener.ResetToBeginning();
        alphaTweener.PlayForward();
        additionDuration = 0;
    }

    public void DisplayCrit()
    {
        displayCrit = true;
        label.color = Color.yellow;
    }

    /// <summary>
    /// For an entity label with no hits, the timer passes 0.65 while additionDuration is still
    /// about 0.35, but damageAdded is false, so the object is deactivated. If AddDamage ran,
    /// FinalPhase(false) restarts the timer instead, and the label closes 0.65 seconds later
    /// because additionDuration is then 0.
    /// </summary>
    public virtual void Update()
    {
        timeSinceStartup += Time.deltaTime;
        if(additionDuration > 0)
        {
            additionDuration -= Time.deltaTime;
        }
        // Reached when AddDamage keeps restarting the timer long enough for the one-second
        // countdown to pass zero.
        if(additionDuration < 0)
        {
            FinalPhase();
        }
        if (timeSinceStartup > .13f && !hasLolled)
        {
            hasLolled = true;
        }

        if (duration < timeSinceStartup)
        {
            if (additionDuration > 0 && damageAdded)
            {
                FinalPhase(false);
            }
            else
            {
                if(ownerEntity != null)
                {
                    // Entity-owned labels are handed back to MessageDisplay before deactivating,
                    // while position labels are simply switched off.
                    MessageDisplay.instance.RecycleDamageLabelForEntity(ownerEntity, this);
                }
                gameObject.SetActive(false);
            }
        }
    }

    public void LateUpdate()
    {
        // Once the lifetime has run out, the label is no longer re-projected.
        if (duration < timeSinceStartup)
        {
            return;
        }

        //  NGUI Label Codes

        if (ownerEntity != null)
        {
            // Re-reading the owner's position every frame keeps the label, with its jitter and
            // height offset, attached to a moving entity.
            worldPos = ownerEntity.transform.position + worldOffset;
        }
        
        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos) - new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
        Vector3 localPos = new Vector3(NGUIMath.AdjustByDPI(screenPos.x), NGUIMath.AdjustByDPI(screenPos.y), (int)screenPos.z);
        localPos.z = -8;
        transform.localPosition = localPos;
    }
}
