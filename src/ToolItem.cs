/*
 * Tool loot item that stores its class toggle, usage, AI profile and paperdoll model. When certain
 * tech tree nodes are unlocked, it returns hard-coded stat text in place of its description. Clone
 * rebuilds the item from its accessors, then copies actions and base data.
 */
using System;

public class ToolItem : Loot
{
	private CharacterClass pClassToggle;

	private ToolUsage pUsage;

	private string pAIProfile;

	private PaperdollItemIndex pModel;

	public ToolUsage usage
	{
		get
		{
			return this.pUsage;
		}
	}

	public PaperdollItemIndex model
	{
		get
		{
			return this.pModel;
		}
	}

	public CharacterClass characterClassToggle
	{
		get
		{
			return this.pClassToggle;
		}
	}

	public ToolItem(string toolName, string iconName, CharacterClass itemClassToggle, ToolUsage use, string aiProfile, float itemWeight, int minimumLvl, float itemBasePrice, string itemDescri, int paperdollSheet = -1, int paperdollIndex = -1, bool equippable = true, QualityTable quality = null, LootBaseData baseData = null)
        : base(baseData)
	{
		this.name = toolName;
		this.iconFileName = iconName;
		this.pClassToggle = itemClassToggle;
		this.pUsage = use;
		this.pAIProfile = aiProfile;
		this.pWeight = itemWeight;
		this.pMinILvl = minimumLvl;
		this.pBasePrice = itemBasePrice;
		this.lootType = LootType.tool;
		this.pCanBeEquipped = equippable;
		// Sheet and index each default to -1 when no paperdoll is given.
		this.pModel = new PaperdollItemIndex(paperdollSheet, paperdollIndex);
		this.qualityTable = quality;
		this.itemDescription = itemDescri;
	}

	public string GetDescription()
	{
		// Without a local tech tree, the plain description is returned.
		if (TechTree.local != null)
		{
			// With medic_XIII, three usages get fixed text, all listing -40% damage done.
			// Tissue_repair range is 1.8, or 2.5 when synergNanoTreat is also achieved.
			if (TechTree.local.medic_XIII.achieved)
			{
				if (this.pUsage == ToolUsage.nanobot_injection)
				{
					return "Injects the target organism with nanosized bots which heal it slowly over time. \n\n[6bc12e]Range: [ffffff]1.15\n[6bc12e]Use: [ffffff]1.0s\n[6bc12e]Cooldown: [ffffff]5s\n[6bc12e]Damage done: [ffffff]-40%";
				}
				if (this.pUsage == ToolUsage.tissue_repair && !TechTree.local.synergNanoTreat.achieved)
				{
					return "Instantly heals target organism after a short build up.\n\n[6bc12e]Range: [ffffff]1.8\n[6bc12e]Use: [ffffff]1.5s\n[6bc12e]Cooldown: [ffffff]4s\n[6bc12e]Damage done: [ffffff]-40%";
				}
				if (this.pUsage == ToolUsage.tissue_repair && TechTree.local.synergNanoTreat.achieved)
				{
					return "Instantly heals target organism after a short build up.\n\n[6bc12e]Range: [ffffff]2.5\n[6bc12e]Use: [ffffff]1.5s\n[6bc12e]Cooldown: [ffffff]4s\n[6bc12e]Damage done: [ffffff]-40%";
				}
				if (this.pUsage == ToolUsage.mphaseboost)
				{
					return "Boosts cell division rate of nearby friendly units considerably. Some of the health of the units is recovered as a result.  \n\n[6bc12e]Radius: [ffffff]0.65\n[6bc12e]Use: [ffffff]2.5s\n[6bc12e]Cooldown: [ffffff]4s\n[6bc12e]Damage done: [ffffff]-40%";
				}
			}
			else if (!TechTree.local.medic_XIII.achieved && TechTree.local.synergNanoTreat.achieved && this.pUsage == ToolUsage.tissue_repair)
			{
				// With synergNanoTreat but not medic_XIII, only tissue_repair gets new text, range
				// 2.5 with -75% damage done; any other usage falls through to the description.
				return "Instantly heals target organism after a short build up.\n\n[6bc12e]Range: [ffffff]2.5\n[6bc12e]Use: [ffffff]1.5s\n[6bc12e]Cooldown: [ffffff]4s\n[6bc12e]Damage done: [ffffff]-75%";
			}
		}
		return this.description;
	}

	public string toolAIProfile
	{
		get
		{
			return this.pAIProfile;
		}
	}

	/// <summary>
	/// The user argument is not read; every caller gets the same stored profile.
	/// </summary>
	public string GetAIProfile(Character user)
	{
		return this.pAIProfile;
	}

	/// <summary>
	/// The member argument is not read; the stored class toggle is returned for anyone.
	/// </summary>
	public CharacterClass GetClassToggle(CrewMember member)
	{
		return this.pClassToggle;
	}

	public override Loot Clone()
	{
		// baseData is passed as null here and copied by CopyBaseData afterwards.
		Loot loot = new ToolItem(this.lootName, this.iconName, this.pClassToggle, this.pUsage, this.pAIProfile, this.weight, this.minILvl, this.basePrice, this.itemDescription, this.pModel.sheetNumber, this.pModel.sheetIndex, this.canBeEquipped, this.qualityTable, null);
		loot.CopyActions(this);
		loot.CopyBaseData(this);
		return loot;
	}
}
