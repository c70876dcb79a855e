using UnityEngine;

public class HealthBarController : MonoBehaviour
{


    private Vector3 healthBarOffset;
    private GameObject parent;


    public void SetupHealthBar(GameObject parentEntityGO, Vector3 offset, float healthBarWidth)
    {
        parent = parentEntityGO;
        healthBarOffset = offset;
    }

    // Use this for initialization
    void Start ()
    {
	}

    /// <summary>
    /// We use this to do the calculation of placement for the health bar to be above the entity on the screen
    /// </summary>
    void Update ()
    {
        if (parent == null)
        {
            return;
        }

        // Turns screen pixels into coordinates centred on the screen, which assumes the UI root's
        // local units are pixels. For example, on 1920x1080 the screen centre maps to (0,0) plus
        // the offset.
        Vector3 newPos = Camera.main.WorldToScreenPoint(parent.transform.position) - new Vector3(Screen.width / 2f, Screen.height / 2f, 0) + healthBarOffset;
        // A fixed depth replaces the camera distance and the offset's z.
        newPos.z = -7f;

        transform.localPosition = newPos;
	}
}
