// Stand-in for FMOD Studio's Unity integration (FMOD_StudioSystem, FMODAsset): events are made
// for an asset and keep their state; no sound is played.
using UnityEngine;

public class FMODAsset : ScriptableObject
{
}

public class FMOD_StudioSystem : MonoBehaviour
{
    static FMOD_StudioSystem sInstance;
    readonly FMOD.Studio.System system = new FMOD.Studio.System();

    public static FMOD_StudioSystem instance
    {
        get
        {
            if (sInstance == null)
            {
                GameObject go = new GameObject("FMOD_StudioSystem");
                sInstance = go.AddComponent<FMOD_StudioSystem>();
                DontDestroyOnLoad(go);
            }
            return sInstance;
        }
    }

    public FMOD.Studio.System System { get { return system; } }

    public FMOD.Studio.EventInstance GetEvent(FMODAsset asset)
    {
        return new FMOD.Studio.EventInstance();
    }

    public void PlayOneShot(FMODAsset asset, Vector3 position)
    {
        FMOD.Studio.EventInstance oneShot = GetEvent(asset);
        oneShot.start();
        oneShot.release();
    }
}
