/*
 * Drives a shape-shifting enemy toward a monster form as it takes damage. ListenToPain adds each
 * hit to a running total, feeds threat and turns the entity toward its target. It also steps the
 * tool mode through three stages, and in each one SetMode lowers the animator's angry value. Once
 * the total reaches the threshold, ListenToPain calls Use. Use latches a flag that stops further
 * listening, resets angry to 0 and asks an EnemyShapeShifter caster to transform.
 */
using UnityEngine;

public class EnemyAbility_TurnIntoMonster : EnemyAbilityHandler
{
    private const byte ToolModeBegin = 0;
    private const byte ToolModeStage1 = 1;
    private const byte ToolModeStage2 = 2;
    private const byte ToolModeStage3 = 3;

    private float damageThreshold;
    /// <summary>
    /// The sum of all damage passed to ListenToPain since construction. It is never reset.
    /// </summary>
    private float damageWitnessed;

    private float previousDamageEvent;
    /// <summary>
    /// Set in Use and never cleared, so the transformation runs at most once per instance.
    /// </summary>
    private bool turningIntoMonster;

    /// <summary>
    /// The more the ally is injured, the more pain and rage it manifests over time
    /// </summary>
    /// <param name="parent"></param>
    public EnemyAbility_TurnIntoMonster(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        usageType = ToolUsage.enemy_turn_into_monster;
        aiTaskIDs = new int[] { EnemyAITask.turnIntoMonster };

        // The threshold is 75% of max health at construction. For example, 400 max health gives
        // 300, so the stages come at 75, 150 and 225 damage and the change comes at 300.
        damageThreshold = 0.75f * parent.actualStatics.TotalMaxHealth(false);
        // The four modes are added in stage order, and SetMode selects among them.
        toolModeList.Add(ToolModeBegin);
        toolModeList.Add(ToolModeStage1);
        toolModeList.Add(ToolModeStage2);
        toolModeList.Add(ToolModeStage3);
    }

    /// <summary>
    /// Transition
    /// </summary>
    /// <param name="user"></param>
    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, true);
        turningIntoMonster = true;

        EnemyShapeShifter shifter = user as EnemyShapeShifter;

        if (user.entityAnimator != null)
        {
            // Resetting angry to 0 ends the last stage value, which was 30.
            user.entityAnimator.entityAnimator.SetInteger("angry", 0);
        }

        if (shifter != null)
        {
            shifter.TurnIntoSomethingElse();
        }
    }

    /// <summary>
    /// Sets the current mode
    /// </summary>
    /// <param name="mode"></param>
    public override void SetMode(byte mode, bool isSynced = false)
    {
        // Setting the same mode again does nothing, so the base and the animator are only touched
        // on a real change.
        if (mode == toolMode)
            return;

        base.SetMode(mode, isSynced);
        switch (mode)
        {
            case ToolModeBegin:
                break;
            case ToolModeStage1:
                // Each stage sets a lower angry value: 90, then 60, then 30.
                parentEntity.entityAnimator.entityAnimator.SetInteger("angry", 90);
                break;
            case ToolModeStage2:
                parentEntity.entityAnimator.entityAnimator.SetInteger("angry", 60);
                break;
            case ToolModeStage3:
                parentEntity.entityAnimator.entityAnimator.SetInteger("angry", 30);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Wait until the critter is damaged, then checks if it's time to transition
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="attacker"></param>
    /// <param name="damage"></param>
    public void ListenToPain(GameEntity entity, GameEntity attacker, float damage)
    {
        // Once Use has latched turningIntoMonster, further damage is ignored, so Use cannot be
        // triggered twice.
        if (turningIntoMonster)
            return;

        damageWitnessed += damage;
        // The attacker's threat rises by the full damage taken.
        entity.threat.IncreaseThreat(attacker, damage);

        if (entity.target != null)
        {
            entity.TurnTowards(entity.target);
        }

        //keep shifting
        if (toolMode == ToolModeBegin && damageWitnessed >= 0.25f * damageThreshold)
        {
            SetMode(ToolModeStage1);
        }else if (toolMode == ToolModeStage1 && damageWitnessed >= 0.5f * damageThreshold)
        {
            SetMode(ToolModeStage2);
        }
        else if (toolMode == ToolModeStage2 && damageWitnessed >= 0.75f * damageThreshold)
        {
            SetMode(ToolModeStage3);
        }

        //change form it it is damaged enough
        if (damageWitnessed >= damageThreshold)
        {
            Use(parentEntity);
        }
    }
}
