/*
 * Shows one ship in the shipyard list. SetInfo stores the ship data and fills in the name, cost,
 * room counts and icon, and clicks are passed on to ShipyardScreen. The cost is red when it
 * exceeds the player's credits and green otherwise. It is checked again every frame, so credit
 * changes show up.
 */
using UnityEngine;

public class UIShipItem : MonoBehaviour {
	public UILabel ShipNameLabel;
	public UILabel ShipCostLabel;
	public UILabel ShipRoomsLabel;
	public UILabel ShipCustomRoomsLabel;
	public UISprite ShipIcon;
	public UISprite Background;
	public UIButton BackgroundTweenButton;
	public UIButton LabelTweenButton;
	public Color DefaultColor;
	public Color SelectedColor;
	public bool hideCost;
	
	public bool Selected;

	private ShipData shipData;

	public ShipData ship {
		get {
			return shipData;
		}
	}
	
	void Start()
	{
		UpdateCostLabelColor();
	}
	
	void OnDestroy()
	{
	}

	public void SetInfo(ShipData ship) {
		shipData = ship;
		Refresh();
	}
	
	/// <summary>
	/// Skipped while the item or the cost label is inactive, or the cost is hidden. SetInfo must
	/// have run first, because shipData is read.
	/// </summary>
	void UpdateCostLabelColor() {
		if(gameObject.activeInHierarchy && ShipCostLabel.gameObject.activeInHierarchy && !hideCost) {
			ShipCostLabel.color = (shipData.layout.baseCost > MonoSingletonMultiScene<GameManager>.instance.ship.credits) ? Color.red : Color.green;
		}
	}
	
	public void Update() {
		UpdateCostLabelColor();
		
		// Selection is shown through the tween button's default color, which is set again every
		// frame.
		if (Selected) {
			BackgroundTweenButton.defaultColor = SelectedColor;
		} else {
			BackgroundTweenButton.defaultColor = DefaultColor;
		}
	}

	private void Refresh()
	{
		ShipNameLabel.text = shipData.name;
		ShipCostLabel.text = "$" + shipData.layout.baseCost.ToString("N0");
		ShipRoomsLabel.text = Language.GetTranslationByOriginal("Rooms") + ": " + shipData.layout.rooms;
		ShipCustomRoomsLabel.text = Language.GetTranslationByOriginal("Custom rooms") + ": " + shipData.layout.freeRooms;
		ShipIcon.type = UIBasicSprite.Type.Simple;
		ShipIcon.spriteName = ShipyardScreen.instance.GetShipSpriteName(shipData.layout.modelName);
		if(hideCost)
		{
			NGUITools.SetActive(ShipCostLabel.gameObject, false);
		}
		else
		{
			NGUITools.SetActive(ShipCostLabel.gameObject, true);
			ShipCostLabel.color = (shipData.layout.baseCost > MonoSingletonMultiScene<GameManager>.instance.ship.credits) ? Color.red : Color.green;
		}
	}
	
	public void OnClick()
	{
		ShipyardScreen.instance.OnUIShipItemClicked(this);
	}
	
	/// <summary>
	/// Compares the cost with the credits passed in rather than reading GameManager.
	/// </summary>
	private void OnCreditsChange(int oldCredits, int newCredits)
	{
		if(!hideCost)
		{
			ShipCostLabel.color = (shipData.layout.baseCost > newCredits) ? Color.red : Color.green;
		}
	}
}
