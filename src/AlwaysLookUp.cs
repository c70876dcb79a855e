using UnityEngine;

public class AlwaysLookUp : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Cancels any local rotation every frame, so the object always takes exactly its parent's
        // rotation.
        transform.localRotation = Quaternion.identity;
    }
}
