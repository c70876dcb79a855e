/*
 * Holds the table of dialogue class name strings and the DialogueLine record, which pairs a
 * speaking chance and a death-message flag with a list of quotes and an optional override colour.
 */
using System.Collections.Generic;

using UnityEngine;

public struct DialogueClassName
{
	public static string[] names = new string[]
	{
		"crew",
		"cyborg",
		"drone",
		"snow",
		"desert",
		"forest",
		"npc",
		"imperium",
		"imperium_elite",
		"pacifier",
		"pacifier_elite",
		"zombie",
		"trychifilian",
		"trychifilian_elite",
		"glorious",
		"glorious_elite",
		"critter",
		"mercenary",
		"primordial",
		"merc_baby",
		"common" // common will be last, as all dialogue boxes will derive from it if a line is not found
	};
}

public class DialogueLine
{
	public float chance;
	public Color color;
	public bool usesOverrideColor;
	public bool deathMessage;
	public List<string> quotes;

	public DialogueLine(float chanceToBeSaid, bool isDeathmessage)
	{
		chance = chanceToBeSaid;
		quotes = new List<string>();
		this.deathMessage = isDeathmessage;
	}
	/// <summary>
	/// Only this constructor sets usesOverrideColor; lines from the two-argument one keep the
	/// default colour with the flag false.
	/// </summary>
	public DialogueLine(float chanceToBeSaid, bool isDeathmessage,Color lineColor)
	{
		chance = chanceToBeSaid;
		color = lineColor;
		usesOverrideColor = true;
		quotes = new List<string>();
		this.deathMessage = isDeathmessage;
	}
}
