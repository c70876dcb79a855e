/*
 * Drives one skill bar slot for a consumable item. SetItem binds the slot to an item template,
 * adds up the matching stacks from the inventory and from mission consumables, and takes the
 * template's usage handler. Update then checks that handler every frame against the skill bar's
 * character: it greys out the icon, rebuilds the tooltip and draws the cooldown overlay through a
 * material owned by this button. A click goes through UseConsumable, which either hands a
 * placeable item to the landing party tool or activates the item and removes one from the
 * inventory. Refresh recounts the stacks, and a zero count clears the slot state, including the
 * handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillBarConsumableButton : MonoBehaviour {

	public UISprite icon;
	public UISprite lockIcon;
	public UISprite border;
	public UILabel count;
	public UIButton button;
	public UITexture cooldown;
	
	private string tooltipText;
	private UIWidget self;
	private ConsumableHandler consumableHandler;

	public ConsumableSelector consumableSelector;

	private bool canBeUsed;
	private bool currentlyInCooldown = true;
	public InventoryConsumableMiscItem item;
	private int itemCount;
	public string ConsumableItemTemplateName;
	private Color defaultHover;
	private bool forceTooltipUpdate;

	public UIButton ConsumableSelectorToggleButton;

	/// <summary>
	/// This button's own copy of the cooldown material, created on the first SetCooldownAmount
	/// call. Setting _Amount on it does not change other widgets that share the original material.
	/// OnDestroy destroys it.
	/// </summary>
	private Material dynamicMaterial;

	public ConsumableHandler usage { get {return consumableHandler;} }

	void Awake() {
		// Captured in Awake, before Update or SetTooltipText can overwrite button.hover, so the
		// usable state can restore the original hover color later.
		defaultHover = button.hover;
	}

	// Use this for initialization
	void Start () {
		// The tooltip is anchored to the parent's widget, not to this object.
		self = transform.parent.gameObject.GetComponent<UIWidget>();
		if (consumableSelector != null) {
			consumableSelector.gameObject.SetActive(false);
		}
		currentlyInCooldown = false;
		if (cooldown != null) {
			cooldown.enabled = false;
		}
		// In map view the slot is shown locked and inert: the icon, button and count are hidden
		// and the selector toggle is deactivated.
		if( MonoSingletonMultiScene<GameManager>.instance.mapViewMode )
		{
			if( lockIcon != null )
			{
				lockIcon.enabled = true;
			}
			
			if( ConsumableSelectorToggleButton != null )
			{
				NGUITools.SetActive( ConsumableSelectorToggleButton.gameObject, false );
			}
			
			icon.enabled = false;
			button.enabled = false;
			count.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The cooldown texture's panel is looked up each frame until one has been found.
		if (cooldown != null && cooldown.panel == null) {
			cooldown.panel = UIPanel.Find(cooldown.cachedTransform, true, cooldown.cachedGameObject.layer);
		}

		if (consumableHandler == null) {
			return;
		}

		Character character = SkillBar.instance.character;
		if (character == null) {
			return;
		}

		string error;
		// The handler fills error, and SetTooltipText uses it as the tooltip text when the item
		// cannot be used.
		bool canBeUsedNow = consumableHandler.IsUsableBy(character, out error);
		bool consumableInCooldown = consumableHandler.IsConsumableInCooldown(character);

		// Tooltip, hover color and tint are rewritten only when usability changes or SetItem has
		// asked for a refresh, not every frame.
		if (canBeUsedNow != canBeUsed || forceTooltipUpdate) {
			SetTooltipText(error);
			canBeUsed = canBeUsedNow;
			button.hover = (canBeUsedNow) ? defaultHover : new Color(0f, 0f, 0f, 0.004f);
			icon.color = (canBeUsedNow) ? Color.white : Color.gray;
		}
		
		// The overlay is switched on or off only when the item enters or leaves cooldown.
		if (consumableInCooldown != currentlyInCooldown) {
			if (cooldown != null) {
				cooldown.enabled = consumableInCooldown;
			}
			currentlyInCooldown = consumableInCooldown;
		}
		
		if (consumableInCooldown) {
			// Passes the fraction of the cooldown still remaining. For example, 3 seconds left of
			// a 10 second cooldown gives 0.3.
			SetCooldownAmount(consumableHandler.GetConsumableCooldownLeft(character) / consumableHandler.cooldown);
		}
	}

	/// <summary>
	/// A null name clears the icon, count and tooltip but leaves the previous
	/// ConsumableItemTemplateName in place.
	/// </summary>
	public void SetItem(string TemplateName)
	{
		if(TemplateName == null)
		{
			icon.spriteName = "";
			SetCount(0);
			if(lockIcon != null)
			{
				lockIcon.enabled = false;
			}
			canBeUsed = false;
			tooltipText = null;
		}else
		{	
			ConsumableItemTemplateName = TemplateName;

			List<InventoryItem> items = GetAllConsumables();

			ConsumableMiscItem itemTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(TemplateName) as ConsumableMiscItem;
			itemCount = 0;
			// Sums the stacks of every matching entry. item ends up as the list's last entry,
			// because mission consumables are inserted at the front. Example: a mission stack of 2
			// and an inventory stack of 3 give itemCount 5, with item taken from the inventory.
			foreach(InventoryConsumableMiscItem i in items) {
				item = i;
				itemCount += i.stack;
			}
			icon.spriteName = itemTemplate.skillbarIcon;
			if(lockIcon != null)
			{
				lockIcon.enabled = false;
			}
			SetCount(itemCount);
			// This is assigned after SetCount, so the handler is set even when the count is zero.
			// In that case the itemCount check in UseConsumable is what stops use.
			consumableHandler = itemTemplate.usage;
			// Items that are not consumed on use show no count.
			if (!consumableHandler.isConsumedOnUse) {
				count.text = string.Empty;
			}
			forceTooltipUpdate = true;
			canBeUsed = true;
			button.isEnabled = true;
			border.enabled = true;
			button.hover = defaultHover;
			icon.color = Color.white;
		}
	}

	/// <summary>
	/// Returns null only when no template name is set. Mission consumables with a positive stack
	/// and the same name go ahead of the regular inventory items.
	/// </summary>
	private List<InventoryItem> GetAllConsumables()
	{
		if(ConsumableItemTemplateName == null)
		{
			return null;
		}

		List<InventoryItem> temp = Singleton<InventoryManager>.instance.GetMiscItems(MiscItemType.consumable, ConsumableItemTemplateName);
		foreach(InventoryConsumableMiscItem showItem in Singleton<InventoryManager>.instance.missionConsumables)
		{
			if(showItem.stack > 0 && showItem.name == ConsumableItemTemplateName)
			{
				temp.Insert(0, showItem);
			}
		}
		return temp;
	}

	/// <summary>
	/// Zero clears the slot, including handler and item, so Update returns early and UseConsumable
	/// refuses. For a nonzero count, callers set itemCount to the same total first, so the label
	/// shows that total.
	/// </summary>
	private void SetCount(int items)
	{
		
		if(items == 0)
		{
			count.text = string.Empty;
			icon.spriteName = string.Empty;
			tooltipText = null;
			icon.color = new Color(0.5f, 0.5f, 0.5f);
			itemCount = 0;
			canBeUsed = false;
			consumableHandler = null;
			item = null;
		}
		else
		{
			if(!count.enabled)
			{
				count.enabled = true;
			}
			count.text = itemCount.ToString();
			icon.color = Color.white;
			itemCount = items;
		}
	}

	public void Refresh()
	{
		if(ConsumableItemTemplateName == null)
		{
			SetCount(0);
			return;
		}
		
		List<InventoryItem> items = GetAllConsumables();
		itemCount = 0;

		foreach(InventoryConsumableMiscItem i in items) {
			item = i;
			itemCount += i.stack;
		}
		SetCount(itemCount);
	}

	/// <summary>
	/// Does nothing until an item is bound. The text is the item name in NGUI color markup,
	/// followed by the description when usable or by the handler's error when not.
	/// </summary>
	private void SetTooltipText(string errorMessage) {
		if (item == null) {
			return;
		}
		if (canBeUsed) {
			tooltipText = "[22FF22]" + item.stats.lootName.ToUpper() + "[FFFFFF] - " + item.stats.description;
			button.hover = defaultHover;
		} else {
			tooltipText = "[22FF22]" + item.stats.lootName.ToUpper() + "[FFFFFF] - " + errorMessage;
			button.hover = new Color(0f, 0f, 0f, 0.004f);
		}
	}

	/// <summary>
	/// This is NGUI's tooltip callback. An empty slot has no tooltip text, so nothing is shown.
	/// </summary>
	void OnTooltip(bool show) {
		if (tooltipText == null) {
			return;
		}
		if (show) {
			SkillBar.instance.tooltip.Show(self, tooltipText, false);
		} else {
			SkillBar.instance.tooltip.Hide();
		}
	}

	/// <summary>
	/// Empty slots, a missing character and a missing handler are ignored silently. An unusable
	/// item reports the handler's error through the skill bar.
	/// </summary>
	public void UseConsumable(Character character) {
		if (itemCount == 0) {
			return;
		}

		if (character == null || consumableHandler == null) {
			return;
		}
		
		string error = string.Empty;
		if (consumableHandler.IsUsableBy(character, out error)) {
			// A placeable item becomes the active landing party tool instead of being activated
			// here.
			if (consumableHandler.placeable) {
				LandingPartyControlUI.instance.SetActiveTool(consumableHandler, null);
			} else {
				ActuallyUseConsumable(character);
			}
		} else {
			SkillBar.instance.DisplayError(error);
		}
	}

	public void ActuallyUseConsumable(Character character) {
        if (character == null || consumableHandler == null) {
			return;
		}
		consumableHandler.ActivateConsumable(character);
		// Only items consumed on use are removed, and they are removed by consumable type, not
		// from this button's particular stack.
		if (consumableHandler.isConsumedOnUse) {
			Singleton<InventoryManager>.instance.RemoveConsumableOfType(consumableHandler.consumableType);
		}
	}

	public void OnClickButton()
	{
		// Clicks are ignored in map view.
		if( MonoSingletonMultiScene<GameManager>.instance.mapViewMode )
			return;
		if(Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1))
		{
			if (SkillBar.instance.character != null) {
				UseConsumable(SkillBar.instance.character);
			}
			
		}else if(Input.GetMouseButtonUp(0) || !Input.GetMouseButtonUp(1))
		{
			if (SkillBar.instance.character != null) {
				UseConsumable(SkillBar.instance.character);
			}
		}
	}

	/// <summary>
	/// Before this selector opens, the skill bar minimizes all selectors.
	/// </summary>
	public void OnToggleConsumableSelector()
	{
		if(consumableSelector != null)
		{
			if(!consumableSelector.gameObject.activeInHierarchy)
			{
				SkillBar.instance.MinimizeAllSelectors();
				SetConsumableSelector(true);
			}else
			{
				SetConsumableSelector(false);
			}
		}
	}

	/// <summary>
	/// Needs consumableSelector and the toggle button to be assigned. The toggle's sprite is
	/// flipped vertically while the selector is open.
	/// </summary>
	public void SetConsumableSelector(bool visible)
	{
		if(!visible)
		{
			consumableSelector.gameObject.SetActive(false);
			ConsumableSelectorToggleButton.tweenTarget.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Nothing;
		}else
		{
			consumableSelector.gameObject.SetActive(true);
			// The selector receives every consumable the skill bar knows, not only this slot's
			// template.
			consumableSelector.RefreshSelector( SkillBar.instance.GetAllConsumables() );
			ConsumableSelectorToggleButton.tweenTarget.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Vertically;
		}
	}

	private void SetCooldownAmount(float amount) {
		if (cooldown == null) {
			return;
		}

		if (dynamicMaterial == null) {
			// The shader is found by name, and the properties of the texture's current material
			// are copied over before the new material replaces it.
			dynamicMaterial = new Material(Shader.Find("PixelMarines/UIButtonCD"));
			dynamicMaterial.CopyPropertiesFromMaterial(cooldown.material);
			cooldown.material = dynamicMaterial;
		}
		// The shader receives the elapsed fraction, so a remaining fraction of 0.3 gives 0.7.
		dynamicMaterial.SetFloat("_Amount", 1f-amount);
		if (cooldown.drawCall == null) {
			return;
		}
		// Until NGUI has built a draw call, only this button's material is updated. After that,
		// its properties are also copied into the draw call's material.
		cooldown.drawCall.dynamicMaterial.CopyPropertiesFromMaterial(dynamicMaterial);
	}

	public void OnDestroy() {
		Destroy(dynamicMaterial);
		dynamicMaterial = null;
	}
}
