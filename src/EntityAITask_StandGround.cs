/*
 * Makes an entity attack while holding its position. The constructor sets holdPosition, and taking
 * damage or a melee target within 1.5 clears it, after which the inherited attack logic may chase.
 * When the task is destroyed and the entity is alive, a move back to where the task began is
 * queued after a delay.
 */
using UnityEngine;

public class EntityAITask_StandGround : EntityAITask_ProcessAttack
{
  private Vector3 originalPosition;

  public EntityAITask_StandGround(EntityAI ai)
      : base(ai) {
    taskType = AITask.standGround;
    permanentTask = true;
    entity = (GameEntity)parentAI.entity;

    entity.SetState(Entity.State.holdPosition, true);
    // The base constructor already set entity; this reassigns it to the parent AI's entity.
    entity.OnEntityDamage += OnEntityDamage;

    originalPosition = entity.transform.position;
  }

  private void OnEntityDamage(Entity entity, Entity attacker, Weapon weapon,
                              float damage, DamageType type, bool reflectedDamage) {
    entity.SetState(Entity.State.holdPosition, false);
  }

  public override bool Process() {
    // A melee entity within 1.5 of its target drops the hold, so it can step in and strike.
    if (entity.weapon.actualStats.baseStats.isMelee && targetEntity != null && Vector2.Distance(entity.transform.position, targetEntity.transform.position) < 1.5f && entity.GetState(Entity.State.holdPosition)) {
      entity.SetState(Entity.State.holdPosition, false);
    }

    return base.Process();
  }

  public override void Destroy() {
    if (!entity.dead) {
      // The return move is built now but added to the AI only after Utils.ExecuteAfter's delay of
      // 1, at priority 10.
      var task = new EntityAITask_Move(entity.ai, 0.0f, 0.0f);
      task.SetTargetPosition(originalPosition, true);
      Utils.ExecuteAfter(() => {
        entity.ai.AddTask(task, 10, true);
      }, 1);
    }
    base.Destroy();
  }
}
