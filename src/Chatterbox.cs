/*
 * Makes a prop repeat a dialog line at random intervals while any living crew member is within
 * ActivationDistance. Proximity is checked once a second, and when crew first come near, the first
 * line follows after one second. After that a line plays every MinTalkInterval to MaxTalkInterval
 * seconds. Lines go through the assigned TalkingProp, or through a TalkingObject on the same
 * object when none is assigned.
 */
using UnityEngine;

public class Chatterbox : MonoBehaviour
{
    public TalkingProp talker;
    TalkingObject talkingObject;

    public float MinTalkInterval = 4; // Minimum time between talks
    public float MaxTalkInterval = 7; // Maximum time between talks    

    public string DialogKey;

    public float ActivationDistance = 2.0f;

    private float talkInterval;
    private float proximityCheckInterval = 1.0f;
    private bool shouldTalk = false;

    void Start()
    {
        talkInterval = UnityEngine.Random.Range(MinTalkInterval, MaxTalkInterval);

        if (talker == null)
            talkingObject = GetComponent<TalkingObject>();
    }

    void Update()
    {

        proximityCheckInterval -= Time.deltaTime;
        // The proximity test runs on a one-second timer rather than every frame.
        if (proximityCheckInterval <= 0.0f)
        {
            proximityCheckInterval = 1.0f;

            bool crewMemberNearby = IsCrewMemberNearby();
            // Only the change from out of range to in range shortens the timer to one second;
            // staying in range keeps the current random interval running.
            if (crewMemberNearby && shouldTalk == false)
            {
                shouldTalk = true;
                talkInterval = 1.0f;
            }
            else if (!crewMemberNearby)
            { 
                shouldTalk = false;
            }
        }

        if (shouldTalk == false)
            return;

        talkInterval -= Time.deltaTime;
        if (talkInterval <= 0)
        {
            talkInterval = UnityEngine.Random.Range(MinTalkInterval, MaxTalkInterval);

            if (talker != null)
            {
                talker.SayLine(DialogKey);
            }
            else if (talkingObject != null)
            {
                talkingObject.SayLine(DialogKey);
            }
        }
    }

    bool IsCrewMemberNearby()
    {
        foreach (Character crewMember in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (crewMember.dead)
                continue;

            // Distance is measured in 2D, ignoring z.
            if (Vector2.Distance(crewMember.transform.position, transform.position) <= ActivationDistance)
                return true;
        }
        return false;
    }
}
