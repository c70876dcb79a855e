/*
 * Gives enemy skills task ids 500 to 508, each with a task that drives the skill through the
 * generic tool tasks. Untargeted skills inherit a permanent task that fetches the skill from the
 * Enemy by type and allows use unless a subclass narrows it. Targeted skills fetch the skill once,
 * cache it as the tool, and aim from half its range out to full range. Concrete classes mostly set
 * an id and a description, and targeted ones use the entity's current target.
 */
using UnityEngine;

public class EnemySkillAITask : EnemyAITask {
	public const int droneHive = 500;
	public const int push = 501;
	public const int pull = 502;
	public const int teleport = 503;
	public const int stasisField = 504;
	public const int turretEngineer = 505;
	public const int absorbShield = 506;
	public const int scare = 507;
	public const int launchMissiles = 508;
}

public abstract class EnemySkillAITask_UseSkill<T> : GameEntityAITask_UseGenericTool where T : EnemySkillHandler {

	protected T skill;
	protected Enemy enemy;

	public EnemySkillAITask_UseSkill(EntityAI ai):base(ai) {
		permanentTask = true;
		// A direct cast, so building one of these tasks for an entity that is not an Enemy throws.
		enemy = (Enemy)entity;
		skill = enemy.GetSkill<T>();
	}

	protected override bool CanUseTool() {
		return true;
	}

	protected override ToolUsageHandler GetTool() {
		// Asks the enemy for the skill on every call instead of returning the skill field filled
		// in the constructor.
		return enemy.GetSkill<T>();
	}
}

public class EnemySkillAITask_DroneHive : EnemySkillAITask_UseSkill<DroneHive> {

	public EnemySkillAITask_DroneHive(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.droneHive;
	}

	public override string GetDescription() { return "Launching drones"; }
	
	protected override bool CanUseTool() {
		// Counts only child entities whose type is drone, so other children do not block
		// launching.
		int childEnts = entity.CountChildEntities(delegate(Entity _e) {
			return ((GameEntity)_e).IsType(GameEntityType.drone);
		});

		// With two drones alive the hive may launch again; at three or more it may not.
		return childEnts < 3;
	}

}


public abstract class EnemySkillAITask_UseSkillOnTarget<T> : GameEntityAITask_UseToolOnTarget<T> where T : EnemySkillHandler {

	public EnemySkillAITask_UseSkillOnTarget(EntityAI ai):base(ai) {}

	protected override ToolUsageHandler GetTool() {
		// Once found, the skill is reused. If the enemy lacks it, tool stays null and the lookup
		// is repeated on the next call.
		if(tool != null) return tool;
		// A non-Enemy entity yields null here instead of an exception.
		Enemy enemy = entity as Enemy;
		if(enemy != null) {
			tool = enemy.GetSkill<T>();
			if(tool != null) {
				// For a skill with range 6, targets are kept between 3 and 6 units away.
				targetDistanceMin = tool.toolRange / 2f;
				targetDistanceMax = tool.toolRange;
			}
			
			return tool;
		}
		return null;
	}

}



public class EnemySkillAITask_Push : EnemySkillAITask_UseSkillOnTarget<Push> {

	public EnemySkillAITask_Push(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.push;
		onlyUseInRange = true;
	}

	/// <summary>
	/// Without a target the text is just "Pushing"; with one, its name is added after a space.
	/// </summary>
	public override string GetDescription() { return "Pushing" + (entity.target!=null?" "+entity.target.stats.entityName:string.Empty); }

	protected override GameEntity GetTarget() {
		// Takes whatever the entity is already targeting instead of choosing by threat.
		return (GameEntity)entity.target;
	}
}

public class EnemySkillAITask_Pull : EnemySkillAITask_UseSkillOnTarget<Pull> {

	public EnemySkillAITask_Pull(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.pull;
		onlyUseInRange = true;
	}

	public override string GetDescription() { return "Pulling" + (entity.target!=null?" "+entity.target.stats.entityName:string.Empty); }

	protected override GameEntity GetTarget() {
		return (GameEntity)entity.target;
	}
}

public class EnemySkillAITask_Teleportation : EnemySkillAITask_UseSkill<Teleportation> {

	public EnemySkillAITask_Teleportation(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.teleport;
	}

	public override string GetDescription() { return "Teleporting"; }
}

public class EnemySkillAITask_StasisField : EnemySkillAITask_UseSkillOnTarget<StasisField> {

	public EnemySkillAITask_StasisField(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.stasisField;
		// Like push and pull, the skill only fires on the current target while it is within range.
		onlyUseInRange = true;
	}

	public override string GetDescription() { return "Activating stasis field"; }

	protected override GameEntity GetTarget() {
		return (GameEntity)entity.target;
	}
}

public class EnemySkillAITask_TurretEngineer : EnemySkillAITask_UseSkill<TurretEngineer> {

	public EnemySkillAITask_TurretEngineer(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.turretEngineer;
	}

	public override string GetDescription() { return "Activating a turret"; }
}

public class EnemySkillAITask_AbsorbShield : EnemySkillAITask_UseSkill<AbsorbShield> {

	public EnemySkillAITask_AbsorbShield(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.absorbShield;
	}

	public override string GetDescription() { return "Activating an absorb shield"; }
}

public class EnemySkillAITask_Scare : EnemySkillAITask_UseSkill<Scary> {

	public EnemySkillAITask_Scare(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.scare;
	}

	public override string GetDescription() { return "Causing fear"; }
}

public class EnemySkillAITask_LaunchMissiles : EnemySkillAITask_UseSkill<MissileVolley> {

	public EnemySkillAITask_LaunchMissiles(EntityAI ai):base(ai) {
		taskType = EnemySkillAITask.launchMissiles;
	}

	public override string GetDescription() { return "Launching missiles"; }
}
