/*
 * Drives one inventory item icon in an NGUI inventory screen: it draws the bound InventoryItem and
 * moves it between grid slots, crew equipment surfaces, trade slots and the crafting cube. The
 * item setter and the per-frame Update both refresh the icon from the item's data. This includes
 * the border tint, stack count, equip, tool and special badges, the unidentified look and a
 * research progress fill. Dragging runs through NGUI's hooks in order. OnDragStart marks the
 * static CurrentlyDraggedItem, OnDragDropStart records previousParent and detaches the item from
 * where it was, and OnDragDropRelease tries a crew surface, a grid slot, then another item,
 * falling back to CancelDragDrop. Hovering with the equip or favourite input triggers equip, cube
 * transfer, favouriting or transmutor assembly.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIInventoryItem : UIItem
{
	/// <summary>
	/// The kind of parent that holds the icon. GetParentSlotType and GetPreviousParentSlotType
	/// return it, and CanSwap and Swap branch on the pair of types for the two items.
	/// </summary>
	public enum ItemSlotTypes
	{
		UIInventoryGrid,
		UIItemDragDropSurface,
		None
	}
	
	public float maxItemSize = 0.33f; //what % of the longest side of the slots max size is the item allowed to be?
	//Item Icons
	public UI2DSprite newIcon;
	//Ui
	public UISprite favouriteSprite;
	public UISprite researchIndicatorSprite;
	public UIWidget actualWidget;
	public UILabel UnidentifiedSymbol;
	public UILabel StackLabel;
	public UI2DSprite noEquipIcon;
	public UISprite toolIcon;
	public UISprite toolIconBackground;
	public UISprite specialIcon;
	public GameObject firstTimeViewingIndicator;

	/// <summary>
	/// Looked up in Start from this object's layer; Update dereferences it when checking for a
	/// drag, so Start must run before the hover handling.
	/// </summary>
	private UICamera uiCamera;

	/// <summary>
	/// The first item assignment records the icon position once. Later assignments put the icon
	/// back there, undoing any movement since.
	/// </summary>
	private bool originalPositionSet = false;
	private Vector3 originalPosition;
	
	//Trade
	public bool isTradeItem = false;
	
	//Drag and Drop
	public Transform previousParent = null;
	/// <summary>
	/// The grid whose displayed-item list holds this icon. Drops, swaps and cube transfers set it;
	/// it is null while the icon sits on a crew surface.
	/// </summary>
	public UIInventoryItemContainerGrid parentGrid = null;
	/// <summary>
	/// Shared by every instance. OnDragStart sets it, and release and cancel clear it. ProcessEquip
	/// and ProcessCubeTransfer ignore hover input on the icon being dragged.
	/// </summary>
	public static UIInventoryItem CurrentlyDraggedItem;
	
	//Research
	private bool isReplicated = false;
	/// <summary>
	/// researchAssigned marks that OnResearchAssigned ran for the current research. cachedProgress
	/// is the progress seen at the last change. researchTick counts down from 1 second after each
	/// change, and lerpedProgress is the interpolated value LerpResearch draws.
	/// </summary>
	private bool researchAssigned = false;
	private float researchTick = 1.0f;
	private float lerpedProgress = 0.0f;
	private float cachedProgress = 0.0f;
	
	//Property of type InventoryItem, which gets the inventoryItem, and sets the icon
	public override InventoryItem item
	{
		get 
		{
			return inventoryItem;
		}
		set
		{
			inventoryItem = value;

			// True only when a GameManager exists and the scene is combat mode. It chooses local
			// position in combat and world position elsewhere, both when recording and when
			// restoring the icon.
			bool selfUISLot = MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode;

			if (originalPositionSet == false)
			{
				originalPosition = (selfUISLot) ? icon.transform.localPosition : icon.transform.position;
				originalPositionSet = true;
			}
			else
			{
				// The recorded value is restored in the same space it was stored in.
				if (selfUISLot)
					icon.transform.localPosition = originalPosition;
				else
					icon.transform.position = originalPosition;
			}
			
			//sets our inventory item's sprite
			if (IconManager.instance != null)
			{
				// Both the base icon and the 2D sprite icon get the same sprite. The block below
				// runs only if that lookup produced a sprite for newIcon.
				icon.sprite = IconManager.instance.GetSprite(inventoryItem.icon);
				if (newIcon != null)
					newIcon.sprite2D = IconManager.instance.GetSprite(inventoryItem.icon);
			}
			
			//newIcon is UI2DSprite, relies on resource.load so mind performance
			if (newIcon != null && newIcon.sprite2D != null)
			{
				if (item != null)
				{
					// An unidentified item is shown as a black silhouette with the unidentified
					// symbol; an identified one gets its normal white tint and no symbol.
					if (item.unidentified)
					{
						if (UnidentifiedSymbol != null)
							NGUITools.SetActive(UnidentifiedSymbol.gameObject, true);
						if (newIcon != null)
							newIcon.color = Color.black;
					}
					else
					{
						newIcon.color = Color.white;
						if (UnidentifiedSymbol != null)
							NGUITools.SetActive(UnidentifiedSymbol.gameObject, false);
					}
				}
				
				// The longest sprite side is scaled to 36 px. Weapons are tilted 45 degrees and
				// get 48 px so the diagonal still reads; every other type is unrotated.
				int size = 36;
				
				if (item.type == InventoryItem.Type.weapon)
				{
					newIcon.transform.rotation = Quaternion.Euler(0, 0, 45);
					size = 48;
				}
				else
					newIcon.transform.rotation = Quaternion.identity;
				
				// The other side keeps the aspect ratio. A 64x32 sprite gives ratio 2, so width 36
				// and height 18. A 32x64 weapon sprite gives ratio 0.5, so height 48 and width 24,
				// truncated to int.
				float aspectRatio = (float)newIcon.sprite2D.rect.width / (float)newIcon.sprite2D.rect.height;
				
				if (newIcon.sprite2D.rect.width > newIcon.sprite2D.rect.height)
				{
					newIcon.width = size;
					newIcon.height = (int) (size/aspectRatio);
				}
				else
				{
					newIcon.height = size;
					newIcon.width = (int) (size*aspectRatio);
				}

				if (StackLabel != null)
				{
					// The label is visible only for stackable items with more than one in the
					// stack; a single item shows no count.
					if (inventoryItem.stackable && inventoryItem.stack > 1)
					{
						NGUITools.SetActive(StackLabel.gameObject, true);
					}
					else
					{
						NGUITools.SetActive(StackLabel.gameObject, false);
					}

					StackLabel.text = inventoryItem.stack.ToString();
				}

				if (firstTimeViewingIndicator != null && inventoryItem != null)
				{
					// The new-item pulse is for unequipped items in research or storage containers
					// only. On the first view the alpha tween restarts and the item is flagged
					// viewed, so it pulses once. Items anywhere else are flagged viewed silently,
					// so they never pulse later.
					if (!inventoryItem.IsEquipped() && inventoryItem.container != null && (inventoryItem.container.IsResearchContainer || inventoryItem.container.IsStorageContainer))
					{
						if (!inventoryItem.viewedInInventory)
						{
							firstTimeViewingIndicator.GetComponent<TweenAlpha>().ResetToBeginning();
							firstTimeViewingIndicator.GetComponent<TweenAlpha>().PlayForward();

							NGUITools.SetActive(firstTimeViewingIndicator, true);
							inventoryItem.viewedInInventory = true;
						}
						else
						{
							NGUITools.SetActive(firstTimeViewingIndicator, false);
						}
					}
					else
					{
						inventoryItem.viewedInInventory = true;
						NGUITools.SetActive(firstTimeViewingIndicator, false);
					}
				}
			}
			
			
			border.spriteName = GetBorderSprite();
			
			// The quality colour table is indexed by the quality enum as int and holds 0–255
			// values, so dividing by 255 maps to Unity's 0–1 range. For example, (255,128,0)
			// becomes (1,0.5,0). The division also scales alpha, so alpha is reset to 1 next.
			Color usedColor = ItemQualityColors.Colors[(int)value.actualQuality]/255.0f;
			usedColor.a = 1;
			
			border.color = usedColor;
			
			if (favouriteSprite != null)
			{
				favouriteSprite.enabled = value.favourite;
			}
			
			//Check for research assignment
			if (!researchAssigned && item.research != null)
			{
				// The first time research is seen on this item, its progress is cached and the
				// animation tick restarts.
				OnResearchAssigned();
			}
			else if (item.research != null)
			{
				// A progress change larger than 0.001 counts as a new research step and restarts
				// the one-second interpolation from the new value. Smaller changes are ignored, so
				// float noise does not reset it.
				if(Mathf.Abs(cachedProgress - item.research.progress) > 0.001f)
				{
					OnResearchUpdated();
				}
			}
			else if (researchAssigned && item.research == null)
			{
				// Clearing the flag once research is gone lets a later research on the same icon
				// be picked up by OnResearchAssigned again.
				researchAssigned = false;
			}

			if (StackLabel != null)
			{
				if (inventoryItem.stackable && inventoryItem.stack > 1)
				{
					// This repeats the earlier stack label step and also clears the text for
					// single items, so a reused icon never shows a stale count.
					StackLabel.alignment = NGUIText.Alignment.Right;
					StackLabel.text = inventoryItem.stack.ToString();
					NGUITools.SetActive(StackLabel.gameObject, true);
				}
				else
				{
					NGUITools.SetActive(StackLabel.gameObject, false);
					StackLabel.text = string.Empty;
					StackLabel.alignment = NGUIText.Alignment.Right;
				}
			}

			if (noEquipIcon != null)
			{
				// The no-equip badge appears only while the crew screen is active. It needs a
				// non-misc item that sits in a container and that CrewScreen.CanEquip rejects. The
				// setter passes false to CanEquip, while Update passes true and also needs a
				// selected character.
				if(CrewScreen.instance != null && CrewScreen.instance.gameObject.activeInHierarchy)
				{
					if(inventoryItem.type == InventoryItem.Type.misc || inventoryItem.container == null || CrewScreen.instance.CanEquip(item, false))
					{
						noEquipIcon.enabled = false;
					}
					else
					{
						noEquipIcon.enabled = true;
					}
				}
				else
				{
					noEquipIcon.enabled = false;
				}
			}

			if(toolIcon != null)
			{
				if( inventoryItem.type == InventoryItem.Type.tool )
				{
					// Tool items are cast to InventoryToolItem to read the class they belong to. A
					// class with no mapped icon gets an empty name, which falls back to the
					// "Medic2" sprite.
					CharacterClass charClass = ((InventoryToolItem)inventoryItem).baseStats.characterClassToggle;
					string className = GetClassIconName(charClass);
					if(className == string.Empty)
					{
						className = "Medic2";
					}
					toolIcon.spriteName = className;
					toolIcon.enabled = true;
					toolIconBackground.enabled = true;
				}
				else
				{
					toolIcon.enabled = false;	
					toolIconBackground.enabled = false;	
				}
			}
			
			if(specialIcon != null)
			{
				if(inventoryItem.IsSpecialItem)
				{
					specialIcon.spriteName = inventoryItem.GetSpecialItemIconSpriteName();
					specialIcon.gameObject.SetActive(true);
					// MakePixelPerfect resizes the badge to the new sprite's native size, since
					// different special icons may differ in size.
					specialIcon.MakePixelPerfect();
				}
				else
				{
					specialIcon.gameObject.SetActive(false);
				}
			}

			if (item != null && item.research != null) 
			{
				// With research on an unidentified item, the symbol shows only while progress is
				// exactly 0 and hides once research has begun; the silhouette stays black until
				// identified.
				if (item.unidentified)
				{
					if (item.research.progress == 0)
						NGUITools.SetActive (UnidentifiedSymbol.gameObject, true);
					else
						NGUITools.SetActive (UnidentifiedSymbol.gameObject, false);
					
					if (newIcon != null)
						newIcon.color = Color.black;
				}
				else
				{
					newIcon.color = Color.white;
					NGUITools.SetActive (UnidentifiedSymbol.gameObject, false);
				}
				
				// The research fill is shown while the item is unidentified and progress is in
				// [0,1). It animates only when speed is above 0; at speed 0 it stays visible at
				// its last fill.
				if (item.unidentified && item.research.progress < 1 && item.research.progress >= 0) 
				{
					if (researchIndicatorSprite != null) 
					{
						researchIndicatorSprite.enabled = true;
						if (item.research.speed > 0) 
						{
							LerpResearch ();
						}
					}
				} 
				else if(researchIndicatorSprite != null)
				{
					researchIndicatorSprite.enabled = false;
				}
			}
			else if(researchIndicatorSprite != null)
			{
				researchIndicatorSprite.enabled = false;
			}
		}
	}

	/// <summary>
	/// Writes the flag through to the item, so it persists with the item, and mirrors it on the
	/// star sprite.
	/// </summary>
	public bool favourited
	{
		get
		{
			return item.favourite;
		}
		set
		{
			item.favourite = value;
			
			if (favouriteSprite != null)
			{
				favouriteSprite.enabled = value;
			}
		}
	}

	/// <summary>
	/// Switches the background's normal sprite between the orange and blue slot frames to mark a
	/// replicated item.
	/// </summary>
	public bool replicated
	{
		get
		{
			return isReplicated;
		}
		set
		{
			background.normalSprite = value ? "Item slot Orange" : "Item slot Blue";
			isReplicated = value;
		}
	}
	
	/// <summary>
	/// Clears the per-placement state so this object can be reused for another item. The bound item
	/// and the research fields are left as they are; the next item assignment refreshes them.
	/// </summary>
	public void Reset ()
	{
		parentGrid = null;
		previousParent = null;
		isTradeItem = false;
		
		if (StackLabel != null)
			StackLabel.text = string.Empty;
		
		if (newIcon != null)
			newIcon.color = Color.white;
		
		if (favouriteSprite != null)
			favouriteSprite.enabled = false;
		
		toggled = false;

		if (firstTimeViewingIndicator != null)
		{
			NGUITools.SetActive(firstTimeViewingIndicator, false);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		uiCamera = UICamera.FindCameraForLayer(gameObject.layer);
	}
	
	/// <summary>
	/// Repeats the setter's research, stack, badge and special-icon refresh every frame, so changes
	/// to the item show without reassigning it. After that it handles hover input and the research
	/// overlay.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if(item != null)
		{
			//Check for research assignment
			if (!researchAssigned && item.research != null)
			{
				OnResearchAssigned();
			}
			else if (item.research != null)
			{
				if(Mathf.Abs(cachedProgress - item.research.progress) > 0.001f)
				{
					OnResearchUpdated();
				}
			}
			else if (researchAssigned && item.research == null)
			{
				researchAssigned = false;
			}

			if (StackLabel != null)
			{
				if (inventoryItem.stackable && inventoryItem.stack > 1)
				{
					StackLabel.alignment = NGUIText.Alignment.Right;
					StackLabel.text = inventoryItem.stack.ToString();
					NGUITools.SetActive(StackLabel.gameObject, true);
				}
				else
				{
					NGUITools.SetActive(StackLabel.gameObject, false);
					StackLabel.text = string.Empty;
					StackLabel.alignment = NGUIText.Alignment.Right;
				}
			}

			if(noEquipIcon != null)
			{
				if(CrewScreen.instance != null && CrewScreen.instance.gameObject.activeInHierarchy && CrewScreen.instance.GetSelectedCharacter() != null)
				{
					if(inventoryItem.type == InventoryItem.Type.misc || inventoryItem.container == null || CrewScreen.instance.CanEquip(item, true) )
					{
						noEquipIcon.enabled = false;
					}
					else
					{
						noEquipIcon.enabled = true;
					}
				}
				else
				{
					noEquipIcon.enabled = false;
				}
			}

			if(toolIcon != null)
			{
				if( inventoryItem.type == InventoryItem.Type.tool )
				{
					CharacterClass charClass = ((InventoryToolItem)inventoryItem).baseStats.characterClassToggle;
					string className = GetClassIconName(charClass);
					if(className == string.Empty)
					{
						className = "Medic2";
					}
					toolIcon.spriteName = className;
					toolIcon.enabled = true;
					toolIconBackground.enabled = true;
				}
				else
				{
					toolIcon.enabled = false;	
					toolIconBackground.enabled = false;	
				}
			}

			if(specialIcon != null)
			{
				if(inventoryItem.IsSpecialItem)
				{
					specialIcon.spriteName = inventoryItem.GetSpecialItemIconSpriteName();
					specialIcon.gameObject.SetActive(true);
					specialIcon.MakePixelPerfect();
				}
				else
				{
					specialIcon.gameObject.SetActive(false);
				}
			}
		}
		// Hover is dropped as soon as NGUI reports a different hovered object, so input meant for
		// another icon isn't acted on here.
		if (isHovered && UICamera.hoveredObject != gameObject) isHovered = false;
		// Trade icons skip all hover input and the research overlay below.
		if(isTradeItem) return;
		
		// Hover actions need: no drag in progress, a scene other than combat, and an active crew
		// screen. With the crafting cube open, the equip input moves items in or out of the cube
		// instead of equipping them.
		if (isHovered && !uiCamera.IsDragging()
		    && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode
		    && CrewScreen.instance.gameObject.activeInHierarchy)
		{
			if (Singleton<InputManager>.instance.GetButton(InputAction.equipItem)) 
			{
				if (CraftingCube.instance.isVisible)
					ProcessCubeTransfer ();
				else if( CrewScreen.instance.GetSelectedCharacter() != null)
					ProcessEquip();
			} 
			else if (Singleton<InputManager>.instance.GetButton(InputAction.favoriteItem))
			{
				ProcessFavourite ();
			} 
		}
		// Transmutor assembly: the equip input on the complete transmutor opens the crafting cube.
		// On either half, if the other half is in the inventory, both are removed and replaced by
		// a new ultimate-quality transmutor, and the grid redraws.
		if (isHovered 
		    && !uiCamera.IsDragging()
		    && MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.combatMode 
		    && CrewScreen.instance.gameObject.activeInHierarchy
		    && Singleton<InputManager>.instance.GetButton(InputAction.equipItem) ) 
		{
			if (item.type == InventoryItem.Type.misc && item.name == "Quantum Dissonance Transmutor") {
				CraftingCube.instance.Show();
			}
			else if (item.type == InventoryItem.Type.misc && item.name == "Quantum Dissonance Transmutor Top") {
				
				List<InventoryItem> items = Singleton<InventoryManager>.instance.GetItemsByName ("Quantum Dissonance Transmutor Base");
				
				if (items.Count > 0) 
				{
					// The new item is created before the halves are removed, and added only after
					// both removals.
					InventoryItem transmuteItem = Singleton<InventoryManager>.instance.CreateRandomFromModel ("Quantum Dissonance Transmutor", 100, new QualityTable (ItemQuality.ultimate), true, true, true, true);

					Singleton<InventoryManager>.instance.RemoveFromInventory (item);
					Singleton<InventoryManager>.instance.RemoveFromInventory (items [0]);

					Singleton<InventoryManager>.instance.AddToInventory (transmuteItem);
					parentGrid.Display ();
				}
				
			}
			else if (item.type == InventoryItem.Type.misc && item.name == "Quantum Dissonance Transmutor Base") {
				
				List<InventoryItem> items = Singleton<InventoryManager>.instance.GetItemsByName ("Quantum Dissonance Transmutor Top");
				
				if (items.Count > 0) 
				{
					InventoryItem transmuteItem = Singleton<InventoryManager>.instance.CreateRandomFromModel ("Quantum Dissonance Transmutor", 100, new QualityTable (ItemQuality.ultimate), true, true, true, true);

					Singleton<InventoryManager>.instance.RemoveFromInventory (item);
					Singleton<InventoryManager>.instance.RemoveFromInventory (items [0]);

					Singleton<InventoryManager>.instance.AddToInventory (transmuteItem);
					parentGrid.Display ();
				}
			}
		}

		// Artifacts under research get the yellow slot frame and are never drawn as a silhouette;
		// other researched items get the blue frame.
		if (item != null && item.research != null) 
		{
			if (item.artifact)
				GetComponent<UISprite> ().spriteName = "Item slot Yellow";
			else
				GetComponent<UISprite> ().spriteName = "Item slot Blue";
			
			if (item.unidentified && !item.artifact)
			{
				if (item.research.progress == 0)
					NGUITools.SetActive (UnidentifiedSymbol.gameObject, true);
				else
					NGUITools.SetActive (UnidentifiedSymbol.gameObject, false);
				
				if (newIcon != null)
					newIcon.color = Color.black;
			}
			else
			{
				newIcon.color = Color.white;
				NGUITools.SetActive (UnidentifiedSymbol.gameObject, false);
			}
			
			// The same research fill rule as in the setter, run every frame so LerpResearch
			// advances its one-second animation.
			if (item.unidentified && item.research.progress < 1 && item.research.progress >= 0) 
			{
				if (researchIndicatorSprite != null) 
				{
					researchIndicatorSprite.enabled = true;
					if (item.research.speed > 0) 
					{
						LerpResearch ();
					}
				}
			}
			else if (researchIndicatorSprite != null) 
			{
				researchIndicatorSprite.enabled = false;
			}
		}
		else if (researchIndicatorSprite != null)
		{
			researchIndicatorSprite.enabled = false;
		}
	}

	/// <summary>
	/// Maps each of the five crew classes to its icon sprite name; any other class gives an empty
	/// string, which callers replace with a default.
	/// </summary>
	private string GetClassIconName(CharacterClass charClass)
	{
		switch(charClass)
		{
		case CharacterClass.engineer:
			return "Engineer2";
		case CharacterClass.marine:
			return "Marine2";
		case CharacterClass.medic:
			return "Medic2";
		case CharacterClass.scout:
			return "Scout2";
		case CharacterClass.vanguard:
			return "Vanguard2";
		}

		return string.Empty;
	}
	
	/// <summary>
	/// The drag is refused when: the trade window is ready on a trade item, the parent grid is
	/// disintegrating or disallows drag and drop, or the right mouse button is held. Otherwise this
	/// icon becomes CurrentlyDraggedItem before NGUI starts the drag.
	/// </summary>
	protected override void OnDragStart ()
	{
		if (isTradeItem && MonoSingleton<TradeWindow>.instance.readyForTrade)
			return;
		
		if (parentGrid != null)
		{
			if (parentGrid.isDisintegrating || !parentGrid.AllowDragDrop)
				return;
		}
		
		if (Input.GetMouseButton (1))
			return;
		
		CurrentlyDraggedItem = this;
		
		
		base.OnDragStart();
	}
	
	protected override void OnDragDropStart ()
	{	
		// The order matters: previousParent is captured while transform.parent is still the old
		// slot, and GetPreviousParentSlotType reads it to decide what to detach from.
		if (!dragDropActivated)
			return;

		QuestScreen.instance.CancelReadyStateIfNecessary();

		if (isTradeItem && MonoSingleton<TradeWindow>.instance.readyForTrade)
			return;
		
		Debug.Log (string.Format ("UIInventoryItem - DragDropStart {0}", item.name));
		
		previousParent = transform.parent;
		
		UIInventoryItem.ItemSlotTypes previousParentType = GetPreviousParentSlotType();
		
		// Leaving a crew surface unequips through the crew screen and clears the surface. Leaving
		// a grid removes the item from its container and tells the market screen. An item already
		// outside a container is not detached.
		if (previousParentType == ItemSlotTypes.UIItemDragDropSurface)
		{
			CrewScreen.instance.ProcessInventoryItemRemove (this);
			GetPreviousDragDropSurface().SetDroppedItem(null, false); //tells the GetPreviousDragDropSurface that they are no longer holding this item			
		}
		if (previousParentType == ItemSlotTypes.UIInventoryGrid && item.container != null)
		{
			item.RemoveFromContainer();

			//MarketScreen hooking points
			MarketScreen.instance.OnRemoveInventoryItem(item);
		}

		if (CrewScreen.instance != null)
			CrewScreen.instance.OnDragDropEvent (this, false);

		base.OnDragDropStart();
	}
	
	/// <summary>
	/// Returns a dropped item to a valid place by one of three routes. The first is back onto the
	/// crew surface it came from, re-equipping it. The second is back into the grid it came from,
	/// if that grid still shows its previous container. The third is into the current grid's
	/// container. Every route ends by clearing previousParent and CurrentlyDraggedItem.
	/// </summary>
	public void CancelDragDrop()
	{		
		Debug.Log (string.Format ("{1} - CancelDragDrop() {0}", item.name, Time.frameCount));
		
		UIInventoryDragDropSurface previousSurf = GetPreviousDragDropSurface();
		
		if (previousSurf != null)
		{
			if (previousParent != null)
				ReparentTo (previousParent.gameObject);
			
			previousSurf.SetDroppedItem(this, false); //tells the GetPreviousDragDropSurface that they are now holding this item
			
			CrewScreen.instance.ProcessInventoryItemDrop(this, previousSurf.slotType);
		}
		else if (parentGrid != null && parentGrid.IsDisplayingContainer(item.previousContainer))
		{
			UIInventoryGridSlot originalSlot = parentGrid.GetSlot (item.previousContainerSlotIndex);
			
			// If the original slot was filled meanwhile, the item goes to the first empty slot. If
			// the container is full, it goes to a ship storage container and this icon is
			// destroyed, since that container isn't on screen.
			if (parentGrid.Container[item.previousContainerSlotIndex] != null)
			{	
				if (!parentGrid.Container.Full)
				{
					int emptySlotIndex = parentGrid.Container.GetFirstEmptySlotIndex();
					originalSlot = parentGrid.GetSlot(emptySlotIndex);
					
					ReparentTo(originalSlot.gameObject);
					
					if(item.previousContainer != null)
						item.previousContainer.AddInventoryItem(item, emptySlotIndex);
					
					parentGrid.AddToDisplayedUIItems (this);
				}
				else
				{
					if (Singleton<InventoryManager>.instance.IsShipStorageFull)
					{
						Debug.LogError("All inventory is full, you're fucked!");
					}
					else
					{
						InventoryItemContainer container = Singleton<InventoryManager>.instance.GetFirstNonEmptyShipStorageContainer();
						container.AddInventoryItem(item);
						
						NGUITools.Destroy (gameObject);
					}
				}
			}
			else
			{
				ReparentTo(originalSlot.gameObject);
				
				if(item.previousContainer != null)
					item.previousContainer.AddInventoryItem(item, item.previousContainerSlotIndex);
				
				parentGrid.AddToDisplayedUIItems (this);
			}
		}
		else
		{
			// In the fallback route, the container chooses the slot and the icon follows it. If
			// the container is full, the item goes to ship storage and the icon is destroyed
			// either way.
			InventoryItemContainer container = parentGrid.Container;

			if (!container.Full)
			{
				int slot = container.AddInventoryItem (item);
				
				UIInventoryGridSlot uiSlot = parentGrid.GetSlot(slot);
				
				ReparentTo(uiSlot.gameObject);
				
				parentGrid.AddToDisplayedUIItems (this);
			}
			else
			{
				//try to find a free inventory and give item
				container = Singleton<InventoryManager>.instance.GetFirstNonEmptyShipStorageContainer();

				if (container != null)
				{
					container.AddInventoryItem(item);
				}
				else
				{
					UnityEngine.Debug.LogError("Entire inventory is full!");
				}

				Destroy(gameObject);
			}
		}

		previousParent = null;
		CurrentlyDraggedItem = null;
	}

	/// <summary>
	/// A parent with a drag-drop surface among its children counts as a crew surface; any other
	/// parent counts as a grid slot.
	/// </summary>
	public UIInventoryItem.ItemSlotTypes GetParentSlotType()
	{
		if(transform.parent.GetComponentInChildren<UIInventoryDragDropSurface>() != null)
		{
			return UIInventoryItem.ItemSlotTypes.UIItemDragDropSurface;
		}
		else if(transform.parent != null)
		{
			return UIInventoryItem.ItemSlotTypes.UIInventoryGrid;
		}
		else
		{
			return UIInventoryItem.ItemSlotTypes.None;
		}
	}
	
	/// <summary>
	/// The same classification as GetParentSlotType, applied to the parent recorded when the drag
	/// started; no recorded parent gives None.
	/// </summary>
	public UIInventoryItem.ItemSlotTypes GetPreviousParentSlotType()
	{
		if(GetPreviousDragDropSurface() != null)
		{
			return UIInventoryItem.ItemSlotTypes.UIItemDragDropSurface;
		}
		else if(previousParent != null)
		{
			return UIInventoryItem.ItemSlotTypes.UIInventoryGrid;
		}
		else
		{
			return UIInventoryItem.ItemSlotTypes.None;
		}
	}
	
	public UIInventoryDragDropSurface CurrentDragDropSurface
	{
		get
		{
			return GetDragDropSurface ();
		}
	}
	
	private UIInventoryDragDropSurface GetDragDropSurface()
	{
		if (transform.parent != null)
			return transform.parent.GetComponentInChildren<UIInventoryDragDropSurface>();
		
		return null;
	}
	
	private UIInventoryDragDropSurface GetPreviousDragDropSurface()
	{
		if (previousParent != null)
			return previousParent.GetComponentInChildren<UIInventoryDragDropSurface>();
		return null;
	}
	
	/// <summary>
	/// Trade icons are handed entirely to the trade window. Other icons try targets in order: trade
	/// slot, crew equipment surface, empty grid slot, then another item (combine, fill stack,
	/// swap). A target that succeeds returns early; anything that falls through, including no
	/// target, ends in CancelDragDrop.
	/// </summary>
	protected override void OnDragDropRelease (GameObject surfaceObj)
	{
		if (!dragDropActivated)
			return;

		QuestScreen.instance.CancelReadyStateIfNecessary();

		if (isTradeItem)
		{
			if (MonoSingleton<TradeWindow>.instance != null)
				MonoSingleton<TradeWindow>.instance.OnDropInventoryItem (this, surfaceObj);
			return;
		}
		
		CurrentlyDraggedItem = null;
		
		Debug.Log (string.Format ("{0} - UIInventoryItem - OnDragDropRelease {1}", Time.frameCount, item.name));

		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
			CrewScreen.instance.OnDragDropEvent (this, true);
		
		//Drag and drop method should ONLY occur during the Meta Scene!!!!!!
		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
			mParent = CrewScreen.instance.inventoryGridList.transform;
		
		if (surfaceObj != null)
		{
			//plays item drag drop audio
			AudioHandler.instance.PlayItemDragDropReleaseSound(item);

			//TRADE STUFF
			UIInventoryDragDropSurface tradeSurface = surfaceObj.GetComponent<UIInventoryDragDropSurface>();
			// A trade slot takes the item only if the slot is active and empty, the trade is not
			// yet confirmed, and the item is identified, not a quest item and tradeable.
			if (tradeSurface != null && tradeSurface.isActive && !tradeSurface.hasItem
			    && tradeSurface.isTradeSlot && !MonoSingleton<TradeWindow>.instance.readyForTrade
			    && !item.unidentified && !item.IsQuestItem && item.IsTradeable)
			{
				if (MonoSingleton<TradeWindow>.instance != null)
					MonoSingleton<TradeWindow>.instance.OnDropInventoryItem (item, tradeSurface);
			}
						
			//Crew inventory drop point
			UIInventoryDragDropSurface surf = surfaceObj.GetComponent<UIInventoryDragDropSurface>();
			// A crew surface is used only when CanDropItemType reports no failure for the selected
			// character. If the surface is occupied the items swap when CanSwap allows; if it is
			// empty the icon moves onto it.
			if(surf != null && surf.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), item) == InventoryDragDropFailure.none)
			{
				Debug.Log("crew equipment slot as drop target");
				
				if(surf.hasItem)
				{
					Debug.Log("surf has item");
					
					if (CanSwap(this, surf.item))
					{
						Debug.Log("can swap, swapping");
						Swap (this, surf.item);
						
						return;
					}
				}
				else
				{
					Debug.Log("surf has no item, placing");
					
					ReparentTo(surf.transform.parent.gameObject);
					CrewScreen.instance.ProcessInventoryItemDrop(this, surf.slotType);
					surf.SetDroppedItem(this);
					
					// The item now lives on the crew surface, so its previous container and parent
					// are cleared. Later swaps and cancels then treat it as a surface item, not a
					// grid item.
					item.previousContainer = null; //reset previous container because it has been removed
					previousParent = null;

					if(parentGrid != null)
					{
						parentGrid.RemoveFromDisplayedUIItems (this);
						CrewScreen.instance.RegisterClickAndHoverCallback(this);
					}
					
					return;
				}
			}
			
			//Inventory drop point
			UIInventoryGridSlot slot = surfaceObj.GetComponent<UIInventoryGridSlot>();
			// A slot with exactly one child is taken as free. More children means an icon is
			// already there, which is logged and falls through to the item checks and cancel.
			if (slot != null && slot.transform.childCount == 1)
			{
				Debug.Log ("surf is inventory slot");

				// A grid drop is allowed when the selected crew member's gear stays valid without
				// this item, when no character is selected, or in combat mode, and only if the
				// slot's container can place the item.
				if(CrewScreen.instance.SelectedCrewMemberHasValidGear(null) || CrewScreen.instance.GetSelectedCharacter() == null || MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
				{
					if (slot.container.CanPlace(item))
					{
						Debug.Log ("can place item");
						
						if (parentGrid != null)
							parentGrid.RemoveFromDisplayedUIItems (this);
						
						ReparentTo(slot.gameObject);								
						slot.AddInventoryItem(item);						
						
						// The parent grid is re-read from the target slot, since the drop may land
						// in a different grid than the one the drag began in.
						parentGrid = slot.transform.GetComponentInParent<UIInventoryItemContainerGrid>();

						parentGrid.AddToDisplayedUIItems (this);
						
						previousParent = null;
						
						return;
					}
				}
			}
			else if (slot != null && slot.transform.childCount > 1)
			{
				Debug.LogError ("dragging an UIInventoryItem on top of a grid slot that has an item!");
			}
			
			//Drag and Drop of one item onto another
			UIInventoryItem uiItem = surfaceObj.GetComponent<UIInventoryItem>();
			if (uiItem != null)
			{
				Debug.Log ("surf is another item");
				
				if (CanCombine(this, uiItem))
				{
					Debug.Log ("can combine, combining");
					
					Combine (this, uiItem);
					
					return;
				}
				else if (IsStackable (this, uiItem))
				{
					Debug.Log ("can't combine stack, fill stack");
					
					// Fills the target stack without returning. With target 7 of max 10 and
					// dragged 5, CanCombine fails (12 > 10). The difference is 3, the target
					// becomes 10 and the dragged stack 2, and CancelDragDrop then puts those 2
					// back.
					byte difference = (byte)(uiItem.item.maxStack - uiItem.item.stack);
					uiItem.item.stack = uiItem.item.maxStack;
					item.stack -= difference;
				}
				else if (CanSwap(this, uiItem))
				{
					Debug.Log ("can swap, swapping");
					
					Swap(this, uiItem);

					return;
				}
			}
		}
		
		
		
		CancelDragDrop();
	}
	
	/// <summary>
	/// Only name and stackability are compared, so this is true even when the target stack is
	/// already full.
	/// </summary>
	public static bool IsStackable(UIInventoryItem item1, UIInventoryItem item2)
	{
		if (item1.item.name == item2.item.name && item1.item.stackable && item2.item.stackable) 
		{
			return true;
		}
		
		return false;
		
	}
	
	/// <summary>
	/// The two must be different item objects with the same name, both stackable, and their sum
	/// must fit the target's maxStack. For example, 4 onto 5 with max 10 gives true, but 6 onto 5
	/// gives false.
	/// </summary>
	public static bool CanCombine(UIInventoryItem item1, UIInventoryItem item2)
	{
		if (item1.item != item2.item && item1.item.name == item2.item.name 
		    && item1.item.stackable && item2.item.stackable 
		    && item2.item.stack + item1.item.stack <= item2.item.maxStack)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Merges item1's stack into item2, removes item1 from its container and destroys item1's icon;
	/// if the capacity check fails, nothing changes.
	/// </summary>
	public static void Combine(UIInventoryItem item1, UIInventoryItem item2)
	{
		if (item1.item.name == item2.item.name && item1.item.stackable 
		    && item2.item.stackable && item2.item.stack + item1.item.stack <= item2.item.maxStack 
		    && item2.item.stack + item1.item.stack <= item2.item.maxStack)
		{
			item2.item.stack += item1.item.stack;
			item1.item.RemoveFromContainer();
			NGUITools.Destroy(item1.gameObject);
		}
	}
	
	/// <summary>
	/// Each side's slot type and container come from where it sat before the drag, when a drag is
	/// recorded. Grid–grid needs two distinct slots whose containers each accept the other item.
	/// Grid–surface needs valid gear for the surface item and a surface that accepts the grid item.
	/// Surface–surface needs two weapons of the same melee or ranged kind, each surface accepting
	/// the other.
	/// </summary>
	public static bool CanSwap(UIInventoryItem item1, UIInventoryItem item2)
	{
		ItemSlotTypes item1SlotType = item1.previousParent == null ? item1.GetParentSlotType() : item1.GetPreviousParentSlotType();
		ItemSlotTypes item2SlotType = item2.previousParent == null ? item2.GetParentSlotType() : item2.GetPreviousParentSlotType();
		
		if(item1SlotType == ItemSlotTypes.UIInventoryGrid && item2SlotType == ItemSlotTypes.UIInventoryGrid)
		{
			InventoryItemContainer container1 = item1.item.previousContainer == null ? item1.item.container : item1.item.previousContainer;
			InventoryItemContainer container2 = item2.item.previousContainer == null ? item2.item.container : item2.item.previousContainer;
			int slotIndex1 = item1.item.previousContainer == null ? item1.item.inventorySlot : item1.item.previousContainerSlotIndex;
			int slotIndex2 = item2.item.previousContainer == null ? item2.item.inventorySlot : item2.item.previousContainerSlotIndex;
			
			if(container1 == container2 && slotIndex1 == slotIndex2)
			{
				return false;
			}
			if(!container1.CanPlace(item2.item) || !container2.CanPlace(item1.item))
			{
				return false;
			}
			
			return true;
		}
		else if((item1SlotType == ItemSlotTypes.UIInventoryGrid && item2SlotType == ItemSlotTypes.UIItemDragDropSurface) || 
		        (item1SlotType == ItemSlotTypes.UIItemDragDropSurface && item2SlotType == ItemSlotTypes.UIInventoryGrid))
		{
			UIInventoryItem newItem = (item1SlotType == ItemSlotTypes.UIItemDragDropSurface ? item1 : item2);
			UIInventoryItem storedItem = (item1SlotType == ItemSlotTypes.UIItemDragDropSurface ? item2 : item1);
			
			if(!CrewScreen.instance.SelectedCrewMemberHasValidGear(newItem.item))
			{
				return false;
			}
			UIInventoryDragDropSurface storedSurface = (newItem.previousParent == null ? newItem.GetDragDropSurface() : newItem.GetPreviousDragDropSurface());
			
			if(storedSurface.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), storedItem.item) == InventoryDragDropFailure.none)
			{
				return true;
			}
			
			return false;
		}
		else if(item1SlotType == ItemSlotTypes.UIItemDragDropSurface && item2SlotType == ItemSlotTypes.UIItemDragDropSurface)
		{
			//Dont allow me to drop items into the same crew member slot
			if( item1.item.type == InventoryItem.Type.weapon && item2.item.type == InventoryItem.Type.weapon
			   && (item1.item as InventoryWeaponItem).baseStats.isMelee == (item2.item as InventoryWeaponItem).baseStats.isMelee )
			{
				UIInventoryDragDropSurface surface1 = (item1.previousParent == null ? item1.GetDragDropSurface () : item1.GetPreviousDragDropSurface());
				UIInventoryDragDropSurface surface2 = (item2.previousParent == null ? item2.GetDragDropSurface () : item2.GetPreviousDragDropSurface());
				
				if(surface1.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), item2.item) == InventoryDragDropFailure.none && surface2.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), item1.item) == InventoryDragDropFailure.none)
				{	
					return true;
				}
			}
			
			return false;
		}
		return false;
	}
	
	/// <summary>
	/// Performs the same three cases as CanSwap; callers check CanSwap first. The data change
	/// happens before the icons move.
	/// </summary>
	public static void Swap(UIInventoryItem item1, UIInventoryItem item2)
	{
		QuestScreen.instance.CancelReadyStateIfNecessary();
		Debug.Log(string.Format ("{2} - Swap - item1: '{0}', item2: '{1}'", item1.item.name, item2.item.name, Time.frameCount));
		
		ItemSlotTypes item1SlotType = item1.previousParent == null ? item1.GetParentSlotType() : item1.GetPreviousParentSlotType();
		ItemSlotTypes item2SlotType = item2.previousParent == null ? item2.GetParentSlotType() : item2.GetPreviousParentSlotType();
		
		if(item1SlotType == ItemSlotTypes.UIInventoryGrid && item2SlotType == ItemSlotTypes.UIInventoryGrid)
		{
			InventoryItemContainer container1 = item1.item.previousContainer == null ? item1.item.container : item1.item.previousContainer;
			InventoryItemContainer container2 = item2.item.previousContainer == null ? item2.item.container : item2.item.previousContainer;
			Transform parent1 = item1.previousParent == null ? item1.transform.parent : item1.previousParent;
			Transform parent2 = item2.previousParent == null ? item2.transform.parent : item2.previousParent;
			int slotIndex1 = item1.item.previousContainer == null ? item1.item.inventorySlot : item1.item.previousContainerSlotIndex;
			int slotIndex2 = item2.item.previousContainer == null ? item2.item.inventorySlot : item2.item.previousContainerSlotIndex;
			UIInventoryItemContainerGrid parentGrid1 = item1.parentGrid;
			UIInventoryItemContainerGrid parentGrid2 = item2.parentGrid;

			// Containers are rewritten first. Each icon is then shown in its new grid only if that
			// grid is displaying the item's new container; otherwise the icon is destroyed because
			// its item is not on screen.
			container1.AddInventoryItem(item2.item, slotIndex1);
			container2.AddInventoryItem(item1.item, slotIndex2);
			
			parentGrid1.RemoveFromDisplayedUIItems (item1);
			parentGrid2.RemoveFromDisplayedUIItems (item2);
			item2.parentGrid = parentGrid1;
			item1.parentGrid = parentGrid2;

			if(item2.parentGrid.IsDisplayingContainer(item2.item.container))
			{
				item2.ReparentTo(parent1.gameObject);
				item2.parentGrid.AddToDisplayedUIItems (item2);
			}
			else
			{
				Destroy(item2.gameObject);
			}
			
			if(item1.parentGrid.IsDisplayingContainer(item1.item.container))
			{
				item1.ReparentTo( parent2.gameObject );
				item1.parentGrid.AddToDisplayedUIItems (item1);
			}
			else
			{
				Destroy(item1.gameObject);
			}
			
			item1.previousParent = null;
			item2.previousParent = null;
		}
		else if((item1SlotType == ItemSlotTypes.UIInventoryGrid && item2SlotType == ItemSlotTypes.UIItemDragDropSurface) || 
		        (item1SlotType == ItemSlotTypes.UIItemDragDropSurface && item2SlotType == ItemSlotTypes.UIInventoryGrid))
		{
			// In a mixed swap, newItem is the icon on the crew surface and storedItem the one from
			// the grid. The surface item goes into the grid and the grid item onto the surface.
			UIInventoryItem newItem = (item1SlotType == ItemSlotTypes.UIItemDragDropSurface ? item1 : item2);
			UIInventoryItem storedItem = (item1SlotType == ItemSlotTypes.UIItemDragDropSurface ? item2 : item1);
			InventoryItemContainer container = storedItem.item.previousContainer == null ? storedItem.item.container : storedItem.item.previousContainer;
			int slotIndex = storedItem.previousParent == null ? storedItem.item.inventorySlot : storedItem.item.previousContainerSlotIndex;
			
			Transform parent1 = (newItem.previousParent == null ? newItem.transform.parent : newItem.previousParent);
			Transform parent2 = (storedItem.previousParent == null ? storedItem.transform.parent : storedItem.previousParent);
			
			UIInventoryDragDropSurface storedSurface = (newItem.previousParent == null ? newItem.GetDragDropSurface() : newItem.GetPreviousDragDropSurface());
			
			if(storedSurface.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), storedItem.item) == InventoryDragDropFailure.none)
			{
				CrewScreen.instance.ProcessInventoryItemRemove (newItem);
				container.RemoveInventoryItem(storedItem.item);
				
				//Make sure the old slot is empty, if so add it to its original spot
				if (container.ItemGrid[slotIndex] != null)
				{
					if (Singleton<InventoryManager>.instance.IsShipStorageFull)
					{
						Debug.LogError ("Whole inventory is full OMG!");
						return;
					}
					
					if (!container.Full)
					{
						int emptySlotIndex = container.GetFirstEmptySlotIndex();
						UIInventoryGridSlot emptySlot = storedItem.parentGrid.GetSlot(emptySlotIndex);
						
						newItem.ReparentTo(emptySlot.gameObject);
						
						newItem.parentGrid = emptySlot.GetComponentInParent<UIInventoryItemContainerGrid>();
						
						container.AddInventoryItem(newItem.item);
						
						newItem.parentGrid.AddToDisplayedUIItems (newItem);
					}
					else
					{
						//try to find a free inventory and give item
						container = Singleton<InventoryManager>.instance.GetFirstNonEmptyShipStorageContainer();
						container.AddInventoryItem(newItem.item);
						
						NGUITools.Destroy (newItem.gameObject);
					}
				}
				else
				{
					container.AddInventoryItem(newItem.item, slotIndex);
					newItem.ReparentTo(parent2.gameObject);
					newItem.parentGrid = storedItem.parentGrid;
					newItem.parentGrid.AddToDisplayedUIItems (newItem);
				}
				
				// The grid item is now equipped. Its icon leaves the grid's displayed list, gets
				// crew screen click and hover handling, and loses its grid reference before the
				// surface records it.
				CrewScreen.instance.ProcessInventoryItemDrop(storedItem, storedSurface.slotType);
				
				storedItem.ReparentTo(parent1.gameObject);
				
				storedItem.parentGrid.RemoveFromDisplayedUIItems(storedItem);

				CrewScreen.instance.RegisterClickAndHoverCallback(storedItem);

				storedItem.parentGrid = null;
				
				newItem.previousParent = null;
				storedItem.previousParent = null;
				
				storedSurface.SetDroppedItem(storedItem);
			}
		}
		
		// This is a separate check rather than an else branch. It swaps two equipped weapons of
		// the same melee or ranged kind between their surfaces, unequipping both before
		// re-equipping them crosswise.
		if( (item1SlotType == ItemSlotTypes.UIItemDragDropSurface && item2SlotType == ItemSlotTypes.UIItemDragDropSurface)
		   && item1.item.type == InventoryItem.Type.weapon && item2.item.type == InventoryItem.Type.weapon
		   && (item1.item as InventoryWeaponItem).baseStats.isMelee == (item2.item as InventoryWeaponItem).baseStats.isMelee )
		{
			UIInventoryDragDropSurface itemSurf1 = (item1.previousParent == null ? item1.GetDragDropSurface() : item1.GetPreviousDragDropSurface ());
			UIInventoryDragDropSurface itemSurf2 = (item2.previousParent == null ? item2.GetDragDropSurface() : item2.GetPreviousDragDropSurface ());			

			if(itemSurf1.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), item2.item) == InventoryDragDropFailure.none
			   && itemSurf2.CanDropItemType(CrewScreen.instance.GetSelectedCharacter(), item1.item) == InventoryDragDropFailure.none)
			{
				Transform parent1 = (item1.previousParent == null ? item1.transform.parent : item1.previousParent);
				Transform parent2 = (item2.previousParent == null ? item2.transform.parent : item2.previousParent);
				
				CrewScreen.instance.ProcessInventoryItemRemove (item1);
				CrewScreen.instance.ProcessInventoryItemRemove (item2);
				
				CrewScreen.instance.ProcessInventoryItemDrop(item1, itemSurf2.slotType);
				CrewScreen.instance.ProcessInventoryItemDrop(item2, itemSurf1.slotType);
				
				item1.ReparentTo(parent2.gameObject);
				item2.ReparentTo(parent1.gameObject);
				
				item1.previousParent = null;
				item2.previousParent = null;
				
				itemSurf1.SetDroppedItem(item2);
				itemSurf2.SetDroppedItem(item1);
			}
		}
		
	}
	
	/// <summary>
	/// Ignores delta and places the icon on the mouse ray instead. dist solves the ray against the
	/// plane z = 0. For example, an origin z of -10 with a direction z of 1 gives dist 10. The icon
	/// is then pulled from that point back toward the camera by 0.5/sin(theta), where theta is the
	/// angle between the point's position vector and the direction back to the camera. At 90
	/// degrees that is 0.5 units.
	/// </summary>
	protected override void OnDragDropMove (Vector2 delta)
	{
		Vector3 mousePos = Input.mousePosition;
		// The camera is found from the grandparent's layer, so the icon must have a parent with a
		// parent while dragging.
		Camera mCamera = NGUITools.FindCameraForLayer(transform.parent.parent.gameObject.layer);
		
		//Build a ray from the screen through the mouse cursor
		Ray mRay = mCamera.ScreenPointToRay(mousePos);
		
		//Find the distance from the camera to plane in which items move (Z=0.0f)
		float dist = -Vector3.Dot(mRay.origin, new Vector3(0f, 0f, -1f)) / Vector3.Dot(mRay.direction, new Vector3(0f, 0f, -1f));
		Vector3 waypoint = (mRay.origin + mRay.direction * dist);
		Vector3 a = waypoint;
		Vector3 b = mRay.origin - waypoint;
		
		//Find the angle between chord (a,b) and arc radius of the camera
		float angle = Vector3.Dot(a.normalized, b.normalized);
		//convert into radian, find theta
		float theta = Mathf.Acos(angle);
		//from given radius and angle theta, find adjacent line
		float adjacentLineOfCamera = 0.5f / Mathf.Sin(theta);
		
		//Find the point on our mouse ray that is 'radius' away.
		Vector3 finalCameraOffset = (adjacentLineOfCamera * b.normalized) + waypoint;		
		
		transform.position = finalCameraOffset;
	}
	
	protected void OnDragHover (bool hover)
	{
	}
	
	/// <summary>
	/// Keeps the icon's local scale across the reparent and centres it on the new surface. It draws
	/// one depth above the surface widget so it stays on top and receives events, and re-enables
	/// the collider. A null surface leaves everything unchanged.
	/// </summary>
	public void ReparentTo(GameObject surf, bool forceRefresh = true)
	{
		if (surf != null)
		{
			Vector3 localscale = transform.localScale;
			transform.parent = surf.transform;
			transform.localScale = localscale;
			transform.localPosition = new Vector3(0,0,0); //Move to the surface origin
			
			UIWidget w = surf.GetComponent<UIWidget>();
			if (w != null)
			{
				GetComponent<UIWidget>().depth = w.depth+1; //Set the depth so it can receive events
			}
			
			if (forceRefresh)
			{	
				// Marking the parent as changed makes NGUI rebuild the widget's panel links;
				// callers can skip this with forceRefresh false.
				NGUITools.MarkParentAsChanged (gameObject);
			}
			
			collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Moves an icon between the main inventory grid and the crafting cube. Inventory to cube needs
	/// a cube container that accepts the item and isn't full. Cube to inventory goes to the storage
	/// container the inventory manager returns, and the icon is shown only if the crew item grid
	/// displays that container; otherwise it is destroyed.
	/// </summary>
	protected void ProcessCubeTransfer()
	{
		if(this == CurrentlyDraggedItem || CrewScreen.instance == null)
		{
			return; //Ignore this if we're dragging and somehow the mouse is rendering in the list of items
		}
		if (UICharacterInfoPanel.instance != null && dragDropActivated && //transfers items between infogrid and cube
		    CraftingCube.instance.isVisible && GetParentSlotType () == ItemSlotTypes.UIInventoryGrid)
		{
			if (parentGrid == CrewScreen.instance.inventoryGrid //if item is in the inventory grid
			    && CraftingCube.instance.itemGrid.Container.CanPlace (item) //and if the item is in cube grid & container can place item & cube isnt full
			    && !CraftingCube.instance.itemGrid.Container.Full) //move it into cube
			{
				Singleton<InventoryManager>.instance.RemoveFromInventory (item);
				int slot = CraftingCube.instance.itemGrid.Container.AddInventoryItem (item);
				AudioHandler.instance.PlayItemDragDropReleaseSound (item);
				UIInventoryGridSlot uiSlot = CraftingCube.instance.itemGrid.GetSlot (slot);
				ReparentTo (uiSlot.gameObject);
				CrewScreen.instance.inventoryGrid.RemoveFromDisplayedUIItems (this);
				CraftingCube.instance.itemGrid.AddToDisplayedUIItems (this);
			}
			else if (parentGrid == CraftingCube.instance.itemGrid) //if item is in the cube grid, transfer it to the inv
			{
				InventoryItemContainer container = Singleton<InventoryManager>.instance.GetFirstNonEmptyShipStorageContainer ();
				
				if (container != null)
				{
					AudioHandler.instance.PlayItemDragDropReleaseSound (item);
					int slot = container.AddInventoryItem (item);
					parentGrid = CrewScreen.instance.itemGrid;
					if (CrewScreen.instance.itemGrid.IsDisplayingContainer (container))
					{
						UIInventoryGridSlot uiSlot = CrewScreen.instance.itemGrid.GetSlot (slot);
						ReparentTo (uiSlot.gameObject);
						CraftingCube.instance.itemGrid.RemoveFromDisplayedUIItems (this);
						CrewScreen.instance.itemGrid.AddToDisplayedUIItems (this);
					}
					else
					{
						CraftingCube.instance.itemGrid.RemoveFromDisplayedUIItems (this);
						Destroy (gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs only for icons in the crew inventory grid, or icons without a grid. Fuel and matter
	/// packets ask for confirmation unless that warning is disabled, in which case the load is
	/// acknowledged at once. Ship consumables are used on the selected character. Other items equip
	/// from the grid or unequip from a surface on the character tab.
	/// </summary>
	protected void ProcessEquip()
	{		
		if (parentGrid != null) 
		{
			if (parentGrid.DisplayStorageType != UIInventoryItemContainerGrid.StorageTypes.Inventory 
			    || parentGrid.isDisintegrating
			    || parentGrid != CrewScreen.instance.inventoryGrid)
				return;
		}
		
		if (this == CurrentlyDraggedItem)
			return; //Ignore this if we're dragging and somehow the mouse is rendering in the list of items
		
		if (item.type == InventoryItem.Type.misc && (item as InventoryMiscItem).stats.miscType == MiscItemType.fuelPacket && !item.unidentified)
		{
			if (!Singleton<SettingsManager>.instance.loadFuelWarningDisabled)
			{
				CrewScreen.instance.SetFuelToBeLoaded(item);
				
				string body = Language.GetTranslationByOriginal("The fuel in this container will be permanently added to your ship's fuel reserves. Do you want to proceed?");
				
				if (MonoSingletonMultiScene<NetworkManager>.instance != null && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
				{
					// In multiplayer the fuel notice names the host's ship; this text is not
					// passed through translation.
					body = "The fuel in this container will be permanently added to the host's ship fuel reserves. Do you want to proceed?";
				}
				
				CautionBox.instance.Display(Language.GetTranslationByOriginal("LOADING FUEL"),
				                            body,
				                            CrewScreen.instance.OnAcknowledgeLoadFuelMessage,
				                            null,
				                            Language.GetTranslationByOriginal("LOAD FUEL"),
				                            Language.GetTranslationByOriginal("CANCEL"),
				                            true);
			}
			else
			{
				CrewScreen.instance.SetFuelToBeLoaded(item);
				CrewScreen.instance.OnAcknowledgeLoadFuelMessage(true);
			}
		}
		else if (item.type == InventoryItem.Type.misc && (item as InventoryMiscItem).stats.miscType == MiscItemType.matterPacket && !item.unidentified)
		{
			if (!Singleton<SettingsManager>.instance.loadFuelWarningDisabled)
			{
				CrewScreen.instance.SetMatterToBeInjected(item);
				CautionBox.instance.Display(Language.GetTranslationByOriginal("INJECTING MATTER"),
				                            Language.GetTranslationByOriginal("The matter in this container will be permanently added to your ship's matter reserves. Do you want to proceed?"),
				                            CrewScreen.instance.OnAcknowledgeLoadFuelMessage,
				                            null,
				                            Language.GetTranslationByOriginal("INJECT MATTER"),
				                            Language.GetTranslationByOriginal("CANCEL"),
				                            true);
			}
			else
			{
				CrewScreen.instance.SetMatterToBeInjected(item);
				CrewScreen.instance.OnAcknowledgeLoadFuelMessage(true);
			}
		}
		else if (item.type == InventoryItem.Type.misc && (item as InventoryMiscItem).stats.miscType == MiscItemType.shipConsumable && !item.unidentified)
		{
			var shipConsumableItem = (InventoryShipConsumableMiscItem)item;
			shipConsumableItem.consumableStats.usage.Use(shipConsumableItem, CrewScreen.instance.GetSelectedCharacter());
		}
		else if (UICharacterInfoPanel.instance != null && UICharacterInfoPanel.instance.CurrentTab == UICharacterInfoPanel.InfoPanelTabs.Character && dragDropActivated && CrewScreen.instance.GetSelectedCharacter() != null)
		{	
			ItemSlotTypes previousParentType = GetParentSlotType();
			
			if(previousParentType == ItemSlotTypes.UIInventoryGrid)
			{
				CrewScreen.instance.TryToEquip(this);				
			}
			
			if(previousParentType == ItemSlotTypes.UIItemDragDropSurface)
			{
				CrewScreen.instance.TryToRemove(this);				
			}
		}		
	}
	
	/// <summary>
	/// Unidentified and misc items cannot be favourited; for others the flag toggles and the star
	/// sprite follows it.
	/// </summary>
	protected void ProcessFavourite()
	{
		if (inventoryItem.unidentified)
			return;
		
		if (inventoryItem.type == InventoryItem.Type.misc)
			return;
		
		inventoryItem.favourite = !inventoryItem.favourite;
		
		favouriteSprite.enabled = inventoryItem.favourite;
	}
	
	/// <summary>
	/// Caches the progress at the moment research appears and restarts the one-second animation
	/// from there.
	/// </summary>
	private void OnResearchAssigned()
	{
		researchAssigned = true;
		cachedProgress = item.research.progress;
		researchTick = 1.0f;
	}
	
	private void OnResearchUpdated()
	{
		cachedProgress = item.research.progress;
		researchTick = 1.0f;
	}
	
	/// <summary>
	/// researchTick falls from 1 to 0 over a second, clamped at 0. The fill moves from
	/// cachedProgress toward cachedProgress plus speed/cost and is drawn inverted. For example,
	/// speed 2, cost 10 and cached 0.4 give 0.5 (fill 0.5) after half a second. At 0.6 (fill 0.4)
	/// it holds until progress next changes.
	/// </summary>
	private void LerpResearch()
	{
		if (researchTick > 0)
		{
			researchTick -= Time.deltaTime;
			if (researchTick < 0)
				researchTick = 0;
		}
		
		float boundary = (float)item.research.speed/(float)item.research.cost;
		lerpedProgress = Mathf.Lerp(cachedProgress, cachedProgress+boundary, 1-researchTick);
		researchIndicatorSprite.fillAmount = 1-lerpedProgress;
	}
}	
