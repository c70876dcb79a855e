// Stand-in for FMOD Studio's Unity integration (FMOD_StudioSystem, FMODAsset): events are made
// by path and keep their state; no sound is played.
using UnityEngine;

public class FMODAsset : ScriptableObject
{
    public string path;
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

    public FMOD.Studio.EventInstance GetEvent(string path)
    {
        return new FMOD.Studio.EventInstance(path);
    }

    public FMOD.Studio.EventInstance GetEvent(FMODAsset asset)
    {
        return GetEvent(asset.path);
    }

    public void PlayOneShot(string path, Vector3 position)
    {
        FMOD.Studio.EventInstance oneShot = GetEvent(path);
        oneShot.start();
        oneShot.release();
    }

    public void PlayOneShot(FMODAsset asset, Vector3 position)
    {
        PlayOneShot(asset.path, position);
    }
}
