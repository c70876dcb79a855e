using UnityEngine;

/// <summary>
/// Unity template component with empty Start and Update.
/// </summary>
public class NewBehaviourScript : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
