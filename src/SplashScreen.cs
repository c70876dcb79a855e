/*
 * On the first run recorded in settings, fades in two logos in turn over a black cover and then
 * starts the main menu. Later runs drop the cover and start the menu at once. The shown flag is
 * saved as soon as the sequence starts. Escape, Space or a left click sets skip, which ends the
 * current logo's wait early.
 */
using UnityEngine;
using System.Collections;

public class SplashScreen : MonoBehaviour
{
    public Animator mainMenuBgAnimator;
    public Animator mainMenuLogoAnimator;

	public UI2DSprite qdLogo;
	public TweenAlpha qdLogoTweener;

	public UI2DSprite rlLogo;
	public TweenAlpha rlLogoTweener;

	public UISprite black;

    bool skip = false;

    void Start()
    {
		SettingsManager.CreateInstance();

		if (SettingsManager.instance.splashScreenDisplayed == false)
		{
			StartCoroutine(RollSplash());

			SettingsManager.instance.splashScreenDisplayed = true;
			SettingsManager.instance.Save();
		}
		else
		{
			black.gameObject.SetActive(false);
			StartMainMenu();
		}
    }

    public void StartMainMenu()
    {
        AudioHandler.instance.PlayMusic(MusicPiece.mainThemeStartup, 0.0f);        
        mainMenuBgAnimator.enabled = true;
        mainMenuLogoAnimator.enabled = true;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {
            skip = true;           
        }
    }

	IEnumerator RollSplash()
	{
		yield return new WaitForSeconds(1);

		qdLogoTweener.PlayForward();
		while(qdLogoTweener.enabled && skip == false)
			yield return null;

		// Clearing skip here means the second logo needs its own press. A press during the first
		// second's delay ends the first logo as soon as its tween starts.
		skip = false;

		qdLogo.gameObject.SetActive(false);

		rlLogoTweener.PlayForward();
		while(rlLogoTweener.enabled && skip == false)
			yield return null;

		rlLogo.gameObject.SetActive(false);
		black.gameObject.SetActive(false);

		StartMainMenu();
	}
}
