/*
 * Holds a reward's name, description, cost and action list, with an active flag, an optional
 * inventory item and the event it belongs to.
 */
using UnityEngine;

public class EventReward{

	string rewardName;
	string rewardDescription;
	float rewardCost;
	EventActionList rewardActionList;
	RandomEvent rewardEvent; // set the rewards event parent when it is being added
	InventoryItem rewardItem;
	bool isActive = true;

	public EventReward(string name, string description, float cost, EventActionList actions){
		rewardName = name;
		rewardDescription = description;
		rewardCost = cost;
		rewardActionList = actions;
	}

	public string name {get {return rewardName;}}
	public string description {get {return rewardDescription;}}
	public float cost {get {return rewardCost;}}
	public EventActionList actions {get {return rewardActionList;}}
	public bool active {get {return isActive;}}
	public RandomEvent randomEvent {get {return rewardEvent;}}
	public InventoryItem item {get {return rewardItem;}}

	public void SetActive(bool active){
		isActive = active;
	}

	public void SetItem(InventoryItem item){
		rewardItem = item;
	}

	public EventReward Clone(RandomEvent e){
		// The clone gets its own action list cloned against the given event and that event as
		// parent; it starts active and without an item.
		return new EventReward(rewardName, rewardDescription, rewardCost, this.rewardActionList.Clone(e)){rewardEvent = e};
	}
}
