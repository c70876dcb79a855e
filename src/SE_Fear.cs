/*
 * Makes the parent entity panic for a given number of seconds. Activate pushes a panic task onto
 * the entity's AI unless the entity is mechanical, static or a boss enemy. Destroy removes panic
 * tasks again. Process delegates to base.Process and flags removal once the duration has passed.
 * Only the duration is sent over the network.
 */
using UnityEngine;

public class SE_Fear : StatusEffect
{
	public SE_Fear(GameEntity parent, GameEntity caster, float effectDuration) : base(parent, caster)
	{
		this.timeSinceStartup = 0f;
		this.duration = effectDuration;
		this.effectType = StatusEffectType.fear;
		this.effectGlobalStacking = false;
        this.stackAmount = 1;
        this.statusEffectIconName = "SEIcon_Fear";
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            true, false, false, 
            true, false, false, false,
            false, false, false, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Fear");
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Because of uncontrollable fear unit loses the control of his/her own actions for {0}s."), 
                duration.ToString("N0"));
		this.effectPrefab = MonoSingleton<EffectContainer>.instance.fearPrefab;
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.fearIndicatorPrefab;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (base.timeSinceStartup > this.duration)
		{
			this.toBeRemoved = true;
		}
	}

	public override void Activate()
	{
		base.Activate();
		Enemy enemy = this.parentEntity as Enemy;
		// A parent that is not an Enemy casts to null and passes the boss test, so only Enemy
		// bosses are exempt. The task is added with priority 100.
		if (!this.parentEntity.IsType(GameEntityType.mechanical) && !this.parentEntity.isStatic && (enemy == null || enemy.enemyQuality != EnemyQuality.boss))
		{
			this.parentEntity.ai.AddTask(new EntityAITask_Panic(this.parentEntity.ai), 100, false);
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		// Removes every panic task, including any this effect did not add.
		this.parentEntity.ai.RemoveAllTasks(AITask.panic);
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(duration);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float duration_ = p.ReadFloat();
        return new SE_Fear(parent, caster, duration_);
    }
}
