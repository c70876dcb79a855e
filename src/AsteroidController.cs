using UnityEngine;

/// <summary>
/// Holds the renderer that the asteroid pool toggles and assigns sprites to.
/// </summary>
public class AsteroidController : MonoBehaviour
{
    public SpriteRenderer asteroidRenderer;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
