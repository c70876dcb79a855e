using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the items of a popup menu and shows them in the PopupMenu when its object is clicked, or
/// when Open is called. Items are found by name.
/// </summary>
public class ActivatePopupMenu : MonoBehaviour
{
    [System.Serializable]
    public class NamedDelegate
    {
        public string Name;
        public EventDelegate Delegate;
        public bool Enabled = true;
        public bool Hidden;
    }

    public List<NamedDelegate> menuItems = new List<NamedDelegate>();

    public float buttonWidth = 200f;

    /// <summary>
    /// Off, a click on the object does not open the menu; only Open does.
    /// </summary>
    public bool openAutomatically = true;

    /// <summary>
    /// On, the menu stays at the clicked point of the world as the camera moves.
    /// </summary>
    public bool worldAnchor;

    void OnClick()
    {
        if (openAutomatically)
        {
            Open();
        }
    }

    public void Open()
    {
        PopupMenu.instance.ShowPopupMenu(menuItems, buttonWidth, worldAnchor);
    }

    public void AddMenuItem(string name, EventDelegate del, bool enabled)
    {
        NamedDelegate item = new NamedDelegate();
        item.Name = name;
        item.Delegate = del;
        item.Enabled = enabled;
        menuItems.Add(item);
    }

    public void ClearMenuItems()
    {
        menuItems.Clear();
    }

    public void SetMenuItemEnabled(string name, bool enabled)
    {
        foreach (NamedDelegate item in menuItems)
        {
            if (item.Name == name)
            {
                item.Enabled = enabled;
            }
        }
    }

    public void SetMenuItemHidden(string name, bool hidden)
    {
        foreach (NamedDelegate item in menuItems)
        {
            if (item.Name == name)
            {
                item.Hidden = hidden;
            }
        }
    }
}
