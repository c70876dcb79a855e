using UnityEngine;

/// <summary>
/// Runs in edit mode too, but Start and Update are empty.
/// </summary>
[ExecuteInEditMode]
public class ParticleSystemSortingLayerHelper : MonoBehaviour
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
