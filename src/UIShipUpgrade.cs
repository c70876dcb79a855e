/*
 * Shows one upgrade row with name, level and cost labels, tints its buy label red when credits
 * fall short, and calls OnUpgradeBuy on click only if the cost is affordable.
 */
using UnityEngine;

public class UIShipUpgrade : MonoBehaviour {

	public delegate void OnUpgdradeBuyCB();

	public UILabel labelName;
	public UILabel labelLevel;
	public UILabel labelCost;

	public UILabel labelButtonBuy;

	public OnUpgdradeBuyCB OnUpgradeBuy;
	private int myLevel;
	private int myCost;

	public int level {
		get {
			return myLevel;	
		}
		set {
			myLevel = value;
			labelLevel.text = value.ToString();
		}
	}
	public int cost {
		get {
			return myCost;	
		}
		set {
			myCost = value;
			labelCost.text = value.ToString("N0");
			UpdateBuyButton();
		}
	}

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}

	/// <summary>
	/// Writes the fields and labels directly, bypassing the cost setter, so the buy label colour is
	/// not refreshed here.
	/// </summary>
	public void SetData(string name, int level, int cost)
	{
		myLevel = level;
		myCost = cost;
		labelName.text =name;
		labelLevel.text = level.ToString();
		labelCost.text = cost.ToString("N0");
	}

	public void OnClickButton()
	{
		// Equal credits suffice; with no subscriber the click does nothing.
		if (myCost <= GameManager.instance.ship.credits) { // Check if player has enough money
			if (OnUpgradeBuy != null) {
				OnUpgradeBuy ();
			}
		}
	}

	public void UpdateBuyButton()
	{
		if (myCost > GameManager.instance.ship.credits) {
			labelButtonBuy.gradientBottom = new Color (1, 0, 0);
			labelButtonBuy.gradientTop = new Color(1, 0, 0);
		} else {
			labelButtonBuy.gradientBottom = new Color (1, 1, 1);
			labelButtonBuy.gradientTop = new Color(1, 1, 1);
		}
	}
}
