// Stand-in for the DontGoThroughThings script: stops a fast object from passing through a
// collider between two physics steps by casting a ray along the step it made.
using UnityEngine;

public class DontGoThroughThings : MonoBehaviour
{
    public int layerMask = -1;
    public float skinWidth = 0.1f;
    Vector3 previousPosition;

    void Start()
    {
        ForceUpdate();
    }

    // Takes the present position as the last step's end, so a move made on purpose is not undone.
    public void ForceUpdate()
    {
        previousPosition = transform.position;
    }

    void FixedUpdate()
    {
        Vector3 step = transform.position - previousPosition;
        RaycastHit hit;
        if (step.sqrMagnitude > 0f && Physics.Raycast(new Ray(previousPosition, step), out hit, step.magnitude, layerMask))
            transform.position = hit.point - step.normalized * skinWidth;
        previousPosition = transform.position;
    }
}
