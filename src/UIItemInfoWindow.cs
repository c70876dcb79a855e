/*
 * Shows a floating information panel for one inventory item: it fills NGUI labels with the item's
 * name, quality, level, main stat, secondary stat rows, modifier lines and restriction notes, and
 * keeps the panel next to the mouse every frame while it is visible. SetItem drives a refresh. It
 * stores the item and an optional comparison item of the same type and opens the panel. It then
 * works out whether the selected crew member would exceed level or carry-weight limits, calls one
 * per-type Show method, calls SetModifiers, and finally appends failure, restriction and hint
 * lines. The Show methods share a lazily built pool of comparison arrows, and SetStatArrow
 * advances a shared counter, so arrow calls must follow the order in which stat rows are written.
 * Positioning goes through UpdateWindowPos, which picks a 3D or 2D placement path from is2D and
 * does nothing while the panel is hidden or mainMenuHax is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

public class UIItemInfoWindow : MonoBehaviour
{
	/// <summary>
	/// Root widget that Display and Hide switch on and off; its active state is kept in step with
	/// the visible property.
	/// </summary>
	public UIWidget widget;
	/// <summary>
	/// Widget whose width and height every placement calculation uses as the panel size, so it
	/// should wrap all visible content.
	/// </summary>
	public UIWidget sizeDefiningWidget;
	public UILabel itemName;
	public UILabel primaryStat;
	public UILabel primaryStatValue;
	/// <summary>
	/// Row names for the secondary stats; row n here lines up with row n of statsValues, and the
	/// comparison arrows are anchored to statsValues by row index.
	/// </summary>
	public UILabel stats;
	public UILabel statsValues;
	/// <summary>
	/// Accumulates modifier text first, then any disintegrate, equip-failure, restriction and
	/// stack-split lines that SetItem appends after SetModifiers.
	/// </summary>
	public UILabel modifiers;
	
	public UILabel levelTitle;
	public UILabel type;
	public UILabel description;
	//inventory icon displayed by item info window
	public SpriteRenderer icon;
	public UIPanel mainPanel;
	
	//prefab used to indicate stat changed when swapping items
	public UI2DSprite statCompareArrowPrefab;
	
	public UISprite background;
	public UI2DSprite actualIcon;
	
	public UISprite EquippedIndicator;
	
	public Color SpecialModifierColor;
	public Color ModifierColor = Color.yellow;
	public Color InherentModifierColor = Color.white;
	public Color ImmunityModifierColor = Color.green;
		
	public GameObject ReplicatedIndicator;

	/// <summary>
	/// Item being compared against; SetItem clears it when its type differs, and the Show methods
	/// draw arrows only while it is non-null.
	/// </summary>
	private InventoryItem otherItem = null;
	
	/// <summary>
	/// Ten arrow sprites, one per stat row, created on first use by ResetStatComparisonArrows and
	/// indexed by arrowsActive.
	/// </summary>
	UI2DSprite[] statCompareArrows;
	/// <summary>
	/// Fifteen arrow sprites anchored beside the modifiers label, created and hidden together with
	/// the stat arrows.
	/// </summary>
	UI2DSprite[] modCompareArrows;
	
	public float offset;
	/// <summary>
	/// Chooses the placement path: false projects the cursor onto the 3D UI surface, true works
	/// directly in screen pixels.
	/// </summary>
	public bool is2D;
	public int drawLayer;
	/// <summary>
	/// When set, UpdateWindowPos returns at once and SetItem skips the disintegrate text, so the
	/// panel stays wherever it was placed.
	/// </summary>
	public bool mainMenuHax;
	
	//reference to InventoryItem instance being shown by the info window
	InventoryItem myItem;

	/// <summary>
	/// Guards Display and Hide against repeated calls and stops positioning while the panel is
	/// hidden.
	/// </summary>
	public bool visible { get; set; }
	/// <summary>
	/// When true, both placement paths push the panel further sideways so there is room for a
	/// second panel beside it.
	/// </summary>
	public bool comparing { get; set; }
	
	/// <summary>
	/// Honoured only by the 3D path, where it sets the local position instead of following the
	/// cursor.
	/// </summary>
	public bool useOverrideDisplayPosition;
	public Vector3 overrideDisplayPosition;

	public InventoryItem item { get { return myItem; } }

	/// <summary>
	/// Index of the next free slot in statCompareArrows; reset to zero before each item is shown
	/// and advanced by SetStatArrow for each positive stat row.
	/// </summary>
	int arrowsActive = 0;

	/// <summary>
	/// Moves the icon renderer onto a layer found by name, so the name must match a layer defined
	/// in the project.
	/// </summary>
	public void SetIconLayer(string layer)
	{
		icon.gameObject.layer = LayerMask.NameToLayer(layer);
	}


	/// <summary>
	/// Runs every frame so the panel follows the cursor; UpdateWindowPos does the visibility check
	/// itself.
	/// </summary>
	void Update()
	{
		UpdateWindowPos();
	}

	/// <summary>
	/// Single entry point for placement, also used by RefreshWindow; both checks come first so a
	/// hidden or fixed panel is never moved.
	/// </summary>
	public void UpdateWindowPos()
	{
		if (!visible)
			return;
		if (mainMenuHax) return;

		if (!is2D)
		{
			UpdateWindowPos3d();
		}
		else
		{
			UpdateWindowPos2d();
		}
	}

	/// <summary>
	/// Places the panel beside the point where the cursor hits the 3D UI, on the side facing the
	/// screen centre, and clamps it vertically to the 3D view.
	/// </summary>
	void UpdateWindowPos3d()
	{
		Vector3 mousePos = Input.mousePosition;

		// Integer half of the screen width; the cursor side decides which way the panel is pushed
		// and how far it is pulled forward in z.
		bool isLeftOfCenter = mousePos.x < Screen.width / 2;
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);

		// Horizontal scale against a 1024-pixel-wide reference; at 1920 pixels wide scale is 1.875
		// and multX is 0.2 × 0.875 = 0.175.
		float scale = Screen.width / 1024.0f;
		float hScale = Screen.height / 768.0f;

		float multX = 0.2f * (scale - 1.0f);

		// Bounds are recalculated first so the width and height read below include any text
		// changed this frame.
		sizeDefiningWidget.CalculateBounds();
		// Screen position of the cursor's hit on the 3D UI; all later offsets are measured from
		// this point in screen pixels.
		RaycastHit hit = MetaGame3DUIHandler.instance.GetMousePositionOn3DUI();

		Vector3 hitPos = cam.WorldToScreenPoint(hit.point);
		Vector3 up = hitPos;
		Vector3 down = up;

		// Probe points half the panel height plus 100 pixels above and below the hit, used
		// afterwards to detect overflow past the top or bottom of the 3D view.
		up.y += sizeDefiningWidget.height * 0.5f + 100;
		up.x += isLeftOfCenter ? sizeDefiningWidget.width : 0f;

		down.y -= sizeDefiningWidget.height * 0.5f + 100;
		up.x += isLeftOfCenter ? sizeDefiningWidget.width : 0f;

		Vector3 offset = Vector3.zero;

		// Subtracting this negative y later raises the panel by half its height relative to the
		// hit point.
		offset.y = -sizeDefiningWidget.height / 2;


		// Left of centre gives a negative x, so subtracting it moves the panel right of the
		// cursor; at scale 1.875 a single panel shifts 0.175 + 0.45 = 0.625 widths and a comparing
		// panel 0.35 + 1.4 + 0.175 = 1.925 widths.
		if (isLeftOfCenter)
		{
			offset.x = -(comparing ? (2.0f * multX) + 1.4f + 0.2f * (scale - 1.0f) : multX + 0.45f) * sizeDefiningWidget.width; 
		}
		else
		{

			offset.x = (comparing ? (2.0f * multX) + 1.4f + 0.2f * (scale - 1.0f) : multX + 0.45f) * sizeDefiningWidget.width;
		}

		hitPos -= offset;


		// Converts the shifted anchor and both probes back to world space with the camera that
		// renders this panel's layer, keeping the screen z from the hit.
		hitPos = cam.ScreenToWorldPoint(hitPos);
		up = cam.ScreenToWorldPoint(up);
		down = cam.ScreenToWorldPoint(down);


		// Top probe checked in the 3D view camera's viewport; above 1 means the panel would leave
		// the top, so the panel is lowered by the world-space distance between the probe and the
		// top edge.
		Vector3 vp = MonoSingleton<MetaGameHandler>.instance.viewCamera3D.WorldToViewportPoint(up);

		if (vp.y > 1f)
		{
			vp.y = 1f;

			vp = MonoSingleton<MetaGameHandler>.instance.viewCamera3D.ViewportToWorldPoint(vp);

			hitPos.y -= up.y - vp.y;
		}

		// Same check for the bottom probe: below 0 raises the panel by the distance between the
		// bottom edge and the probe.
		vp = MonoSingleton<MetaGameHandler>.instance.viewCamera3D.WorldToViewportPoint(down);

		if (vp.y < 0f)
		{
			vp.y = 0f;

			vp = MonoSingleton<MetaGameHandler>.instance.viewCamera3D.ViewportToWorldPoint(vp);

			hitPos.y += vp.y - down.y;
		}

		Vector3 wp = hitPos;
		// Pulls the panel toward the camera in z, by 0.25 on the left half and 0.05 on the right.
		wp.z -= isLeftOfCenter ? 0.25f : 0.05f;

		if (useOverrideDisplayPosition)
		{
			transform.localPosition = overrideDisplayPosition;
		}
		else
		{
			transform.position = wp;
		}
	}

	/// <summary>
	/// Places the panel in screen pixels next to the mouse, moving it right when it would sit too
	/// close to the left edge and clamping it to the top and bottom of the screen.
	/// </summary>
	void UpdateWindowPos2d()
	{
		Vector3 mousePos = Input.mousePosition;
		Vector3 newPos = mousePos;
		
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);

		// Shifts left by half a width, or 1.5 widths when comparing; for width 300 and mouse x 200
		// this gives 50, which the edge check below moves to 350.
		newPos.x -= (comparing ? 1.5f : .5f) * sizeDefiningWidget.width;


		newPos.z = -5f;
		if( mainMenuHax )
			newPos.z = 5;
		//keep within screen bounds
		if (newPos.x < sizeDefiningWidget.width)
		{
			newPos.x += sizeDefiningWidget.width;
		}
		// Raises the target by three quarters of the panel height so the panel sits above the
		// cursor.
		newPos.y += sizeDefiningWidget.height * .75f;

		// Measures the current screen offset between the transform's pivot and the panel's
		// top-left corner, so the target point can be treated as the pivot while the bounds checks
		// use the real corners.
		Vector3 currRawCenter = cam.WorldToScreenPoint(transform.position);
		Vector3 corner = cam.WorldToScreenPoint(sizeDefiningWidget.worldCenter) - new Vector3(sizeDefiningWidget.width / 2f, -sizeDefiningWidget.height / 2f);

		Vector3 offset = currRawCenter - corner;

		Vector3 attemptingNewScreenOrigin = newPos - offset;
		// Bottom-right corner the panel would have at the target position, in screen pixels with y
		// pointing up.
		Vector3 attemptingNewCorner = attemptingNewScreenOrigin + new Vector3(sizeDefiningWidget.width, -sizeDefiningWidget.height);

		// Negative y means the bottom edge would be below the screen, so the target is raised by
		// that many pixels.
		if (attemptingNewCorner.y < 0)
		{
			//to far off the bottom screen
			newPos.y += Mathf.Abs(attemptingNewCorner.y);
		}

		// Top edge above the screen height is pulled down by the excess; both checks use corners
		// computed before either shift.
		if(attemptingNewScreenOrigin.y > Screen.height)
		{
			//too far off the top of the screen
			newPos.y -= Mathf.Abs(attemptingNewScreenOrigin.y - Screen.height);
		}
		Vector3 finalPos = cam.ScreenToWorldPoint(newPos);
		transform.position = finalPos;
	}

	/// <summary>
	/// Builds the arrow pool: ten children of statsValues sitting 7 to 17 pixels past its right
	/// edge, one per text row, and fifteen children of modifiers sitting 7 to 17 pixels before its
	/// left edge.
	/// </summary>
	void SetupStatComparisonArrows() 
	{
		// Row spacing for both arrow columns is statsValues' font size; with size 16 stat arrow 2
		// spans 32 to 47 pixels below the top of the label.
		float fontSize = statsValues.fontSize;
		statCompareArrows = new UI2DSprite[10];
		modCompareArrows = new UI2DSprite[15];
		for( int i = 0; i < statCompareArrows.Length; i++ )
		{
			var arrow = NGUITools.AddChild(statsValues.gameObject, statCompareArrowPrefab.gameObject);
			
			var arrowObj = arrow.GetComponent<UI2DSprite>();
			arrowObj.depth = 25;
			arrowObj.SetAnchor(statsValues.gameObject.transform);

			arrowObj.rightAnchor.Set(1f, 17);
			arrowObj.leftAnchor.Set(1f, 7);
			arrowObj.topAnchor.Set(1f,  -i*fontSize);
			arrowObj.bottomAnchor.Set(1f, -i*fontSize -(fontSize - 1 ));
			
			statCompareArrows[i] = arrowObj;
			
			arrowObj.UpdateAnchors(true);
		}

		for (int i = 0; i < modCompareArrows.Length; i++)
		{
			var arrow = NGUITools.AddChild(modifiers.gameObject, statCompareArrowPrefab.gameObject);

			var arrowObj = arrow.GetComponent<UI2DSprite>();
			arrowObj.depth = 25;
			arrowObj.SetAnchor(modifiers.gameObject.transform);

			arrowObj.rightAnchor.Set(0f, -7);
			arrowObj.leftAnchor.Set(0f, -17);
			// Modifier arrows are inset by 3 pixels at the top; with font size 16 arrow 1 spans 19
			// to 28 pixels below the top of the modifiers label.
			arrowObj.topAnchor.Set(1f, -i * fontSize - 3 );
			arrowObj.bottomAnchor.Set(1f, -i * fontSize - (fontSize - 4));

			arrowObj.UpdateAnchors(true);

			modCompareArrows[i] = arrowObj;

		}
	}

	/// <summary>
	/// Every Show method calls this first, so arrows from a previously shown item never stay
	/// visible and numbering restarts at the first stat row.
	/// </summary>
	void ResetStatComparisonArrows()
	{
		// Builds the pool on first use, so the arrays are filled before any SetStatArrow call
		// indexes them.
		if (statCompareArrows == null || modCompareArrows == null)
			SetupStatComparisonArrows();
		arrowsActive = 0;
		foreach (UI2DSprite arrow in statCompareArrows)
		{
			NGUITools.SetActive(arrow.gameObject, false);
		}
		foreach (UI2DSprite arrow in modCompareArrows)
		{
			NGUITools.SetActive(arrow.gameObject, false);
		}
	}

	/// <summary>
	/// The widget is activated and visible set before RefreshWindow, because UpdateWindowPos
	/// ignores a hidden panel.
	/// </summary>
	public void Display()
	{
		if (visible)
			return;
		NGUITools.SetActive(widget.gameObject, true);
		visible = true;
		RefreshWindow();
	}

	/// <summary>
	/// Repositions once while still visible, then deactivates; reversing the order would make the
	/// refresh return without doing anything.
	/// </summary>
	public void Hide()
	{

		if (!visible)
			return;
		RefreshWindow();
		NGUITools.SetActive(widget.gameObject, false);
		visible = false;
	}

	/// <summary>
	/// Concatenates description lines for the actions of trigger-based sub-modifiers only;
	/// stat-modifying entries are skipped, and an empty list yields an empty string.
	/// </summary>
	public string GetModifierActionDescription(List<ItemSubModifier> subModifierList)
	{
		string modDescription = string.Empty;

		foreach (ItemSubModifier onEquipMod in subModifierList)
		{
			if (!onEquipMod.statModifying)
			{
				foreach (ItemModifierAction action in onEquipMod.actionList)
				{
					modDescription += FormatModifierActionString(action);
				}
			}
		}
		return modDescription; 
	}

	/// <summary>
	/// Builds the full text for one modifier: stat, action and immunity lines for each on-equip
	/// sub-modifier, then the action lines of the nine trigger lists in a fixed order.
	/// </summary>
	public string GetModifierDescription(ItemModifier modifier, ItemQuality itemActualQuality)
	{
		string modDescription = string.Empty;
		foreach (ItemSubModifier onEquipMod in modifier.onEquipModifiers)
		{
			// statModifying is relied on to mean the entry is an OnEquipModifier; the cast throws
			// if that does not hold.
			if (onEquipMod.statModifying)
				modDescription += FormatModifierString((OnEquipModifier)onEquipMod, itemActualQuality);

			foreach (ItemModifierAction action in onEquipMod.actionList)
			{
				modDescription += FormatModifierActionString(action);
			}

			if (onEquipMod is ImmunityModifier)
			{
				var immunizer = onEquipMod as ImmunityModifier;
				foreach (StatusEffectType status in immunizer.immunities)
				{
					modDescription += FormatImmunityString(status);
				}
			}
		}

		modDescription += GetModifierActionDescription(modifier.onDeathModifiers);
		modDescription += GetModifierActionDescription(modifier.onEquipperBeingHitModifiers);
		modDescription += GetModifierActionDescription(modifier.onHealthChangeModifiers);
		modDescription += GetModifierActionDescription(modifier.onKillModifiers);
		modDescription += GetModifierActionDescription(modifier.onToolUseModifiers);
		modDescription += GetModifierActionDescription(modifier.onWeaponCritModifiers);
		modDescription += GetModifierActionDescription(modifier.onWeaponFireModifiers);
		modDescription += GetModifierActionDescription(modifier.onWeaponHitModifiers);
		modDescription += GetModifierActionDescription(modifier.onWeaponReloadModifiers);

		return modDescription;
	}

	/// <summary>
	/// Returns one string per line, drawing stat lines from the modifiers but actions and
	/// immunities from the item's own lists, with no colour and no sorting, unlike SetModifiers.
	/// </summary>
	public List<string> GetModifierStringList(InventoryItem item)
	{
		List<string> modDescriptionList = new List<string>();

		foreach (ItemModifier modifier in item.modifiers)
		{
			foreach (ItemSubModifier onEquipMod in modifier.onEquipModifiers)
			{
				if (onEquipMod.statModifying)
					modDescriptionList.Add(FormatModifierString((OnEquipModifier)onEquipMod, item.actualQuality));
			}
		}

		foreach (ItemModifierAction action in item.actions)
		{
			modDescriptionList.Add(FormatModifierActionString(action));
		}

		foreach (StatusEffectType immunity in item.immunities)
		{
			modDescriptionList.Add(FormatImmunityString(immunity));
		}
		return modDescriptionList;
	}

	/// <summary>
	/// Extra carry amount an item would give: the amount for its strength value plus its own carry
	/// capacity; a null item gives 0, so a missing comparison item subtracts nothing.
	/// </summary>
	float GetItemMaxCarryAmountEffect(CrewMember member, InventoryItem item, bool calledFromUpdate = false)
	{
		if( item == null )
			return 0f;
		
		float itemCarryAmt = member.actualStats.CarryAmountForStrValue( item.actualStrength );
		float carryCapacity = item.actualCarryCapacity;
		
		float e = itemCarryAmt + carryCapacity;
		return e;
	}




	/// <summary>
	/// A null item clears the stored reference and returns without touching the labels or hiding
	/// the panel.
	/// </summary>
	public void SetItem(InventoryItem item, InventoryItem itemToCompareTo = null)
	{
		if (item == null)
		{
			myItem = null;

			return;
		}
		otherItem = itemToCompareTo;
		// Comparison only makes sense within one item type; any other type drops the comparison,
		// so no arrows are drawn.
		if( otherItem != null && otherItem.type != item.type )
			otherItem = null;

		myItem = item;

		if (myItem.replicated)
		{
			NGUITools.SetActive(ReplicatedIndicator, true);
		}
		else
		{
			NGUITools.SetActive(ReplicatedIndicator, false);
		}

		// Display runs before the labels are filled and does nothing if the panel is already
		// visible.
		Display();


		bool levelTooHigh = false;
		bool isOverWeightLimit = false;
		float overWeightLimit = 0f;
		// Level and weight checks run only while the crew screen is on display and only for items
		// not already equipped; otherwise both flags stay false.
		if (MonoSingleton<MetaGameHandler>.instance != null && MonoSingleton<MetaGameHandler>.instance.visibleScreen == CrewScreen.instance)
		{
			CrewMember newMem = CrewScreen.instance.currentMember;
			if (newMem != null && !item.IsEquipped())
			{
				levelTooHigh = newMem.stats.level < item.itemLevel;


				float addedWeight = item.actualWeight;

				// Same class discounts as GetReplacedItemWeight uses, so the new and the replaced
				// weights are reduced in the same way: half for vanguard armour with roboskele,
				// 70% for engineer special or projectile weapons with mechanoArm.
				if( newMem.stats.characterClass == CharacterClass.vanguard && item.type == InventoryItem.Type.armour && TechTree.local.roboskele.achieved )
				{
					addedWeight *= .5f;
				}


				if( newMem.stats.characterClass == CharacterClass.engineer && item.type == InventoryItem.Type.weapon )
				{
					if( ((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.special || ((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.projectile )
					{
						if( TechTree.local.mechanoArm.achieved )
						{
							addedWeight *= .7f;
						}
					}
				}

				// Limit after the swap: current maximum plus the new item's carry bonus minus the
				// comparison item's bonus, e.g. 50 + 5 − 3 = 52.
				float max = (newMem.actualStats.MaxCarryAmount() + GetItemMaxCarryAmountEffect(newMem, item) - GetItemMaxCarryAmountEffect(newMem, itemToCompareTo));
				// Load after the swap: current load plus the new weight minus the weight of
				// whatever sits in that slot; with 48 + 10 − 4 = 54 against 52, the item is over
				// by 2.
				float tot = newMem.actualStats.CarryAmount() + addedWeight - GetReplacedItemWeight(newMem, item);

				isOverWeightLimit = tot > max;
				if (isOverWeightLimit)
				{
					overWeightLimit = tot - max;
				}
			}
		}

		// SetName runs before the type-specific method because it writes levelTitle, which
		// ShowMisc then blanks for several misc types.
		SetName(item, levelTooHigh);
		// Misc items leave the stats label empty, so their description is anchored under the
		// primary stat instead.
		if (item.type == InventoryItem.Type.misc)
		{
			description.topAnchor.target = primaryStat.cachedTransform;
		}
		else
		{
			description.topAnchor.target = stats.cachedTransform;
		}

		// Weapons receive the amount over the limit so it can be shown; other types only need the
		// flag to colour their weight rows. Each cast relies on the item's type matching its
		// subclass.
		switch (item.type)
		{
			case (InventoryItem.Type.weapon):
				ShowWeapon((InventoryWeaponItem)item, overWeightLimit);
				break;
			case (InventoryItem.Type.armour):
				ShowArmour((InventoryArmorItem)item, isOverWeightLimit);
				break;
			case (InventoryItem.Type.helmet):
				ShowHelmet((InventoryHelmetItem)item, isOverWeightLimit);
				break;
			case (InventoryItem.Type.tool):
				ShowTool((InventoryToolItem)item, isOverWeightLimit);
				break;
			case (InventoryItem.Type.misc):
				ShowMisc((InventoryMiscItem)item);
				break;
		}

		// SetModifiers overwrites modifiers.text, so every later block appends to it with +=.
		SetModifiers(item);

		// While disintegration is active this assignment replaces all modifier lines with the
		// matter-yield line; the blocks below still append.
		if (!mainMenuHax && MonoSingletonMultiScene<GameManager>.instance.IsDisintegrateActive)
		{
			modifiers.text = string.Format("[00ff00]+{0}[-]", string.Format(Language.GetTranslationByOriginal("{0} KG matter when disintegrated"), item.MatterReceivedFromDisintegration()));
			modifiers.ProcessText();
			modifiers.UpdateAnchors(true);
		}

		// This is called before the CrewScreen.instance check that follows, so a missing crew
		// screen counts as no failure (none).
		InventoryDragDropFailure idddf = CrewScreen.instance != null ? CrewScreen.instance.CanEquipWithCheese(item) : InventoryDragDropFailure.none;

		// Failure text is added only while the crew screen is active in the hierarchy and reports
		// a failure.
		if (CrewScreen.instance != null && CrewScreen.instance.gameObject.activeInHierarchy && idddf != InventoryDragDropFailure.none)
		{
			string failureText = CrewScreen.instance.GetInventoryDragDropFailureText(item, idddf);



			// Equipped items keep the failure text as returned; unequipped items may have it
			// replaced below.
			if (item.IsEquipped())
			{

			}
			else
			{
				// When the gear already in that slot fails the validity check, the message
				// explains that dependency instead of the general failure.
				switch (item.type)
				{
					case InventoryItem.Type.weapon:
						if (!CrewScreen.instance.SelectedCrewMemberHasValidGear(CrewScreen.instance.GetSelectedCharacter().weapon))
							failureText = "Item cannot be equipped because the current equipment has a stat bonus dependency.";
						break;
					case InventoryItem.Type.armour:
						if (!CrewScreen.instance.SelectedCrewMemberHasValidGear(CrewScreen.instance.GetSelectedCharacter().armor))
							failureText = "Item cannot be equipped because the current equipment has a stat bonus dependency.";
						break;
					case InventoryItem.Type.helmet:
						if (!CrewScreen.instance.SelectedCrewMemberHasValidGear(CrewScreen.instance.GetSelectedCharacter().helmet))
							failureText = "Item cannot be equipped because the current equipment has a stat bonus dependency.";
						break;
					case InventoryItem.Type.tool:
						if (!CrewScreen.instance.SelectedCrewMemberHasValidGear(CrewScreen.instance.GetSelectedCharacter().tool))
							failureText = "Item cannot be equipped because the current equipment has a stat bonus dependency.";
						break;
				}


			}

			// Weight failures are rewritten with the amount over the limit, formatted with up to
			// two decimals, e.g. 2.456 becomes 2.46.
			if (idddf == InventoryDragDropFailure.weightLimit)
			{
				failureText = string.Format("This item exceeds the carry weight limit by [FF4F4F]{0:0.##} KG[-]", overWeightLimit);
			}

			// Each appended block starts with a newline, so it lands on its own line under the
			// earlier modifier text.
			modifiers.text += string.Format("{1}[ff0000]{0}[-]", failureText, System.Environment.NewLine);
			modifiers.ProcessText();
			modifiers.UpdateAnchors(true);
		}

		// Lists every missing permission on one comma-separated line, e.g. no trading and no
		// selling give "No trading, No selling".
		if ( !item.IsTradeable || !item.IsDestroyable || !item.IsSellable  || !item.lootTemplate.replicable)
		{
			List<string> restrictionList = new List<string>();

			if (!item.IsTradeable)
				restrictionList.Add("No trading");
			if (!item.IsDestroyable)
				restrictionList.Add("No disintegrating");

			if (!item.IsSellable)
				restrictionList.Add("No selling");

			if (!item.lootTemplate.replicable)
				restrictionList.Add("No replicating");

			var restrictions = Utils.CombineStrings(restrictionList, ", ");
			modifiers.text += string.Format("{1}[ff00ff]{0}[-]", restrictions, System.Environment.NewLine);
			modifiers.ProcessText();
			modifiers.UpdateAnchors(true);
		}

		// The split hint appears only for stacks of more than one held in a storage container.
		if (item.stackable && item.stack > 1 && item.container.IsStorageContainer)
		{
			modifiers.text += string.Format("{1}{0}", "Alt-click to divide the stack", System.Environment.NewLine);
			modifiers.ProcessText();
			modifiers.UpdateAnchors(true);
		}

		if (item.IsEquipped())
		{
			NGUITools.SetActive(EquippedIndicator.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(EquippedIndicator.gameObject, false);
		}


		modifiers.UpdateAnchors(true);


		modifiers.UpdateAnchors(true);



		modifiers.UpdateAnchors(true);
		// Background and indicators are re-anchored only after all label text is final, so their
		// anchors are computed from the finished labels.
		background.UpdateAnchors(true);
		background.MarkAsChanged();

		EquippedIndicator.UpdateAnchors(true);
		ReplicatedIndicator.GetComponent<UISprite>().UpdateAnchors(true);

		levelTitle.ProcessText();
		levelTitle.UpdateAnchors(true);
		// Arrow anchors are refreshed by a coroutine, which also covers a panel that is not yet
		// active in the hierarchy.
		UpdateComparisonArrowAnchors();
		// Repositions with the new size so a taller or wider panel is still clamped correctly.
		RefreshWindow();
	}

	/// <summary>
	/// The coroutine is hosted on the meta game handler rather than on this object, so it can start
	/// and wait while this panel is inactive; without that handler no re-anchoring happens.
	/// </summary>
	void UpdateComparisonArrowAnchors()
	{
		if (MonoSingleton<MetaGameHandler>.instance != null)
			MonoSingleton<MetaGameHandler>.instance.StartCoroutine(UpdateArrowAnchors());
	}

	IEnumerator UpdateArrowAnchors()
	{
		// Anchors resolve correctly only while the panel is active, so the loop waits one frame at
		// a time until it is.
		while (!gameObject.activeInHierarchy)
		{
			yield return null;
		}
		foreach (UI2DSprite arrow in statCompareArrows)
		{
			if (arrow.gameObject.activeInHierarchy)
			{
				arrow.UpdateAnchors(true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Weight of the item currently equipped in the slot the new item would fill, with the same
	/// class discounts as SetItem; an empty slot or a misc item returns 0.
	/// </summary>
	private float GetReplacedItemWeight( CrewMember member, InventoryItem item )
	{
		switch( item.type )
		{
		case InventoryItem.Type.weapon:
			if( member.weapon != null )
			{
				float k = member.weapon.actualWeight;
				
				// The engineer discount is decided by the weapon type of the item passed in, while
				// the weight comes from the equipped weapon.
				if( member.stats.characterClass == CharacterClass.engineer &&(((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.special || ((InventoryWeaponItem)item).baseStats.weaponType == WeaponItem.Type.projectile ) && TechTree.local.mechanoArm.achieved )
				{
					k *= .7f;
				}
				return k;
			}
			break;
		case InventoryItem.Type.armour:
			if( member.armor != null )
			{
				float k = member.armor.actualWeight;
				if( member.stats.characterClass == CharacterClass.vanguard && TechTree.local.roboskele.achieved )
				{
					k *= .5f;
				}
				return k;
			}
			break;
		case InventoryItem.Type.helmet:
			if( member.helmet != null )
				return member.helmet.actualWeight;
			break;
		case InventoryItem.Type.tool:
			if( member.tool != null )
				return member.tool.actualWeight;
			break;
		}
		return 0f;
	}


	/// <summary>
	/// Kept as a separate step so that every place that changes content ends with one repositioning
	/// call.
	/// </summary>
	void RefreshWindow()
	{
		UpdateWindowPos();
	}

	/// <summary>
	/// Places the arrow for the next stat row. A non-positive new value uses no slot, matching rows
	/// that are omitted when their value is 0. An equal positive value uses a slot but shows
	/// nothing. Otherwise the arrow is shown, green for better and red for worse. Higher is better
	/// by default, and reverse makes lower better for weight or reload time. For example, weight 8
	/// against 10 with reverse gives a green, unflipped arrow. Only ten slots exist, so at most ten
	/// arrow rows are possible.
	/// </summary>
	void SetStatArrow(float newStat, float equipedStat, bool reverse = false)
	{
		if (newStat <= 0)
			return;
		if (newStat == equipedStat)
		{
			if (newStat > 0f)
				arrowsActive++;
			return;
		}

		NGUITools.SetActive(statCompareArrows[arrowsActive].gameObject, true);
		if (!reverse)
		{
			if (newStat > equipedStat)
			{
				statCompareArrows[arrowsActive].flip = UIBasicSprite.Flip.Vertically;
				statCompareArrows[arrowsActive].color = Color.green;
			}
			else
			{
				statCompareArrows[arrowsActive].flip = UIBasicSprite.Flip.Nothing;
				statCompareArrows[arrowsActive].color = Color.red;
			}
		}
		else
		{
			if (newStat < equipedStat)
			{
				statCompareArrows[arrowsActive].flip = UIBasicSprite.Flip.Nothing;
				statCompareArrows[arrowsActive].color = Color.green;
			}
			else
			{
				statCompareArrows[arrowsActive].flip = UIBasicSprite.Flip.Vertically;
				statCompareArrows[arrowsActive].color = Color.red;
			}

		}
		arrowsActive++;

	}


	/// <summary>
	/// Fills the weapon layout: DPS as the main stat, then damage, elemental, rate, range, clip,
	/// reload, weight and optional coating rows, each paired with a comparison arrow.
	/// </summary>
	void ShowWeapon(InventoryWeaponItem weapon, float overWeightLimit = 0f)
	{
		ResetStatComparisonArrows();
		InventoryWeaponItem otherWeapon = null;
		if (otherItem != null)
		{
			otherWeapon = otherItem as InventoryWeaponItem;
		}

		// Unidentified weapons show placeholders with the same row names, three rows for melee and
		// four for ranged, and no arrows.
		if (weapon.unidentified)
		{
			primaryStatValue.text = "???";
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);


			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("DPS");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);

			statsValues.text = "???\n???\n???";
			if( !weapon.baseStats.isMelee)
				statsValues.text += "\n???";
			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);


			stats.text = "[6bc12e]" + Language.GetTranslationByOriginal("DAMAGE") + "\n" 
				+ (weapon.baseStats.isMelee?"ATTACKS PER SECOND":"SHOTS PER SECOND") + "\n" 
				+ Language.GetTranslationByOriginal("RANGE");
			if( !weapon.baseStats.isMelee )
				stats.text += "\n" + Language.GetTranslationByOriginal("CLIP SIZE");
			stats.ProcessText();
			stats.UpdateAnchors(true);
		}
		else
		{

			// dps approximation for multishot weapons
			float dps = weapon.baseStats.isMelee ?
				( (weapon.actualMinDmg + weapon.actualMaxDmg) / 2f + weapon.actualFireDmg + weapon.actualCorrDmg + weapon.actualRadDmg) * weapon.actualFireRate : // melee formula
				weapon.actualClipSize * ((weapon.actualMinDmg + weapon.actualMaxDmg) / 2f + weapon.actualFireDmg + weapon.actualCorrDmg + weapon.actualRadDmg) /
				((1.0f + weapon.actualReloadTime) * weapon.baseStats.reloadTime + (1.0f / weapon.actualFireRate) * weapon.actualClipSize);   // ranged formula

			// The dps above averages min and max and adds elemental damage; melee multiplies by
			// attacks per second, e.g. (15 + 5) × 2 = 40, while ranged divides a clip's damage by
			// the time to fire it and reload, e.g. 10 × 15 = 150 over 1.2 × 2 + 10 / 5 = 4.4 s,
			// about 34.1. Area-damage weapons replace this with one tick's damage per target over
			// the same cycle.
			if(weapon.baseStats.areaDamageEffectProperties != null)
			{
				primaryStatValue.text = (weapon.actualClipSize * weapon.baseStats.areaDamageEffectProperties.GetTotalDamageForOneTick(weapon,1) / ((1.0f + weapon.actualReloadTime) * weapon.baseStats.reloadTime + (1.0f / weapon.actualFireRate) * weapon.actualClipSize)).ToString("N1");
				// Number of ticks after the first delay, truncated for the suffix; a duration of 5
				// with a 1 s delay and 1 s ticks shows "x4", and fewer than 2 ticks add no suffix.
				float ticks = (weapon.baseStats.areaDamageEffectProperties.tickingDuration - weapon.baseStats.areaDamageEffectProperties.firstTickDelay)/ weapon.baseStats.areaDamageEffectProperties.tickTime;
				if(ticks >= 2)
					primaryStatValue.text += "[dddd00]x" + (int)ticks;
			}
			else
			      primaryStatValue.text = dps.ToString("N1");
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);
			if(weapon.baseStats.areaDamageEffectProperties != null)
				primaryStat.text = "[dddd00]"+Language.GetTranslationByOriginal("DPS PER TARGET");
			else
				primaryStat.text = "[6bc12e]"+Language.GetTranslationByOriginal("DPS");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);


			// Elemental rows are added only when their value is positive, so the row count varies;
			// statsValues and the arrows below follow the same conditions to stay aligned.
			stats.text = "[6bc12e]" + Language.GetTranslationByOriginal("DAMAGE") + "\n";
			if (weapon.actualFireDmg > 0)
				stats.text += " [ff5500]+ " + Language.GetTranslationByOriginal("FIRE") + "\n";
			if (weapon.actualCorrDmg > 0)
				stats.text += " [446600]+ " + Language.GetTranslationByOriginal("CORROSION") + "\n";
			if (weapon.actualRadDmg > 0)
				stats.text += " [4466cc]+ " + Language.GetTranslationByOriginal("RADIATION") + "\n";
			stats.text +=  "[6bc12e]"+ (weapon.baseStats.isMelee ? "ATTACKS PER SECOND" : "SHOTS PER SECOND") + "\n" 
				+ Language.GetTranslationByOriginal("RANGE");
			if (!weapon.baseStats.isMelee)
				stats.text += "\n" + Language.GetTranslationByOriginal("CLIP SIZE");
			if (!weapon.baseStats.isMelee)
				stats.text += "\n" + Language.GetTranslationByOriginal("RELOAD TIME");
			
			// The weight row name turns red when the swap would exceed the carry limit.
			stats.text += (overWeightLimit > 0f ? "[bb0000]" : "[6bc12e]") + "\n" + Language.GetTranslationByOriginal("WEIGHT");

			if(TechTree.local.ttxCoating.achieved)
			{
				stats.text += "[6bc12e]\n\n" +  Language.GetTranslationByOriginal("TTX-Coating");
			}

			stats.ProcessText();
			stats.UpdateAnchors(true);

			statsValues.text = weapon.actualMinDmg.ToString("N0") + "-" + weapon.actualMaxDmg.ToString("N0") + "\n";
			// Arrow calls run in the same order as the rows; SetStatArrow skips zero elemental
			// values, so no slot is used for an omitted row.
			if (otherItem != null)
			{
				SetStatArrow((weapon.actualMinDmg + weapon.actualMaxDmg) / 2f, ((otherWeapon.actualMinDmg + otherWeapon.actualMaxDmg) / 2f));
			}
			if (weapon.actualFireDmg > 0)
				statsValues.text += weapon.actualFireDmg.ToString("N0") + "\n";
			if (otherItem != null)
				SetStatArrow(weapon.actualFireDmg, otherWeapon.actualFireDmg);
			if (weapon.actualCorrDmg > 0)
				statsValues.text += weapon.actualCorrDmg.ToString("N0") + "\n";
			if (otherItem != null)
				SetStatArrow(weapon.actualCorrDmg, otherWeapon.actualCorrDmg);
			if (weapon.actualRadDmg > 0)
				statsValues.text += weapon.actualRadDmg.ToString("N0") + "\n";
			if (otherItem != null)
				SetStatArrow(weapon.actualRadDmg, otherWeapon.actualRadDmg);
			statsValues.text += weapon.actualFireRate.ToString("N3") + "\n";
			if (otherItem != null)
			{
				SetStatArrow(weapon.actualFireRate, otherWeapon.actualFireRate);
			}
			// Shown range is the base range scaled by the modifier, e.g. (1 + 0.1) × 20 = 22.0.
			statsValues.text += ((1.0f + weapon.actualRange) * weapon.baseStats.weaponRange).ToString("N1");
			if (otherItem != null)
				SetStatArrow((1.0f + weapon.actualRange) * weapon.baseStats.weaponRange, ((1.0f + otherWeapon.actualRange) * otherWeapon.baseStats.weaponRange));
			if (!weapon.baseStats.isMelee)
			{
				statsValues.text +="\n" + ((int)weapon.actualClipSize);
				statsValues.text += "\n" + ((1.0f + weapon.actualReloadTime) * weapon.baseStats.reloadTime).ToString("N1");
			}
			// A melee weapon passes 0 and so gets no clip arrow; a ranged weapon compared with a
			// melee one is compared with itself, which uses a slot without showing an arrow.
			if (otherItem != null)
				SetStatArrow((!weapon.baseStats.isMelee) ? weapon.actualClipSize : 0, (!weapon.baseStats.isMelee && !otherWeapon.baseStats.isMelee) ? otherWeapon.actualClipSize : weapon.actualClipSize, false);
			// Reload time is compared reversed because a shorter reload is better; the same melee
			// fallbacks apply as for clip size.
			if (otherItem != null)
				SetStatArrow((!weapon.baseStats.isMelee) ? ((1.0f + weapon.actualReloadTime) * weapon.baseStats.reloadTime) : 0,
				            (!weapon.baseStats.isMelee && !otherWeapon.baseStats.isMelee) ? ((1.0f + otherWeapon.actualReloadTime) * otherWeapon.baseStats.reloadTime) : ((1.0f + weapon.actualReloadTime) * weapon.baseStats.reloadTime),
				            true);

			// An engineer with mechanoArm viewing a special or projectile weapon on the crew
			// screen sees the weight at 70%, in green unless over the limit.
			if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame && MonoSingleton<MetaGameHandler>.instance.visibleScreen.screen == MetaGameScreen.Screen.crew && TechTree.local.mechanoArm.achieved && CrewScreen.instance.charInfoPanel.crewMember != null && CrewScreen.instance.charInfoPanel.crewMember.actualStats.baseStats.characterClass == CharacterClass.engineer && (weapon.baseStats.weaponType == WeaponItem.Type.projectile || weapon.baseStats.weaponType == WeaponItem.Type.special) )
			{
				string weightS = string.Format("[00ff00]\n{0}", (weapon.actualWeight * .7f).ToString("N1"));

				if (overWeightLimit > 0f)
					weightS = string.Format("[bb0000]\n{0}", (weapon.actualWeight * .7f).ToString("N1"), overWeightLimit.ToString("N1"));

				statsValues.text += weightS;
			}
			else
			{
				string weightS = string.Format("[ffffff]\n{0}", weapon.actualWeight.ToString("N1"));

				if (overWeightLimit > 0f)
					weightS = string.Format("[bb0000]\n{0}", weapon.actualWeight.ToString("N1"), overWeightLimit.ToString("N1"));

				statsValues.text += weightS;
			}

			// The weight arrow compares the unreduced weights of the two items, lower being
			// better.
			if (otherItem != null)
				SetStatArrow(weapon.actualWeight, otherItem.actualWeight, true);

			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);

			if(TechTree.local.ttxCoating.achieved)
			{
				statsValues.text += "\n\n";
			}
		}

		// Weapons carry no description text.
		description.text = string.Empty;
		description.ProcessText();
		description.UpdateAnchors(true);
	}

	/// <summary>
	/// Fills the armour layout: armour value as the main stat, then an optional secondary stat for
	/// light armour, positive resistances and weight; the weight flag colours the weight row red.
	/// </summary>
	void ShowArmour(InventoryArmorItem armour, bool weight)
	{

		ResetStatComparisonArrows();

		InventoryArmorItem otherArmour = null;
		if (otherItem != null)
		{
			otherArmour = otherItem as InventoryArmorItem;
		}

		if (armour.unidentified)
		{
			primaryStatValue.text = "???";
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("ARMOR");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);

			stats.text = "[6bc12e]" + Language.GetTranslationByOriginal("WEIGHT");
			stats.ProcessText();
			stats.UpdateAnchors(true);

			statsValues.text = "???";
			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);
		}
		else
		{
			primaryStatValue.text = armour.actualArmor.ToString("N0");
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("ARMOR");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);

			stats.text = string.Empty;
			statsValues.text = string.Empty;

			List<string> statsName = new List<string>();
			List<string> statsValue = new List<string>();

			// Only light armour gets the secondary stat row, and it comes first so its arrow uses
			// the first slot.
			if (armour.baseStats.armorType == ArmorType.light)
			{
				statsName.Add("[7bd13e]" + Language.GetTranslationByOriginal(armour.GetSecondaryStatString()));
				statsValue.Add(armour.GetSecondaryStatAmountString());
			}

			if (armour.actualFireResistance > 0)
			{
				statsName.Add("[ff5500]" + Language.GetTranslationByOriginal("FIRE"));
				statsValue.Add(armour.actualFireResistance.ToString("N1"));
			}
			if (armour.actualCorrosionResistance > 0)
			{
				statsName.Add("[446600]" + Language.GetTranslationByOriginal("CORROSION"));
				statsValue.Add(armour.actualCorrosionResistance.ToString("N1"));
			}
			if (armour.actualRadiationResistance > 0)
			{
				statsName.Add("[4466cc]" + Language.GetTranslationByOriginal("RADIATION"));
				statsValue.Add(armour.actualRadiationResistance.ToString("N1"));
			}

			statsName.Add((weight ? "[bb0000]" : "[6bc12e]") + Language.GetTranslationByOriginal("WEIGHT"));

			// A vanguard with roboskele viewing heavy armour on the crew screen sees half the
			// weight, green unless over the limit.
			if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame && MonoSingleton<MetaGameHandler>.instance.visibleScreen.screen == MetaGameScreen.Screen.crew && TechTree.local.roboskele.achieved && CrewScreen.instance.charInfoPanel.crewMember != null && CrewScreen.instance.charInfoPanel.crewMember.actualStats.baseStats.characterClass == CharacterClass.vanguard && armour.baseStats.armorType == ArmorType.heavy)
			{
				statsValue.Add((weight ? "[bb0000]" : "[00ff00]") + (armour.actualWeight * .5f).ToString("N1") + "[ffffff]");
			}
			else
			{
				statsValue.Add((weight ? "[bb0000]" : "[ffffff]") + armour.actualWeight.ToString("N1") + "[ffffff]");
			}

			// Rows are joined with newlines except after the last one, so the label has no
			// trailing empty line to offset its height.
			for( int i = 0; i < statsName.Count; i++ )
			{
				if( i < statsName.Count - 1 )
				{
					stats.text += statsName[i] + System.Environment.NewLine;
					statsValues.text += statsValue[i] + System.Environment.NewLine;
				}
				else
				{
					stats.text += statsName[i];
					statsValues.text += statsValue[i];
				}
			}

			stats.ProcessText();
			stats.UpdateAnchors(true);


			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);


			// Arrows follow the row order: secondary stat, fire, corrosion, radiation, then weight
			// with lower being better.
			if (otherItem != null)
				SetStatArrow(armour.GetSecondaryStatAmount(), otherArmour.GetSecondaryStatAmount());

			if (otherItem != null)
				SetStatArrow(armour.actualFireResistance, otherArmour.actualFireResistance);
			if (otherItem != null)
				SetStatArrow(armour.actualCorrosionResistance, otherArmour.actualCorrosionResistance);
			if (otherItem != null)
				SetStatArrow(armour.actualRadiationResistance, otherArmour.actualRadiationResistance);
			if (otherItem != null)
				SetStatArrow(armour.actualWeight, otherArmour.actualWeight, true);
		}



		description.text = string.Empty;
		description.ProcessText();
		description.UpdateAnchors(true);

	}

	/// <summary>
	/// Same layout as armour without the secondary stat row; the arrows are set before the labels
	/// are processed, which does not affect their order.
	/// </summary>
	void ShowHelmet(InventoryHelmetItem helmet, bool weight)
	{
		ResetStatComparisonArrows();
		

		InventoryHelmetItem otherHelmet = null;
		if (otherItem != null)
			otherHelmet = otherItem as InventoryHelmetItem;


		if (helmet.unidentified)
		{
			primaryStatValue.text = "???";
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("ARMOR");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);

			stats.text = "[6bc12e]" + Language.GetTranslationByOriginal("WEIGHT");
			stats.ProcessText();
			stats.UpdateAnchors(true);

			statsValues.text = "???";
			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);
		}
		else
		{
			primaryStatValue.text = helmet.actualArmor.ToString("N0");
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("ARMOR");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);

			stats.text = string.Empty;
			statsValues.text = string.Empty;

			List<string> statsName = new List<string>();
			List<string> statsValue = new List<string>();

			if (helmet.actualFireResistance > 0)
			{
				statsName.Add("[ff5500]" + Language.GetTranslationByOriginal("FIRE"));
				statsValue.Add(helmet.actualFireResistance.ToString("N1"));
			}
			if (helmet.actualCorrosionResistance > 0)
			{
				statsName.Add("[446600]" + Language.GetTranslationByOriginal("CORROSION"));
				statsValue.Add(helmet.actualCorrosionResistance.ToString("N1"));
			}
			if (helmet.actualRadiationResistance > 0)
			{
				statsName.Add("[4466cc]" + Language.GetTranslationByOriginal("RADIATION"));
				statsValue.Add(helmet.actualRadiationResistance.ToString("N1"));
			}

			statsName.Add((weight ? "[bb0000]" : "[6bc12e]") + Language.GetTranslationByOriginal("WEIGHT"));

			statsValue.Add((weight ? "[bb0000]" : "[ffffff]") + helmet.actualWeight.ToString("N1") + "[ffffff]");

			for (int i = 0; i < statsName.Count; i++)
			{
				if (i < statsName.Count - 1)
				{
					stats.text += statsName[i] + System.Environment.NewLine;
					statsValues.text += statsValue[i] + System.Environment.NewLine;
				}
				else
				{
					stats.text += statsName[i];
					statsValues.text += statsValue[i];
				}
			}

			if (otherItem != null)
				SetStatArrow(helmet.actualFireResistance, otherHelmet.actualFireResistance);
			if (otherItem != null)
				SetStatArrow(helmet.actualCorrosionResistance, otherHelmet.actualCorrosionResistance);
			if (otherItem != null)
				SetStatArrow(helmet.actualRadiationResistance, otherHelmet.actualRadiationResistance);
			if (otherItem != null)
				SetStatArrow(helmet.actualWeight, otherHelmet.actualWeight, true);

			stats.ProcessText();
			stats.UpdateAnchors(true);


			statsValues.ProcessText();
			statsValues.UpdateAnchors(true);
		}

		description.text = string.Empty;
		description.ProcessText();
		description.UpdateAnchors(true);
	}

	/// <summary>
	/// Tools show weight as the main stat and take their stat rows from the usage container; only
	/// the arrow reset is done, so tools never show comparison arrows.
	/// </summary>
	void ShowTool(InventoryToolItem tool, bool weight)
	{
		ResetStatComparisonArrows();
		if (tool.unidentified)
		{
			primaryStatValue.text = "???";
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("WEIGHT");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);
		}
		else
		{
			primaryStatValue.text = (weight ? "[bb0000]" : "[ffffff]") + tool.actualWeight.ToString("N1");
			primaryStatValue.ProcessText();
			primaryStatValue.UpdateAnchors(true);

			primaryStat.text = (weight ? "[bb0000]" : "[6bc12e]") + Language.GetTranslationByOriginal("WEIGHT");
			primaryStat.ProcessText();
			primaryStat.UpdateAnchors(true);
		}

		stats.text = "[6bc12e]" + tool.usageContainer.GetStatString();
		stats.ProcessText();
		stats.UpdateAnchors(true);

		statsValues.text = tool.usageContainer.GetStatValueString();
		statsValues.ProcessText();
		statsValues.UpdateAnchors(true);

		// Adds the tool's description and the class it assigns; GetClassToggle is asked with no
		// crew member.
		description.text = "\n\n[6bc12e]" + tool.baseStats.GetDescription();
		description.text += "\n\n[00ced0]" + string.Format(Language.GetTranslationByOriginal("Assigns Class: {0}"), Utils.GetCharacterClassString(tool.baseStats.GetClassToggle(null)));
		description.ProcessText();
		description.UpdateAnchors(true);
	}

	/// <summary>
	/// Misc items show weight by default; fuel and matter packets replace it with their stored
	/// amount, and several misc types clear the level line that SetName wrote.
	/// </summary>
	void ShowMisc(InventoryMiscItem misc)
	{
		ResetStatComparisonArrows();

		stats.text = string.Empty;
		primaryStat.text = "[6bc12e]" + Language.GetTranslationByOriginal("WEIGHT");
		statsValues.text = string.Empty;
		
		primaryStat.ProcessText();
		statsValues.ProcessText();
		
		primaryStat.UpdateAnchors(true);
		statsValues.UpdateAnchors(true);
		
		// Unidentified misc items show a placeholder value and no description.
		if (misc.unidentified)
		{
			primaryStatValue.text = "???";

			description.text = string.Empty;
			primaryStatValue.ProcessText();
			description.ProcessText();
			
			primaryStatValue.UpdateAnchors(true);
			description.UpdateAnchors(true);
		}
		else
		{
			
			primaryStatValue.text = misc.actualWeight.ToString("N1");
			if (misc.stats.miscType == MiscItemType.fuelPacket)
			{
				primaryStat.text = "\n[6bc12e]"+Language.GetTranslationByOriginal("FUEL AMOUNT");
				primaryStatValue.text = (misc.stats as FuelPacketMiscItem).baseFuelAmount.ToString("N1");
				levelTitle.text = string.Empty;
			}
			
			description.text = "\n\n[6bc12e]" + misc.stats.description;


			if (misc.stats.miscType == MiscItemType.fuelPacket)
			{

				string extraDescr = Language.GetTranslationByOriginal("Right-click to load to the ship's reserves.");

				// In multiplayer the fuel hint refers to the host's reserves rather than the
				// ship's.
				if (MonoSingletonMultiScene<NetworkManager>.instance != null && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
				{
					extraDescr = "Right-click to add to the host's fuel reserves.";
				}
				description.text += "\n\n[00ced0]" + extraDescr;
			}
			else if (misc.stats.miscType == MiscItemType.matterPacket)
			{
				primaryStat.text = "\n[6bc12e]" + Language.GetTranslationByOriginal("MATTER AMOUNT");
				primaryStatValue.text = (misc.stats as MatterPacketMiscItem).baseMatterAmount.ToString("N1");
				description.text += "\n\n[00ced0]" + Language.GetTranslationByOriginal("Right-click to inject the matter to the ship's reserves.");
				levelTitle.text = string.Empty;
			}
			else if (misc.stats.miscType == MiscItemType.shipModule)
			{
				description.text += "\n\n[00ced0]" + Language.GetTranslationByOriginal("You can install ship room modules in ship builder mode when the ship is docked with a shipyard.");
				levelTitle.text = string.Empty;

			}
			else if (misc.stats.miscType == MiscItemType.consumable)
			{
				levelTitle.text = string.Empty;

			}
			else if (misc.stats.miscType == MiscItemType.shipDefence)
			{
				description.text += "\n\n[00ced0]" + Language.GetTranslationByOriginal("You can install ship defence modules in ship builder mode when the ship is docked with a shipyard.");
			}
			else if (misc.stats.miscType == MiscItemType.shipConsumable)
			{
				levelTitle.text = string.Empty;
				description.text += "\n\n[00ced0]" + Language.GetTranslationByOriginal("Right-click to use this item.");
				
			}
			else if (misc.stats.miscType == MiscItemType.abyssGem)
			{
				levelTitle.text = string.Empty;

			}

			primaryStatValue.ProcessText();
			
			description.ProcessText();
			
			primaryStatValue.UpdateAnchors(true);
			
			description.UpdateAnchors(true);
		}
	}
	
	/// <summary>
	/// Sets the name, its quality colour, the level line, the icon and the type line. The level
	/// flag turns the level line red when the crew member's level is below the item's level.
	/// </summary>
	void SetName(InventoryItem item, bool level)
	{
		itemName.text = (item.unidentified ? item.baseName : item.name);
		// Quality colours are stored with components scaled to 0 to 255, hence the division; alpha
		// is forced to 1 further down because the division scales it too.
		Color col = ItemQualityColors.Colors[(int)item.actualQuality] / 255f;
		// For unidentified items outside the inventory the colour stays white unless
		// parahistoricEval is achieved and the quality has been revealed; either of the two techs
		// also replaces the name through ShowExtraInfo.
		if (item.unidentified && !item.inInventory)
		{
			if (!TechTree.local.parahistoricEval.achieved || !item.isQualityRevealedInBM)
			{
				col = Color.white;
			}
			if (TechTree.local.galaIteAr.achieved || TechTree.local.parahistoricEval.achieved)
			{
				ShowExtraInfo();
			}

		}
		col.a = 1f;
		itemName.gradientTop = col;
		itemName.gradientBottom = col;
		if (level)
		{
			levelTitle.text = "[bb0000]" + Language.GetTranslationByOriginal("Level").ToUpper() + ": " + item.itemLevel.ToString();
		}
		else
		{
			levelTitle.text = "[6bc12e]" + Language.GetTranslationByOriginal("Level").ToUpper() + ":[ffffff] " + item.itemLevel.ToString();
		}

		if (IconManager.instance != null)
		{
			actualIcon.sprite2D = IconManager.instance.GetSprite(item.icon);
		}
		// Icons are fitted so the longer side is 48 pixels, or 72 for weapons, which are also
		// rotated 45 degrees; a 100 × 50 weapon sprite with ratio 2 becomes 72 × 36, and a 50 ×
		// 100 non-weapon sprite becomes 24 × 48.
		int height = 48;
		if (item.type == InventoryItem.Type.weapon)
		{
			actualIcon.transform.rotation = Quaternion.Euler(0, 0, 45);
			height = 72;
		}
		else
		{
			actualIcon.transform.rotation = Quaternion.identity;
		}
		float ratio = (actualIcon.sprite2D.rect.width / actualIcon.sprite2D.rect.height);

		if (actualIcon.sprite2D.rect.width > actualIcon.sprite2D.rect.height)
		{
			actualIcon.width = height;
			actualIcon.height = (int)(height/ratio);
		}
		else
		{
			actualIcon.height = height;
			actualIcon.width = (int)(height * ratio);
		}

		itemName.ProcessText();
		itemName.UpdateAnchors(true);

		// The quality colour is carried by an inline colour tag inside the text, so the label
		// gradient is set to white so that it does not tint it again.
		type.text = GetItemTypeName(col, item);
		type.gradientTop = Color.white;
		type.gradientBottom = Color.white;
		type.ProcessText();
		type.UpdateAnchors(true);
	}

	/// <summary>
	/// Builds the upper-cased type line from a colour tag, the quality name or "Unidentified", and
	/// the type words, e.g. a two-handed weapon becomes "&lt;quality&gt; 2-HAND &lt;weapon type&gt;
	/// WEAPON", with an AOE tag for area damage.
	/// </summary>
	string GetItemTypeName(Color qualityColor, InventoryItem item)
	{
		string itemTypeName = "["+qualityColor.ToHex()+"]" + (item.unidentified ? Language.GetTranslationByOriginal("Unidentified") : ItemQualityNames.Names[(int)item.actualQuality]);
		switch (item.type)
		{
			case InventoryItem.Type.weapon:
				InventoryWeaponItem weapon = (InventoryWeaponItem)item;
				itemTypeName += " " + ((weapon.baseStats.isTwoHanded) ? Language.GetTranslationByOriginal("2-hand") : Language.GetTranslationByOriginal("1-hand"));
				itemTypeName += " " + weapon.baseStats.weaponType.ToString();
				itemTypeName += " "+Language.GetTranslationByOriginal("weapon");
				if(weapon.baseStats.areaDamageEffectProperties != null)
					itemTypeName += " ([dddd00]"+Language.GetTranslationByOriginal("AOE")+"["+qualityColor.ToHex()+"])";
				break;
			case InventoryItem.Type.armour:
				
				InventoryArmorItem armor = (InventoryArmorItem)item;

				// An armour type of none is omitted, leaving only the quality and "armor".
				if (armor.baseStats.armorType != ArmorType.none)
						itemTypeName += " " + armor.baseStats.armorType.ToString();
					itemTypeName +=  " "+ Language.GetTranslationByOriginal("armor");
				break;
			case InventoryItem.Type.helmet:
				itemTypeName +=" "+Language.GetTranslationByOriginal("helmet");
				break;
			case InventoryItem.Type.tool:
				InventoryToolItem tool = (InventoryToolItem)item;
				// Engineer and scout get translated words; any other class falls back to the enum
				// name.
				switch (tool.baseStats.characterClassToggle)
				{
					case CharacterClass.engineer:
						itemTypeName +=" "+Language.GetTranslationByOriginal("engineer");
						break;
					case CharacterClass.scout:
						itemTypeName +=" "+Language.GetTranslationByOriginal("scout");

						break;
					default:
						itemTypeName += " " + tool.baseStats.characterClassToggle;
						break;
				}
				itemTypeName +=" "+Language.GetTranslationByOriginal("tool");
				break;
			case InventoryItem.Type.misc:
				InventoryMiscItem misc = (InventoryMiscItem)item;
				// Misc types without a case, such as fuel and matter packets, add no type word
				// after the quality.
				switch (misc.stats.miscType)
				{

						case MiscItemType.alienItem:
						itemTypeName +=" "+Language.GetTranslationByOriginal("alien item");

						break;
					case MiscItemType.consumable:
						itemTypeName +=" "+Language.GetTranslationByOriginal("consumable");

						break;
					case MiscItemType.shipModule:
						itemTypeName +=" "+Language.GetTranslationByOriginal("ship module");
						
						break;
					case MiscItemType.shipDefence:
						itemTypeName +=" "+Language.GetTranslationByOriginal("ship defence item");
						
						break;
					case MiscItemType.shipConsumable:
						itemTypeName +=" "+Language.GetTranslationByOriginal("item");
						
						break;
					case MiscItemType.abyssGem:
						itemTypeName +=" "+Language.GetTranslationByOriginal("gem");
						
						break;
				}
				break;
		}
		return itemTypeName.ToUpper();
	}

	/// <summary>
	/// With galaIteAr achieved, partly reveals the name of an unidentified item: the item's hash
	/// picks either the first modifier's name as a prefix with "of ???" or "???" with the second
	/// modifier's name as a suffix. It overwrites the name SetName has just written and expects
	/// those modifier entries to exist.
	/// </summary>
	public void ShowExtraInfo()
	{
		if (TechTree.local.galaIteAr.achieved)
		{

			int newHash = myItem.CalculateLolHash();
			bool flip = Utils.FlipCoin(newHash, .5f);
			string newName = string.Empty;
			if (flip)
			{
				if (myItem.modifiers[0].name.Length > 0)
				{
					newName += myItem.modifiers[0].name + " ";
				}
				newName += myItem.baseName;
				newName += " of ???";
			}
			else
			{
				newName += "??? ";
				newName += myItem.baseName;
				if (myItem.modifiers[1].name.Length > 0)
				{
					newName += " " + myItem.modifiers[1].name;
				}
			}
			itemName.text = newName;
			itemName.ProcessText();
			itemName.UpdateAnchors(true);
		}
	}


	/// <summary>
	/// Comparison for sorting sub-modifiers: stat-modifying entries first, then action entries,
	/// then immunity entries; nulls and ties compare equal, and List.Sort is not stable, so tied
	/// entries may change order.
	/// </summary>
	int SortModifiersForDisplay(ItemSubModifier subMod1, ItemSubModifier subMod2)
	{
		if (subMod1 == null || subMod2 == null)
			return 0;

		if( subMod1.statModifying && !subMod2.statModifying )
			return -1;
		if( !subMod1.statModifying && subMod2.statModifying )
			return 1;

		if( subMod1.isActionModifier && !subMod2.isActionModifier )
			return -1;
		if( !subMod1.isActionModifier && subMod2.isActionModifier )
			return 1;

		if( subMod1.providesImmunities && !subMod2.providesImmunities )
			return -1;
		if( !subMod1.providesImmunities && subMod2.providesImmunities )
			return 1;

		return 0;
	}

	/// <summary>
	/// Splits modifiers by name: those named exactly "I" are drawn in InherentModifierColor, and
	/// all others in the modifier, special and immunity colours.
	/// </summary>
	static System.Predicate<ItemModifier> boo = x => x.name == "I";
	static System.Predicate<ItemModifier> bop = x => x.name != "I";

	/// <summary>
	/// Unidentified items show only a placeholder. Otherwise the text is rebuilt in three passes:
	/// the item's inherent actions, then the sorted sub-modifiers of modifiers named "I", all in
	/// InherentModifierColor, then the sorted sub-modifiers of the remaining modifiers. Those use
	/// ModifierColor for stats, SpecialModifierColor for actions and ImmunityModifierColor for
	/// immunities. Each formatted piece ends with a newline, so the pieces stack as lines.
	/// </summary>
	void SetModifiers(InventoryItem item)
	{

		if (item.unidentified)
		{
			modifiers.text = "???";
			
			modifiers.ProcessText();
			modifiers.UpdateAnchors(true);

			return;
		}

		modifiers.text = string.Empty;

		foreach (ItemModifierAction action in item.inherentActions)
		{
			modifiers.text += NGUIText.EncodeColor2(FormatModifierActionString(action), InherentModifierColor);
		}



		List<ItemModifier> inherentMods = item.modifiers.FindAll(boo);
		List<ItemSubModifier> inherentSubMods = new List<ItemSubModifier>();


		foreach (ItemModifier inherentMod in inherentMods)
		{
			inherentSubMods.AddRange(inherentMod.GetAllSubModifiers());
		}

		inherentSubMods.Sort(SortModifiersForDisplay);

		foreach (ItemSubModifier inherentSubMod in inherentSubMods)
		{
			if (inherentSubMod.statModifying)
			{
				// The statModifying and providesImmunities flags are relied on to match the
				// subclasses cast to here; a mismatch throws.
				OnEquipModifier onEquipMod = (OnEquipModifier)inherentSubMod;
				modifiers.text += NGUIText.EncodeColor2(FormatModifierString(onEquipMod, item.actualQuality), InherentModifierColor);
			}

			if (inherentSubMod.isActionModifier)
			{
				foreach (ItemModifierAction action in inherentSubMod.actionList)
				{
					modifiers.text += NGUIText.EncodeColor2(FormatModifierActionString(action), InherentModifierColor);
				}
			}

			if (inherentSubMod.providesImmunities)
			{
				var immunizer = (ImmunityModifier)inherentSubMod;
				foreach (StatusEffectType status in immunizer.immunities)
				{
					modifiers.text += NGUIText.EncodeColor2(FormatImmunityString(status), InherentModifierColor);
				}
			}


		}





		// The list is reused for the second pass, so it is cleared first to keep the "I"
		// sub-modifiers from being drawn twice.
		inherentSubMods.Clear();

		List<ItemModifier> specialMods = item.modifiers.FindAll(bop);
		foreach (ItemModifier specMod in specialMods)
		{
			inherentSubMods.AddRange(specMod.GetAllSubModifiers());
		}

		inherentSubMods.Sort(SortModifiersForDisplay);

		foreach (ItemSubModifier specialSubMod in inherentSubMods)
		{
			if (specialSubMod.statModifying)
			{
				OnEquipModifier onEquipMod = (OnEquipModifier)specialSubMod;
				modifiers.text += NGUIText.EncodeColor2(FormatModifierString(onEquipMod, item.actualQuality), ModifierColor);
			}

			if (specialSubMod.isActionModifier)
			{
				foreach (ItemModifierAction action in specialSubMod.actionList)
				{
					modifiers.text += NGUIText.EncodeColor2(FormatModifierActionString(action), SpecialModifierColor);
				}
			}

			if (specialSubMod.providesImmunities)
			{
				var immunizer = (ImmunityModifier)specialSubMod;
				foreach (StatusEffectType status in immunizer.immunities)
				{
					modifiers.text += NGUIText.EncodeColor2(FormatImmunityString(status), ImmunityModifierColor);
				}
			}
		}


		modifiers.ProcessText();
		modifiers.UpdateAnchors(true);
	}
	
	/// <summary>
	/// Returns one line such as "* &lt;description&gt; when fired". A null base description yields
	/// an empty string and no line. An action-specific description replaces the trigger phrase, and
	/// types without a case add no phrase.
	/// </summary>
	private string FormatModifierActionString(ItemModifierAction action)
	{

		string baseDescription = action.GetDescription();

		if (baseDescription == null)
			return string.Empty;

		string modString = "* " + baseDescription;
		
		string description = action.GetActionDescription();
		if( description != null )
		{
			modString += " " + description + "\n";
			return modString;
		}
		switch (action.type)
		{
			case (ModifierType.equip):
				modString += " "+Language.GetTranslationByOriginal("when equipped");
				break;
			case (ModifierType.toolUse):
				modString += " "+Language.GetTranslationByOriginal("when used");
				break;
			case (ModifierType.weaponFire):
				modString += " "+Language.GetTranslationByOriginal("when fired");
				break;
			case (ModifierType.weaponReload):
				modString += " "+Language.GetTranslationByOriginal("on reload");
				break;
			case (ModifierType.weaponHit):
				modString += " "+Language.GetTranslationByOriginal("on hit");
				break;
			case (ModifierType.weaponCrit):
				modString += " "+Language.GetTranslationByOriginal("on critical hit");
				break;
			case (ModifierType.death):
				modString += " "+Language.GetTranslationByOriginal("on death");
				break;
			case (ModifierType.kill):
				modString += " "+Language.GetTranslationByOriginal("on kill");
				break;
			case (ModifierType.healthChange):
				modString += " "+Language.GetTranslationByOriginal("on health change");
				break;
			case (ModifierType.equipperBeingHit):
				modString += " when being hit";
				break;
		}

		return modString + "\n";
	}



	/// <summary>
	/// One line per immunity, using the status effect's display name.
	/// </summary>
	string FormatImmunityString(StatusEffectType immunity)
	{
		var status = "* Immune to " + StatusEffect.GetStatusEffectNameFromEnum(immunity) + "\n";
		return status;
	}

	/// <summary>
	/// Turns a stat modifier into a signed line with its stat name. Addition on the listed ratio
	/// stats shows a percentage, e.g. 0.15 gives "+15.0%". Reduction uses the same groups with the
	/// signs flipped. Multiply shows the change from 1, e.g. 1.2 gives "+20%". Division shows the
	/// inverse change, e.g. 1.25 gives "-20%" and 0.8 gives "+25%".
	/// </summary>
	string FormatModifierString(OnEquipModifier mod, ItemQuality quality)
	{
		string modString;
		switch (mod.operation)
		{
			case (OnEquipOperation.addition):
				if (mod.stat == ModifiableStats.toolUsageMultiplier ||
					mod.stat == ModifiableStats.critDmgMult ||
					mod.stat == ModifiableStats.reloadTime ||
					mod.stat == ModifiableStats.range ||
					mod.stat == ModifiableStats.dodge ||
					mod.stat == ModifiableStats.walkSpeed ||
					mod.stat == ModifiableStats.bulletRicochetChance ||
					mod.stat == ModifiableStats.fireDmgMult ||
					mod.stat == ModifiableStats.corrDmgMult ||
					mod.stat == ModifiableStats.radDmgMult ||
						mod.stat == ModifiableStats.fireDmgTransf ||
					mod.stat == ModifiableStats.corrDmgTransf ||
					mod.stat == ModifiableStats.radDmgTransf ||
					mod.stat == ModifiableStats.meleeDmgBonus ||
					mod.stat == ModifiableStats.rangedDmgBonus ||
					mod.stat == ModifiableStats.antiAirBonus ||
					mod.stat == ModifiableStats.damageMult ||
					mod.stat == ModifiableStats.turretDmgMult ||
					mod.stat == ModifiableStats.toolProcIncrease ||
					mod.stat == ModifiableStats.twoHandedWpnDmgMult ||
					mod.stat == ModifiableStats.antiBioMult ||
						 mod.stat == ModifiableStats.areaWeaponDmgReduction ||
					 mod.stat == ModifiableStats.energyWeaponDmgReduction ||
					 mod.stat == ModifiableStats.bulletDmgReduction ||
					 mod.stat == ModifiableStats.critDmgReduction ||
					 mod.stat == ModifiableStats.explosionDmgReduction ||
					 mod.stat == ModifiableStats.hammerDmgReduction ||
					 mod.stat == ModifiableStats.swordDmgReduction ||
					 mod.stat == ModifiableStats.axeDmgReduction ||
					 mod.stat == ModifiableStats.meleeWeaponDmgReduction ||
					 mod.stat == ModifiableStats.rangedWeaponDmgReduction ||
					 mod.stat == ModifiableStats.auraEffectMult ||
					 mod.stat == ModifiableStats.threatMult ||
					 mod.stat == ModifiableStats.lastBulletMult||
				     mod.stat == ModifiableStats.lootDropChanceMult||
				        mod.stat == ModifiableStats.antiMetalMult||
				        mod.stat == ModifiableStats.blockChance||
				        mod.stat == ModifiableStats.clipSize)
				{
					modString = "+" + (mod.GetValue(quality) * 100).ToString("N1") + "%";
				} else if(mod.stat == ModifiableStats.fireRate) {
					// Fire rate is shown as the interval 1 / f: 0.25 gives "every 4s" with no
					// decimals, while 1.25 is at least .75 and gives "every 0.80s"; this line
					// already ends with a newline and gets no stat name.
					float f = mod.GetValue(quality);
					if(f < .75f)
						modString = "+1 attack every " + ((1.0f / f).ToString("N0")) + "s\n";
					else
						modString = "+1 attack every " + ((1.0f / f).ToString("N2")) + "s\n";
				}
				else if (mod.stat == ModifiableStats.carryCapacity)
				{
					modString = "+" + mod.GetValue(quality).ToString("N1") + " kg";
				}
				else if (mod.stat == ModifiableStats.dmgReductionBonus ||
				         mod.stat == ModifiableStats.resurrectionCostMult||mod.stat == ModifiableStats.abilityCDMultiplier)
				{
					modString = "-" + (mod.GetValue(quality) * 100).ToString("N1") + "%";
				}
				else if (mod.stat == ModifiableStats.replicationChanceMult||
				         mod.stat == ModifiableStats.energyRicochetChance||
					mod.stat == ModifiableStats.knockbackReduction)
				{
					modString = (mod.GetValue(quality) * 100).ToString("N1") + "%";
				}
				else
				{
					modString = "+" + mod.GetValue(quality).ToString("N0");
				}
				break;
			case (OnEquipOperation.reduction):
				if (mod.stat == ModifiableStats.toolUsageMultiplier ||
					mod.stat == ModifiableStats.critDmgMult ||
					mod.stat == ModifiableStats.reloadTime ||
					mod.stat == ModifiableStats.range ||
					mod.stat == ModifiableStats.dodge ||
					mod.stat == ModifiableStats.walkSpeed ||
					mod.stat == ModifiableStats.bulletRicochetChance ||
					mod.stat == ModifiableStats.fireDmgMult ||
					mod.stat == ModifiableStats.corrDmgMult ||
					mod.stat == ModifiableStats.radDmgMult ||
					mod.stat == ModifiableStats.fireDmgTransf ||
					mod.stat == ModifiableStats.corrDmgTransf ||
					mod.stat == ModifiableStats.radDmgTransf ||
					mod.stat == ModifiableStats.meleeDmgBonus ||
					mod.stat == ModifiableStats.rangedDmgBonus ||
					mod.stat == ModifiableStats.antiAirBonus ||
					mod.stat == ModifiableStats.damageMult ||
					mod.stat == ModifiableStats.turretDmgMult ||
					mod.stat == ModifiableStats.toolProcIncrease ||
					mod.stat == ModifiableStats.twoHandedWpnDmgMult ||
					mod.stat == ModifiableStats.antiBioMult ||
						 mod.stat == ModifiableStats.areaWeaponDmgReduction ||
					 mod.stat == ModifiableStats.energyWeaponDmgReduction ||
					 mod.stat == ModifiableStats.bulletDmgReduction ||
					 mod.stat == ModifiableStats.critDmgReduction ||
					 mod.stat == ModifiableStats.explosionDmgReduction ||
					 mod.stat == ModifiableStats.hammerDmgReduction ||
					 mod.stat == ModifiableStats.swordDmgReduction ||
					 mod.stat == ModifiableStats.axeDmgReduction ||
					 mod.stat == ModifiableStats.meleeWeaponDmgReduction ||
					 mod.stat == ModifiableStats.rangedWeaponDmgReduction ||
					 mod.stat == ModifiableStats.auraEffectMult||
					 mod.stat == ModifiableStats.threatMult ||
					 mod.stat == ModifiableStats.lastBulletMult||
				     mod.stat == ModifiableStats.lootDropChanceMult||
				        mod.stat == ModifiableStats.antiMetalMult||
				        mod.stat == ModifiableStats.blockChance||
				        mod.stat == ModifiableStats.clipSize)
				{
					modString = "-" + (mod.GetValue(quality) * 100).ToString("N1") + "%";
				} else if(mod.stat == ModifiableStats.fireRate) {
					float f = mod.GetValue(quality);
					if(f < .75f)
						modString = "-1 attack every " + ((1.0f / f).ToString("N0")) + "s\n";
					else
						modString = "-1 attack every " + ((1.0f / f).ToString("N2")) + "s\n";
				}
				else if (mod.stat == ModifiableStats.carryCapacity)
				{
					modString = "-" + mod.GetValue(quality).ToString("N1") + " kg";
				}
				else if (mod.stat == ModifiableStats.dmgReductionBonus ||
				         mod.stat == ModifiableStats.resurrectionCostMult||mod.stat == ModifiableStats.abilityCDMultiplier)
				{
					modString = "+" + (mod.GetValue(quality) * 100).ToString("N1") + "%";
				}
				else if (mod.stat == ModifiableStats.replicationChanceMult||
				         mod.stat == ModifiableStats.energyRicochetChance||
					mod.stat == ModifiableStats.knockbackReduction)
				{
					modString = (mod.GetValue(quality) * 100).ToString("N1") + "%";
				}
				else
				{
					modString = "-" + mod.GetValue(quality).ToString("N0");
				}
				break;
			case (OnEquipOperation.multiply):
				// Values above 1 read as an increase and values up to 1 as a decrease, e.g. 0.8
				// gives "-20%"; a value of exactly 1 gives "-0%".
				modString = (mod.GetValue(quality) > 1 ? "+" + (100 * (mod.GetValue(quality) - 1)).ToString("N0") : "-" + (100 * (1 - mod.GetValue(quality))).ToString("N0")) + "%";
				break;
			case (OnEquipOperation.division):
				modString = (mod.GetValue(quality) > 1 ? "-" + (100 * (1 - 1 / mod.GetValue(quality))).ToString("N0") : "+" + (100 * (1 / mod.GetValue(quality) - 1)).ToString("N0")) + "%";
				break;
			default:
				modString = string.Empty;
				break;
		}
		// Every stat except fire rate gets its name appended, including the default case, whose
		// value part is empty.
		if (mod.stat != ModifiableStats.fireRate)
			modString += " " + GetModifiableStatName(mod.stat) + "\n";
		return modString;
	}

	/// <summary>
	/// Display name for each stat, mostly through the translation lookup, with some names returned
	/// as literal text; a stat without a case returns an empty string, leaving the line with only
	/// its value.
	/// </summary>
	static string GetModifiableStatName(ModifiableStats stat)
	{
		switch (stat)
		{
			case ModifiableStats.strength:
				return Language.GetTranslationByOriginal("Strength");

			case ModifiableStats.agility:
				return Language.GetTranslationByOriginal("Agility");

			case ModifiableStats.speed:
				return Language.GetTranslationByOriginal("Speed");

			case ModifiableStats.intelligence:
				return Language.GetTranslationByOriginal("Intelligence");

			case ModifiableStats.willpower:
				return Language.GetTranslationByOriginal("Willpower");

			case ModifiableStats.stamina:
				return Language.GetTranslationByOriginal("Stamina");

			case ModifiableStats.minDmg:
				return Language.GetTranslationByOriginal("Min Damage");

			case ModifiableStats.maxDmg:
				return Language.GetTranslationByOriginal("Max Damage");

			case ModifiableStats.clipSize:
				return Language.GetTranslationByOriginal("Clip Size");

			case ModifiableStats.weight:
				return Language.GetTranslationByOriginal("Weight");

			case ModifiableStats.fireRate:
				return Language.GetTranslationByOriginal("Fire Rate");

			case ModifiableStats.reloadTime:
				return Language.GetTranslationByOriginal("Reload Time");

			case ModifiableStats.range:
				return Language.GetTranslationByOriginal("Range");

			case ModifiableStats.armor:
				return Language.GetTranslationByOriginal("Armor");

			case ModifiableStats.fireResistance:
				return Language.GetTranslationByOriginal("Fire Resistance");

			case ModifiableStats.corrosionResistance:
				return Language.GetTranslationByOriginal("Corrosion Resistance");

			case ModifiableStats.radiationResistance:
				return Language.GetTranslationByOriginal("Radiation Resistance");

			case ModifiableStats.dodge:
				return Language.GetTranslationByOriginal("Dodge Chance");

			case ModifiableStats.hitRating:
				return Language.GetTranslationByOriginal("Hit Rating");

			case ModifiableStats.walkSpeed:
				return Language.GetTranslationByOriginal("Movement Speed");

			case ModifiableStats.critRating:
				return Language.GetTranslationByOriginal("Critical Hit Rating");

			case ModifiableStats.critDmgMult:
				return Language.GetTranslationByOriginal("Critical Damage");

			case ModifiableStats.moral:
				return Language.GetTranslationByOriginal("Max Morale");

			case ModifiableStats.fireDmg:
				return Language.GetTranslationByOriginal("Fire Damage");

			case ModifiableStats.corrDmg:
				return Language.GetTranslationByOriginal("Corrosion Damage");

			case ModifiableStats.radDmg:
				return Language.GetTranslationByOriginal("Radiation Damage");

			case ModifiableStats.healthLeech:
				return Language.GetTranslationByOriginal("Health Stolen Per Hit");

			case ModifiableStats.bulletLeech:
				return Language.GetTranslationByOriginal("Bullet Leech");

			case ModifiableStats.toolUsageMultiplier:
				return Language.GetTranslationByOriginal("Tool Use Time");

			case ModifiableStats.bulletRicochetChance:
				return Language.GetTranslationByOriginal("Bullet Ricochet Chance");

			case ModifiableStats.fireDmgMult:
				return Language.GetTranslationByOriginal("Fire Damage");

			case ModifiableStats.corrDmgMult:
				return Language.GetTranslationByOriginal("Corrosion Damage");

			case ModifiableStats.radDmgMult:
				return Language.GetTranslationByOriginal("Radiation Damage");

			case ModifiableStats.fireDmgTransf:
				return Language.GetTranslationByOriginal("Damage As Fire Damage");

			case ModifiableStats.corrDmgTransf:
				return Language.GetTranslationByOriginal("Damage As Corrosion Damage");

			case ModifiableStats.radDmgTransf:
				return Language.GetTranslationByOriginal("Damage As Radiation Damage");

			case ModifiableStats.meleeDmgBonus:
				return Language.GetTranslationByOriginal("Melee Damage");

			case ModifiableStats.rangedDmgBonus:
				return Language.GetTranslationByOriginal("Ranged Damage");

			case ModifiableStats.antiAirBonus:
				return Language.GetTranslationByOriginal("Damage vs Flying");

			case ModifiableStats.carryCapacity:
				return Language.GetTranslationByOriginal("Carry Capacity");
			case ModifiableStats.damageMult:
				return Language.GetTranslationByOriginal("All Damage Done");

			case ModifiableStats.dmgReductionBonus:
				return Language.GetTranslationByOriginal("All Damage Taken");
			case ModifiableStats.healingBonus:
				return Language.GetTranslationByOriginal("Healing Power");

			case ModifiableStats.droneDmg:
				return Language.GetTranslationByOriginal("Drone Damage");


			case ModifiableStats.turretDmgMult:
				return Language.GetTranslationByOriginal("Turret Damage");

			case ModifiableStats.toolProcIncrease:
				return Language.GetTranslationByOriginal("Tool Trigger Chance");

			case ModifiableStats.twoHandedWpnDmgMult:
				return Language.GetTranslationByOriginal("Two-Handed Weapon Damage");

			case ModifiableStats.antiBioMult:
				return Language.GetTranslationByOriginal("Damage vs Organic");

			case ModifiableStats.explosionDmgReduction:
				return Language.GetTranslationByOriginal("Explosion Damage Reduction");

			case ModifiableStats.areaWeaponDmgReduction:
				return Language.GetTranslationByOriginal("Area Damage Reduction");

			case ModifiableStats.bulletDmgReduction:
				return Language.GetTranslationByOriginal("Bullet Damage Reduction");

			case ModifiableStats.energyWeaponDmgReduction:
				return Language.GetTranslationByOriginal("Energy Weapon Damage Reduction");

			case ModifiableStats.rangedWeaponDmgReduction:
				return Language.GetTranslationByOriginal("Ranged Damage Reduction");

			case ModifiableStats.meleeWeaponDmgReduction:
				return Language.GetTranslationByOriginal("Melee Damage Reduction");

			case ModifiableStats.swordDmgReduction:
				return Language.GetTranslationByOriginal("Sword Damage Reduction");

			case ModifiableStats.axeDmgReduction:
				return Language.GetTranslationByOriginal("Axe Damage Reduction");

			case ModifiableStats.hammerDmgReduction:
				return Language.GetTranslationByOriginal("Hammer Damage Reduction");

			case ModifiableStats.critDmgReduction:
				return Language.GetTranslationByOriginal("Critical Damage Reduction");

			case ModifiableStats.replicationChanceMult:
				return Language.GetTranslationByOriginal("Easier to Replicate");

			case ModifiableStats.energyRicochetChance:
				return Language.GetTranslationByOriginal("Chance to Reflect Energy Weapon Fire");

			case ModifiableStats.knockbackReduction:
				return "Knockback Reduction";

			case ModifiableStats.auraEffectMult:
				return"Aura Effect Power";
			case ModifiableStats.threatMult:
				return Language.GetTranslationByOriginal("Threat Caused");
			case ModifiableStats.lastBulletMult:
				return "Last Shot Damage";
			case ModifiableStats.resurrectionCostMult:
				return Language.GetTranslationByOriginal("Combat Cloning Cost");
			case ModifiableStats.lootDropChanceMult:
				return "Item Find Chance";
			case ModifiableStats.antiMetalMult:
				return Language.GetTranslationByOriginal("Damage vs Metallic");
			case ModifiableStats.droneHealth:
				return "Drone Health";
			case ModifiableStats.turretHealth:
				return "Turret Health";
			
			case ModifiableStats.health:
				return "Max Health";
			case ModifiableStats.blockAmount:
				return Language.GetTranslationByOriginal("Block Amount");
			case ModifiableStats.blockChance:
				return Language.GetTranslationByOriginal("Block Chance");
			case ModifiableStats.abilityCDMultiplier:
				return "Ability Cooldown Times";
			default:
				return string.Empty;
		}
	}
}
