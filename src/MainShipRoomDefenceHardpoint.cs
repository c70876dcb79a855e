/*
 * A mount point placed in a ship room that holds at most one defence item. It records its world
 * position on Awake and gets its owning room and index from SetParentRoom. Installing stores the
 * item, then tells the item's defence object to install on this hardpoint. Uninstalling reverses
 * those steps and clears the reference.
 */
using UnityEngine;


public class MainShipRoomDefenceHardpoint : MonoBehaviour {

    public ShipDefenceObject.Type itemType;

    public byte index {
        get { return hardpointIndex; }
    }

    public MainShipRoom room {
        get { return parentRoom; }
    }

    public Vector3 position {
        get { return myPosition; }
    }

    public InventoryShipDefenceMiscItem defenceItem {
        get { return installedDefenceItem; }
    }

    public bool hasInstalledItem {
        get { return installedDefenceItem != null; }
    }

    private byte hardpointIndex;
    private MainShipRoom parentRoom;
    private Vector3 myPosition;
    private InventoryShipDefenceMiscItem installedDefenceItem;

    private void Awake() {
        // The position is cached once, so moving the hardpoint after Awake does not change what
        // position reports.
        myPosition = transform.position;
    }

    public void SetParentRoom(MainShipRoom room, byte index) {
        parentRoom = room;
        hardpointIndex = index;
    }

    public void InstallDefenceItem(InventoryShipDefenceMiscItem item) {
        installedDefenceItem = item;
        item.defenceObject.Install(this);
    }

    public void UninstallDefenceItem() {
        if (installedDefenceItem != null) {
            installedDefenceItem.defenceObject.Uninstall();
            installedDefenceItem = null;
        }
    }
}
