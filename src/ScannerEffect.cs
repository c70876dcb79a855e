/*
 * Animates a scan sweep over a rectangle in a room and marks the room's scanner hotspots the sweep
 * line passes. Setup must come first: it stores the user, room and rectangle, resets the sweep
 * state, fades the beams in and plays sounds. For effectTime seconds, Update then moves the left
 * and right beams, the scan beam and the trail along the rectangle's height, split evenly over
 * numSweeps sweeps that alternate direction. Only during the last sweep, and only when this peer
 * is not a network client, are unscanned hotspots crossed this frame passed to OnhotspotScanned.
 * If unscanned hotspots remain near the end of that sweep, hint arrows point toward them. When the
 * time runs out, the object is destroyed after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScannerEffect : MonoBehaviour 
{
    private GameObject leftBeam;
    public BeamAnimator leftBeamAnimator;
    private GameObject rightBeam;
    public BeamAnimator rightBeamAnimator;
    private GameObject randomBeam;
    public BeamAnimator randomBeamAnimator;
    public BeamAnimator scanBeamAnimator;
    public GameObject scanTrail;
    public float effectTime = 3;
    /// <summary>
    /// World-space rectangle from Setup; the sweep line travels between its yMin and yMax.
    /// </summary>
    private Rect   scanArea;
    public List<GameObject> hintArrows = new List<GameObject>();
    /// <summary>
    /// effectTime is divided equally among the sweeps: 3 seconds and 3 sweeps give 1 second each.
    /// </summary>
    public int numSweeps = 1;
    public float hintArrowCenterDistanceMultiplier = 0.25f;

    private Vector3 scanLeftEdgePosition;
    private Vector3 scanRightEdgePosition;

    private float startTime;
    private int currentSweep;
    /// <summary>
    /// Flips at each new sweep. When true, the curve is read backwards, so a curve rising from 0 to
    /// 1 moves the line from yMax down to yMin.
    /// </summary>
    private bool reverseSweep;
    private float currentSweepStartTime;
    public AnimationCurve scanMotionCurve;
    private bool destroyed;
    private bool fadeStarted;
    private bool hintArrowsShown;

    /// <summary>
    /// The line's y in the previous frame. Hotspots lying between this and yPos are treated as
    /// crossed this frame.
    /// </summary>
    private float prevYpos;
    private float yPos;

    private GameEntity user;
    private Room targetRoom;

    private bool foundHotspot;
    private bool willFindHotspot;

    void Start () 
    {
    }

    public void OnDrawGizmos()
    {
        Rect r = scanArea;
        Gizmos.color = Color.blue;
        Gizmos.DrawCube(r.center, r.size);
    }

    /// <summary>
    /// Sends the scan to other players when hosting, plays two sounds and marks the hotspot
    /// scanned. It then adds a marker with the description under the UI root. In a room running the
    /// survey event, the scan that leaves no hotspot unscanned triggers the room-surveyed
    /// condition, except on clients.
    /// </summary>
    public static void OnhotspotScanned(ScannerHotspot hotspot)
    {
        // FX notify hotspot was scanned
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.GameState.HotspotScanned(hotspot);
        }
        AudioHandler.instance.PlaySoundFromPosition(hotspot.worldPosition, CombatSound.deadlyMass);
        AudioHandler.instance.PlaySoundFromPosition(hotspot.worldPosition, CombatSound.ability_stealth);
        Debug.Log("Lol scanned a hotspot");
        hotspot.scanned = true;
        GameObject go = GameObject.Find("UI Root");
        GameObject instantiateToolTip = NGUITools.AddChild(go, MonoSingleton<EffectContainer>.instance.scannedHotspotPrefab);
        NGUITools.SetLayer(instantiateToolTip, go.layer);
        ScannedHotspot scannedHotspot = instantiateToolTip.GetComponent<ScannedHotspot>();
        scannedHotspot.Setup(hotspot.description, hotspot.worldPosition);


        // FX complete event if necessary
        if (hotspot.room.randomEvent.eventData.name == "survey_room_event" && hotspot.room.hotspots.allHotspotsScanned &&
            !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            Debug.Log("Scanned all the hotspots in the room!");
            EventCondition_RoomSurveyed.TriggerCondition(hotspot.room);
        }

    }

    public void Update () 
    {
        // The whole effect runs from startTime for effectTime seconds; after that the else branch
        // disposes it once.
        if (Time.time < startTime + effectTime)
        {
            float sweepTime = effectTime / numSweeps;
            // With sweepTime 1, the first frame past 1 second moves to sweep 2 and reverses
            // direction. The cap at numSweeps leaves the last sweep running until the effect ends.
            if (Time.time - currentSweepStartTime > sweepTime && currentSweep < numSweeps)
            {
                currentSweep++;
                currentSweepStartTime = Time.time;
                reverseSweep = !reverseSweep;
            }
       
            // Starts the beam fade-out once, in the last 0.2 seconds of the effect.
            if (startTime + effectTime - Time.time < 0.2f && !fadeStarted )
            {
                fadeStarted = true;
                Fadeout(0.2f);
            }

            // Progress through the current sweep, from 0 at its start to 1 after sweepTime, used
            // as input to the motion curve.
            float delta = (Time.time - currentSweepStartTime) / sweepTime;
            prevYpos = yPos;
            float scanMotion = scanMotionCurve.Evaluate(reverseSweep ?(1-delta): delta);
            yPos = scanArea.yMin + scanArea.height * scanMotion;

            // Left
            Vector3 left = new Vector3(scanArea.xMin, yPos, transform.position.z);
            leftBeamAnimator.gameObject.transform.position = left;

            // Right
            Vector3 right = new Vector3(scanArea.xMax, yPos, transform.position.z);
            rightBeamAnimator.gameObject.transform.position = right;

            // Random
            Vector3 mid = new Vector3(Random.Range(scanArea.xMin, scanArea.xMax), yPos, transform.position.z);

            // Scan
            scanBeamAnimator.SetOverridePositions(left, right);

            scanTrail.transform.position = new Vector3(scanArea.center.x, yPos, transform.position.z);

            // Hotspots are detected and hints shown only during the final sweep.
            if (currentSweep == numSweeps)
            {
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    // FX find hotspots!
                    foreach (ScannerHotspot hotspot in targetRoom.hotspots.scannerHotspots)
                    {
                        // A hotspot counts when it lies strictly between the two beams in x and
                        // inside the band the line just covered. Moving up with prevYpos 2.0 and
                        // yPos 2.5, a hotspot at y 2.5 qualifies (> 2.0 and <= 2.5). The half-open
                        // band stops one hotspot from being caught twice in a row.
                        if (hotspot.worldPosition.x > left.x && hotspot.worldPosition.x < right.x &&
                            !hotspot.scanned)
                        {
                            if (reverseSweep)
                            {
                                if (hotspot.worldPosition.y < prevYpos && hotspot.worldPosition.y >= yPos)
                                {
                                    OnhotspotScanned(hotspot);
                                }
                            }
                            else
                            {
                                if (hotspot.worldPosition.y > prevYpos && hotspot.worldPosition.y <= yPos)
                                {
                                    OnhotspotScanned(hotspot);
                                }
                            }
                        }
                    }
                }

                // Hints appear once the line is within the last 10% of the rectangle in its
                // direction of travel. For a rectangle from y 0 to 10 moving up, that means yPos
                // above 9.
                if (!targetRoom.hotspots.allHotspotsScanned)
                {
                    if (reverseSweep)
                    {
                        if (yPos < scanArea.yMin + (scanArea.height * 0.1f))
                        {
                            DisplayHintArrows();
                        }
                    }
                    else
                    {
                        if (yPos > scanArea.yMax - (scanArea.height * 0.1f))
                        {
                            DisplayHintArrows();
                        }
                    }
                }
            }

        }
        else if (!destroyed)
        {
            destroyed = true;
            Dispose();
        }
    }

    /// <summary>
    /// Pairs arrows with unscanned hotspots by index. Arrows beyond the hotspot count are hidden,
    /// and hotspots beyond the arrow count get no arrow. Runs at most once per Setup.
    /// </summary>
    private void DisplayHintArrows()
    {
        if (hintArrowsShown)
            return;
        hintArrowsShown = true;

        List<ScannerHotspot> unscannedHotspots = GetUnScannedHotspots();

        for (int x = 0; x < hintArrows.Count; x++)
        {
            if (x < unscannedHotspots.Count)
            {
                GameObject arrow = hintArrows[x];
                ScannerHotspot hotspot = unscannedHotspots[x];

                // The arrow starts at the rectangle's center. dir points from the hotspot toward
                // the center, so subtracting it moves the arrow toward the hotspot. A height of 8
                // with multiplier 0.25 moves it 2 units.
                arrow.transform.position = new Vector3(scanArea.center.x, scanArea.center.y, arrow.transform.position.z);
                Vector3 dir = arrow.transform.position - new Vector3(hotspot.worldPosition.x, hotspot.worldPosition.y, arrow.transform.position.z);
                dir.Normalize();
                arrow.transform.position -= dir * (scanArea.height * hintArrowCenterDistanceMultiplier);

                // Converts dir to degrees. Subtracting 90 brings the arrow's local y axis, rather
                // than its x axis, onto the line through the center and the hotspot.
                float ang = Mathf.Atan2(dir.y, dir.x) * 180 / Mathf.PI;
                ang -= 90f;

                Vector3 rotz = arrow.transform.rotation.eulerAngles;
                rotz.z = ang;

                arrow.transform.rotation = Quaternion.Euler(rotz);

                arrow.SetActive(true);

                Color c = arrow.GetComponent<SpriteRenderer>().color;
                // Starts fully transparent so nothing flashes before the fade-in begins.
                c.a = 0;
                arrow.GetComponent<SpriteRenderer>().color = c;

                // The fade-in runs from 0 to 0.5 seconds and the fade-out from 0.5 to 1.5 seconds,
                // so the two never drive alpha at the same time.
                StartCoroutine(FadeInSprite(arrow.GetComponent<SpriteRenderer>(), 0.5f));
                StartCoroutine(FadeOutSprite(arrow.GetComponent<SpriteRenderer>(), 1f, 0.5f));
            }
            else
            {
                hintArrows[x].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rereads the color each frame and changes only alpha, so other color changes made meanwhile
    /// survive. Finishes at exactly 0.
    /// </summary>
    private System.Collections.IEnumerator FadeOutSprite(SpriteRenderer spriteRenderer, float duration, float delay = 0)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        float fadeStartTime = Time.time;

        Color c = spriteRenderer.color;

        while (Time.time < fadeStartTime + duration)
        {
            float elapsedTimePrc = (Time.time - fadeStartTime) / duration;

            c = spriteRenderer.color;
            c.a = Mathf.Clamp01(1 - elapsedTimePrc);
            spriteRenderer.color = c;
            yield return null;
        }

        c = spriteRenderer.color;
        c.a = 0;
        spriteRenderer.color = c;
        yield return null;
    }

    /// <summary>
    /// Same scheme as FadeOutSprite, with alpha rising and ending at exactly 1.
    /// </summary>
    private System.Collections.IEnumerator FadeInSprite(SpriteRenderer spriteRenderer, float duration, float delay = 0)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        float fadeStartTime = Time.time;

        Color c = spriteRenderer.color;

        while (Time.time < fadeStartTime + duration)
        {
            float elapsedTimePrc = (Time.time - fadeStartTime) / duration;
            c = spriteRenderer.color;
            c.a = Mathf.Clamp01(elapsedTimePrc);
            spriteRenderer.color = c;
            yield return null;
        }

        c = spriteRenderer.color;
        c.a = 1;
        spriteRenderer.color = c;
        yield return null;
    }


    /// <summary>
    /// A new list, in hotspot order; arrow pairing in DisplayHintArrows relies on this order.
    /// </summary>
    private List<ScannerHotspot> GetUnScannedHotspots()
    {
        return targetRoom.hotspots.scannerHotspots.FindAll(x => x.scanned == false);
    }

    /// <summary>
    /// Update takes its timing and sweep state from the values set here.
    /// </summary>
    public void Setup(GameEntity user, Rect targetRectangle, Room targetRoom)
    {
        this.user = user;
        this.targetRoom = targetRoom;
        transform.position = user.transform.position;
            
        scanArea = targetRectangle;
        leftBeamAnimator.SetupBeam(user);
        rightBeamAnimator.SetupBeam(user);
        scanBeamAnimator.SetupBeam();

        scanTrail.GetComponent<TrailRenderer>().startWidth = targetRectangle.width;
        scanTrail.GetComponent<TrailRenderer>().endWidth = targetRectangle.width;

        startTime = Time.time;
        destroyed = false;
        hintArrowsShown = false;
        FadeIn(0.2f);

        // Sweeps are counted from 1, so with numSweeps 1 the first sweep is already the detecting
        // sweep.
        currentSweep = 1;
        currentSweepStartTime = Time.time;
        reverseSweep = false;

        foreach (GameObject go in hintArrows)
        {
            go.SetActive(false);
        }

        // Both start at yMin, so the first frame's detection band begins at the rectangle's bottom
        // edge.
        prevYpos = yPos = scanArea.yMin;

        willFindHotspot = HasHotspotsInsideRect;

        AudioHandler.instance.PlaySoundFromPosition(transform.position, CombatSound.ability_emp);
        AudioHandler.instance.PlaySoundFromPosition(transform.position, CombatSound.ability_hacking);
    }

    /// <summary>
    /// True when any hotspot lies inside scanArea (Rect.Contains looks at x and y only). False when
    /// the room, its hotspot handler or its list is null.
    /// </summary>
    private bool HasHotspotsInsideRect
    {
        get 
        {
            if (targetRoom != null && targetRoom.hotspots != null && targetRoom.hotspots.scannerHotspots != null)
            {
                return targetRoom.hotspots.scannerHotspots.FindAll(x => scanArea.Contains(x.worldPosition)).Count > 0;
            }
            return false;
        }
    }

    public void FadeIn(float seconds)
    {
        leftBeamAnimator.FadeIn(seconds);
        rightBeamAnimator.FadeIn(seconds);
        randomBeamAnimator.FadeIn(seconds);
        scanBeamAnimator.FadeIn(seconds);
    }

    public void Fadeout(float seconds)
    {
        leftBeamAnimator.FadeOut(seconds);
        rightBeamAnimator.FadeOut(seconds);
        randomBeamAnimator.FadeOut(seconds);
        scanBeamAnimator.FadeOut(seconds);
    }

    /// <summary>
    /// The object is removed 1.5 seconds after the effect's time ends.
    /// </summary>
    public void Dispose()
    {
        Destroy(gameObject, 1.5f);
    }
}
