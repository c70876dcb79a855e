using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays combat sounds from an entity's animation events. Looping sounds stay attached to the
/// object until StopLoopingSounds, which the entity calls when it dies.
/// </summary>
public class PlayAnimationSound : MonoBehaviour
{
	private List<FMOD.Studio.EventInstance> loopingSounds = new List<FMOD.Studio.EventInstance>();

	public void PlaySound(CombatSound sound)
	{
		AudioHandler.instance.PlaySoundFromGO(gameObject, sound);
	}

	public void PlayLoopingSound(CombatSound sound)
	{
		loopingSounds.Add(AudioHandler.instance.AttachSoundToGameObject(sound, gameObject));
	}

	public void StopLoopingSounds()
	{
		foreach (FMOD.Studio.EventInstance loop in loopingSounds)
		{
			AudioHandler.instance.StopAttachedSound(loop);
		}
		loopingSounds.Clear();
	}
}
