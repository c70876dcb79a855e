/*
 * Makes the parent panic by giving its AI an EntityAITask_Panic, unless the parent is mechanical.
 * On the first processed tick, CounterReact runs once, and CounterConstructor supplies its panic
 * effect with parent and caster swapped. SpreadingClone builds the same effect on another entity.
 * Destroy removes AI tasks through RemoveAllTasks before the base teardown.
 */
using UnityEngine;

public class SE_Panic : StatusEffect {
	
	public SE_Panic(GameEntity parent, GameEntity caster) : base(parent,caster) {
        timeSinceStartup = 0.0f;
		
		effectType = StatusEffectType.panic;
		
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_Panic";
		
		statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,true,false,false,false,false,false,false,false,false,false);
		
		statusEffectName = Language.GetTranslationByOriginal("Panicking");
		statusEffectDescription = Language.GetTranslationByOriginal("Character runs around without control.");
		
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.fearIndicatorPrefab;
		
		
		// Mechanical entities still carry the effect and its icon, but get no panic task.
		if (!parent.IsType(GameEntityType.mechanical)) parent.ai.AddTask(new EntityAITask_Panic(parent.ai),100);
	}
	
	protected override StatusEffect CounterConstructor() {
		// The new panic lands on the original caster, with this effect's parent as its caster.
		return new SE_Panic(caster, parentEntity);
	}
	
	public override void Process() {
		if (toBeRemoved) return;

        base.Process();
		
		// The flag limits the counter-reaction to a single tick instead of every frame.
		if (!hasCounterReacted) {
			CounterReact();
			hasCounterReacted = true;
		}
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster) {
		return new SE_Panic(randomEntity, caster);
	}

	public override void Destroy() {
		parentEntity.ai.RemoveAllTasks(9);
        base.Destroy();
	}

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_Panic(parent, caster);
    }
}
