/*
 * Concrete conditions for random events, each answering HasBeenMet and each Clone building a fresh
 * instance from the template's parameters before CloneFrom binds it to an event. Some poll game
 * state on every call, such as reputation, crew weapons, distress, hatches or tutorial flags.
 * Others have Clone subscribe the new instance's handler to a static event. The handler stores
 * what the callback reports, in most cases only after Activate, and HasBeenMet then consumes or
 * latches it. Only clones subscribe, and their registered flag tells the finalizer to unsubscribe.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class EventCondition_FactionReputationLowerThan : EventCondition
{
	private Faction faction;
	private float value;

	public EventCondition_FactionReputationLowerThan(Faction factionToCheck, float compare)
	{
		this.faction = factionToCheck;
		this.value = compare;
	}

	public override bool HasBeenMet()
	{
		// Equality counts as met, so a reputation of 10 against a value of 10 passes.
		return(GameManager.instance.ship.GetReputation(faction, false) <= value);
	}

	/// <summary>
	/// The clone is rebuilt from the constructor arguments rather than copied. CloneFrom then adds
	/// the event binding and the optional flag, so isActivated starts false on every clone.
	/// </summary>
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_FactionReputationLowerThan newObj = new EventCondition_FactionReputationLowerThan(
			this.faction, this.value);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_FactionReputationGreaterThan : EventCondition
{
	private Faction faction;
	private float value;

	public EventCondition_FactionReputationGreaterThan(Faction factionToCheck, float compare)
	{
		this.faction = factionToCheck;
		this.value = compare;
	}

	public override bool HasBeenMet()
	{
		// The comparison is strict, so a reputation equal to the value fails here but passes the
		// LowerThan check with the same value.
		return(GameManager.instance.ship.GetReputation(faction, false) > value);
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_FactionReputationGreaterThan newObj = new EventCondition_FactionReputationGreaterThan(
			this.faction, this.value);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_InteractWithNPC : EventCondition
{
	/// <summary>
	/// Event-local ID, resolved through the event on each poll rather than held as an entity
	/// reference.
	/// </summary>
	private string entity;

	private bool registered = false;
	/// <summary>
	/// Last NPC reported by the interaction callback while activated. A second interaction before
	/// the next poll overwrites it.
	/// </summary>
	private GameEntity interactEntity;

	public EventCondition_InteractWithNPC(string entityID)
	{
		this.entity = entityID;
	}

	/// <summary>
	/// Removes the static subscription that Clone added. Templates never subscribed, which is why
	/// the registered guard is needed.
	/// </summary>
	~EventCondition_InteractWithNPC()
	{
		if(registered)
			NPC.OnInteractWithNPC -= OnInteractWithNPC;
	}

	public override bool HasBeenMet()
	{
		if(interactEntity != null)
		{
			Entity eventEntity = randomEvent.GetEntityByEventID(entity);

			// The stored interaction is cleared before comparing. A wrong NPC is discarded, and a
			// match reports true on this poll only.
			Entity actualEntity = interactEntity;
			interactEntity = null;

			if(eventEntity == actualEntity)
				return true;
		}

		return false;
	}

	private void OnInteractWithNPC(GameEntity npc)
	{
		// Interactions that happen before Activate are ignored and cannot satisfy a later poll.
		if(isActivated)
			interactEntity = npc;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_InteractWithNPC newObj = new EventCondition_InteractWithNPC(this.entity);
		newObj.CloneFrom(this, myEvent);
		// Each event's clone gets its own subscription to the shared static event. Setting
		// registered here lets the finalizer undo it.
		newObj.registered = true;
		NPC.OnInteractWithNPC += newObj.OnInteractWithNPC;
		return newObj;
	}
}

/// <summary>
/// Uses the same consume-on-poll pattern as the interaction condition, driven by click
/// notifications instead.
/// </summary>
public class EventCondition_NPCClicked : EventCondition
{
	private string entity;

	private bool registered = false;
	private GameEntity interactEntity;

	public EventCondition_NPCClicked(string entityID)
	{
		this.entity = entityID;
	}

	~EventCondition_NPCClicked()
	{
		if(registered)
			NPC.OnNPCClicked -= OnNPCClicked;
	}

	public override bool HasBeenMet()
	{
		if(interactEntity != null)
		{
			Entity eventEntity = randomEvent.GetEntityByEventID(entity);

			Entity actualEntity = interactEntity;
			interactEntity = null;

			if(eventEntity == actualEntity)
				return true;
		}

		return false;
	}

	private void OnNPCClicked(GameEntity npc)
	{
		if(isActivated)
			interactEntity = npc;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_NPCClicked newObj = new EventCondition_NPCClicked(this.entity);
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		NPC.OnNPCClicked += newObj.OnNPCClicked;
		return newObj;
	}
}

public class EventCondition_CrewHasRangedWeapon : EventCondition
{
	public EventCondition_CrewHasRangedWeapon()
	{}

	public override bool HasBeenMet()
	{
		// Dead crew are skipped, and one living member whose weapon is not melee is enough. An
		// empty crew gives false.
		foreach(Character c in LandingPartyHandler.instance.crew)
		{
			if(!c.dead && !c.weapon.actualStats.baseStats.isMelee)
				return true;
		}

		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_CrewHasRangedWeapon newObj = new EventCondition_CrewHasRangedWeapon();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_CrewIsMeleeOnly : EventCondition
{
	public EventCondition_CrewIsMeleeOnly()
	{}

	public override bool HasBeenMet()
	{
		// This is the inverse of the ranged check, so an empty or all-dead crew counts as melee
		// only and gives true.
		foreach(Character c in LandingPartyHandler.instance.crew)
		{
			if(!c.dead && !c.weapon.actualStats.baseStats.isMelee)
				return false;
		}

		return true;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_CrewIsMeleeOnly newObj = new EventCondition_CrewIsMeleeOnly();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_ConversationEnd : EventCondition
{
	private string trigger;
	private bool consumeOnTrigger;
	
	/// <summary>
	/// consumeOnTrigger is passed to the conversation manager on every poll together with this
	/// event. How an outcome is matched or consumed is decided there.
	/// </summary>
	public EventCondition_ConversationEnd(string conversationOutcome, bool consumeOnTrigger = true)
	{
		this.trigger = conversationOutcome;
		this.consumeOnTrigger = consumeOnTrigger;
	}
	
	public override bool HasBeenMet()
	{
		if(ConversationManager.instance.HasConversationEndedWithOutcome(this.randomEvent, this.trigger, 
			consumeOnTrigger))
		{
			return true;
		}
		
		return false;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_ConversationEnd newObj = new EventCondition_ConversationEnd(this.trigger,
			this.consumeOnTrigger);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_ConversationActive : EventCondition
{
	private bool active;
	
	public EventCondition_ConversationActive(bool isActive)
	{
		this.active = isActive;
	}
	
	public override bool HasBeenMet()
	{
		// Met when whether a conversation is running equals the requested flag. With isActive
		// false, it is met while no conversation runs.
		return(ConversationManager.instance.HasConversation == active);
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_ConversationActive newObj = new EventCondition_ConversationActive(this.active);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_QuestVarEquals : EventCondition
{
	private string variable;
	private int value;

	public EventCondition_QuestVarEquals(string varName, int varValue)
	{
		this.variable = varName;
		this.value = varValue;
	}

	public override bool HasBeenMet()
	{
		// With no variable name or no quest on the event, the condition is not met.
		if(variable != null && randomEvent.quest != null)
		{
			EventQuest.QuestVar q = randomEvent.quest.GetVariableData(variable);

			int targetValue = this.value;
			// A target of zero stands for the variable's maxValue. With value 0 and maxValue 3,
			// only a current value of 3 passes. A missing variable keeps target 0 and reads as 0,
			// so a zero target on a missing variable passes.
			if(targetValue == 0 && q != null)
				targetValue = q.maxValue;

			int actualValue = (q != null) ? q.value : 0;
			return (actualValue == targetValue);
		}
		else
		{
			return false;
		}
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_QuestVarEquals newObj = new EventCondition_QuestVarEquals(this.variable, this.value);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_PressurePlatePressed : EventCondition
{
	private string plateID;

	public EventCondition_PressurePlatePressed(string ID)
	{
		this.plateID = ID;
	}

	public override bool HasBeenMet()
	{
		// Only the presence of the plate ID in the shared static collection is checked. Nothing is
		// removed, so the result stays true while the key remains.
		if(PressurePlateElement.pressedPlates.ContainsKey(plateID))
			return true;
		else
			return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_PressurePlatePressed newObj = new EventCondition_PressurePlatePressed(this.plateID);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_UseRoomControl : EventCondition
{
	private string controlIdentifier;

	private bool registered = false;
	private RoomControl usedControl;

	public EventCondition_UseRoomControl(string controlID)
	{
		this.controlIdentifier = controlID;
	}

	~EventCondition_UseRoomControl()
	{
		if(registered)
			RoomControl.OnUse -= OnUseRoomControl;
	}

	public override bool HasBeenMet()
	{
		// The pending control is cleared before the lookup, so each use is judged once. It matches
		// only if the event room's object with this ID carries that same RoomControl component.
		if(usedControl != null)
		{
			RoomControl control = usedControl;
			usedControl = null;

			GameObject go = randomEvent.eventRoom.FindEventObjectByID(controlIdentifier);
			if(go != null)
			{
				RoomControl roomControl = go.GetComponent<RoomControl>();
				if(roomControl == control)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only which control was used matters; the using entity is not considered.
	/// </summary>
	private void OnUseRoomControl(RoomControl control, Entity user)
	{
		if(isActivated)
			usedControl = control;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_UseRoomControl newObj = new EventCondition_UseRoomControl(this.controlIdentifier);
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		RoomControl.OnUse += newObj.OnUseRoomControl;
		return newObj;
	}
}

public class EventCondition_PickupQuestItem : EventCondition
{
	private string itemBaseName;

	private bool registered = false;
	private InventoryItem collectedItem;

	public EventCondition_PickupQuestItem(string itemName)
	{
		this.itemBaseName = itemName;
	}

	~EventCondition_PickupQuestItem()
	{
		if(registered)
			ItemTag.OnCollectQuestItem -= OnCollectItem;
	}

	public override bool HasBeenMet()
	{
		if(collectedItem != null)
		{
			InventoryItem item = collectedItem;
			collectedItem = null;

			// A null item name accepts any quest item; otherwise base names must match exactly.
			// The stored pickup is consumed either way.
			if(itemBaseName == null || itemBaseName == item.baseName)
				return true;
		}
		
		return false;
	}

	private void OnCollectItem(InventoryItem item)
	{
		// This handler has no isActivated check, so a pickup reported before activation can
		// satisfy the next poll.
		collectedItem = item;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_PickupQuestItem newObj = new EventCondition_PickupQuestItem(this.itemBaseName);
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		ItemTag.OnCollectQuestItem += newObj.OnCollectItem;
		return newObj;
	}
}

public class EventCondition_EntityHealthLessThan : EventCondition
{
	private string entityID;
	private float health;

	public EventCondition_EntityHealthLessThan(string entityIdentifier, float triggerHealth)
	{
		this.entityID = entityIdentifier;
		this.health = triggerHealth;
	}

	public override bool HasBeenMet()
	{
		GameEntity entity = randomEvent.GetEntityByEventID(this.entityID) as GameEntity;
		// An unresolved ID, a non-GameEntity or missing stats reads as not met.
		if(entity == null || entity.actualStatics == null)
			return false;
		
		// The comparison is inclusive, so a threshold of 0.5 passes an entity at exactly 0.5
		// relative health.
		return (entity.actualStatics.relativeHealth <= this.health);
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_EntityHealthLessThan newObj = 
			new EventCondition_EntityHealthLessThan(this.entityID, this.health);
		newObj.CloneFrom(this, myEvent);
		return newObj;;
	}
}
public class EventCondition_EntityHealthAt : EventCondition
{
	private string entityID;
	private float HealthPrc;

	public EventCondition_EntityHealthAt(string entityIdentifier, float HealthPrc)
	{
		this.entityID = entityIdentifier;
		this.HealthPrc = HealthPrc;
	}

	public override bool HasBeenMet()
	{
		GameEntity entity = randomEvent.GetEntityByEventID(this.entityID) as GameEntity;
		if(entity == null)
			return false;

		// There is a tolerance of 0.02 either side. With HealthPrc 0.5, relative health from about
		// 0.48 to 0.52 passes.
		return (Mathf.Abs(entity.actualStatics.relativeHealth - this.HealthPrc) <= 0.02f);
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_EntityHealthAt newObj = new EventCondition_EntityHealthAt(this.entityID, this.HealthPrc);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}
public class EventCondition_AllStagesExecuted : EventCondition
{
	private string entityID;
	private float health;

	public EventCondition_AllStagesExecuted()
	{
	}
	public override bool HasBeenMet()
	{
		// The condition keeps no state of its own and reads the flag the event maintains.
		return this.randomEvent.stagesExecuted;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_AllStagesExecuted newObj = new EventCondition_AllStagesExecuted();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_InteractWithObject : EventCondition
{
	private string controlIdentifier;

	public EventCondition_InteractWithObject(string controlID)
	{
		this.controlIdentifier = controlID;
	}

	//HORRIBLY FLAWED DONT EVEN USE
	public override bool HasBeenMet()
	{
		GameObject go = randomEvent.eventRoom.FindEventObjectByID(controlIdentifier);
		if(go != null)
		{			
		}
		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_InteractWithObject newObj = new EventCondition_InteractWithObject(this.controlIdentifier);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_StatusEffectRemoved : EventCondition
{
	private string entityID;
	private string effectTypeName;
	private StatusEffectType effectType;
	private bool wasBioscanned;

	private bool registered = false;
	private StatusEffect removedStatusEffect;
	private bool removedStatusEffectWasBioscanned = false;

	public EventCondition_StatusEffectRemoved(string entity, string effect, bool bioscanned)
	{
		this.entityID = entity;
		this.effectTypeName = effect;
		// The effect type is parsed once from its name. The name is kept so that Clone can rerun
		// this constructor.
		this.effectType = StatusEffect.ParseEffectType(effect);
		this.wasBioscanned = bioscanned;
	}

	~EventCondition_StatusEffectRemoved()
	{
		if(registered)
			StatusEffect.OnRemove -= OnRemoveStatusEffect;
	}

	public override bool HasBeenMet()
	{
		// The last removal stays stored, so a match keeps returning true until a later removal
		// replaces it.
		if(removedStatusEffect != null)
		{
			// When wasBioscanned is set, only removals reported as bioscanned count; otherwise
			// either kind counts.
			if(removedStatusEffect.type == effectType && 
			   (!wasBioscanned || removedStatusEffectWasBioscanned))
			{
				// "any" accepts every entity and "crew" any non-NPC owner. Other IDs, including
				// those two when they do not match, fall through to event lookup and a reference
				// comparison.
				if(entityID == "any")
					return true;

				if(entityID == "crew" && !removedStatusEffect.parentGameEntity.isNPC)
					return true;

				GameEntity entity = randomEvent.GetEntityByEventID(this.entityID) as GameEntity;
				if(entity == removedStatusEffect.parentGameEntity)
					return true;
			}
		}

		return false;
	}

	void OnRemoveStatusEffect(StatusEffect effect, bool bioscanned)
	{
		if(isActivated)
		{
			removedStatusEffect = effect;
			removedStatusEffectWasBioscanned = bioscanned;
		}
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_StatusEffectRemoved newObj = new EventCondition_StatusEffectRemoved(
			entityID, effectTypeName, wasBioscanned);
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		StatusEffect.OnRemove += newObj.OnRemoveStatusEffect;
		return newObj;
	}
}

public class EventCondition_WaveTimerExpired : EventCondition
{
	/// <summary>
	/// Latched by the handler and never reset here.
	/// </summary>
	private bool triggered = false;
	private bool registered = false;
	
	public EventCondition_WaveTimerExpired()
	{
	}
	
	~EventCondition_WaveTimerExpired()
	{
		if(registered) RandomEvent.OnWaveTimerExpired -= OnWaveTimerExpired;
	}
	
	public override bool HasBeenMet()
	{
		// Once the wave timer fires while the condition is activated, every later poll returns
		// true.
		if(triggered) {
			return true;
		}
		return false;
	}
	
	void OnWaveTimerExpired()
	{
		if(isActivated)
			triggered = true;
    }
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_WaveTimerExpired newObj = new EventCondition_WaveTimerExpired();
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		RandomEvent.OnWaveTimerExpired += newObj.OnWaveTimerExpired;
		return newObj;
	}
}

public class EventCondition_Tutorial_PausedAndSelected : EventCondition
{
	public EventCondition_Tutorial_PausedAndSelected()
	{}
	
	public override bool HasBeenMet()
	{
		// Both tutorial flags must be set; either one alone is not enough.
		if(TutorialManager.instance.hasPausedTheGame &&
		   TutorialManager.instance.hasSelectedDifferentCharacter)
			return true;
		else return false;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_Tutorial_PausedAndSelected newObj = new EventCondition_Tutorial_PausedAndSelected();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_Tutorial_FormationChanged : EventCondition
{
	public EventCondition_Tutorial_FormationChanged()
	{}
	
	public override bool HasBeenMet()
	{
		return TutorialManager.instance.hasChangedFormation;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_Tutorial_FormationChanged newObj = new EventCondition_Tutorial_FormationChanged();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_Tutorial_ChangedCrewPos : EventCondition
{
	public EventCondition_Tutorial_ChangedCrewPos()
	{}
	
	public override bool HasBeenMet()
	{
		return TutorialManager.instance.hasChangedCrewPosition;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_Tutorial_ChangedCrewPos newObj = new EventCondition_Tutorial_ChangedCrewPos();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_Tutorial_Flag_State : EventCondition
{
	private string flag = string.Empty;
	private bool state;

	public EventCondition_Tutorial_Flag_State (string flag, bool state)
	{
		this.flag = flag;
		this.state = state;
	}

	public override bool HasBeenMet ()
	{
		// Only the one flag name in this switch is recognized, and any other name is never met.
		switch(this.flag)
		{
		case "hasDevicesBeenReplicated":
            // With state false, the condition is met while the devices have not been replicated.
            return (TutorialManager.instance.hasDevicesBeenReplicated == this.state);
		default:
			return false;
		}
    }

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_Tutorial_Flag_State newObj = new EventCondition_Tutorial_Flag_State (this.flag,
			this.state);
		newObj.CloneFrom (this, myEvent);
		return newObj;
	}
}

public class EventCondition_LowOnMatter : EventCondition
{
	public EventCondition_LowOnMatter()
	{}

	public override bool HasBeenMet()
	{
		// Mirrors the global distress state on every poll, so it turns false again once the matter
		// distress ends.
		return (GameManager.instance.IsDistressInProgress(DistressType.matter));
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_LowOnMatter newObj = new EventCondition_LowOnMatter();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_LowOnFuel : EventCondition
{
	public EventCondition_LowOnFuel()
	{}

	public override bool HasBeenMet()
	{
		return (GameManager.instance.IsDistressInProgress(DistressType.fuel));
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_LowOnFuel newObj = new EventCondition_LowOnFuel();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_NoDistress : EventCondition
{
	public EventCondition_NoDistress()
	{}

	public override bool HasBeenMet()
	{
		// Met only when neither fuel nor matter distress is in progress, that is, when both the
		// LowOnFuel and LowOnMatter conditions would fail.
		return (!GameManager.instance.IsDistressInProgress(DistressType.fuel)
		        && !GameManager.instance.IsDistressInProgress(DistressType.matter));
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_NoDistress newObj = new EventCondition_NoDistress();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_EntityDamaged : EventCondition
{
	private bool triggered = false;
	private bool registered = false;
	private string entityID;
	/// <summary>
	/// Most recent entity reported by the global damage callback. It stops changing once triggered
	/// is set.
	/// </summary>
	private Entity damagedEntityFromCallback;
	
	public EventCondition_EntityDamaged(string entityID)
	{
		this.entityID = entityID;
	}
	
	~EventCondition_EntityDamaged()
	{
		if(registered)
		{
			Entity.GlobalOnEntityDamaged -= OnEntityDamaged;
		}
	}
	
	public override bool HasBeenMet()
	{
		// The ID is resolved on each poll. If it does not resolve, the condition is not met even
		// if damage was recorded.
		GameEntity entity = randomEvent.GetEntityByEventID(this.entityID) as GameEntity;
		if(entity == null)
			return false;

		// A match sets triggered, which stops the handler from overwriting the stored entity. The
		// condition then keeps returning true while the ID still resolves.
		if(damagedEntityFromCallback != null && entity == damagedEntityFromCallback)
		{
			triggered = true;
			return true;
		}
		return false;
	}
	
	void OnEntityDamaged(Entity damagedEntity)
	{
		// Damage is recorded regardless of isActivated; only the triggered latch stops updates.
		if(!triggered)
			damagedEntityFromCallback = damagedEntity;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_EntityDamaged newObj = new EventCondition_EntityDamaged(this.entityID);
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		Entity.GlobalOnEntityDamaged += newObj.OnEntityDamaged;
		return newObj;
	}
}

public class EventCondition_AllCollectiblesCollected : EventCondition
{
	public EventCondition_AllCollectiblesCollected()
	{
	}
	
	public override bool HasBeenMet()
	{
		if(randomEvent.itemHandler == null)
			return true;	// Technically, there aren't any items to collect

		// The collection state is read from the event's item handler on each poll.
		return (randomEvent.itemHandler.HaveAllItemsBeenCollected());
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_AllCollectiblesCollected newObj = new EventCondition_AllCollectiblesCollected();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_CritterDeath : EventCondition
{
	private bool triggered = false;
	private bool registered = false;
	
	public EventCondition_CritterDeath()
	{
        
	}
	
	~EventCondition_CritterDeath()
	{
		if(registered) Entity.GlobalOnEntityDeath -= OnEntityDeath;
	}
	
	public override bool HasBeenMet()
	{
		// The flag is consumed on read. Several critter deaths between polls still produce just
		// one true, and the next poll returns false.
		if(triggered) {
			triggered = false;
			return true;
		}
		return false;
	}
	
	void OnEntityDeath(Entity entity)
	{
		// Non-critter deaths and deaths before Activate are ignored.
		if(isActivated && entity.isCritter) 
			triggered = true;
	}
	
	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_CritterDeath newObj = new EventCondition_CritterDeath();
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		Entity.GlobalOnEntityDeath += newObj.OnEntityDeath;
		return newObj;
	}
}

public class EventCondition_OtherRoomsCompleted : EventCondition
{
	public EventCondition_OtherRoomsCompleted()
	{}

	public override bool HasBeenMet()
	{
		IMap map = randomEvent.eventRoom.parentMap;
		foreach(Room r in map.rooms)
		{
			// Secret rooms and the event's own room are exempt, and any other room with an
			// uncompleted random event blocks the condition. A map with no other rooms passes.
			if(!r.IsRandomEventCompleted() && !r.secretRoom && r != randomEvent.eventRoom)
				return false;
		}

		return true;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_OtherRoomsCompleted newObj = new EventCondition_OtherRoomsCompleted();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_AllSamplesCollected : EventCondition
{
	public EventCondition_AllSamplesCollected()
	{}

	public override bool HasBeenMet()
	{
		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_AllSamplesCollected newObj = new EventCondition_AllSamplesCollected();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_BountyTargetEliminated : EventCondition
{
	public EventCondition_BountyTargetEliminated()
	{}

	public override bool HasBeenMet()
	{
		// Met once the item handler has a bounty target and that target is dead.
		if(randomEvent.itemHandler.bountyTarget != null && randomEvent.itemHandler.bountyTarget.dead)
			return true;

		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_BountyTargetEliminated newObj = new EventCondition_BountyTargetEliminated();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_EnemyTargetsEliminated : EventCondition
{
	public EventCondition_EnemyTargetsEliminated()
	{}

	public override bool HasBeenMet()
	{
		// Only map-quest events qualify, and the target list comes from the current map's quest
		// rather than from this event.
		if(randomEvent.mapQuest)
		{
			MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

			// Any tuple whose Item3 is below its Item2 blocks the condition, for example Item2 3
			// with Item3 2. An empty list passes.
			foreach(Tuple<EntityStats, int, int> killTarget in quest.killTargets)
			{
				// If all kill targets have not been eliminated, return false
				if(killTarget.Item3 < killTarget.Item2)
					return false;
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_EnemyTargetsEliminated newObj = new EventCondition_EnemyTargetsEliminated();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_PrisonersRescued : EventCondition
{
	private bool registered = false;
	private bool prisonersWereRescued = false;

	public EventCondition_PrisonersRescued()
	{}

	// Event that can be invoked now
	private static event System.Action<Room> OnTrigger;
	/// <summary>
	/// The private static event is shared by every instance. Each subscribed clone receives the
	/// room and filters it against its own event room.
	/// </summary>
	public static void TriggerCondition(Room eventRoom)
	{
		if(OnTrigger != null)
			OnTrigger(eventRoom);
	}

	~EventCondition_PrisonersRescued()
	{
		if(registered)
			OnTrigger -= OnPrisonersRescued;
	}

	public override bool HasBeenMet()
	{
		return prisonersWereRescued;
	}

	private void OnPrisonersRescued(Room eventRoom)
	{
		// Sets the latch and unsubscribes, so later triggers are ignored. Removing the handler
		// while the event is being raised does not affect the current raise, because the
		// invocation list is fixed when the event is invoked. Clearing registered keeps the
		// finalizer from removing it again.
		if(isActivated && eventRoom == randomEvent.eventRoom)
		{
			prisonersWereRescued = true;
			OnTrigger -= OnPrisonersRescued;
			registered = false;

			// The objective text refresh is scheduled through Utils.ExecuteAfter with 0.1 rather
			// than run inside this handler.
			Utils.ExecuteAfter(UpdateQuestObjectiveText, 0.1f);
		}
	}

	private void UpdateQuestObjectiveText()
	{
		MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
		string descriptionText = quest.questDescription + "\n\n";

		// Get the parent quest
		RandomEvent parent = randomEvent.quest.parent;

		int prisonerLocationsCleared = 0;
		int totalPrisonerLocationsCount = 0;

		// Counts completed events among the parent quest's event rooms. Without that collection,
		// both counts stay 0.
		if(parent.questEventRooms != null)
		{
			totalPrisonerLocationsCount = parent.questEventRooms.Count;

			foreach(KeyValuePair<Room, EventData> kv in parent.questEventRooms)
			{
				// If the event is complete, increment count
				if(kv.Key.randomEvent.completed)
					prisonerLocationsCleared++;
			}
		}

		// With 2 of 3 cleared the text is "* Prisoner locations cleared (2/3)". When the counts
		// are equal, including 0/0, the text after the asterisk is wrapped in [s] and [/s].
		bool complete = (prisonerLocationsCleared == totalPrisonerLocationsCount);
		string objectiveText = string.Format("*{0} Prisoner locations cleared ({1}/{2}){3}", complete? "[s]": string.Empty,
			prisonerLocationsCleared, totalPrisonerLocationsCount, complete? "[/s]": string.Empty);

		MessageDisplay.instance.ShowQuestObjective(quest, objectiveText);
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_PrisonersRescued newObj = new EventCondition_PrisonersRescued();
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		OnTrigger += newObj.OnPrisonersRescued;
		return newObj;
	}
}

public class EventCondition_RoomSurveyed : EventCondition
{
	private bool registered = false;
	private bool roomWasSurveyed = false;

	public EventCondition_RoomSurveyed()
	{}

	// Event that can be invoked now
	private static event System.Action<Room> OnTrigger;
	public static void TriggerCondition(Room eventRoom)
	{
		if(OnTrigger != null)
			OnTrigger(eventRoom);
	}

	~EventCondition_RoomSurveyed()
	{
		if(registered)
			OnTrigger -= OnEnvironmentScannerUsed;
	}

	public override bool HasBeenMet()
	{
		return roomWasSurveyed;
	}

	/// <summary>
	/// Uses the same one-shot pattern as the prisoner condition: the first trigger for this event's
	/// room latches the flag and unsubscribes.
	/// </summary>
	private void OnEnvironmentScannerUsed(Room eventRoom)
	{
		if(isActivated && eventRoom == randomEvent.eventRoom)
		{
			roomWasSurveyed = true;
			OnTrigger -= OnEnvironmentScannerUsed;
			registered = false;
		}
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_RoomSurveyed newObj = new EventCondition_RoomSurveyed();
		newObj.CloneFrom(this, myEvent);
		newObj.registered = true;
		OnTrigger += newObj.OnEnvironmentScannerUsed;
		return newObj;
	}
}

public class EventCondition_AllHatchesOpen : EventCondition
{
	private RoomHatch.Type hatchType;
	private bool onlyOccupied;

	public EventCondition_AllHatchesOpen(RoomHatch.Type hatchType, bool onlyOccupied)
	{
		this.hatchType = hatchType;
		this.onlyOccupied = onlyOccupied;
	}

	public override bool HasBeenMet()
	{
		List<RoomHatch> hatches = randomEvent.eventRoom.hatches.GetHatches(hatchType, null);
		foreach(RoomHatch h in hatches)
		{
			// With onlyOccupied set, unoccupied hatches are skipped. No hatches of the type, or
			// none occupied, passes.
			if(onlyOccupied && !h.IsOccupied())
				continue;

			if(!h.open)
				return false;
		}

		return true;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_AllHatchesOpen newObj = new EventCondition_AllHatchesOpen(this.hatchType, this.onlyOccupied);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_AllHatchesEmpty : EventCondition
{
	private RoomHatch.Type hatchType;

	public EventCondition_AllHatchesEmpty(RoomHatch.Type hatchType)
	{
		this.hatchType = hatchType;
	}

	public override bool HasBeenMet()
	{
		List<RoomHatch> hatches = randomEvent.eventRoom.hatches.GetHatches(hatchType, null);
		foreach(RoomHatch h in hatches)
		{
			// Any occupied hatch of the type fails the condition, and an empty list passes.
			if(h.IsOccupied())
				return false;
		}
		
		return true;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_AllHatchesEmpty newObj = new EventCondition_AllHatchesEmpty(this.hatchType);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_SomeQuestEventCompleted : EventCondition
{
	/// <summary>
	/// Completion count seen on the previous poll. It starts at zero on each clone, because Clone
	/// does not copy it.
	/// </summary>
	private int eventsCompleted;

	public EventCondition_SomeQuestEventCompleted()
	{}

	public override bool HasBeenMet()
	{
		// Won't work if quest reference was never given to this event
		if(randomEvent.quest == null)
			return false;

		int currComp = 0;
		int totalComp = 0;
		
		// Get the parent quest
		RandomEvent parent = randomEvent.quest.parent;
		
		if(parent.questEventRooms != null)
		{
			totalComp = parent.questEventRooms.Count;
			
			foreach(KeyValuePair<Room, EventData> kv in parent.questEventRooms)
			{
				// If the event is complete, increment count
				if(kv.Key.randomEvent.completed)
					currComp++;
			}
		}

		// The condition fires on changes: counts of 0, 1, 1, 2 on successive polls give false,
		// true, false, true. Any change, including a decrease, reports true once.
		if(eventsCompleted != currComp)
		{
			eventsCompleted = currComp;
			return true;
		}

		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_SomeQuestEventCompleted newObj = new EventCondition_SomeQuestEventCompleted();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}

public class EventCondition_SurveyCompleted : EventCondition
{
	public EventCondition_SurveyCompleted()
	{}

	public override bool HasBeenMet()
	{
		return false;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_SurveyCompleted newObj = new EventCondition_SurveyCompleted();
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}
public class EventCondition_FinalBossActive : EventCondition
{
	private bool shouldBeActive;

	public EventCondition_FinalBossActive(bool active)
	{
		shouldBeActive = active;
		// This is the only condition here that sets the room-requirement flag, so TestRoom
		// evaluates it instead of passing. CloneFrom does not copy the flag, and Clone gets it by
		// rerunning this constructor. The check ignores the room and compares the global flag.
		canbeUsedAsRoomRequirement = true;
	}

	public override bool HasBeenMet()
	{
		return GameManager.instance.finalBossActive == this.shouldBeActive;
	}

	public override EventCondition Clone(RandomEvent myEvent)
	{
		EventCondition_FinalBossActive newObj = new EventCondition_FinalBossActive(this.shouldBeActive);
		newObj.CloneFrom(this, myEvent);
		return newObj;
	}
}
