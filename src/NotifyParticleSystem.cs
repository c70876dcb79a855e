using UnityEngine;
using System.Collections;

/// <summary>
/// Sends a particle trail from an object to a UI element, to show where something collected or
/// received went (fuel and matter to their labels, research to the research points).
/// </summary>
public class NotifyParticleSystem : MonoSingleton<NotifyParticleSystem>
{
    public enum Effects
    {
        Fuel,
        Matter,
        Research
    }

    /// <summary>
    /// One trail prefab per Effects value.
    /// </summary>
    public GameObject[] trailPrefabs;

    /// <summary>
    /// Fraction of the remaining way covered per second.
    /// </summary>
    public float trailSpeed = 4f;

    public void CreateTrail(GameObject from, GameObject to, Effects effect)
    {
        GameObject prefab = trailPrefabs[(int)effect];
        if (prefab == null)
        {
            return;
        }

        GameObject trail = (GameObject)Instantiate(prefab, from.transform.position, Quaternion.identity);
        StartCoroutine(MoveTrail(trail.transform, to.transform));
    }

    private IEnumerator MoveTrail(Transform trail, Transform target)
    {
        while (trail != null && target != null && Vector3.Distance(trail.position, target.position) > 0.01f)
        {
            trail.position = Vector3.Lerp(trail.position, target.position, Mathf.Clamp01(trailSpeed * Time.deltaTime));
            yield return null;
        }

        if (trail != null)
        {
            Destroy(trail.gameObject);
        }
    }
}
