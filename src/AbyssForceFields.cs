/*
 * Shows or hides this object at startup: it stays active only when the current map's quest event
 * has a nonzero abyss_force_fields variable, and is deactivated otherwise.
 */
using UnityEngine;

public class AbyssForceFields : MonoSingleton<AbyssForceFields>
{
    // Start is called before the first frame update
    void Start()
    {
        bool active = false;
        GameMap gameMap = (GameMap)MonoSingleton<IMap>.instance;
        if (gameMap.questEvent != null && gameMap.questEvent.quest.GetVariable("abyss_force_fields") != 0)
            active = true;

        ToggleForceFields(active);
    }

    public void ToggleForceFields(bool enabled)
    {
        gameObject.SetActive(enabled);
    }
}
