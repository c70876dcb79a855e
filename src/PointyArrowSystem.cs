/*
 * Holds a scene-wide arrow manager, found or created on first access, which spawns PointyArrow
 * prefabs as its children and tracks them. The PointAt overloads configure a new arrow for a
 * GameObject or a world position. Update destroys arrows flagged DeleteMe and, while Visible is
 * true, switches the rest on.
 */
using UnityEngine;
using System.Collections.Generic;

public class PointyArrowSystem : MonoBehaviour
{
    public List<GameObject> PointyArrowPrefabs = new List<GameObject>();

    public Camera PointyArrowCamera;

    public List<GameObject> PointyArrows;
    /// <summary>
    /// Only a true value is pushed to the arrows. Setting this to false leaves each arrow's own
    /// Visible unchanged.
    /// </summary>
    public bool Visible = true;

    private static PointyArrowSystem myInstance;
    public static PointyArrowSystem instance
    {
        get
        {
            // Looks for an existing system in the scene first, and otherwise loads the prefab from
            // Resources. Only a system created here is marked DontDestroyOnLoad.
            if (myInstance == null)
            {
                PointyArrowSystem[] isthereOne = GameObject.FindObjectsOfType<PointyArrowSystem>();
                if (isthereOne != null && isthereOne.Length > 0)
                {
                    myInstance = isthereOne[0];
                }
                else
                {
                    GameObject systemObject = (GameObject)Instantiate(Resources.Load<GameObject>("PointyArrowSystem"));
                    systemObject.name = "PointyArrowSystem";
                    myInstance = systemObject.GetComponent<PointyArrowSystem>();
                    DontDestroyOnLoad(systemObject);
                }
            }

            return myInstance;
        }
    }

    public PointyArrow PointAt(GameObject target, Camera targetCamera, PointyArrow.RotationModes rotationMode = PointyArrow.RotationModes.FromScreenCenter, float xOffset = 0, float yOffset = 0, int prefabIndex = 0, float distance = 0.0f)
    {
        // An index at or past the end of the prefab list falls back to the first prefab.
        GameObject newPointyArrow = NGUITools.AddChild(gameObject, prefabIndex < PointyArrowPrefabs.Count ? PointyArrowPrefabs[prefabIndex] : PointyArrowPrefabs[0]);
        PointyArrow pA = newPointyArrow.GetComponent<PointyArrow>();
        pA.SetTarget(target, targetCamera);
        pA.RotationMode = rotationMode;
        pA.Offset = new Vector2(xOffset, yOffset);
        pA.distance = distance;

        PointyArrows.Add(newPointyArrow);

        return pA;
    }

    public PointyArrow PointAt(GameObject target, PointyArrow.RotationModes rotationMode = PointyArrow.RotationModes.FromScreenCenter, int prefabIndex = 0)
    {
        // Passes a null camera, so SetTarget picks NGUI's camera for the target's layer. No offset
        // or distance is applied.
        return PointAt(target, null, rotationMode, 0, 0, prefabIndex);
    }

    public PointyArrow PointAt(Vector3 worldPosition, PointyArrow.RotationModes rotationMode = PointyArrow.RotationModes.Top, float offsetX = 0, float offsetY = 0, int prefabIndex = 0, float distance = 0.0f)
    {
        GameObject newPointyArrow = NGUITools.AddChild(gameObject, prefabIndex < PointyArrowPrefabs.Count ? PointyArrowPrefabs[prefabIndex] : PointyArrowPrefabs[0]);
        PointyArrow pA = newPointyArrow.GetComponent<PointyArrow>();
        pA.SetTargetPosition(worldPosition);
        pA.RotationMode = rotationMode;
        pA.Offset = new Vector2(offsetX, offsetY);
        pA.distance = distance;

        PointyArrows.Add(newPointyArrow);

        return pA;
    }

    public void ClearPointers()
    {
        foreach (GameObject pointer in PointyArrows)
        {
            Destroy(pointer);
        }
        PointyArrows.Clear();
    }

    void Update()
    {
        // Walking backwards means removing entry i does not shift the entries that are still to be
        // visited.
        for (int i = PointyArrows.Count - 1; i >= 0; i--)
        {
            PointyArrow a = PointyArrows[i].GetComponent<PointyArrow>();

            if (a.DeleteMe)
            {
                PointyArrows.Remove(PointyArrows[i]);
                Destroy(a.gameObject);
            }
            else
            {
                // An arrow that is hidden here can still turn itself off through its
                // visibilityCondition in its own Update.
                if (Visible)
                {
                    a.Visible = Visible;
                }
            }            
        }
    }
}
