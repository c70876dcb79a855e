/*
 * Raises onDestroy with itself when destroyed; overrides must call base.OnDestroy.
 */
using System;
using UnityEngine;

public class DestroyableMonoBehaviour : MonoBehaviour
{
    public event Action<MonoBehaviour> onDestroy;

    protected virtual void OnDestroy()
    {
        if (onDestroy != null) onDestroy(this);
    }
}
