/*
 * Animates the main menu logo. It scales the logo against its root, keeps it at a fixed share of
 * screen height every frame and fires one of five random glitch animation triggers at random
 * intervals.
 */
using UnityEngine;

public class MainMenuLogoHandler : MonoBehaviour 
{
	public GameObject logoRoot;
	public GameObject logo;
	public Animator logoAnimator;

	private float nextGlitchTriggerTime;

	public void OnEnable()
	{
		NGUITools.SetActive(logoRoot, true);
	}

	void Start()
	{
		// Cancels the root's scale and shrinks by 2.25; a root scale of 0.5 gives 1 / 0.5 / 2.25 ≈
		// 0.89.
		logo.transform.localScale = new Vector3(1f / logoRoot.transform.localScale.x / 2.25f, 1f / logoRoot.transform.localScale.y / 2.25f, 1f);
		nextGlitchTriggerTime = Random.Range(1.7f, 2.5f);
	}

	void Update()
	{
		nextGlitchTriggerTime -= Time.deltaTime;
		// Places the logo at three tenths of screen height above center; at 1080 pixels that is
		// 324.
		logo.transform.localPosition = new Vector3(0f, Screen.height / 10f * 3f, logo.transform.localPosition.z);

		if (nextGlitchTriggerTime < 0f)
		{
			// The integer overload excludes the maximum, so each of the five cases 0 to 4 can be
			// chosen.
			int glitchType = Random.Range(0, 5);

			switch (glitchType)
			{
				case(0): logoAnimator.SetTrigger("Glitch1"); break;
				case(1): logoAnimator.SetTrigger("Glitch2"); break;
				case(2): logoAnimator.SetTrigger("Static"); break;
				case(3): logoAnimator.SetTrigger("Spark"); break;
				case(4): logoAnimator.SetTrigger("Spark 2"); break;
			}

			// Later intervals, 1.25 to 2.3 seconds, are shorter than the first one set in Start.
			nextGlitchTriggerTime = Random.Range(1.25f, 2.3f);
		}
    }
}
