/*
 * Base for defence objects that belong to one inventory item and are installed on a main-ship room
 * hardpoint as a trap or wall object. Subclasses record the hardpoint in Install and remove what
 * they spawned in Uninstall. Parse turns a type name into a defence type, and Create builds an
 * instance by reflection. Clone uses Create to make a fresh, uninstalled copy of the same runtime
 * type for another item.
 */
using UnityEngine;
using System;
using System.Reflection;

public abstract class ShipDefenceObject
{
	public enum Type { trap, wallObject };

	protected ShipDefenceObject.Type defenceObjectType;
    public ShipDefenceObject.Type type { get { return defenceObjectType; } }

    protected InventoryShipDefenceMiscItem parentItem;
    public InventoryShipDefenceMiscItem item { get { return parentItem; } }

    protected MainShipRoomDefenceHardpoint parentHardpoint;
    public MainShipRoomDefenceHardpoint hardpoint { get { return parentHardpoint; } }

    public ShipDefenceObject(InventoryShipDefenceMiscItem parent)
    {
        parentItem = parent;
    }
    
    public abstract void Install(MainShipRoomDefenceHardpoint hardpoint);
    public abstract void Uninstall();
    
    public ShipDefenceObject Clone(InventoryShipDefenceMiscItem parent)
    {
        return Create(GetType(), parent);
    }
    
    /// <summary>
    /// Needs a public constructor that takes the item. Non-defence types, abstract types and
    /// constructor failures are logged and give null.
    /// </summary>
    public static ShipDefenceObject Create(System.Type objectType, InventoryShipDefenceMiscItem parentItem)
    {
        if (!IsValidDefenceObject(objectType))
        {
            Debug.LogWarning("Unable to create ship defence object, type" + (objectType != null ? objectType.Name : string.Empty) + " is not compatible");
            return null;
        }
        
        try
        {
            return Activator.CreateInstance(objectType, parentItem) as ShipDefenceObject;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not instantiate ship defence object " + objectType.Name + ": " + e.Message);
        }
        
        return null;
    }
    
    /// <summary>
    /// A plain name is resolved only in the calling assembly and the core library; other types need
    /// assembly-qualified names.
    /// </summary>
    public static System.Type Parse(string defenceObjectName)
    {
        if (string.IsNullOrEmpty(defenceObjectName))
            return null;
        
        var type = System.Type.GetType(defenceObjectName);
        if (IsValidDefenceObject(type))
            return type;
        
        return null;
    }
    
    public static bool IsValidDefenceObject(System.Type objectType)
    {
        return objectType != null && typeof(ShipDefenceObject).IsAssignableFrom(objectType);
    }
}
