/*
 * The base class for enemy skills. It adds a skill kind, an AI task id that stays -1 when a skill
 * sets none, and an empty Activate hook that skills may override.
 */
using UnityEngine;

/* handler for Enemy's potential special skills. */

public abstract class EnemySkillHandler : ToolUsageHandler
{
    public EnemySkillHandler(GameEntity parent) : base(parent)
    {
    }

    protected EnemySkill enemySkill;
    protected int aiTaskID = -1;
    public int aiTask => aiTaskID;

    public virtual void Activate(GameEntity parent)
    {

    }
}
