/*
 * Draws a two-point line between a caster and an optional receiver, or between fixed world points,
 * and animates it every frame. Each material's texture scrolls at its own speed and is tiled along
 * the beam's length. The alpha fades in or out once fadeTime is positive. CreateBeam instantiates
 * a prefab and calls SetupBeam. Start checks that the scroll speeds match the materials, applies
 * width and colour, and attaches the looping sound. Without a caster or override positions, Update
 * positions nothing and only the fade logic runs.
 */
using System.Linq;
using UnityEngine;

public class BeamAnimator : MonoBehaviour
{
    public GameEntity casterEntity
    {
        get
        {
            return this.caster;
        }
    }

    public GameEntity receiverEntity
    {
        get
        {
            return this.receiver;
        }
    }

    // Use this for initialization
    private void Start()
    {
        if (this.scrollSpeeds.Length != this.lineRenderer.materials.Length)
        {
            Debug.LogError("BeamAnimator scrollSpeeds.Length doesn't match lineRenderer material count!");
        }
        else
        {
            // curOffsets is allocated only when the counts match; it holds one accumulated
            // horizontal offset per material.
            this.curOffsets = new Vector2[this.scrollSpeeds.Length];
        }
        // The prev fields record the last applied widths, so Update calls SetWidth again only when
        // either width changes.
        this.prevEndWidth = this.endWidth;
        this.prevStartWidth = this.startWidth;
        this.lineRenderer.SetWidth(this.startWidth, this.endWidth);
        // Starting the fade clock here makes a fadeTime set on the prefab run from the moment the
        // beam appears.
        this.fadeStarted = Time.time;
        this.lineRenderer.SetColors(this.beamColour, this.beamColour);
        if (this.loopSound != CombatSound.none)
        {
            AudioHandler.instance.AttachSoundToGameObject(this.loopSound, base.gameObject, -1f);
        }
    }

    public void SetupBeam(GameEntity caster, GameEntity receiver)
    {
        this.caster = caster;
        this.receiver = receiver;
    }

    public void SetupBeam(GameEntity caster)
    {
        this.caster = caster;
        this.receiver = null;
    }

    public void SetOverridePositions(Vector3 startPos, Vector3 endPos)
    {
        this.useOverridePositions = true;
        this.overrideStartPosWorld = startPos;
        this.overrideEndPosWorld = endPos;
    }

    public void SetupBeam()
    {
        this.caster = null;
        this.receiver = null;
    }

    public void FadeOut(float time)
    {
        this.fadeStarted = Time.time;
        this.fadeTime = time;
        this.fadeIn = false;
    }

    public void FadeIn(float time)
    {
        this.fadeStarted = Time.time;
        this.fadeTime = time;
        this.fadeIn = true;
    }

