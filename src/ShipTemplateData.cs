/*
 * Stores a ship template's model name, description, base cost, layout node and layout index, and
 * minimum crew level, exposed through getters. The free room count is derived from the layout when
 * the template is built.
 */
using UnityEngine;

public class ShipTemplateData
{
	string shipModelName;
	string shipDescription;
	int shipBaseCost;
	TileMapNode shipLayout;
    int shipLayoutIndex;
	int shipFreeRooms;
    int shipMinimumCrewLevel;

    public string descriptionKey;
	
    public ShipTemplateData(string modelName, string description, int baseCost, TileMapNode layout, int layoutIndex, int minimumCrewLevel = 0)
	{
		shipModelName = modelName;
		shipDescription = description;
		shipBaseCost = baseCost;
		shipLayout = layout;
        shipLayoutIndex = layoutIndex;
        shipMinimumCrewLevel = minimumCrewLevel;

		// Counted once here as the layout rooms of type room, so later layout changes are not
		// reflected. By contrast, rooms reads roomCount live.
		shipFreeRooms = layout.rooms.FindAll (r => r.type == TileMapRoomType.room).Count;
	}

	public string modelName {
		get {
			return shipModelName;
		}
	}

	public string description {
		get {
			return shipDescription;
		}
	}

	public int baseCost {
		get
		{
			return shipBaseCost;
		}
	}

	public TileMapNode layout {
		get
		{
			return shipLayout;
		}
	}

    public int layoutIndex
    {
        get
        {
            return shipLayoutIndex;
        }
    }

	public int rooms
	{
		get {
			return shipLayout.roomCount;
		}
	}

	public int freeRooms
	{
		get {
			return shipFreeRooms;
		}
	}

    public int minimumCrewLevel
    {
        get {
            return shipMinimumCrewLevel;
        }
    }
}
