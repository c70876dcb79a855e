/*
 * Plays the main-menu hover sound when a hover starts, never when it ends.
 */
using UnityEngine;

public class PlayMainMenuHoverSound : MonoBehaviour
{
	public void Update()
	{
	}

	public void Start()
	{
	}

	public void OnHover(bool hovered)
	{
		if (hovered)
		{
			AudioHandler.instance.PlayUISound(MainMenuSound.hover);
		}
	}
}
