/*
 * Creates entity actions from type names. Parse resolves a name to a Type, IsValidAbility accepts
 * only EntityActionHandler subtypes, and Create builds one for an entity.
 */
using System;
using UnityEngine;

public class EntityActionHandler : ToolUsageHandler {
	public EntityActionHandler(GameEntity parent) : base(parent){
		castBarVisible = false;
	}

	public static EntityActionHandler Create(Type abilityType, GameEntity enemy) {
		if (!IsValidAbility(abilityType)) {
			Debug.LogWarning("Unable to create entity action, action type" + (abilityType != null ? abilityType.Name : string.Empty) + " is not compatible");
			return null;
		}

		try {
			// The subtype needs a constructor that takes the entity; any failure is logged and
			// gives null.
			return System.Activator.CreateInstance(abilityType, enemy) as EntityActionHandler;
		} catch (Exception ex) {
			Debug.LogWarning("Could not instantiate entity action " + abilityType.Name + ": " + ex.Message);
			return null;
		}
	}
	
	public static Type Parse(string abilityName) {
		if (string.IsNullOrEmpty(abilityName))
			return null;

		// Type.GetType resolves plain names only in the calling assembly and the core library;
		// other types need an assembly-qualified name.
		return Type.GetType(abilityName);
	}

	public static bool IsValidAbility(Type abilityType) {
		return abilityType != null && typeof(EntityActionHandler).IsAssignableFrom(abilityType);
	}
}
