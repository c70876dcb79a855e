/*
 * Keeps a static list of every AtmosphericEffect that has run Awake, so ToggleEffects can switch
 * them all on or off at once. Each one also hides itself on wake when the settings turn
 * atmospheric effects off.
 */
using System.Collections.Generic;
using UnityEngine;

public class AtmosphericEffect : MonoBehaviour
{
    public static List<AtmosphericEffect> allEffects = new List<AtmosphericEffect>();
    public static void ToggleEffects(bool enabled)
        {
            foreach(AtmosphericEffect effect in allEffects)
            {
            effect.gameObject.SetActive(enabled);
            }
        }
    void Awake()
        {
        if (!allEffects.Contains(this))
        {
            allEffects.Add(this);
        }
        if (SettingsManager.instance != null)
            {
                if (!SettingsManager.instance.AtmosphericEffects)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    /// <summary>
    /// Removing the entry here keeps ToggleEffects from reaching objects that have been destroyed.
    /// </summary>
    void OnDestroy()
        {
            if (allEffects.Contains(this))
            {
                allEffects.Remove(this);
            }
        }
}
