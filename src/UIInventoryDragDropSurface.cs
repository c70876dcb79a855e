using UnityEngine; 

public class UIInventoryDragDropSurface : UIDragDropContainer 
{ 
	public event System.Action<InventoryItem, UIInventoryDragDropSurface> OnDropItem;

	public bool isTradeSlot = false;
	public int tradeSlotIndex { get; set; }

	// when you drop an item this flag becomes true 
	bool hasDroppedItem = false;

	// holds a ref to the item you dropped 
	UIInventoryItem droppedItem = null;

	/// <summary>
	/// Item types which this slot can accept
	/// </summary>
	public InventoryItem.Type slotType = InventoryItem.Type.numTypes;

	public bool isActive = true;

	/// <summary>
	/// did we drop an item here? 
	/// </summary> 
	public bool hasItem { get { return hasDroppedItem; } } 

	public UIInventoryItem item { get { return droppedItem; } }
	
	///<summary>
	/// call this when the item is dropped 
	///</summary>
	public void SetDroppedItem( UIInventoryItem item, bool dontSetAlpha = false ) 
	{ 
		// A null item clears the slot and restores full alpha.
		hasDroppedItem = item != null; 
		droppedItem = item; 
		UISprite sprite = GetComponent<UISprite>(); 
		
		if( sprite == null ) 
		{ 
			return; 
		}

		if(!dontSetAlpha)
		{
			if( hasDroppedItem ) 
			{ 
				// The slot is dimmed while filled; dontSetAlpha leaves the current alpha
				// untouched.
				sprite.alpha = 0.3f; 
			} 
			else 
			{ 
				sprite.alpha = 1.0f; 
			} 
		}
	} 

    private float GetDroppedItemWeight(CrewMember member)
    {
        if (droppedItem == null)
            return 0.0f;

        InventoryItem storedItem = droppedItem.item;
        float weightReduction = 0.0f;

        // The armour reduction needs the vanguard class and the weapon reduction below needs the
        // engineer class, matching the checks in CanDropItemType.
        if (storedItem.type == InventoryItem.Type.armour && TechTree.local.roboskele.achieved &&
            member.stats.characterClass == CharacterClass.vanguard)
            weightReduction = 0.5f * storedItem.actualWeight;

        // Weapon halves are assigned after armour; an item has one type, so at most one reduction
        // applies.
        if (member.stats.characterClass == CharacterClass.engineer && storedItem.type == InventoryItem.Type.weapon &&
            (((InventoryWeaponItem)storedItem).baseStats.weaponType == WeaponItem.Type.special ||
             ((InventoryWeaponItem)storedItem).baseStats.weaponType == WeaponItem.Type.projectile) &&
            TechTree.local.mechanoArm.achieved)
            weightReduction = 0.3f * storedItem.actualWeight;

        return storedItem.actualWeight - weightReduction;
    }

    private float GetItemMaxCarryAmountEffect(CrewMember member, InventoryItem item, bool calledFromUpdate = false)
    {
        if (item == null)
            return 0.0f;

        // The carry capacity the item grants: capacity from the member's stats at the item's
        // strength value plus the item's own bonus; a null item contributes 0.
        float baseWeight = member.actualStats.CarryAmountForStrValue(item.actualStrength);
        float bonus = item.actualCarryCapacity;

        float carryAmount = baseWeight + bonus;

        return carryAmount;
    }

