/*
 * Keeps status effects in insertion order up to a fixed capacity, and evicts the oldest when a new
 * one arrives at capacity.
 */
using System.Collections.Generic;

public class StatusEffectStackContainer {
	private List<StatusEffect> stack;
	/// <summary>
	/// With a capacity of 0 or less, each add evicts first, so the list settles at one entry.
	/// </summary>
	private int stackSize;

	public StatusEffectStackContainer(int maxStackSize, GameEntity parent) {
		this.stack = new List<StatusEffect>();
		this.stackSize = maxStackSize;
	}

	public int currentStackSize {
		get {
			return this.stack.Count;
		}
	}

	public void AddToStack(StatusEffect effect) {
		if (this.stack.Count < this.stackSize) {
			this.stack.Add(effect);
		} else {
			// Adds append to the end, so index 0 is the oldest; a full stack of A, B, C plus D
			// becomes B, C, D.
			RemoveOldestFromStack();
			this.stack.Add(effect);
		}
	}

	public void RemoveOldestFromStack() {
		if (this.stack.Count > 0) {
			this.stack.RemoveAt(0);
		}
	}
}
