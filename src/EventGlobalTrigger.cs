using UnityEngine;

// a global trigger runs a set of eventactions when all conditions are met
// these event actions do not have to be executed by interacting with an event object
// a global trigger is active when the triggerConditions are met
public class EventGlobalTrigger{
	string triggerName;
	EventActionList triggerActionList;
	bool isActive;
	float timeWhenActivated;

	public EventGlobalTrigger(string name, EventActionList actions){
		triggerName = name;
		triggerActionList = actions;
	}

	#region Accessors

	public string name {get { return triggerName; }}
	public EventActionList actions {get{ return triggerActionList; }}
	public bool active {get {return isActive; }}
	public float activated {get {return timeWhenActivated; }}

	#endregion

	/// <summary>
	/// The activation time is only updated when the trigger is turned on; turning it off keeps the
	/// last time.
	/// </summary>
	public void SetActive(bool active){
		isActive = active;
		if(isActive)
			timeWhenActivated = Time.time;
		foreach(EventCondition condition in triggerActionList.conditions){
			if(isActive) condition.Activate();
			else condition.Deactivate();
		}
	}

	public EventGlobalTrigger Clone(RandomEvent e){
		// A clone starts inactive, whatever state the template is in.
		return new EventGlobalTrigger(this.triggerName, this.triggerActionList.Clone(e));
	}
}
