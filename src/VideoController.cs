/*
 * From Start, loops the movie texture assigned to the UITexture.
 */
using UnityEngine;

public class VideoController : MonoBehaviour
{
	void Start()
	{
		// mainTexture must be a MovieTexture, or this cast throws.
		movie = (MovieTexture)uiText.mainTexture;
		movie.Play();
		movie.loop = true;
	}

	void Update()
	{
	}

	public UITexture uiText;
	private MovieTexture movie;
}
