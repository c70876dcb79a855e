/*
 * Shows a tutorial icon that, when clicked or set to open instantly, opens a tutorial window under
 * the "UI Tutorial" object with its stored message and then removes itself. SetupMessage must run
 * first to supply the text, type and scene. An icon set up for a scene other than the current one
 * is unregistered from TutorialManager and destroyed at once.
 */
using UnityEngine;

public class TutorialIconController : MonoBehaviour {
    public GameObject tutorialWindowPrefab;

    private string message;
    private bool opensInstantly;
    private bool willPauseGame;
    private bool pauseSet;
    private TutorialMessage tutorialMessageType;
    private GameManager.Scene scene;

    public GameManager.Scene availableInScene
    {
        get { return scene; }
    }

    public void SetupMessage (string mess, TutorialMessage messageType, bool messageOpensInstantly, bool pausesGame, GameManager.Scene inScene )
    {
        message = mess;
        opensInstantly = messageOpensInstantly;
        willPauseGame = pausesGame;
        tutorialMessageType = messageType;
        scene = inScene;

        if (MonoSingletonMultiScene<GameManager>.instance.scene != inScene)
        {
            TutorialManager.instance.RemoveIcon (gameObject);
            NGUITools.Destroy (gameObject);
        }
    }

    public void OnClick()
    {
        GameObject window = GameObject.Find("UI Tutorial");
        UIPanel windowPan = window.GetComponent<UIPanel>();
        GameObject tut = NGUITools.AddChild(window, tutorialWindowPrefab);
        TutorialManager.instance.AddWindow (tut);
        TutorialWindowController tutCon = tut.GetComponent<TutorialWindowController>();
        tutCon.messageLabel.text = message;
        tutCon.dragger.panelRegion = windowPan;
        tutCon.SetMessage (tutorialMessageType, scene);

        // The window replaces the icon, so the icon is unregistered and destroyed after the window
        // is set up.
        TutorialManager.instance.RemoveIcon(gameObject);

        NGUITools.Destroy(gameObject);
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Instant icons open themselves on an Update while active, without waiting for a click.
        if ( gameObject.activeInHierarchy == true && opensInstantly == true )
        {
            OnClick();
        }

        // pauseSet limits the pause request to one per icon, made only in combat mode; nothing
        // here unpauses.
        if (willPauseGame == true && pauseSet == false && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode )
        {
            MonoSingletonMultiScene<GameManager>.instance.SetPaused(true);
            pauseSet = true;
        }
	}
}
