using UnityEngine;

/// <summary>
/// Has no behaviour of its own yet; both methods are empty.
/// </summary>
public class GalaxyMapCameraHandler : MonoBehaviour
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
