/*
 * Serializable pair of a boss ability and its selection weight, defaulting to 1.
 */
using UnityEngine;

[System.Serializable]
public class BossRandomAbility
{
    public BossAbility ability;
    public float weight = 1;
}
