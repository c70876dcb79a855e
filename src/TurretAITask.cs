/*
 * Task-type ids for turrets: idle 600, attack 601, attack against air targets 602.
 */
using UnityEngine;

public class TurretAITask : AITask
{
    public const int turretIdle = 600;
    public const int turretAttack = 601;
    public const int turretAttackAir = 602;
}
