/*
 * Deploys one of four bot traps, chosen by the current tool mode, and moves it to the targeted
 * floor spot. SetParent builds the list of selectable modes from the owner's engineer techs. If
 * the saved mode is no longer unlocked, SetParent falls back to the slow field. Use runs the spawn
 * only on the host. The bot count is capped at maxTraps, and the oldest bot is destroyed first.
 * Each bot's OnDestroySelf event removes it from deployedTraps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiBotTool : ToolUsageHandler
{
	/// <summary>
	/// Mode values are stored as bytes in toolModeList and toolMode, and the literal cases in
	/// GetModeName must match them.
	/// </summary>
	public const byte ToolModeSlowField = 0;

	public const byte ToolModeTauntBot = 1;

	public const byte ToolModeHealBot = 2;

	public const byte ToolModeVacuumBot = 3;

	public MultiBotTool(InventoryToolItem tool, GameEntity parent) :
		base(parent)
	{
		cooldownTime = 3f;
		executionTime = 0f;
		range = 2f;
		hasTarget = false;
		useAutomagically = false;
		castBarVisible = false;
		usageType = ToolUsage.multibot;
		parentTool = tool;
	}

	public override string GetModeName(int mode)
	{
		// Texts have no postfix, i.e. "Taunt Bot" is enough, no need to write "Taunt Bot Mode"
		switch (mode)
		{
			// Matches ToolModeSlowField; unknown modes fall through to the base name.
			case 0:
				return Language.GetTranslationByOriginal("Slow Field");
			case 1:
				return Language.GetTranslationByOriginal("Taunt Bot");
			case 2:
				return Language.GetTranslationByOriginal("Healing Bot");
			case 3:
				return Language.GetTranslationByOriginal("Vacuum Bot");
			default:
				return base.GetModeName(mode);
		}
	}

	public override string GetModeDescription(int mode)
	{
		string modeString = string.Empty;

		const string kTextSlowFieldDescription = "Slow field bot (slows down nearby enemies)";
		const string kTextTauntBotDescription = "Taunt bot (taunts nearby enemies into attacking the bot)";
		const string kTextHealBotDescription = "Heal bot (slowly heals nearby allies)";
		const string kTextVacuumBotDescription = "Vacuum bot (pulls nearby enemies closer)";
		string textSlowFieldDescription = string.Format(Language.GetTranslationByOriginal(kTextSlowFieldDescription));
		string textTauntBotDescription = string.Format(Language.GetTranslationByOriginal(kTextTauntBotDescription));
		string textHealBotDescription = string.Format(Language.GetTranslationByOriginal(kTextHealBotDescription));
		string textVacuumBotDescription = string.Format(Language.GetTranslationByOriginal(kTextVacuumBotDescription));

		// Any mode outside 0–3 returns an empty string.
		switch (mode)
		{
			case 0:
				modeString += string.Format("{1}", Environment.NewLine, textSlowFieldDescription);
				break;
			case 1:
				modeString += string.Format("{1}", Environment.NewLine, textTauntBotDescription);
				break;
			case 2:
				modeString += string.Format("{1}", Environment.NewLine, textHealBotDescription);
				break;
			case 3:
				modeString += string.Format("{1}", Environment.NewLine, textVacuumBotDescription);
				break;
		}

		return modeString;
	}

	public override string GetModeSkillBarIcon(int mode)
	{
		switch (mode)
		{
			case ToolModeHealBot:
				return "MultiBot_Heal";
			case ToolModeSlowField:
				return "MultiBot_Slowfield";
			case ToolModeVacuumBot:
				return "MultiBot_Vacuum";
			case ToolModeTauntBot:
				return "MultiBot_Taunt";
			default:
				// Modes with no dedicated icon use the tool's default sprite.
				return skillBarIconSprite;
		}
	}

	public override bool CanChangeMode()
	{
		return true;
	}

	public override string GetStatString()
	{
		return Language.GetTranslationByOriginal("MAX BOTS");
	}

	public override string GetStatValueString()
	{
		if (parentTool.unidentified)
			return "???";
		return maxTraps.ToString();
	}

	public override void Use(GameEntity caster)
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// maxTraps is 1, so each use destroys the existing bot before placing a new one.
			if (deployedTraps.Count >= maxTraps)
			{
				var trapToRemove = deployedTraps[0];
				deployedTraps.Remove(trapToRemove);
				trapToRemove.DestroySelf(false);
			}


			var trap = CreateTrap(caster);
			if (trap != null)
			{
				// Subscribing before the bot is added lets it remove itself from the list when it
				// is destroyed in any other way.
				trap.OnDestroySelf += DestroyTrap;
				deployedTraps.Add(trap);

				var position = trap.transform.position;
				// A chosen tool target overrides the spawn position that Trap.Create gave the bot.
				if (caster.hasToolTarget)
					position = caster.toolPosition;

                float minFloorY;
                float maxFloorY;
                caster.currentRoom.FloorBoundaries(position.x, position.y, caster.onPlatform, out minFloorY, out maxFloorY);

                const float kBotRenderThreshold = 0.075f;
				// Keeps the bot inside the floor band. With a floor from 1.0 to 1.4, a y of 1.5
				// clamps to 1.325 and a y of 0.9 clamps to 1.05.
				position.y = Mathf.Clamp(position.y, minFloorY + 0.05f, maxFloorY - kBotRenderThreshold);

                // z is recomputed from the clamped height above the floor, so the bot's depth
                // matches its new y.
                position.z = caster.currentRoom.CalculateZFromFloorOffset(position.x, position.y - minFloorY, caster.onPlatform);

                trap.SetPosition(position);
            }
		}

		// Runs on clients and host alike, after any spawn.
		base.Use(caster);
		StopUsing(caster, true);
	}

	protected Trap CreateTrap(GameEntity user)
	{
		switch (toolMode)
		{
			case ToolModeSlowField:
				return Trap.Create("trap_slowbot", parentTool.itemLevel, parentTool.quality, user);
			case ToolModeTauntBot:
				return Trap.Create("trap_tauntbot", parentTool.itemLevel, parentTool.quality, user);
			case ToolModeHealBot:
				return Trap.Create("trap_healbot", parentTool.itemLevel, parentTool.quality, user);
			case ToolModeVacuumBot:
				return Trap.Create("trap_vacuumbot", parentTool.itemLevel, parentTool.quality, user);
			default:
				// A mode that is not unlocked or is unknown spawns nothing, and Use then skips
				// placement.
				Debug.LogError("Invalid MultiBotTool mode " + toolMode + ", user: " + user);
				return null;
		}
	}

	private void DestroyTrap(Trap trap)
	{
		if (deployedTraps.Contains(trap))
			deployedTraps.Remove(trap);
	}

	public override void SetParent(GameEntity parent)
	{
		base.SetParent(parent);
		deployedTraps = new List<Trap>();
		maxTraps = 1;
		toolModeList = new List<byte>();
		toolModeList.Add(ToolModeSlowField);
		// Slow field is always available; each later mode needs its own engineer tech.
		if (parent != null && parent.techs != null)
		{
			if (parent.techs.engineer_VIII.achieved)
				toolModeList.Add(ToolModeTauntBot);
			if (parent.techs.engineer_IX.achieved)
				toolModeList.Add(ToolModeHealBot);
			if (parent.techs.engineer_X.achieved)
				toolModeList.Add(ToolModeVacuumBot);
		}
		// Keeps toolMode valid after the parent or its techs change. With no parent, the stored
		// mode is left as it is.
		if (!toolModeList.Contains(toolMode) && parent != null)
			toolMode = toolModeList[0];
	}

	protected List<Trap> deployedTraps;
	protected int maxTraps = 1;
}
