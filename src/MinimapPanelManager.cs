/*
 * Drives the minimap panel. Zoom buttons pass straight to the combat minimap. The close button
 * swaps the full bar and minimap for a collapsed bar, and screenshot mode hides every bar. A
 * completion bar is stretched by moving its right anchor to a fraction of the width recorded in
 * Start, in whichever bar is showing. The bar is first filled once the game reports ready, then
 * again on each completed random event and on each open or close, and the event subscription is
 * dropped in OnDestroy.
 */
using System.Collections;
using UnityEngine;

public class MinimapPanelManager : MonoSingleton<MinimapPanelManager>
{

    #region Public Members

    public Camera minimapCamera;
    public Camera minimapIconCamera;

    public GameObject minimapGO;

    public UILabel targetName;

    public UISprite progressBar;
    public UISprite progressBar2;

    public UIButton zoomInButton;
    public UIButton zoomOutButton;

    public UI2DSprite bottomBar;
    public UI2DSprite topBar;
    public UIButton closeButton;

    public UI2DSprite bottomBar2;
    /// <summary>
    /// True while the panel is collapsed; it decides which bar ToggleVisisble shows and which
    /// progress bar UpdateProgressBar resizes.
    /// </summary>
    public bool closed;

    #endregion

    #region Private Fields

    private float mapCompletion;
    /// <summary>
    /// Full bar widths in anchor units, captured in Start before any resize; the filled width is
    /// this times the completion value.
    /// </summary>
    private float originalProgressBarLength;
    private float originalProgressBar2Length;

    #endregion

    #region Button Events

    public void OnPressZoomInButton()
    {
        CombatMiniMap.instance.ZoomIn();
    }

    public void OnPressZoomOutButton()
    {
        CombatMiniMap.instance.ZoomOut();
    }


    public void ToggleVisisble(bool visible)
    {
        // In large-minimap mode all three bars are hidden even when visibility is requested, and
        // minimapGO is left as it is.
        if (!visible || CombatMiniMap.instance.largeMinimap)
        {
            NGUITools.SetActive(bottomBar2.gameObject, false);
            NGUITools.SetActive(bottomBar.gameObject, false);
            NGUITools.SetActive(topBar.gameObject, false);
        }
        else
        {
            // The collapsed state is restored here so that leaving screenshot mode brings back the
            // bar the player last chose.
            if (closed)
            {
                NGUITools.SetActive(bottomBar.gameObject, false);
                NGUITools.SetActive(bottomBar2.gameObject, true);
                NGUITools.SetActive(minimapGO, false);
            }
            else
            {
                NGUITools.SetActive(bottomBar.gameObject, true);
                NGUITools.SetActive(bottomBar2.gameObject, false);
                NGUITools.SetActive(minimapGO, true);
            }

            NGUITools.SetActive(topBar.gameObject, true);
        }
    }

    public void OnPressCloseButton()
    {
        // Flips the state first, so the branch below shows the new state; each branch then
        // refreshes the bar that has just become visible, and the hidden bar keeps its old width.
        closed = !closed;

        if (closed)
        {
            NGUITools.SetActive(bottomBar.gameObject, false);
            NGUITools.SetActive(bottomBar2.gameObject, true);

            NGUITools.SetActive(minimapGO, false);
            UpdateProgressBar();
        }
        else
        {
            NGUITools.SetActive(minimapGO, !closed);
            NGUITools.SetActive(bottomBar.gameObject, true);
            NGUITools.SetActive(bottomBar2.gameObject, false);
            UpdateProgressBar();
        }
    }

    #endregion

    #region Event listeners

    public void OnEventComplete(RandomEvent e)
    {
        UpdateProgressBar();
    }

    #endregion

    #region Private Methods

    private void UpdateProgressBar()
    {
        // The map instance is cast to GameMap, so this throws if it is any other map type.
        mapCompletion = ((GameMap) IMap.instance).GetCompletionPercentage();

        // For example, a stored width of 200 and a completion value of 0.5 put the right anchor at
        // left + 100; the int cast truncates, so 0.499 gives 99.
        if (closed)
        {
            progressBar2.rightAnchor.absolute =
                (progressBar2.leftAnchor.absolute + (int) (originalProgressBar2Length * mapCompletion));
        }
        else
        {
            progressBar.rightAnchor.absolute =
            (progressBar.leftAnchor.absolute + (int) (originalProgressBarLength * mapCompletion));
        }
    }

    #endregion

    #region Unity Methods

    void Start()
    {
        CombatUI.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;
        // Both minimap cameras are placed at one point, a fixed offset from the minimap object.
        this.minimapCamera.transform.position = minimapGO.transform.position + new Vector3(0.0f, 0.117f, -10);
        this.minimapIconCamera.transform.position = minimapCamera.transform.position;

        targetName.text = MapManager.instance.map.targetName;

        RandomEvent.OnComplete += OnEventComplete;

        // Widths are read here, before the first UpdateProgressBar call, because that call
        // overwrites the right anchors these lengths are measured from.
        originalProgressBarLength = progressBar.rightAnchor.absolute - progressBar.leftAnchor.absolute;
        originalProgressBar2Length = progressBar2.rightAnchor.absolute - progressBar2.leftAnchor.absolute;

        StartCoroutine(UpdateEventProgressionSometimeInTheFuture());
    }

    /// <summary>
    /// Waits at least one frame, then polls every frame until the game is ready, so completion is
    /// not read from a map that is still being built.
    /// </summary>
    private IEnumerator UpdateEventProgressionSometimeInTheFuture()
    {
        do
        {
            yield return null;
        } while (!InitGame.instance.gameReady);
        UpdateProgressBar();
    }

    /// <summary>
    /// Screenshot mode hides every bar; turning it off restores them according to the closed state.
    /// </summary>
    private void OnScreenshotModeToggle(bool enabled)
    {
        if (enabled)
        {
            ToggleVisisble(false);
        }
        else
        {
            ToggleVisisble(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // RandomEvent.OnComplete is static, so without this the destroyed panel would still be
        // called on each completed event.
        RandomEvent.OnComplete -= OnEventComplete;
    }

    #endregion
}
