/*
 * A draggable inventory slot shows an item's icon, tints its background when toggled, and passes
 * hover and press events to callbacks set by its owner. The press callback's result decides
 * whether the drag-drop started by that press may go ahead. A shift-click while hovered shares the
 * item in chat, over the network in multiplayer. Drag-drop can also be switched off briefly and
 * turned back on by a delayed call.
 */
using UnityEngine;

public class UIItem : UIDragDropItem {
    public delegate void OnHoverCB(UIItem item, bool over);
    
    public OnHoverCB OnMouseHover;

    public delegate bool OnClickCB(UIItem item, bool pressed);

    public OnClickCB OnMouseClick;

    public SpriteRenderer icon;

    public UIButton background;

    public UISprite border;

    public Color toggledColor;

    public Color defaultColor;

    public Color hoverColor;

    private bool isToggled;

    private bool isToBeDestroyed;

    public bool toggled {
        get {
            return this.isToggled;
        }
        // Both the idle and hover colors are swapped, so a toggled slot keeps its tint under the
        // pointer; UpdateColor(true) then applies the change at once.
        set {
            this.isToggled = value;
            if (value) {
                this.background.defaultColor = this.toggledColor;
                this.background.hover = this.toggledColor;
                this.background.UpdateColor(true);
            } else {
                this.background.defaultColor = this.defaultColor;
                this.background.hover = this.hoverColor;
                this.background.UpdateColor(true);
            }
        }
    }


    public bool tobeDestroyed {
        get {
            return this.isToBeDestroyed;
        }
        set {
            this.isToBeDestroyed = value;
        }
    }

    protected InventoryItem inventoryItem;

    protected bool isHovered;

    protected bool doNotAllowDragging;

    public bool dragDropActivated = true;

    public virtual InventoryItem item {
        get {
            return inventoryItem;
        }
        set {
            inventoryItem = value;
        }
    }

    protected override void Start() {
        base.Start();
    }

    private void OnTooltip(bool over) {
        // Hover callbacks are skipped when the slot holds one of the four empty placeholder items,
        // compared by reference.
        if (this.inventoryItem == InventoryWeaponItem.empty ||
            this.inventoryItem == InventoryArmorItem.empty ||
            this.inventoryItem == InventoryHelmetItem.empty ||
            this.inventoryItem == InventoryToolItem.empty) {
            return;
        }
        if (this.OnMouseHover != null) {
            this.OnMouseHover(this, over);
        }
    }

    protected override void OnPress(bool pressed) {
        base.OnPress(pressed);
        // With no click callback, foo stays true and dragging is allowed.
        bool foo = true;
        if (this.OnMouseClick != null) {
            foo = this.OnMouseClick(this, pressed);
        }
        // Dragging is blocked only when the callback returns false on press-down; a release always
        // clears the block.
        this.doNotAllowDragging = !foo && pressed;
    }
    
    protected override void OnDragStart() {
        if (!this.dragDropActivated) return;
        base.OnDragStart();
    }

    protected override void OnDragDropStart() {
        // Unlike OnDragStart, this also honors the press veto.
        if (!this.dragDropActivated || this.doNotAllowDragging) return;
        base.OnDragDropStart();
    }
    
    public void SetCutRect(Vector4 rect) {
        if (this.icon != null && this.icon.sprite != null) {
            this.icon.material.SetVector("_CutRect", rect);
        }
    }

    protected virtual string GetBorderSprite() {
        // Common and uncommon items get no border; every other quality uses the same border
        // sprite.
        if (inventoryItem.actualQuality == ItemQuality.common || inventoryItem.actualQuality == ItemQuality.uncommon) {
            return string.Empty;
        }
        return "item border02";
    }
    
    protected void OnHover(bool hover) {
        this.isHovered = hover;
    }

    protected override void Update() {
        base.Update();
        // GetMouseButtonUp is true only in the frame the left button is released, so each click
        // shares the item once.
        if (isHovered && Input.GetMouseButtonUp(0)) {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer) {
                    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
                        HostSend.Misc.ChatInventoryItem(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, inventoryItem);
                    } else {
                        ClientSend.Misc.ChatInventoryItem(inventoryItem);
                    }
                } else {
                    // Offline, the tag is added to the local chat with a null sender.
                    MonoSingletonMultiScene<ChatWindow>.instance.AddItemTagToChat(null, inventoryItem);
                }
            }
        }
    }

    public void DisableDragDropForAShortPeriodOfTime() {
        // Returning early while disabled stops repeated calls from queuing extra re-enable
        // callbacks.
        if (!this.dragDropActivated) return;
        this.dragDropActivated = false;
        Utils.ExecuteAfter(delegate {
            dragDropActivated = true;
        }, 5);
    }
}
