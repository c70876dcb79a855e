/*
 * Base for passive abilities that hold a status effect of the given type, with off and on modes;
 * it counts as active whenever its mode is not off.
 */
using UnityEngine;

public abstract class EnemyAbility_FrontalAoeAssault <SEType> : EnemyAbilityHandler where SEType: StatusEffect
{
	public const byte ToolModeOff = 0;
	public const byte ToolModeOn = 1;

	protected SEType statusEffect;

	public EnemyAbility_FrontalAoeAssault(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		
		isPassive = true;
		
		toolModeList.Add(ToolModeOff);
		toolModeList.Add(ToolModeOn);
	}

	public override bool active
	{
		get { return (toolMode != ToolModeOff); }
	}
}
