using UnityEngine;

public class StarryBGController : MonoBehaviour
{
    public GameObject parentScrollView;
    public GameObject grid;
    Vector3 originalParentPos;
    public float lagFactor = 1;

	// Use this for initialization
	void Start ()
    {
        // The scroll view's start position is the reference point, so it must not have moved
        // before Start.
        originalParentPos = parentScrollView.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Background moves with the scroll offset times lagFactor, scaled by zoom, so at zoom 1
        // and lagFactor 1 it matches the scroll.
        transform.localPosition = lagFactor * (parentScrollView.transform.localPosition - originalParentPos) * grid.transform.localScale.x;
	}
}
