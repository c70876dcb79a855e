/*
 * Each frame shows the sprite only when three things hold: the inventory holds at least one ship
 * module item, the player ship has a module of the empty type, and the inspected market offers a
 * shipyard. A missing inventory manager, ship, player ship or inspected market also hides it.
 */
using UnityEngine;

public class ShipBuilderIndicator : MonoBehaviour
{
	public UISprite indicatorSprite;
	public bool crewInventory;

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
        if (InventoryManager.instance != null && indicatorSprite != null)
        {
			if (GameManager.instance.ship != null && 
                GameManager.instance.ship.playerShip != null && 
				MapManager.instance.inspectedMarket != null)
			{
				if (InventoryManager.instance.GetMiscItems(MiscItemType.shipModule).Count > 0 &&
					GameManager.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.empty) &&
					MapManager.instance.inspectedMarket.ShipyardAvailable())
				{
					indicatorSprite.enabled = true;
				}
				else
				{
					indicatorSprite.enabled = false;
				}
			}
			else
			{
				if (indicatorSprite.enabled)
					indicatorSprite.enabled = false;
			}
        }
        else
        {
            if (indicatorSprite.enabled)
                indicatorSprite.enabled = false;
        }
	}
}
