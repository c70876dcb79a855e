using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns a health bar under the UI root and hands it this entity to follow on screen.
/// </summary>
public class HealthBar : MonoBehaviour {


    //the prefab gameObject to spawn; must hold the HealthBarController script
    public GameObject healthBarPrefab;
    private GameObject healthBarGOInstance;

    //how much the health bar should be offset on the screen
    public Vector3 healthBarOffset = new Vector3(0, .33f, -5f);
    public float healthBarWidth = 60f;

    private HealthBarController controller;
    private GameObject HPBar;
    private GameObject uiRoot;
    private Vector3 originalScale;
    private Vector2 originalTextureScale;


    /// <summary>
    /// This was just to check hp changes in s singular location possibly use later
    /// </summary>
    /// <param name="current"></param>
    public void SetCurrentHealth(float current)
    {
    }

    // Use this for initialization
    void Start()
    {
        // Needs an object named exactly "UI Root" in the scene.
        uiRoot = GameObject.Find("UI Root");

        healthBarGOInstance = NGUITools.AddChild(uiRoot, healthBarPrefab);

        controller = null;
        //needed to allow the gui to setup everything then proceeds to the assignment of the HealthBar location
        StartCoroutine("FindController");
    }

    /// <summary>
    /// Since it takes time to startup the canvases we have to wait until we can grab the controller
    /// </summary>
    IEnumerator FindController()
    {
        // Checks at least once and then keeps yielding one frame at a time until the component
        // appears; if it never appears, this loops forever.
        do
        {
            controller = healthBarGOInstance.GetComponent<HealthBarController>();
            yield return null;
        }
        while (controller == null);
        controller.SetupHealthBar(gameObject, healthBarOffset, healthBarWidth);
        yield break;
    }

    void Update()
    {

    }

    public void Kill()
    {
        // The bar lives under the UI root rather than under this entity, so it must be destroyed
        // here; it is not removed with the entity.
        if (healthBarGOInstance != null)
        {
            NGUITools.Destroy(healthBarGOInstance);
        }
        healthBarGOInstance = null;
    }
}
