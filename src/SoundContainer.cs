/*
 * A singleton that pairs GenericSound enum values with FMOD assets by name and plays them through
 * AudioHandler. Awake rebuilds soundAssets from every FMODAssets entry whose name equals an enum
 * name. PlaySound then plays each entry registered for the requested value, and does nothing while
 * AudioHandler is absent.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GenericSoundDefinition
{
	public FMODAsset SoundAsset;
	public GenericSound Handle;
}

public class SoundContainer : MonoBehaviour {

    public List<GenericSoundDefinition> soundAssets;

    private static SoundContainer myInstance;
	public List<FMODAsset> FMODAssets = new List<FMODAsset>();

    public static SoundContainer instance {
        get
        {
            return myInstance;
        }
    }

    public bool DebugMode = false;

    public void Awake()
    {
        if (myInstance != null)
        {
			// Removes only this component, not its GameObject, and leaves the first instance as
			// the singleton.
			DestroyImmediate(this);
			return;
        }

        myInstance = this;
        soundAssets.Clear();

        string[] genericSoundNames = System.Enum.GetNames(typeof(GenericSound));

        for(int i = 0; i < genericSoundNames.Length; i++)
        {
            foreach(var asset in FMODAssets)
            {
                if (asset == null)
                {
                    continue;
                }
                if(genericSoundNames[i] == asset.name)
                {
                    var GSD = new GenericSoundDefinition();
                    // The loop index becomes the enum value, which matches the name when the
                    // enum's values run 0, 1, 2 in declaration order.
                    GSD.Handle = (GenericSound)i;
                    GSD.SoundAsset = asset;
                    
                    soundAssets.Add(GSD);
                }
            }
        }
    }

    public void Update()
    {
    }

    public void PlaySound(GenericSound sound)
    {
		if (AudioHandler.instance == null)
		{
			return;
		}

        // Send it to the audio manager.
        foreach (var soundAsset in soundAssets) {
            if (soundAsset.Handle == sound && soundAsset.SoundAsset != null) {
				AudioHandler.instance.PlayUISound(soundAsset.SoundAsset);
            }
        }
    }
}