    public void ForceInFront()
    {
        this.forceInFront = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if (this.caster != null || this.useOverridePositions)
        {
            Vector3 position = base.transform.position;
            if (this.caster != null)
            {
                if (this.caster.beamPosition != null)
                {
                    // The endpoints are kept relative to the beam's own transform and pushed 0.1
                    // back in z; a dedicated beamPosition is preferred over the entity's midpoint.
                    this.startLocalPos = this.caster.beamPosition.position + new Vector3(0f, 0f, 0.1f) - position;
                }
                else
                {
                    this.startLocalPos = this.caster.transform.position + new Vector3(0f, this.caster.entityHeight / 2f, 0.1f) - position;
                }
                // Without a receiver, the end collapses onto the beam object's own position, so
                // endLocalPos becomes zero.
                this.endLocalPos = ((this.receiver != null) ? (this.receiver.transform.position + new Vector3(0f, this.receiver.entityHeight / 2f, 0.1f)) : position) - position;
            }
            float dx = this.endLocalPos.x - this.startLocalPos.x;
            float dy = this.endLocalPos.y - this.startLocalPos.y;
            // Only the planar length counts: start (0,0) and end (3,4) give 5.
            float length = Mathf.Sqrt(dx * dx + dy * dy);
            for (int i = 0; i < this.lineRenderer.materials.Length; i++)
            {
                this.curOffsets[i] = new Vector2(this.curOffsets[i].x + Time.deltaTime * this.scrollSpeeds[i], 0f);
                this.lineRenderer.materials[i].SetTextureOffset("_MainTex", this.curOffsets[i]);
                // The texture repeats once per startWidth of length: 5 / 0.05 = 100 repeats along
                // the beam.
                this.lineRenderer.materials[i].SetTextureScale("_MainTex", new Vector2(length / this.startWidth, 1f));
            }
            // Both endpoints share one depth, either the larger of the two z values or −0.1 once
            // ForceInFront was called.
            float z = this.forceInFront ? (-0.1f) : Mathf.Max(this.startLocalPos.z, this.endLocalPos.z);
            this.startLocalPos.z = z;
            this.endLocalPos.z = z;
            this.lineRenderer.SetPosition(0, this.startLocalPos + position);
            this.lineRenderer.SetPosition(1, this.endLocalPos + position);
            // The override points replace the computed ones, but the texture tiling above still
            // uses startLocalPos and endLocalPos.
            if (this.useOverridePositions)
            {
                this.lineRenderer.SetPosition(0, this.overrideStartPosWorld);
                this.lineRenderer.SetPosition(1, this.overrideEndPosWorld);
            }
            if (this.prevEndWidth != this.endWidth)
            {
                this.lineRenderer.SetWidth(this.startWidth, this.endWidth);
                this.prevEndWidth = this.endWidth;
                this.prevStartWidth = this.startWidth;
            }
            else if (this.prevStartWidth != this.startWidth)
            {
                this.lineRenderer.SetWidth(this.startWidth, this.endWidth);
                this.prevEndWidth = this.endWidth;
                this.prevStartWidth = this.startWidth;
            }
        }
        // The fade begins fadeStartOffset seconds after fadeStarted; a fadeTime of zero or less,
        // such as the default −1, turns fading off.
        if (this.fadeTime > 0f && Time.time - this.fadeStarted > this.fadeStartOffset)
        {
            Color color = this.beamColour;
            if (this.fadeIn)
            {
                // With offset 0.5 and fadeTime 2, at 1.5 s the alpha is (1.5 − 0.5) / 2 = 0.5;
                // Lerp clamps, so the alpha then holds at 1.
                color.a = Mathf.Lerp(0f, 1f, (Time.time - (this.fadeStartOffset + this.fadeStarted)) / this.fadeTime);
            }
            else
            {
                color.a = Mathf.Lerp(1f, 0f, (Time.time - (this.fadeStartOffset + this.fadeStarted)) / this.fadeTime);
            }
            // The first (start) colour is overrideBeamEndColor with its own alpha when
            // useOverrideEndColor is set; the second colour always carries the faded alpha.
            this.lineRenderer.SetColors((!this.useOverrideEndColor) ? color : this.overrideBeamEndColor, color);
        }
    }

    public static BeamAnimator CreateBeam(GameObject prefab, GameEntity source, GameEntity target)
    {
        GameObject beamObject = (GameObject)Instantiate(prefab);
        if (beamObject != null)
        {
            BeamAnimator beam = beamObject.GetComponent<BeamAnimator>();
            beam.SetupBeam(source, target);
            return beam;
        }
        return null;
    }
    public LineRenderer lineRenderer;
    public float[] scrollSpeeds;
    private Vector2[] curOffsets;
    private float prevStartWidth;
    private float prevEndWidth;
    public float fadeStartOffset;
    public bool useOverrideEndColor;
    private float fadeStarted;
    private bool fadeIn;
    private GameEntity caster;
    private GameEntity receiver;
    private bool forceInFront;
    private FMOD.Studio.EventInstance loopSoundInstance;
    public bool useOverridePositions;
    public Vector3 overrideStartPosWorld;
    public Vector3 overrideEndPosWorld;
    public Vector3 startLocalPos = Vector3.zero;
    /// <summary>
    /// Without a caster, these defaults give a beam one unit long along x.
    /// </summary>
    public Vector3 endLocalPos = new Vector3(1f, 0f, 0f);
    public float startWidth = 0.05f;
    public float endWidth = 0.05f;
    public float fadeTime = -1f;
    public Color beamColour = new Color(1f, 1f, 1f, 1f);
    public Color overrideBeamEndColor = new Color(1f, 1f, 1f, 1f);
    public CombatSound loopSound = CombatSound.none;
}
