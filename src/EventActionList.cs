/*
 * Groups the conditions, actions and forks of one event stage, plus an optional stage cutscene
 * that is itself another list. Fork options are further lists, so the whole forms a tree that
 * RoomMeetsRequirements and Clone walk recursively. The Add methods and SetStageCutscene turn on
 * the all-players flag whenever an added item needs it.
 */
using System.Collections.Generic;

public class EventActionList{

	List<EventCondition> conditionList;
	List<EventAction> actionList;
	List<EventFork> forkList;

	EventActionList stageCutsceneActions; // a cutscene that plays once during the adventuring of a successful event quest
	float listWeight; // used for random subevent selection
	bool hasBeenExecuted; // when has the subevent been executed?
	bool requiresAllPlayersTobePresent; // does this list require all players to be present to execute?

	/// <summary>
	/// Shared by actions and forks, so indexes follow insertion order across both: adding an
	/// action, a fork, then an action gives 0, 1 and 2.
	/// </summary>
	int indexCounter; // used to give index numbers to forks and actions

	public EventActionList(){
		conditionList = new List<EventCondition>();
		actionList = new List<EventAction>();
		forkList = new List<EventFork>();
		listWeight = 0;
	}

	#region Access
	public List<EventCondition> conditions {get { return conditionList; }}
	public List<EventAction> actions {get { return actionList; }}
	public List<EventFork> forks {get { return forkList; }}
	public EventActionList stageCutscene {get { return stageCutsceneActions; }}
	public bool hasForks {get { return forkList.Count > 0; }}
	public float weight {get { return listWeight; }}
	public bool executed {get { return hasBeenExecuted; }}
	public bool requiresAllPlayers {get { return requiresAllPlayersTobePresent; }}

	public void AddAction(EventAction action){
		actionList.Add(action);
		action.SetIndex(indexCounter++);	// not nice , but don't know where else to do this
		// The flag only ever turns on here; once any action needs all players, the list keeps
		// requiring them until SetRequiresAllPlayers(false) is called.
		if(action.requiresAllPlayers)
			requiresAllPlayersTobePresent = true;
	}

	public void AddCondition(EventCondition condition){
		conditionList.Add(condition);
		if(condition.requiresAllPlayers)
			requiresAllPlayersTobePresent = true;
	}

	public void AddFork(EventFork fork){
		forkList.Add(fork);
		fork.SetIndex(indexCounter++);	// not nice , but don't know where else to do this
	}

	public void SetStageCutscene(EventActionList cutscene){
		stageCutsceneActions = cutscene;
		// The cutscene must not be null, since its flag is read without a check.
		if(cutscene.requiresAllPlayersTobePresent)
			requiresAllPlayersTobePresent = true;
	}

	public void SetWeight(float myWeight){
		listWeight = myWeight;
	}

	public void SetBeenExecuted(bool executed){
		hasBeenExecuted = executed;
	}

	public void SetRequiresAllPlayers(bool requires){
		requiresAllPlayersTobePresent = requires;
	}
	#endregion

	/// <summary>
	/// Conditions are not tested here; the room must satisfy every action, the stage cutscene when
	/// present, and recursively every option of every fork, and the first failure returns false.
	/// </summary>
	public bool RoomMeetsRequirements(Room room){
		foreach(EventAction action in actionList){
			if(!action.RoomMeetsRequirements(room)) return false;
		}
		if(stageCutsceneActions != null && !stageCutsceneActions.RoomMeetsRequirements(room)) return false;
		
		foreach(EventFork fork in forkList){
			foreach(EventActionList stage in fork.options){
				if(!stage.RoomMeetsRequirements(room)) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Appends the other list's items by reference without re-indexing them; weight, cutscene and
	/// executed state are left unchanged.
	/// </summary>
	public void CopyFrom(EventActionList other){
		foreach(EventAction action in other.actionList) actionList.Add(action);
		foreach(EventFork fork in other.forkList) forkList.Add(fork);
		foreach(EventCondition condition in other.conditionList) conditionList.Add(condition);
		if(other.requiresAllPlayersTobePresent) requiresAllPlayersTobePresent = true;
	}

	/// <summary>
	/// Actions, forks and conditions are cloned against the given event, but the stage cutscene is
	/// shared by reference and the executed flag starts false.
	/// </summary>
	public EventActionList Clone(RandomEvent e){
		EventActionList a = new EventActionList();
		foreach(EventAction action in this.actionList){
			a.actionList.Add(action.Clone(e));
		}
		foreach(EventFork fork in this.forkList){
			a.forkList.Add(fork.Clone(e));
		}
		foreach(EventCondition condition in this.conditionList){
			a.conditionList.Add(condition.Clone(e));
		}
		a.listWeight = this.listWeight;
		a.stageCutsceneActions = this.stageCutsceneActions;
		a.requiresAllPlayersTobePresent = this.requiresAllPlayersTobePresent;
		return a;
	}
}
