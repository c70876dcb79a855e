/*
 * A ship NPC that moves in time with the music that AudioHandler reports. While alive, a trumpet
 * musician sways by a cosine tilt each Update and scales its mouth from instrument 0's signal.
 * Every other type flattens its y rotation and calls Process. Process turns the animator's
 * "Playing" flag on for cantineSong1–3, sets the animator speed from the song tempo, and drives
 * hand transforms or drum triggers from the matching instrument's musicianSignal. On death the
 * musician type is reported to AudioHandler.
 */
using UnityEngine;

public class NPC_Musician : NPC_ShipDude
{
    public Musician musicianType;
    public Animator musicianAnimator;
    public GameObject trumpetBellGO;
    public GameObject guitarHand;

    private float rotationOffset = 0;
    private float rotationSpeed = 1;

    protected override void Update()
    {
        base.Update();

        if (isDead)
            return;

        if (musicianType == Musician.trumpet)
        {
            Vector3 realTransform = transform.rotation.eulerAngles;
            realTransform.y = 0;
            // Zeroing y keeps the facing fixed, and z swings between -10 and +10 degrees. With
            // rotationSpeed 1 one full sway takes 2π ≈ 6.28 s, and rotationOffset shifts its
            // phase.
            realTransform.z = 10 * Mathf.Cos(rotationSpeed * (Time.time + rotationOffset));
            transform.rotation = Quaternion.Euler(realTransform);

            // The mouth's x and y scale follow instrument 0's signal directly.
            mouth.transform.localScale = new Vector3(AudioHandler.instance.instruments[0].musicianSignal.x, AudioHandler.instance.instruments[0].musicianSignal.y, 1);
        }
        else
        {
            Vector3 realTransform = transform.rotation.eulerAngles;
            realTransform.y = 0;
            // Only y is flattened here; x and z keep their current values.
            transform.rotation = Quaternion.Euler(realTransform);

            Process();
        }
    }

    public override void OnDeath(Entity killer)
    {
        base.OnDeath(killer);

        AudioHandler.instance.KillMusician(musicianType);
    }

    private void ScaleAnimatorSpeed()
    {
        // This holds the tempo in beats per minute. Process calls this method only while one of
        // the three listed pieces is playing, so the 0 default does not reach the animator from
        // there.
        float bpmPerSecond =  0;
        switch (AudioHandler.instance.musicCurrentlyPlaying)
        {
            case MusicPiece.cantineSong1:
                bpmPerSecond = 75;
                break;
            case MusicPiece.cantineSong2:
                bpmPerSecond = 60;
                break;
            case MusicPiece.cantineSong3:
                bpmPerSecond = 47.5f;
                break;
        }

        //trust the animator speed to keep synced
        switch (musicianType)
        {
            case Musician.trumpet:
                // The speed is tempo/60 times a per-instrument factor. For cantineSong1 (75) this
                // gives 1.25 for trumpet, 0.625 for bass, about 0.83 for drums, about 1.46 for
                // guitar and about 1.15 for keys.
                musicianAnimator.speed = bpmPerSecond / 60 * 1f;
                break;
            case Musician.bass:
                musicianAnimator.speed = bpmPerSecond / 60 * 0.5f;
                break;
            case Musician.drums:
                musicianAnimator.speed = bpmPerSecond / 60 * 0.333f * 2f;
                break;
            case Musician.guitar:
                musicianAnimator.speed = bpmPerSecond / 60 * 1.167f;
                break;
            case Musician.keys:
                musicianAnimator.speed = bpmPerSecond / 60 * 0.917f;
                break;
        }
    }

    private void Process()
    {
        if (AudioHandler.instance.musicCurrentlyPlaying == MusicPiece.cantineSong1
            || AudioHandler.instance.musicCurrentlyPlaying == MusicPiece.cantineSong2
            || AudioHandler.instance.musicCurrentlyPlaying == MusicPiece.cantineSong3)
        {
            musicianAnimator.SetBool("Playing", true);
            ScaleAnimatorSpeed();
        }
        else
        {
            musicianAnimator.SetBool("Playing", false);
        }

        switch (musicianType)
        {
            case Musician.trumpet:
                trumpetBellGO.transform.localScale = new Vector3(AudioHandler.instance.instruments[1].musicianSignal.x, AudioHandler.instance.instruments[1].musicianSignal.y, 1);
                break;

            case Musician.guitar:
            case Musician.bass:
                // musicianType's enum value is used as the index into the instruments array. The
                // signal's x, capped at 55, becomes the hand's z angle, and the scale 1 + x/50 is
                // capped at 2.5, which is reached at x = 75. For example, x = 30 gives 30° and
                // scale 1.6.
                float zRot = Mathf.Min(55, AudioHandler.instance.instruments[(int)musicianType].musicianSignal.x);
                guitarHand.transform.eulerAngles = new Vector3(guitarHand.transform.eulerAngles.x, guitarHand.transform.eulerAngles.y, zRot);

                float scale = Mathf.Min(1f + AudioHandler.instance.instruments[(int)musicianType].musicianSignal.x / 50f, 2.5f);
                guitarHand.transform.localScale = new Vector3(scale, scale, 1f);
                break;

            case Musician.keys:
                // Keys use a lower cap of 25° and a gentler scale, 1 + x/64, which reaches the 2.5
                // cap at x = 96.
                zRot = Mathf.Min(25, AudioHandler.instance.instruments[(int)musicianType].musicianSignal.x);
                guitarHand.transform.eulerAngles = new Vector3(guitarHand.transform.eulerAngles.x, guitarHand.transform.eulerAngles.y, zRot);

                scale = Mathf.Min(1f + AudioHandler.instance.instruments[(int)musicianType].musicianSignal.x / 64, 2.5f);
                guitarHand.transform.localScale = new Vector3(scale, scale, 1f);
                break;

            case Musician.drums:
                float l = AudioHandler.instance.instruments[(int)musicianType].musicianSignal.x;
                float m = AudioHandler.instance.instruments[(int)musicianType].musicianSignal.y;
                float h = AudioHandler.instance.instruments[(int)musicianType].musicianSignal.z;

                // Nothing fires unless some band is above 0.2. Left needs l above 2% of both other
                // bands, cymbal needs h above m and above 0.9·l, and right needs m above 0.8·h and
                // above 0.9·l. More than one trigger can fire in the same frame. For example,
                // l=0.5, m=0.3, h=0.1 fires only "Play Left".
                if (l > 0.2f || m > 0.2f || h > 0.2f)
                {
                    if (l > 0.2f && l > m * 0.02f && l > h * 0.02f)
                    {
                        musicianAnimator.SetTrigger("Play Left");
                    }
                    if (h > 0.2f && h > m && h > l * 0.9f)
                    {
                        musicianAnimator.SetTrigger("Play Cymbal");
                    }
                    if (m > 0.2f && m > h * 0.8f && m > l * 0.9f)
                    {
                        musicianAnimator.SetTrigger("Play Right");
                    }
                }
                break;
        }
    }
}
