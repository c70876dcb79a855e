/*
 * Each frame turns the indicator graphic on when either the inventory or the crew reports being
 * overburdened, and off otherwise, writing enabled only when it would change. If either manager
 * instance is missing, the graphic is turned off.
 */
using UnityEngine;

public class OverburdenedIndicator : MonoBehaviour
{
	public UIWidget indicatorGraphic;

	void Start()
	{
		UpdateIndicator();
	}

	void Update()
	{
		UpdateIndicator();
	}

	void UpdateIndicator()
	{
        if (CrewManager.instance != null && InventoryManager.instance != null && indicatorGraphic != null)
        {
            if (InventoryManager.instance.IsInventoryOverburdened || CrewManager.instance.IsOverburdened)
            {
                if (indicatorGraphic.enabled == false)
                {
                    indicatorGraphic.enabled = true;
                }
            }
            else if (InventoryManager.instance.IsInventoryOverburdened == false &&
               CrewManager.instance.IsOverburdened == false &&
               (indicatorGraphic.enabled))
            {
                indicatorGraphic.enabled = false;
            }
        }
        else
        {
            if (indicatorGraphic.enabled)
                indicatorGraphic.enabled = false;
        }
	}
}
