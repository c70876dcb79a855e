/*
 * Shows a pop-up menu of buttons at the mouse position and closes it on the next mouse-button
 * release. ShowPopupMenu destroys any previous items and builds one prefab instance under the grid
 * for each entry that is not hidden. It also sets frameSkip, which holds back both the close check
 * and the grid layout until the following Update. Update then lays out the grid and, for a menu
 * pinned to the screen, shifts it back inside the screen. For a menu pinned to a world point,
 * LateUpdate projects that point from the main camera to the UI camera every frame, so the menu
 * follows it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupMenu : MonoSingletonMultiScene<PopupMenu>
{
    public GameObject MenuItemPrefab;
    
    public UIGrid grid;
    public GameObject PopupMenuRoot;

    public bool Visible;

    public List<GameObject> menuItemObjects = new List<GameObject>();

    /// <summary>
    /// Hides the menu at startup and caches the UI camera, which LateUpdate needs to place a
    /// world-anchored menu.
    /// </summary>
    void Start()
    {
        HidePopupMenu();
        uiCamera = NGUITools.FindCameraForLayer(PopupMenuRoot.layer);
        
    }

    public void HidePopupMenu()
    {

        foreach (GameObject item in menuItemObjects)
        {
            NGUITools.Destroy(item);
        }

        menuItemObjects.Clear();
        Visible = false;
    }

    public bool frameSkip = false;

    public bool worldAnchor;
    public Vector3 worldAnchorPosition;

    // Update is called once per frame

    void Update()
    {

        // While frameSkip is set, the close check is skipped, so a mouse release in the same frame
        // the menu was opened does not close it at once.
        if (Visible && !frameSkip)
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                HidePopupMenu();
        }

        // This runs one Update after ShowPopupMenu, once the new children exist, so the grid can
        // lay them out before the bounds are measured.
        if (frameSkip)
        {
            frameSkip = false;
            grid.Reposition();
            if (!worldAnchor)
            {
                RepositionBounds();
            }
        }

        Debug.DrawLine(worldAnchorPosition, worldAnchorPosition + Vector3.up*0.1f);
    }

    public Camera uiCamera;

    public void LateUpdate()
    {
        // The first frame after showing is left to Update, which does the layout.
        if (frameSkip) return;
        if (worldAnchor)
        {
            PopupMenuRoot.transform.position = GetWorldAnchorPosRelativeToUICamear();
        }
    }

    /// <summary>
    /// Converts the stored world point to screen space with the main camera, then back to world
    /// space through the UI camera, so the UI root sits over that point.
    /// </summary>
    public Vector3 GetWorldAnchorPosRelativeToUICamear()
    {
        var pos = Camera.main.WorldToScreenPoint(worldAnchorPosition);
        return uiCamera.ScreenToWorldPoint(pos);
    }

    /// <summary>
    /// Measures the world bounds of every grid widget. If the bottom-centre point projects below
    /// the screen, the menu moves up by its full height. If the right-middle point projects past
    /// Screen.width, it moves left by its full width.
    /// </summary>
    void RepositionBounds()
    {
        Camera cam = NGUITools.FindCameraForLayer(PopupMenuRoot.layer);
        Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(grid.transform);

        Vector3 camPos = PopupMenuRoot.transform.position;

        Vector3 screenSpace = cam.WorldToScreenPoint(b.center - new Vector3(0, b.extents.y, 0));

        if (screenSpace.y < 0)
        {
            camPos.y += b.size.y;
        }

        screenSpace = cam.WorldToScreenPoint(b.center + new Vector3(b.extents.x, 0, 0));
        if (screenSpace.x > Screen.width)
        {
            camPos.x -= b.size.x;
        }

        PopupMenuRoot.transform.position = camPos;
    }

    /// <summary>
    /// pos is the UI-camera world point under the mouse. The main-camera point is stored even when
    /// worldAnchor is false.
    /// </summary>
    public void ShowPopupMenu(List<ActivatePopupMenu.NamedDelegate> namedDelegates, float buttonWidth, bool worldAnchor = false)
    {
        Visible = true;
        frameSkip = true;
        this.worldAnchor = worldAnchor;

        Camera camera = NGUITools.FindCameraForLayer(PopupMenuRoot.layer);
        Vector3 pos = camera.ScreenToWorldPoint(Input.mousePosition);
        worldAnchorPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (worldAnchor)
        {
            PopupMenuRoot.transform.position = GetWorldAnchorPosRelativeToUICamear();
        }
        else
        {
            PopupMenuRoot.transform.position = pos;
        }

        foreach (GameObject item in menuItemObjects)
        {
            NGUITools.Destroy(item);
        }

        menuItemObjects.Clear();


        // Entries marked Hidden get no button. Each other entry gets its label text, its delegate
        // as a click handler, and the given width truncated to an int.
        foreach (ActivatePopupMenu.NamedDelegate item in namedDelegates)
        {
            if (item.Hidden) continue;

            GameObject instance = NGUITools.AddChild(grid.gameObject, MenuItemPrefab);
            menuItemObjects.Add(instance);

            instance.GetComponentInChildren<UILabel>().text = item.Name;
            instance.GetComponent<UIButton>().onClick.Add(item.Delegate);

            UIWidget wid = instance.GetComponent<UIWidget>();
            wid.width = (int)buttonWidth;

            // Disabled entries stay visible but cannot be clicked; their label turns dark grey,
            // with the gradient and effect removed.
            if (!item.Enabled)
            {
                instance.GetComponent<UIButton>().isEnabled = false;
                instance.GetComponentInChildren<UILabel>().color = new Color(0.2f, 0.2f, 0.2f, 1);
                instance.GetComponentInChildren<UILabel>().applyGradient = false;
                instance.GetComponentInChildren<UILabel>().effectStyle = UILabel.Effect.None;
            }
        }
    }



    public void TestFunction1()
    {
        Debug.Log("Test 1");
    }

    public void TestFunction2()
    {
        Debug.Log("Test 2");
    }

    public void TestFunction3()
    {
        Debug.Log("Test 3");
    }
}
