/*
 * Drives the replicator screen, where the player picks a replicable inventory item, sees its
 * stats, matter cost and success chance, and starts a replication through ReplicatorManager. The
 * selection (selectedItem), the copy count (copies) and the replicationProcessRunning flag are
 * shared across the click handlers, the display helpers and the finish callback. Inventory,
 * matter, technology and replication events are subscribed in Start and unsubscribed in OnDestroy.
 * When replication finishes, extra copies are rolled against the failure rate, added to inventory
 * and charged to ship matter. Item removals that arrive while the screen object is inactive are
 * queued and applied in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReplicatorScreen : MetaGameScreen
{
	/// <summary>
	/// Upper bound for copies; IncCopies stops here and the increment button is disabled at this
	/// value.
	/// </summary>
	private const int maxCopies = 10;
	/// <summary>
	/// Kept between 1 and maxCopies. It multiplies the per-item matter cost, and
	/// OnReplicationProcessFinish rolls copies-1 extra replicas beyond the first.
	/// </summary>
	private int copies = 1;
	
	/// <summary>
	/// Assigned in Awake, so the most recently awakened screen wins. ReplicatorInfoPanel.OnHover
	/// reaches this screen through it.
	/// </summary>
	private static ReplicatorScreen myInstance;
	public static ReplicatorScreen instance{
		get{
			return myInstance;
		}
	}
	
	public UIInventoryItemContainerGrid inventoryGrid;
	public UIScrollView infoScrollview;
	public UIWidget infoWidget;
	public UILabel errorLabel;
	
	public UISprite leftArrow;
	public UISprite rightArrow;
	
	public SpriteRenderer replicatedIcon;
	
	public UILabel statsLabel;
	public UILabel statsValues;
	public UILabel statsCmp;
	public UILabel levelValue;
	public UILabel levelCmp;
	
	public UILabel costLabel;
	public UILabel successChanceLabel;
	public UILabel matterLabel;
	public UIButton replicateButton;
	
	public UIWidget replicateAmountWidget;
	
	public UIButton incCopiesButton;
	public UIButton decCopiesButton;
	public UILabel numCopies;
	
	public GameObject itemButtonPrefab;
	public GameObject itemPopupPrefab;
	public GameObject failEffectPrefab;
	
	/// <summary>
	/// inventoryItems and createdItems both track buttons made by AddNewInventoryItem; DestroyItem
	/// removes an entry from both before destroying its object.
	/// </summary>
	List<UIInventoryItem> inventoryItems;
	Dictionary<InventoryItem, UIInventoryItem> createdItems;
	/// <summary>
	/// Removals received while the screen object is inactive; Update drains this list.
	/// </summary>
	List<InventoryItem> itemsToBeDestroyed;
	UIItemInfoWindow itemInfoPopupWindow;
	
	UIInventoryItem selectedUIItem;
	InventoryItem selectedItem;
	
	/// <summary>
	/// Captured the first time an icon is shown, then restored before each recentering so position
	/// shifts do not pile up across selections.
	/// </summary>
	Vector3 originalIconPosition;
	bool iconPositionSet;
	
	/// <summary>
	/// True from a successful OnPressReplicateButton until OnReplicationProcessFinish. It gates the
	/// progress shader update in Update, the arrow decorations and IncCopies.
	/// </summary>
	bool replicationProcessRunning;
	InventoryItem replicatedItem;
	/// <summary>
	/// Mirrors the last SetStatsVisible call; ReplicatorInfoPanel plays its tween forward only when
	/// this is true.
	/// </summary>
	bool isStatViewEnabled;
	
	public bool statViewEnabled{
		get{
			return isStatViewEnabled;
		}
	}
	
	public int copiesToReplicate {
		get { return copies; }
	}
	
	void Awake()
	{
		// Collections are built in Awake so they exist before Start subscribes the handlers that
		// use them.
		inventoryItems = new List<UIInventoryItem>();
		createdItems = new Dictionary<InventoryItem, UIInventoryItem>();
		itemsToBeDestroyed = new List<InventoryItem>();
		
		myInstance = this;
	}
	
	/// <summary>
	/// One iterator instance shared by Start and OnEnable. If the object is disabled while it is
	/// waiting, OnEnable resumes the same iterator. Once it has finished, restarting it ends at
	/// once.
	/// </summary>
	IEnumerator toggleCopiesCoroutineInstance;
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		
		screen = Screen.replicator;
		
		// Must run before any icon is shown so the shader clips the icon to the info scroll view.
		SetReplicatedItemCutRect();
		
		// The hover popup is parented to the UI root, pushed to z -5 and kept inactive until
		// OnMouseHoverOverItem shows it.
		GameObject popup = NGUITools.AddChild(MonoSingleton<MetaGameHandler>.instance.uiRoot,itemPopupPrefab);
		itemInfoPopupWindow = popup.GetComponent<UIItemInfoWindow>();
		popup.transform.position = new Vector3(0f,0f,-5f);
		popup.SetActive(false);
		
		// Every subscription here has a matching removal in OnDestroy; add or drop them in pairs.
		Singleton<InventoryManager>.instance.OnAddItem += OnAddInventoryItem;
		Singleton<InventoryManager>.instance.OnRemoveItem += OnRemoveInventoryItem;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange += OnMatterChange;
		
		Singleton<ReplicatorManager>.instance.OnReplicationProcessFinish += OnReplicationProcessFinish;
		
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;
		
		statsCmp.enabled = false;
		levelCmp.enabled = false;
		
		// Starts with no selection, which hides the info view and icon and disables the replicate
		// button.
		DisplayItem(null);
		
		ToggleReplicationDecorations();
		
		replicateButton.isEnabled = false;
		
		inventoryGrid.OnDisplay += OnRefreshInventory;
		
		toggleCopiesCoroutineInstance = ToggleCopiesButtonSometimeInTheMostNearFuture();
		StartCoroutine(toggleCopiesCoroutineInstance);
		
		// Hidden only after all setup, so the references and handlers above are ready before the
		// screen is first displayed.
		Hide();
	}
	
	void OnEnable()
	{
		// The field is still null when OnEnable runs before the first Start, so nothing is started
		// then.
		if(toggleCopiesCoroutineInstance != null)
			StartCoroutine(toggleCopiesCoroutineInstance);
	}
	
	/// <summary>
	/// Polls each frame until TechTree.local exists, then shows the copy widget if either
	/// technology is achieved and sets both copy buttons from the current count. With copies at 1,
	/// increment is enabled and decrement disabled.
	/// </summary>
	IEnumerator ToggleCopiesButtonSometimeInTheMostNearFuture(){
		while(TechTree.local == null)
			yield return null;
		
		bool hasTechForMultiples = TechTree.local.general_IV.achieved || TechTree.local.multCrysGrowCham.achieved;
		replicateAmountWidget.gameObject.SetActive(hasTechForMultiples);
		incCopiesButton.isEnabled = hasTechForMultiples && copies < maxCopies;
		decCopiesButton.isEnabled = hasTechForMultiples && copies > 1;
	}
	
	// Update is called once per frame
	protected override void Update ()
	{
		base.Update ();
		
		// Applies removals deferred by OnRemoveInventoryItem while the object was inactive.
		if (itemsToBeDestroyed.Count != 0) {
			foreach (InventoryItem item in itemsToBeDestroyed) {
				DestroyItem (item);
			}
			
			itemsToBeDestroyed.Clear ();
		}
		
		if(!replicationProcessRunning) return;
		
		// Feeds the manager's replication progress into the icon shader every frame while a
		// process runs.
		replicatedIcon.renderer.material.SetFloat("_Progress",Singleton<ReplicatorManager>.instance.replicationProgress);
	}
	
	void OnDestroy()
	{
		// When the GameManager instance is gone, every unsubscription below is skipped, not only
		// the ship one.
		if(MonoSingletonMultiScene<GameManager>.instance == null)
			return;
		
		Singleton<InventoryManager>.instance.OnAddItem -= OnAddInventoryItem;
		Singleton<InventoryManager>.instance.OnRemoveItem -= OnRemoveInventoryItem;
		MonoSingletonMultiScene<GameManager>.instance.ship.OnMatterChange -= OnMatterChange;
		Singleton<ReplicatorManager>.instance.OnReplicationProcessFinish -= OnReplicationProcessFinish;
		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
		inventoryGrid.OnDisplay -= OnRefreshInventory;
	}


	/// <summary>
	/// Reassigns the grid callbacks on every display and redraws the grid, then re-marks the
	/// selected item's button as toggled.
	/// </summary>
	public override void Display ()
	{
		base.Display ();
		
		inventoryGrid.OnHoverItem = OnMouseHoverOverItem ;
		inventoryGrid.OnClickItem = OnClickItem ;
		
		inventoryGrid.Display(); 
		
		SetToggleForItemUIButton(selectedItem, true);
		
		if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && TutorialManager.instance.hasTeleportedWithDevice) {
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.replicator, false);
		}
		
		bool hasTechForMultiples = TechTree.local.general_IV.achieved || TechTree.local.multCrysGrowCham.achieved;
		replicateAmountWidget.gameObject.SetActive(hasTechForMultiples);
	}
	
	/// <summary>
	/// Hooked to the grid's OnDisplay so the selection highlight is reapplied after every grid
	/// redraw.
	/// </summary>
	public void OnRefreshInventory(){
		SetToggleForItemUIButton(selectedItem, true);
	}
	
	public override void Hide ()
	{
		base.Hide ();
	}

	void OnMatterChange (float oldMatter, float newMatter)
	{
		// Cost and button state are refreshed only when a selected item exists and is not
		// equipped.
		if(selectedItem != null && !selectedItem.IsEquipped()) CanWeAffordAllThisCrap();
	}
	
	void OnAchieveNewTechnology (TechTree tree, Technology tech)
	{
		if(TechTree.local == null) return;
		// Reacts only when the newly achieved technology is multCrysGrowCham; other technologies
		// leave the copy controls unchanged.
		if(tech == TechTree.local.multCrysGrowCham) {
			bool hasTechForMultiples = TechTree.local.general_IV.achieved || TechTree.local.multCrysGrowCham.achieved;
			
			replicateAmountWidget.gameObject.SetActive(hasTechForMultiples);
			incCopiesButton.isEnabled = copies < maxCopies;
			decCopiesButton.isEnabled = copies > 1;
		}
	}
	
	void OnAddInventoryItem(InventoryItem item){
	}
	
	void OnRemoveInventoryItem (InventoryItem item)
	{
		// Inactive screen: queue the removal for Update instead of touching UI objects now.
		if(!base.gameObject.activeSelf)
		{
			itemsToBeDestroyed.Add(item);
			return;
		}
		
		DestroyItem(item);
	}
	
	void DestroyItem (InventoryItem item)
	{
		// Clears the selection first, so the info view is hidden even if the item has no button
		// here.
		if(item != null && item == selectedItem) {
			DisplayItem(null);
			selectedItem = null;
		}
		
		// Items without a button made by AddNewInventoryItem stop here after any selection
		// clearing.
		if(!createdItems.ContainsKey(item)) return;
		UIInventoryItem uiItem = createdItems[item];
		
		if(inventoryItems.Contains(uiItem)) inventoryItems.Remove(uiItem);
		createdItems.Remove(item);
		NGUITools.Destroy(uiItem.gameObject);
	}
	
	void AddNewInventoryItem (InventoryItem item)
	{
		// A pending queued removal of the same item is cancelled instead of creating a new button,
		// so a remove followed by an add leaves the existing button.
		if(itemsToBeDestroyed.Contains(item))
		{
			itemsToBeDestroyed.Remove(item);
			return;
		}

		// Items at or above numTypes quality never get a button.
		if(item.actualQuality >= ItemQuality.numTypes)
			return;
		
		// The button is created under the grid, with drag and drop off, and click and hover routed
		// back to this screen.
		GameObject buttonItem = NGUITools.AddChild(inventoryGrid.gameObject, itemButtonPrefab);
		UIInventoryItem uiItem = buttonItem.GetComponent<UIInventoryItem>();
		
		uiItem.item = item;
		uiItem.dragDropActivated = false;
		uiItem.OnMouseClick = OnClickItem;
		uiItem.OnMouseHover = OnMouseHoverOverItem;
		
		inventoryItems.Add(uiItem);
		createdItems.Add(item, uiItem);
	}
	
	/// <summary>
	/// Reads two opposite world corners of the scroll view panel (indices 0 and 2) and swaps
	/// components so x and y are the minima first. It passes them as (minX, minY, maxX, maxY) to
	/// the shader's _CutRect.
	/// </summary>
	void SetReplicatedItemCutRect(){
		Vector3 topLeft 		= infoScrollview.GetComponent<UIPanel>().worldCorners[0];
		Vector3 bottomRight 	= infoScrollview.GetComponent<UIPanel>().worldCorners[2];
		
		if(topLeft.x > bottomRight.x){
			float temp = topLeft.x;
			topLeft.x = bottomRight.x;
			bottomRight.x = temp;
		}
		if(topLeft.y > bottomRight.y){
			float temp = topLeft.y;
			topLeft.y = bottomRight.y;
			bottomRight.y = temp;
		}
		
		replicatedIcon.material.SetVector("_CutRect", new Vector4(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y));
	}
	
	/// <summary>
	/// On hover, a replicable item fills the popup and a non-replicable one shows the nope cursor.
	/// On leave, the popup is cleared and hidden and the cursor reset.
	/// </summary>
	void OnMouseHoverOverItem (UIItem item, bool hover)
	{
		if(hover){
			if(item.item.IsReplicable){
				itemInfoPopupWindow.gameObject.SetActive(true);
				itemInfoPopupWindow.SetItem(item.item, null);
			}
			else MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.nopeSign);
		}else{
			itemInfoPopupWindow.gameObject.SetActive(false);
			itemInfoPopupWindow.SetItem(null, null);
			MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
		}
	}
	
	/// <summary>
	/// Finds the button through the grid; does nothing for a null item or an item without a button.
	/// </summary>
	void SetToggleForItemUIButton(InventoryItem item, bool toggled)
	{
		if(item != null)
		{
			UIInventoryItem uiItem = inventoryGrid.GetUIInventoryItem(item);
			if(uiItem != null) { 
				uiItem.toggled = toggled; 
			}
		}
	}
	
	/// <summary>
	/// Returns false, refusing the click, while the manager is processing or the item is not
	/// replicable. The press phase only returns true, and the release changes the selection.
	/// Releasing on the already selected item deselects it.
	/// </summary>
	bool OnClickItem (UIItem item, bool pressed)
	{
		if(Singleton<ReplicatorManager>.instance.IsProcessing || !item.item.IsReplicable)
		{
			return false;
		}
		
		if(pressed) return true;
		
		SetToggleForItemUIButton(selectedItem,false);
		
		if(item.item == selectedItem) {
			selectedItem = null;
			DisplayItem(null);
			item.toggled = false;
			return true;
		}
		
		selectedItem = item.item;
		
		// Tutorial only: shows the replicator3 message once, guarded by hasRunOutOfMatter. It
		// requires fewer than three devices replicated, ship matter below the item's actualWeight,
		// and that exact item name.
		if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && TutorialManager.instance.numDevicesReplicated < 3 && MonoSingletonMultiScene<GameManager>.instance.ship.matter < item.item.actualWeight && item.item.name == "Quantum Field Spectrometer" && !TutorialManager.instance.hasRunOutOfMatter) {
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.replicator3, false);
			TutorialManager.instance.hasRunOutOfMatter = true;
		}
		
		item.toggled = true;
		
		DisplayItem(selectedItem);
		
		return true;
	}
	
	/// <summary>
	/// A null item hides the info view and icon and disables replication. Otherwise it shows the
	/// icon and stats, recomputes cost and writes the success chance.
	/// </summary>
	void DisplayItem (InventoryItem item)
	{
		if(item == null) 
		{
			errorLabel.enabled = false;
			infoScrollview.gameObject.SetActive(false);
			replicatedIcon.gameObject.SetActive(false);
			replicateButton.isEnabled = false;
			
			return;
		}
		
		infoScrollview.gameObject.SetActive(true);
		replicatedIcon.gameObject.SetActive(true);
		
		
		SetReplicatedItemIcon(item);
		
		SetStatsVisible(true);
		
		errorLabel.enabled = false;
		
		CanWeAffordAllThisCrap();
		// Success chance is 100 minus the failure rate as a percentage: a rate of 0.25 gives
		// "75%".
		successChanceLabel.text = (100f - Singleton<ReplicatorManager>.instance.GetReplicaFailureRate(item) * 100.0f) + "%";
	}
	
	void SetReplicatedItemIcon(InventoryItem item)
	{
		if(item == null)
		{
			replicatedIcon.enabled = false;
		}
		else
		{
			// Restoring the captured position first makes the recentering below start from the
			// same place each time.
			if(iconPositionSet)
			{
				replicatedIcon.transform.localPosition = originalIconPosition;
			}
			else
			{
				originalIconPosition = replicatedIcon.transform.localPosition;
				iconPositionSet = true;
			}
			
			replicatedIcon.enabled = true;
			
			replicatedIcon.sprite = IconManager.instance.GetSprite(item.icon);
			
			// Picks the stat formatter by item type; a type not listed leaves the labels from the
			// previous item.
			switch(item.type) {
				case InventoryItem.Type.weapon:
					DisplayWeapon((InventoryWeaponItem)item);
					break;
				case InventoryItem.Type.armour:
					DisplayArmor((InventoryArmorItem)item);
					break;
				case InventoryItem.Type.helmet:
					DisplayHelmet((InventoryHelmetItem)item);
					break;
				case InventoryItem.Type.tool:
					DisplayTool((InventoryToolItem)item);
					break;
				case InventoryItem.Type.misc:
					DisplayMisc((InventoryMiscItem)item);
					break;
			}
			
			CanWeAffordAllThisCrap();
			
			// Without a sprite, scaling, centering and shader offsets are skipped.
			if(replicatedIcon.sprite == null) return;
			
			// -- Make sure to set the scale first
			// -- Then set the position
			// -- Why? If you set the position first then the scaling is based on the current position
			// -- If you set the position first then the scale afterwards you will find the icon ISN'T centered
			
			Vector3 scaleTo = new Vector3(350.0f, 350.0f, 1f);
			replicatedIcon.transform.localScale = scaleTo;
			
			Bounds replicatedIconSize = replicatedIcon.bounds;
			
			Vector2 replicatedIconPos = (Vector2)replicatedIcon.transform.position;
			Vector2 replicatedIconMin = (Vector2)replicatedIconSize.min;
			Vector2 replicatedIconSz = (Vector2)replicatedIconSize.size;
					
			// Finds where the transform pivot sits inside the sprite bounds as a fraction of its
			// size, then shifts by (0.5 - fraction) * size so the bounds centre lands on the old
			// pivot. A pivot at the left edge (fraction 0) of a 2-unit-wide sprite moves the
			// sprite 1 unit left.
			Vector2 fromMin = replicatedIconPos  - replicatedIconMin;
			
			Vector2 percOfIcon = new Vector2(fromMin.x  / replicatedIconSz.x, 
											fromMin.y  / replicatedIconSz.y);
			
			Vector3 newReplicatedIconPos = replicatedIcon.transform.position;
			newReplicatedIconPos.x -= (0.5f - percOfIcon.x) * replicatedIconSz.x;
			newReplicatedIconPos.y -= (0.5f - percOfIcon.y) * replicatedIconSz.y;
			newReplicatedIconPos.z = replicatedIcon.transform.position.z;
			
			replicatedIcon.transform.position = newReplicatedIconPos;
			
			// _Offset receives the sprite's texture rectangle in normalised UV terms: x, y, width
			// and height each divided by the texture size. A rect starting at x 256 in a 1024-wide
			// texture gives 0.25.
			Rect uvRect = replicatedIcon.sprite.textureRect;
			int textureWidth = replicatedIcon.sprite.texture.width;
			int textureHeight = replicatedIcon.sprite.texture.height;
			
			replicatedIcon.renderer.material.SetVector("_Offset", new Vector4((float)uvRect.x / (float)textureWidth, 
																				(float)uvRect.y / (float)textureHeight,
																				(float)uvRect.width / (float)textureWidth, 
																				(float)uvRect.height / (float)textureHeight));
			
			// Fixed starting value for the progress property; Update overwrites it only while a
			// replication runs.
			replicatedIcon.renderer.material.SetFloat("_Progress",10f);
		}
	}
	
	/// <summary>
	/// Builds two newline-separated columns, labels and values, and adds each optional row to both
	/// under the same condition so rows stay aligned. Range shows (1 + actualRange) * weaponRange:
	/// 0.2 and 10 give 12.0. Melee weapons get no clip row.
	/// </summary>
	void DisplayWeapon(InventoryWeaponItem weapon)
	{
		string infoText = Language.GetTranslationByOriginal("Damage");
		if(weapon.actualFireDmg > 0f) infoText += "\n   +" + Language.GetTranslationByOriginal("FireDmg");
		if(weapon.actualCorrDmg > 0f) infoText += "\n   +" + Language.GetTranslationByOriginal("CorrDmg");
		if(weapon.actualRadDmg > 0f) infoText += "\n   +" + Language.GetTranslationByOriginal("RadDmg");
		infoText += string.Format("\n{0}\n{1}", Language.GetTranslationByOriginal("Fire Rate"), Language.GetTranslationByOriginal("Range"));
		if(!weapon.baseStats.isMelee) infoText += "\n" + Language.GetTranslationByOriginal("Clip");
		infoText += "\n" + Language.GetTranslationByOriginal("Weight");
		
		levelValue.text =  weapon.itemLevel.ToString();
		
		string valueText = weapon.actualMinDmg.ToString("N0") + "-" + weapon.actualMaxDmg.ToString("N0");
		if(weapon.actualFireDmg > 0f) valueText += "\n   " + weapon.actualFireDmg.ToString("N0");
		if(weapon.actualCorrDmg > 0f) valueText += "\n   " + weapon.actualCorrDmg.ToString("N0");
		if(weapon.actualRadDmg > 0f) valueText += "\n   " + weapon.actualRadDmg.ToString("N0");
		valueText += "\n" + weapon.actualFireRate.ToString("N1") + "\n" + ((1+weapon.actualRange) * weapon.baseStats.weaponRange).ToString("N1");
		if(!weapon.baseStats.isMelee) valueText += "\n" + weapon.actualClipSize.ToString("N0");
		valueText += "\n" + weapon.actualWeight.ToString("N1");
		
		statsLabel.text = infoText;
		statsValues.text = valueText;
	}
	
	
	/// <summary>
	/// Same aligned-column scheme: armor value, then resistance rows only when above zero, then
	/// weight.
	/// </summary>
	void DisplayArmor(InventoryArmorItem armor)
	{
		string infoText = Language.GetTranslationByOriginal("Armor");
		if(armor.actualFireResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("FireRes");
		if(armor.actualCorrosionResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("CorrRes");
		if(armor.actualRadiationResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("RadRes");
		infoText += "\n" + Language.GetTranslationByOriginal("Weight");

		levelValue.text =  armor.itemLevel.ToString();
		
		string valueText = armor.actualArmor.ToString("N0");
		if(armor.actualFireResistance > 0) valueText += "\n   " + armor.actualFireResistance.ToString("N0");
		if(armor.actualCorrosionResistance > 0) valueText += "\n   " + armor.actualCorrosionResistance.ToString("N0");
		if(armor.actualRadiationResistance > 0) valueText += "\n   " + armor.actualRadiationResistance.ToString("N0");
		
		valueText += "\n" + armor.actualWeight.ToString("N1");
		
		statsLabel.text = infoText;
		statsValues.text = valueText;
	}
	
	/// <summary>
	/// Same layout as DisplayArmor, fed from the helmet's fields.
	/// </summary>
	void DisplayHelmet(InventoryHelmetItem helmet)
	{
		string infoText = Language.GetTranslationByOriginal("Armor");
		if(helmet.actualFireResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("FireRes");
		if(helmet.actualCorrosionResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("CorrRes");
		if(helmet.actualRadiationResistance > 0) infoText += "\n   +" + Language.GetTranslationByOriginal("RadRes");
		infoText += "\n" + Language.GetTranslationByOriginal("Weight");
		
		levelValue.text =  helmet.itemLevel.ToString();
		
		string valueText = helmet.actualArmor.ToString("N0");
		if(helmet.actualFireResistance > 0) valueText += "\n   " + helmet.actualFireResistance.ToString("N0");
		if(helmet.actualCorrosionResistance > 0) valueText += "\n   " + helmet.actualCorrosionResistance.ToString("N0");
		if(helmet.actualRadiationResistance > 0) valueText += "\n   " + helmet.actualRadiationResistance.ToString("N0");
		
		valueText += "\n" + helmet.actualWeight.ToString("N1");
		
		statsLabel.text = infoText;
		statsValues.text = valueText;
	}
	
	/// <summary>
	/// Tools show only a weight row alongside the level.
	/// </summary>
	void DisplayTool(InventoryToolItem tool)
	{
		string infoText = Language.GetTranslationByOriginal("Weight");
		
		levelValue.text =  tool.itemLevel.ToString();
		
		string valueText = tool.actualWeight.ToString("N1");

		statsLabel.text = infoText;
		statsValues.text = valueText;
	}
	
	/// <summary>
	/// Misc items show only a weight row alongside the level.
	/// </summary>
	void DisplayMisc(InventoryMiscItem tool)
	{
		string infoText = Language.GetTranslationByOriginal("Weight");
		
		levelValue.text =  tool.itemLevel.ToString();
		
		string valueText = tool.actualWeight.ToString("N1");

		statsLabel.text = infoText;
		statsValues.text = valueText;
	}
	
	public void HoverInfoPanel (bool hover)
	{
		
	}
	
	/// <summary>
	/// The arrows are visible exactly while replicationProcessRunning is true.
	/// </summary>
	void ToggleReplicationDecorations() {
		if(replicationProcessRunning)
		{
			leftArrow.enabled = true;
			rightArrow.enabled = true;
		}
		else
		{
			leftArrow.enabled = false;
			rightArrow.enabled = false;
		}
	}
	
	/// <summary>
	/// Silently returns with no selection, with the manager already running, or when copies times
	/// the per-item cost exceeds ship matter, for example 3 copies at 4.5 needing 13.5. It warns if
	/// free storage is smaller than copies. It then hides the stats, starts the process and shows
	/// the icon of the returned replica, or of the template if none is returned.
	/// </summary>
	public void OnPressReplicateButton() {
		if(selectedItem == null) return;
		
		if(Singleton<ReplicatorManager>.instance.processRunning) { 
			return;
		}
		
		float matterNeeded = copies * Singleton<ReplicatorManager>.instance.GetReplicaMatterCost(selectedItem);
		if(matterNeeded > MonoSingletonMultiScene<GameManager>.instance.ship.matter) {
			return;
		}
		
		if(Singleton<InventoryManager>.instance.EmptyShipStorageSpace < copies){
			
			CautionBox.instance.Display(
					Language.GetTranslationByOriginal("REPLICATION PROCESS FAILURE"),
					Language.GetTranslationByOriginal("Not enough room in inventory for all the copies. Make more room to inventory."),
					null,
					Language.GetTranslationByOriginal("OK")
					);
			return;
		}
		
		QuestScreen.instance.CancelReadyStateIfNecessary();
		
		SetStatsVisible(false);
		errorLabel.enabled = false;
		replicateButton.isEnabled = false;
		replicatedIcon.gameObject.SetActive(true);
		
		replicatedItem = Singleton<ReplicatorManager>.instance.StartReplicationProcess(selectedItem);
		replicationProcessRunning = true;
		
		ToggleReplicationDecorations();
		
		if(replicatedItem == null) SetReplicatedItemIcon(selectedItem);
		else SetReplicatedItemIcon(replicatedItem);
	}
	
	/// <summary>
	/// With copies at 1, the first replica is kept without a roll; otherwise it must beat the
	/// failure rate. Each kept replica added to inventory charges its matter, while a full
	/// inventory shows a warning and counts numInBay. Then copies-1 more rolls decide extra copies,
	/// and matter is also removed once per failed copy. Example: 4 copies, first kept, 2 of 3 rolls
	/// succeed, so numFailed = 4-1-2 = 1.
	/// </summary>
	void OnReplicationProcessFinish (InventoryItem template, InventoryItem replica)
	{
		int numOnShip 	= 0;
		int numInBay 	= 0;
		int numFailed 	= 0;
		if(replica != null) {
			if(copiesToReplicate == 1 || UnityEngine.Random.Range(0f,1f) > Singleton<ReplicatorManager>.instance.GetReplicaFailureRate(replica)) {
				if(Singleton<InventoryManager>.instance.AddToInventory(replica)) {
					MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(replica.MatterToReplicate(replica is InventoryMatterPacketMiscItem || replica is InventoryFuelPacketMiscItem));
					numOnShip++;
				}
				else {
					CautionBox.instance.Display(
						Language.GetTranslationByOriginal("REPLICATION PROCESS INTERRUPTED"),
						Language.GetTranslationByOriginal("Inventory full. Make more room to inventory and repeat the replication process. Matter for failed items returned to ship's matter storage."),
						null,
						Language.GetTranslationByOriginal("OK")
						);
					numInBay++;
				}
			}
			else {
				numFailed = 1;
			}
			
			DisplayItem(selectedItem);
			inventoryGrid.Display();
			SetToggleForItemUIButton(selectedItem, true);
			
			if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && replica.name == "Quantum Field Spectrometer"){
				TutorialManager.instance.numDevicesReplicated++;
				if(TutorialManager.instance.numDevicesReplicated >= 3){
					TutorialManager.instance.AddTutorialMessage(TutorialMessage.devicesReplicated, false);
					TutorialManager.instance.hasDevicesBeenReplicated = true;
				}
			}
			
			int numToSucceed = 0;
			for(int index=1; index<copies; ++index){
				if(UnityEngine.Random.Range(0f,1f) > Singleton<ReplicatorManager>.instance.GetReplicaFailureRate(replica)) {
					numToSucceed++;
				}
			}
			
			numFailed += copies-1-numToSucceed;
			
			for(int index=0; index<numToSucceed; ++index){
				InventoryItem nextReplica = Singleton<ReplicatorManager>.instance.Copy(replica);
				if(Singleton<InventoryManager>.instance.AddToInventory(nextReplica)) {
					MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(nextReplica.MatterToReplicate(nextReplica is InventoryMatterPacketMiscItem || nextReplica is InventoryFuelPacketMiscItem));
					numOnShip++;
				}
				else {
					CautionBox.instance.Display(
						Language.GetTranslationByOriginal("REPLICATION PROCESS INTERRUPTED"),
						Language.GetTranslationByOriginal("Inventory full. Make more room to inventory and repeat the replication process. Matter for failed items returned to ship's matter storage."),
						null,
						Language.GetTranslationByOriginal("OK")
						);
					numInBay++;
				}
			}
			
			for(int index=0; index<numFailed; ++index){
				MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(replica.MatterToReplicate(replica is InventoryMatterPacketMiscItem || replica is InventoryFuelPacketMiscItem));
			}
			
			inventoryGrid.Display();
		}
		
		// Nothing reached the ship: shows the error, hides stats, re-enables the button and spawns
		// the fail effect at the icon.
		if(replica == null || numOnShip == 0) {
			errorLabel.enabled = true;
			SetStatsVisible(false);
			replicateButton.isEnabled = true;
			
			GameObject failEffect = (GameObject)GameObject.Instantiate(failEffectPrefab, replicatedIcon.transform.position, Quaternion.identity);
			failEffect.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
		}
		
		replicationProcessRunning = false;
		replicatedItem = null;
		
		ToggleReplicationDecorations();
		CanWeAffordAllThisCrap();
		
		// Runs only after at least one copy reached the ship; OnPressTakeItem itself does nothing
		// if the selection is already in inventory.
		if(replica != null && numOnShip != 0) OnPressTakeItem();
		
		// Keeps the crew screen's item grid in step when it is visible.
		if(CrewScreen.instance.itemGrid.gameObject.activeInHierarchy) CrewScreen.instance.itemGrid.Display();
	}
	
	/// <summary>
	/// The info widget and icon are toggled together, and the state is recorded for
	/// statViewEnabled.
	/// </summary>
	void SetStatsVisible(bool visible)
	{
		infoWidget.gameObject.SetActive(visible);
		replicatedIcon.gameObject.SetActive(visible);
		
		isStatViewEnabled = visible;
	}
	
	public void OnPressTakeItem() {
		if(selectedItem == null || selectedItem.inInventory) return;
		// The local copy is needed because the removal below can clear selectedItem through
		// DestroyItem.
		InventoryItem itemToTake = selectedItem;
		
		OnRemoveInventoryItem(itemToTake);
		if(Singleton<InventoryManager>.instance.AddToInventory(itemToTake)) {
			MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(itemToTake.MatterToReplicate(itemToTake is InventoryMatterPacketMiscItem || itemToTake is InventoryFuelPacketMiscItem));
		}
		else {
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("REPLICATION PROCESS INTERRUPTED"),
				Language.GetTranslationByOriginal("Inventory full. Make more room to inventory and repeat the replication process. Matter for failed items returned to ship's matter storage."),
				null,
				Language.GetTranslationByOriginal("OK")
				);
		}
		DisplayItem(null);
		inventoryGrid.Display();
	}
	
	/// <summary>
	/// Blocked while replicating. The count is clamped at maxCopies, and the buttons, label and
	/// cost are refreshed from the new value.
	/// </summary>
	public void IncCopies(){
		if(replicationProcessRunning) return;
		if(copies < maxCopies) copies++;
		
		incCopiesButton.isEnabled = copies < maxCopies;
		decCopiesButton.isEnabled = copies > 1;
		
		numCopies.text = copies.ToString();
		CanWeAffordAllThisCrap();
	}
	
	public void DecCopies(){
		// Clamped at 1; unlike IncCopies this is not blocked while replicating.
		if(copies > 1) copies--;
		
		incCopiesButton.isEnabled = copies < maxCopies;
		decCopiesButton.isEnabled = copies > 1;
		
		numCopies.text = copies.ToString();
		CanWeAffordAllThisCrap();
	}
	
	/// <summary>
	/// Cost is copies times the per-item cost, or 0 with no selection, which shows "N/A". With 4
	/// copies at 2.5 it shows "10.0 KG", and with 8 matter aboard the label turns red and the
	/// button is disabled. In the tutorial, only the named device can be replicated.
	/// </summary>
	void CanWeAffordAllThisCrap ()
	{
		float matterNeeded = selectedItem != null ? copies * Singleton<ReplicatorManager>.instance.GetReplicaMatterCost(selectedItem) : 0f;
		
		costLabel.text = selectedItem != null ? matterNeeded.ToString("N1") + " " + Language.GetTranslationByOriginal("KG") : Language.GetTranslationByOriginal("N/A");
		
		costLabel.color = matterNeeded > MonoSingletonMultiScene<GameManager>.instance.ship.matter ? Color.red : new Color(241f/255f, 90f/255f, 0/255f);
		replicateButton.isEnabled = matterNeeded <= MonoSingletonMultiScene<GameManager>.instance.ship.matter && selectedItem != null;
		
		if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy){
			if(selectedItem == null || selectedItem.baseName != "Quantum Field Spectrometer"){
				replicateButton.isEnabled = false;
			}
		}
	}
}
