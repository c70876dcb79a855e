/*
 * Runs per-frame AI for a moving entity. Tasks are queued with AddTask, merged into a
 * priority-ordered list at the start of the next Update, and then run in order until one of them
 * claims the frame. A state (idle, active, aggro) comes from an EntityAIProfile: SetState builds
 * that state's tasks, counts their completions through OnComplete, and moves active to aggro and
 * aggro to idle once all of them are done. Deleting a task only sets a flag; the task is destroyed
 * and removed after the task loop. EntityAIProfile holds per-state task IDs with priorities and
 * optional TechTree conditions, and EntityAITask_Idle is a task that holds the frame until an
 * optional timeout.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


// applied to moving entities; structures will generally not use this
public class EntityAI : MonoBehaviour
{
    /// <summary>
    /// Values are used as indices into EntityAIProfile's per-state arrays, and numStates sizes
    /// those arrays, so any new state must come before it; none is both the starting state and the
    /// temporary state used by SetProfile.
    /// </summary>
    public enum State
    {
        idle = 0,
        active,
        aggro,
        dead,
        none,
        numStates,
    }

	/// <summary>
	/// Builds the lists before any task can be added; SetProfile must be called before SetState,
	/// which otherwise logs an error and does nothing.
	/// </summary>
	void Awake()
	{
        tasks = new List<EntityAITask>();
        newTasks = new List<EntityAITask>();
        entityHandle = GetComponent<Entity>();
        aiProfile = null;
        stateTasks = new List<EntityAITask>();
        idleTimer = Time.time;
	}

    protected void Start()
    {
        isIdle = true;
        hasBeenIdling = false;
    }

	protected void Update()
	{
        // Synced entities skip all local AI processing.
        if (entityHandle.synced)
        {
            return;
        }

        if (GameManager.instance == null || GameManager.instance.paused || InitGame.instance == null || !InitGame.instance.gameInitialized)
		{
			return;
		}

        if (entityHandle.disabled)
        {
            return;
        }
		
		// New tasks are merged before the concentrated and bulkhead check, so queued tasks still
		// enter the list while the entity is frozen; tasks flagged before merging are destroyed
		// without ever being activated.
		if(newTasks.Count > 0)
		{
			foreach(EntityAITask task in newTasks)
			{
				if(!task.flaggedForDeletion)
				{
					AddNewTask(task);
				}else{
					task.Destroy();
				}
			}
			newTasks.Clear();
		}

        if(entityHandle.GetState(Entity.State.concentrated) || entityHandle.insideBulkhead)
		{
			return;
		}

        // Reset every frame; only a task that claims the frame, and is not a blocking idle-state
        // task, clears it again.
        isIdle = true;

        if (entity.dead)
        {
            return;
        }

        GameEntity gEntity = (GameEntity)entity;

        // While a stay-idle period runs, the last running task is halted once and every frame
        // returns early until stayIdleUntil passes.
        if (stayIdle)
        {
            // halt previous task
            if (previousTask != null)
            {
                previousTask.DoHaltCleanup();
                previousTask.wasHalted = true;
                previousTask = null;
            }

            if (Time.time < stayIdleUntil)
            {
                return;
            }

            stayIdle = false;
            stayIdleUntil = 0.0f;
        }

        // A stop request on the entity or its owner suspends all task processing unless a panic
        // task exists; the previous task is halted but stays as previousTask.
        if ((gEntity.stopAllTasks || ((gEntity.owner != null) && gEntity.owner.stopAllTasks)) && !HasTasksOfType(AITask.panic))
		{
			if (gEntity.stopAllTasks || ((gEntity.owner != null) && gEntity.owner.stopAllTasks))
			{
				entity.stopAllTasksSet = false;
				if (previousTask != null)
				{
					previousTask.DoHaltCleanup();
					previousTask.wasHalted = true;
				}
			}
			return;
		}

        // The list is sorted by descending priority, so the first task whose Process returns true,
        // or that is blocking, wins the frame and lower tasks are not processed.
        if (tasks.Count > 0)
        {
			foreach(EntityAITask task in tasks)
			{
				if (task.toBeDeleted)
				{
					continue;
				}
				
				// idle state tasks wait a moment after becoming idle
                if (task.state == EntityAI.State.idle && !task.ignoreIdleWaitTime && (Time.time - idleTimer < 2.0f))
                {
                    continue;
                }

				if (task.Process() || task.blocking)
                {
                    // Switching to a different task halts the old one through DoHaltCleanup and
                    // marks it wasHalted.
                    if (previousTask != null && task != previousTask)
                    {
                        previousTask.DoHaltCleanup();
                        previousTask.wasHalted = true;
                    }
                    // A blocking idle-state task holds the frame without counting as activity, so
                    // the entity is still reported as idle.
                    if (task.state != EntityAI.State.idle || !task.blocking)
                    {
                        isIdle = false;
                    }
                    // A task that completed and flagged itself during Process is not kept as
                    // previousTask.
                    if (!task.toBeDeleted)
                    {
                        previousTask = task;
                    }
                    if (task.wasHalted)
                    {
                        task.wasHalted = false;
                    }
                    break;
                }
            }
			
			// remove and cleanup 'deleted' tasks
			if (tasks.Find(x => x.toBeDeleted) != null)
			{
				tasks.ForEach(delegate(EntityAITask x)
				{
					if (x.toBeDeleted)
					{
						x.Destroy();	
					}
				});
				tasks.RemoveAll(x => x.toBeDeleted);
			}
        }

        // tasksCompleted is raised by OnProfileTaskComplete. Example: active has 3 profile tasks,
        // and after the third completion SetState(aggro) resets the count; a state with 0 tasks
        // advances on the next frame that reaches this point, since 0 >= 0.
        if (currentState == State.active && tasksCompleted >= tasksToComplete)
        {
            SetState(State.aggro);
        }
        else if (currentState == State.aggro && tasksCompleted >= tasksToComplete)
        {
            SetState(State.idle);
        }

		// have we become idle?
        if(isIdle == true && hasBeenIdling == false)
        {
            hasBeenIdling = true;
            idleTimer = Time.time;
            entity.OnIdleStateChange(true);
        }
        else if(isIdle == false && hasBeenIdling == true)
        {
            hasBeenIdling = false;
            entity.OnIdleStateChange(false);
        }
	}
	
	/// <summary>
	/// The task only becomes active on the next Update merge. priority is applied unless the task
	/// set overridePriority, the task is stamped with the current state, and it is tracked in
	/// stateTasks so the next SetState flags it, except in state none or with ignoreState.
	/// </summary>
	public void AddTask(EntityAITask task, int priority = 0, bool ignoreState = false)
	{
        if (task == null)
        {
            return;
        }
		// assign default priority for task
		task.priority = task.overridePriority ? task.priority : priority;
        task.state = currentState;
		newTasks.Add(task);
        // track state tasks, so they can be changed easily on state change
        if (currentState != State.none && !ignoreState)
        {
            stateTasks.Add(task);
        }
	}
	
	/// <summary>
	/// Inserts before the first task with strictly lower priority, so equal priorities keep arrival
	/// order. Example: [5,3,3,0] plus a new 3 gives [5,3,3,3,0] at index 3; OnActivate runs after
	/// insertion.
	/// </summary>
	private void AddNewTask(EntityAITask task)
    {
		int i = 0;

		foreach (EntityAITask t in tasks)
        {
			// minimize to priority
			if (t.priority < task.priority)
            {
                tasks.Insert(i, task);
                task.OnActivate();
                return;
            }
			i++;
        }

        tasks.Add(task);
		task.OnActivate();
    }

    /// <summary>
    /// Only flags the task; the task loop in Update destroys and removes it. A task that is still
    /// only in newTasks is not flagged here.
    /// </summary>
    public void RemoveTask(EntityAITask task)
    {
        // kill any attached task
        if (previousTask == task)
        {
            previousTask = null;
        }

        if (tasks.Contains(task))
        {
            task.flaggedForDeletion = true;
        }
    }

    /// <summary>
    /// Each unflagged task in both lists is flagged and destroyed at once. cleanupNow also runs
    /// Destroy on every flagged task in both lists and removes them now; otherwise tasks entries
    /// stay until Update removes them.
    /// </summary>
    public void RemoveAllTasks(bool cleanupNow = false)
    {
        foreach (EntityAITask task in tasks)
        {
            if (!task.flaggedForDeletion)
            {
                task.flaggedForDeletion = true;
                task.Destroy();
            }
        }

		foreach(EntityAITask task in newTasks)
		{
			if (!task.flaggedForDeletion)
            {
                task.flaggedForDeletion = true;
                task.Destroy();
            }
		}

        if (cleanupNow)
        {
            tasks.ForEach(delegate(EntityAITask x)
            {
                if (x.flaggedForDeletion)
                {
                    x.Destroy();
                }
            });
            newTasks.ForEach(delegate(EntityAITask x)
            {
                if (x.flaggedForDeletion)
                {
                    x.Destroy();
                }
            });
            tasks.RemoveAll(x => x.flaggedForDeletion);
            newTasks.RemoveAll(x => x.flaggedForDeletion);
        }
    }

    /// <summary>
    /// Flags matching tasks in both lists without calling Destroy; Update handles destroying them.
    /// </summary>
    public void RemoveAllTasks(int type)
    {
        foreach (EntityAITask task in tasks)
        {
            if (task.taskType == type)
            {
                task.flaggedForDeletion = true;
            }
        }

        foreach (EntityAITask task in newTasks)
        {
            if (task.taskType == type)
            {
                task.flaggedForDeletion = true;
            }
        }
    }

    /// <summary>
    /// Only active tasks are flagged, so tasks still queued in newTasks survive.
    /// </summary>
    public void RemoveAllTasksExcept(int type)
    {
        foreach (EntityAITask task in tasks)
        {
            if (task.taskType != type)
            {
                task.flaggedForDeletion = true;
            }
        }
    }

    /// <summary>
    /// Active tasks count only if not toBeDeleted, while queued tasks count whatever their flag;
    /// Update uses this to let panic tasks override stop requests.
    /// </summary>
    public bool HasTasksOfType(int type)
    {
        foreach (EntityAITask task in tasks)
        {
            if (task.taskType == type && !task.toBeDeleted)
            {
                return true;
            }
        }
        foreach (EntityAITask task in newTasks)
        {
            if (task.taskType == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the highest-priority active match first, then the oldest queued one.
    /// </summary>
    public EntityAITask GetTaskOfType(int type)
    {
        foreach (EntityAITask task in tasks)
        {
            if (task.taskType == type && !task.toBeDeleted)
            {
                return task;
            }
        }
        foreach (EntityAITask task in newTasks)
        {
            if (task.taskType == type)
            {
                return task;
            }
        }
        return null;
    }

    /// <summary>
    /// previousTask is the last task that claimed a frame; previousTaskType falls back to
    /// AITask.idle when there is none.
    /// </summary>
    public EntityAITask previouslyExecutedTask { get { return previousTask; } }
    public bool isExecutingPlayerTask { get { return previousTask != null && previousTask.playerTask && !previousTask.toBeDeleted; } }
    public int previousTaskType { get { return previousTask != null ? previousTask.taskType : AITask.idle; } }

    /// <summary>
    /// In state none the profile is only stored and no tasks are built. Otherwise SetState(none)
    /// flags the old state's tasks using the old profile, then SetState(oldState) rebuilds them
    /// from the new one.
    /// </summary>
    public void SetProfile(EntityAIProfile profile)
    {
        // fake setting a new state; this will generate the new tasks and delete the old ones, while setting the new profile
        if (currentState == State.none)
        {
            aiProfile = profile;    
        }
        else
        {
            State oldState = currentState;
            SetState(State.none);
            aiProfile = profile;
            SetState(oldState);
        }
    }

    /// <summary>
    /// Counters reset and OnAIStateChange fires only on a real change, but calling with the same
    /// state still purges and rebuilds that state's tasks.
    /// </summary>
    public void SetState(State aiState)
    {
        if (aiProfile == null)
        {
            Debug.LogError("Entity has no AI profile! This is _not_ good!");
            return;
        }

        if (currentState != aiState)
        {
            currentState = aiState;
            tasksCompleted = 0;
            tasksToComplete = aiProfile.GetTaskCount(aiState);
            entity.OnAIStateChange(currentState);
        }

        // purge current state tasks
        foreach (EntityAITask task in stateTasks)
        {
            task.flaggedForDeletion = true;
        }
        stateTasks.Clear();

        // tasksToComplete equals the profile's count for the state, so each profile entry is
        // created once, in profile order.
        for (int index = 0; index < tasksToComplete; index++)
        {
            EntityAIProfileTask nextTask = aiProfile.GetNextTask(currentState, index);
            if (nextTask != null)
            {
                EntityAITask task = Utils.CreateAITask(nextTask.id, this);
                if (task != null)
                {
                    // always reevaluate completion rules
                    task.OnComplete += OnProfileTaskComplete;
                    task.state = state;
                    // AddTask queues the task for the next Update merge with the profile's
                    // priority.
                    AddTask(task, nextTask.priority);
                    stateTasks.Add(task);
                }
            }
        }

        // send this forward, to tell derived implementations that the state change was executed
        entity.OnPostAIStateChange(currentState);
    }

    // used to refresh the profile tasks of a particular state; generally not used other than for adding a preprogrammed chase task on a fighter
    // step betwixt melee and chase state
    public void RefreshState()
    {
        // purge current state tasks
        foreach (EntityAITask task in stateTasks)
        {
            task.flaggedForDeletion = true;
        }
        stateTasks.Clear();
        
        for (int index = 0; index < tasksToComplete; index++)
        {
            EntityAIProfileTask nextTask = aiProfile.GetNextTask(currentState, index);
            if (nextTask != null)
            {
                EntityAITask task = Utils.CreateAITask(nextTask.id, this);
                if (task != null)
                {
                    // always reevaluate completion rules
                    task.OnComplete += OnProfileTaskComplete;
                    task.state = state;
                    AddTask(task, nextTask.priority);
                    stateTasks.Add(task);
                }
            }
        }

        // send this forward, to tell derived implementations that the state change was executed
        entity.OnPostAIStateChange(currentState);
    }

    /// <summary>
    /// When a task chains a follow-up, the handler moves onto the follow-up and counts nothing, so
    /// a chain counts once, when its last task completes.
    /// </summary>
    private void OnProfileTaskComplete(EntityAITask task, EntityAITask nextInChain)
    {
        // we'll hook into the newly created task immediately
        if (nextInChain != null)
        {
            nextInChain.OnComplete += OnProfileTaskComplete;
            return;
        }
        if (!task.isNotReadyToComplete)
        {
            tasksCompleted++;
        }
    }

    /// <summary>
    /// CancelAction reaches the previous task only while it is still in the active list.
    /// </summary>
    public void CancelActiveAction()
    {
        foreach (EntityAITask task in tasks)
        {
            if (task == previousTask)
            {
                task.CancelAction();
                break;
            }
        }
    }

    // flag all currently active path tasks as dirty
    // typically happens when a new node in the world graph has been created and inserted
    public void FlagAllPathsDirty()
    {
        // Only move tasks are affected; other task types ignore path changes.
        foreach (EntityAITask task in tasks)
        {
            EntityAITask_Move move = task as EntityAITask_Move;
            if (move != null)
            {
                move.SetPathDirty();
            }
        }
    }

    // turns the AI off for a given time
    public void StayIdle(float seconds)
    {
        stayIdle = true;
        stayIdleUntil = Time.time + seconds;
    }

    public EntityAI.State state { get { return currentState; } }

    public Entity entity { get { return (entityHandle); } }

    public EntityAIProfile profile { get { return (aiProfile); } }

    public bool idle { get { return isIdle; } }

    /// <summary>
    /// Seconds since the entity became idle; 0 while it is active.
    /// </summary>
    public float idleTime { get { return hasBeenIdling ? Time.time - idleTimer : 0.0f; } }

    public bool activeTask { get { return previousTask != null && previousTask.active; } }


    /// <summary>
    /// Kept sorted by descending priority by AddNewTask.
    /// </summary>
    private List<EntityAITask> tasks;
	/// <summary>
	/// Staging list, so tasks added from inside Process never change tasks while Update is
	/// enumerating it.
	/// </summary>
	private List<EntityAITask> newTasks;
    /// <summary>
    /// Last task that claimed a frame; used for halt cleanup when another task wins.
    /// </summary>
    private EntityAITask previousTask;
    private bool hasBeenIdling;
    private bool isIdle;
    // time at which idling started
    private float idleTimer;
    private Entity entityHandle;
    private EntityAIProfile aiProfile;
    /// <summary>
    /// Starts at none so the first SetState always counts as a change.
    /// </summary>
    private EntityAI.State currentState = EntityAI.State.none;
    private int tasksCompleted;
    /// <summary>
    /// Number of profile tasks for the current state; compared with tasksCompleted in Update.
    /// </summary>
    private int tasksToComplete;
    // state tasks; we keep them around at the given state, so we can change all their parameters when the state changes.
    private List<EntityAITask> stateTasks;
    /// <summary>
    /// Set by StayIdle and cleared by Update once stayIdleUntil passes.
    /// </summary>
    private bool stayIdle;
    private float stayIdleUntil;
}


/// <summary>
/// Fixed profile entry; its condition is only evaluated by EntityAIProfile.Clone.
/// </summary>
public class EntityAIProfileTask
{
    public EntityAIProfileTask(int id, int priority, Predicate<TechTree> condition)
    {
        taskID = id; taskPriority = priority; taskCondition = condition;
    }

    public int id { get { return taskID; } }
    public int priority { get { return taskPriority; } }
    public Predicate<TechTree> condition { get { return taskCondition; } }

    private int taskID;
    private int taskPriority;
    private Predicate<TechTree> taskCondition;
}

// base class for AI profiles
public class EntityAIProfile
{
    public EntityAIProfile(string name, string group = null) 
    { 
        profileName = name; groupName = group; 
        // One list per enum value, none included, indexed by casting the state.
        tasks = new List<EntityAIProfileTask>[(int)EntityAI.State.numStates];
        for (int index = 0; index < (int)EntityAI.State.numStates; ++index)
        {
            tasks[index] = new List<EntityAIProfileTask>();
        }
    }

    /// <summary>
    /// Order of calls sets the order, and the index, in which SetState creates the tasks.
    /// </summary>
    public void AddTask(EntityAI.State state, int task, int priority = 0, Predicate<TechTree> condition = null)
    {
        tasks[(int)state].Add(new EntityAIProfileTask(task, priority, condition));
    }

    public EntityAIProfileTask GetNextTask(EntityAI.State state, int taskListID = 0)
    {
        List<EntityAIProfileTask> stateTasks = tasks[(int)state];
        // An index past the end returns null rather than throwing.
        if (taskListID >= stateTasks.Count)
        {
            return null;
        }
        return stateTasks[taskListID];
    }

    public int GetTaskCount(EntityAI.State state)
    {
        return tasks[(int)state].Count;
    }

    public EntityAIProfile Clone(TechTree techTree = null)
    {
        EntityAIProfile clone = new EntityAIProfile(profileName, groupName);
        // Without a tree, conditions are checked against TechTree.local.
        techTree = techTree == null ? TechTree.local : techTree;
        for (int index = 0; index < (int)EntityAI.State.numStates; ++index)
        {
            EntityAI.State state = (EntityAI.State)index;
            List<EntityAIProfileTask> stateTasks = tasks[index];
            foreach (EntityAIProfileTask task in stateTasks)
            {
                // Only tasks with no condition or a passing one are copied; conditions are kept so
                // the clone can be filtered again later.
                if (task.condition == null || task.condition(techTree))
                {
                    clone.AddTask(state, task.id, task.priority, task.condition);
                }
            }
        }
        return clone;
    }

    public string name { get { return profileName; } }
    public string group { get { return groupName; } }
    public bool hasAggroTasks { get { return tasks[(int)EntityAI.State.aggro].Count != 0; } }

    private string profileName;
    private string groupName;
    private List<EntityAIProfileTask>[] tasks;
}


// list of all possible AI tasks
public class AITask
{
    /// <summary>
    /// Type IDs compared with EntityAITask.taskType, for example by HasTasksOfType.
    /// </summary>
    public const int idle = 0;
    public const int dead = 1;
    public const int move = 2;
    public const int follow = 3;
    public const int processAttack = 4;
    public const int moveToAttack = 5;
    public const int moveAwayFrom = 6;
    public const int attack = 7;
    public const int reloadWeapons = 8;
    public const int panic = 9;
    public const int hover = 10;
    public const int standGround = 11;
    public const int doNothing = 12;
}

// base class for AI tasks
public abstract class EntityAITask
{
    /// <summary>
    /// nextInChain is non-null when completing the task produced a follow-up task.
    /// </summary>
    public delegate void OnCompleteCB(EntityAITask task, EntityAITask nextInChain);
    public event OnCompleteCB OnComplete;

    public const float hysteresis = 0.01f;

    public EntityAI ai { get { return parentAI; } }
    /// <summary>
    /// When true, the task runs during the 2-second wait after the entity becomes idle.
    /// </summary>
    public virtual bool ignoreIdleWaitTime { get { return (ignoreIdleTimers); } }

    public bool flaggedForDeletion
    {
        get { return isFlaggedForDeletion; }
        set { isFlaggedForDeletion = value; }
    }

    /// <summary>
    /// Update, HasTasksOfType and GetTaskOfType go by this, while the merge and removal helpers use
    /// flaggedForDeletion directly.
    /// </summary>
    public virtual bool toBeDeleted
    {
        get { return (isFlaggedForDeletion); }
    }
    
    public bool playerTask { get { return (isPlayerTask); } }

    public virtual bool active { get { return true; } }

    // processes current tasks, and returns true if something needs to be done exclusive to _other_ tasks
    public abstract bool Process();

    public abstract string GetDescription();

    public EntityAITask(EntityAI ai)
    {
        parentAI = ai;
        // -1 matches no AITask constant; state stays none until AddTask stamps the current AI
        // state.
        taskType = -1;
        priority = 0;
        permanentTask = false;
        executing = false;
        blocking = false;
        flaggedForDeletion = false;
        isNotReadyToComplete = false;
        ignoreIdleTimers = false;
        state = EntityAI.State.none;
	}


    protected void Activate()
    {
        executing = true;
    }

    // complete callback for this task; will notify parent AI that the task is complete, and (by default) remove this task from the currently running ones
    protected void Complete()
	{
        // ProcessComplete runs first so a derived task can return a follow-up. If
        // isNotReadyToComplete is set, it is cleared and the call returns without notifying or
        // removal, so the next Complete call finishes the task; after that OnComplete fires, then
        // RemoveTask runs unless the task is permanent.
        EntityAITask nextInChain = ProcessComplete();
        executing = false;
        // if we're local to this task, not in the chain, set it and return since we will get back here after processing the chain
        if (isNotReadyToComplete)
        {
            isNotReadyToComplete = false;
            return;
        }
		if(OnComplete != null)
		{
            OnComplete(this, nextInChain);
		}
        // tasks set as permanent will never be removed
		if(!permanentTask)
		{
			parentAI.RemoveTask(this);
		}
    }

    // return parameter indicates a new task that is ready to process right away
    protected virtual EntityAITask ProcessComplete()
    {
        // Default: no chained task.
        return null;
    }

    // called when the current task is ended because of some kind of interruption
    public virtual void DoHaltCleanup()
    {
    }

    // frees managed memory again
    public virtual void Destroy()
    {
    }

    // called when a task is activated on a particular EntityAI; can be overridden if something needs to be done post process (usually doesn't matter)
    public virtual void OnActivate() 
    { 
    }

    public virtual void CancelAction()
    {
    }



    protected EntityAI parentAI;
    public int taskType;
    public int priority;
    /// <summary>
    /// When true, AddTask keeps the task's own priority instead of the parameter.
    /// </summary>
    public bool overridePriority;
    public bool permanentTask;
    public bool executing;
    /// <summary>
    /// A blocking task wins the frame even when its Process returns false.
    /// </summary>
    public bool blocking;
    public bool isNotReadyToComplete;
    protected bool ignoreIdleTimers;
    /// <summary>
    /// Set when another task or a stop halts this one, and cleared when it next claims a frame.
    /// </summary>
    public bool wasHalted;
    public EntityAI.State state;
    private bool isFlaggedForDeletion;
    protected bool isPlayerTask;

    protected class AStarNode
    {
        public int x = -1;
        public int y = -1;
    };
};

// Idle task
public class EntityAITask_Idle : EntityAITask
{
    public EntityAITask_Idle(EntityAI ai, float idleTime = 0) : base(ai)
    {
        taskType = AITask.idle;
        // Runs even during the idle wait; an idleTime of 0 means the task never completes by
        // itself.
        ignoreIdleTimers = true;
        if (idleTime != 0.0f)
        {
            completionTime = Time.time + idleTime;
        }
    }

    public override string GetDescription()
    {
        return (string.Format("Idling"));
    }

    /// <summary>
    /// Always returns true, so it claims every frame it reaches and lower-priority tasks never run
    /// while it exists.
    /// </summary>
    public override bool Process()
    {
        // process here if we need to; check if we've timed out
        if (completionTime != 0.0f && Time.time > completionTime)
        {
            Complete();
        }
        return (true);
    }

    /// <summary>
    /// Gives an open-ended task a deadline seconds from now, or pushes an existing one back.
    /// Example: completionTime 15 plus 5 gives 20.
    /// </summary>
    public void AddIdleTime(float seconds)
    {
        if (completionTime == 0.0f)
        {
            completionTime = Time.time + seconds;
        }
        else
        {
            completionTime += seconds;
        }
    }

    /// <summary>
    /// 0 means no timeout.
    /// </summary>
    protected float completionTime;
}