	public InventoryDragDropFailure CanDropItemType(CrewMember member, InventoryItem item, bool calledFromUpdate = false)
	{
		// Checks run in a fixed order and the first failure found is returned, so the reported
		// reason depends on this order.
		if(!isActive) return InventoryDragDropFailure.inactiveSlot;
		if(isTradeSlot) return InventoryDragDropFailure.inactiveSlot;
		if(!TechTree.local.hygienComHypo.achieved && item.baseName == "Stimpack Injector") return InventoryDragDropFailure.stimPack;
		// The tool slot also serves as the secondary weapon slot, so it takes weapons as well as
		// tools.
		if((slotType == InventoryItem.Type.tool && item.type != InventoryItem.Type.weapon &&
            item.type != InventoryItem.Type.tool)) return InventoryDragDropFailure.wrongSlot;
		// Any other slot takes only its own type; the default numTypes matches no item.
		if(slotType != InventoryItem.Type.tool && slotType != item.type) return InventoryDragDropFailure.wrongSlot;
		if(item.itemLevel > member.stats.level) return InventoryDragDropFailure.levelLimit;
		// An equipped item is refused when removing it would leave the member's gear invalid.
		if(item.IsEquipped() && !CrewScreen.instance.CrewMemberHasValidGear(member, item))
			return InventoryDragDropFailure.statDependencyPreventsRemoval;

		bool memberHasWeaponEquipped = member.weapon != InventoryWeaponItem.empty;
		bool memberHasSecondaryEquipped = member.secondaryWeapon != InventoryWeaponItem.empty;
		bool memberHasToolEquipped = member.tool != InventoryToolItem.empty;
		bool droppingToSecondaryWeapon = slotType == InventoryItem.Type.tool;
		bool droppingToMainWeapon = slotType == InventoryItem.Type.weapon;
		bool droppingWeapon = item is InventoryWeaponItem;
		bool droppingTool = item is InventoryToolItem;



		// Test if we are droppign a ranged weapon on top of a melee weapon,
		// or vice versa ( due to different animation sets ).
		if(droppingWeapon)
		{
			if((droppingToMainWeapon && memberHasSecondaryEquipped) ||
			   (droppingToSecondaryWeapon && memberHasWeaponEquipped) )
			{
				// The other equipped weapon is checked; the weapon in the target slot is not the
				// one compared.
				InventoryWeaponItem existing = droppingToMainWeapon ? member.secondaryWeapon : member.weapon;
				InventoryWeaponItem newWeapon = (InventoryWeaponItem)item;

				if(existing.baseStats.isMelee != newWeapon.baseStats.isMelee)
					return InventoryDragDropFailure.meleeRanged;
			}
		}

		// Test if we are able to equip this two-hander on ANOTHER slot than our other equipped weapon
		if( ( (slotType == InventoryItem.Type.tool && item.type == InventoryItem.Type.weapon && (memberHasWeaponEquipped) &&
		      (((InventoryWeaponItem)item).baseStats.isTwoHanded || member.weapon.baseStats.isTwoHanded) )  ||
		      (slotType == InventoryItem.Type.weapon && memberHasSecondaryEquipped && 
		      (((InventoryWeaponItem)item).baseStats.isTwoHanded || member.secondaryWeapon.baseStats.isTwoHanded) ))
		  )
		{
			// A two-hander conflict is ignored when the item is already in one of the member's
			// weapon slots, so it can be moved between them.
			if(item != member.weapon && item != member.secondaryWeapon) return InventoryDragDropFailure.twoHander;
		}

		// Test if this ranged weapon is being dragged to a drop surface that holds a tool, while the weapon held is a ranged one.
		// inverse: melee weapon on top of ranged tool
		if((memberHasWeaponEquipped && droppingToSecondaryWeapon && droppingTool) ||
		   (memberHasToolEquipped && droppingToMainWeapon && droppingWeapon))
		{
			// The tool and weapon are taken from the dragged item where it matches and otherwise
			// from what is equipped.
			var tool = droppingTool ?  (InventoryToolItem)item as InventoryToolItem : member.tool;
			var weapon = droppingWeapon ? (InventoryWeaponItem)item as InventoryWeaponItem : member.weapon;

			// Melee weapons cannot pair with tools whose usage serves ranged fire.
			if(weapon.baseStats.isMelee && tool != null)
			{
				if(tool.usageContainer.type== ToolUsage.automatic_reload || 
					tool.usageContainer.type == ToolUsage.laser_scope || tool.usageContainer.type == ToolUsage.ampfield)
				{
					return InventoryDragDropFailure.rangedTool;
				}
			}
		}

		// if its a two handed weapon and its dropped to a tool ( body ) surface
		// OR its a tool and its dropped to a ( two-handed ) weapon surface, check if player has an existing
		// two-handed equip.
		if( (item.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)item).baseStats.isTwoHanded 
		     && member.tool != InventoryToolItem.empty 
		     &&
		     (member.tool.usageContainer.type == ToolUsage.assault_frame || 
		 	member.tool.usageContainer.type == ToolUsage.personal_shield )) ||
		    (item.type == InventoryItem.Type.tool && (((InventoryToolItem)item).usageContainer.type == ToolUsage.assault_frame || 
		                                            ((InventoryToolItem)item).usageContainer.type == ToolUsage.personal_shield ) 
             && member.weapon != InventoryWeaponItem.empty && member.weapon.baseStats.isTwoHanded)
		    )
		{
			return InventoryDragDropFailure.bigTool;
		}

		// first, manually subtract the item we are dropping from the carry weight
		float pseudoCarryAmount = member.actualStats.CarryAmount() -
			this.GetDroppedItemWeight(member);
        float maxCarryAmount = member.actualStats.MaxCarryAmount();

        float weightReduction = 0.0f;
        if (member.stats.characterClass == CharacterClass.vanguard && item.type == InventoryItem.Type.armour &&
            TechTree.local.roboskele.achieved)
            weightReduction = 0.5f * item.actualWeight;

        // Worked example: an engineer with the upgrade dropping a projectile weapon of weight 10
        // adds 7.
        if (member.stats.characterClass == CharacterClass.engineer && item.type == InventoryItem.Type.weapon &&
            (((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.special ||
             ((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.projectile) &&
            TechTree.local.mechanoArm.achieved)
            weightReduction = 0.3f * item.actualWeight;

        InventoryItem storedItem = droppedItem == null ? null : droppedItem.item;

        // Worked example: load 40 with 10 in the slot and a new item of weight 12 gives 42; limit
        // 50 minus the stored item's capacity effect plus the new item's. The swap is judged as if
        // the stored item had already left.
        if (pseudoCarryAmount + item.actualWeight - weightReduction > maxCarryAmount
                - this.GetItemMaxCarryAmountEffect(member, storedItem, calledFromUpdate) +
            this.GetItemMaxCarryAmountEffect(member, item, calledFromUpdate))
        {
			return InventoryDragDropFailure.weightLimit;
		}

		return InventoryDragDropFailure.none;
	}
	
	/// <summary>
	/// Hover is reported to the crew screen only while the slot is active.
	/// </summary>
	public void OnDragHover(bool hover)
	{
	        if (isActive)
	            CrewScreen.instance.OnDragDropHover(this, hover);
	}
} 
