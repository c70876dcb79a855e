/*
 *	Data class which identifies a crew member. The crew member is a high level view of a single unit that can be placed on a planet as well as carried
 *	around as part of a landing party. You will notice that this class doesn't inherit from MonoBehaviour or anything; that's by design.
 *	It holds crew member stats, appearance, and inventory and provides a standardized interface for the rest of the game to interact with crew members
 *	(you won't have to muck around with landing party manually for adding items or anything).
 */

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Plain object with no scene presence: each instance owns one EntityStats linked back to it, a
/// loadout array indexed by InventoryItem.Type, and paperdoll looks. Equipping goes through the
/// slot properties below, so Equip, Unequip and character class changes stay in step with the
/// array.
/// </summary>
public class CrewMember {
	/// <summary>
	/// Marks an unset byte index; 255 is the largest byte value, and the market, member and order
	/// indexes all start at it.
	/// </summary>
	public const byte InvalidIndex = 255;
	private string crewMemberName;
	private string crewMemberBaseName; // name without any information about clone generation
	/// <summary>
	/// Stays 0 unless cloneGeneration is set; only positive values add a suffix to the name.
	/// </summary>
	private int generation;

	private bool isPartOfCrew; // did we hire this guy? or is he just hanging around?

	private bool isDead;

	private NetPlayer ownerPlayer; // the player controlling this character - null for any NPC or (a local player not in multiplayer)
	private EntityStats entityStats; // player allocated statistics
	private GameEntityStats gameEntityStats; // calculated secondary stats
	/// <summary>
	/// Indexed by (int)InventoryItem.Type. The tool slot can hold either a tool or a second weapon,
	/// and the typed properties below tell the two apart by item.type.
	/// </summary>
	private InventoryItem[] inventory; // gear that this crew member is wearing - one of with can be 'null' which implies an empty slot

	/// <summary>
	/// Filled with random values by GenerateRandomLooks in the constructor and overwritten together
	/// by SetLooks; the body model's second index follows gender, 0 for male and 1 otherwise.
	/// </summary>
	private PaperdollItemIndex paperdollHairModel;
	private PaperdollItemIndex paperdollBodyModel;
	private PaperdollItemIndex paperdollFaceModel;
	private PaperdollItemIndex paperdollAccessoryModel;
	private Color paperdollBodyColor;
	private Color paperdollFaceColor;
	private Color paperdollAccColor;
	private Color paperdollHairColor;

	// order/index data
	private byte marketItemIndex = InvalidIndex; // index in crew market
	private byte memberIndex = InvalidIndex;
	/// <summary>
	/// Only changed through the order setter, which ignores writes while landing party ordering is
	/// locked.
	/// </summary>
	private byte orderIndex = InvalidIndex;

	public List<CharacterAbility> abilities = new List<CharacterAbility>();

	public byte ability1Flag;

	/// <summary>
	/// Stats are created before GenerateRandomLooks because it reads entityStats.gender for the
	/// body model, and PaperdollManager.instance must already exist. All slots start null, so the
	/// typed getters return null or their empty placeholders until items are assigned or
	/// AddEmptyItems runs.
	/// </summary>
	public CrewMember(string name, bool partOfCrew = true) {
		crewMemberName = name;
		crewMemberBaseName = name;

		isPartOfCrew = partOfCrew;

		entityStats = new EntityStats();
		entityStats.SetCrewMember(this);
		inventory = new InventoryItem[(int)InventoryItem.Type.numTypes];

		GenerateRandomLooks();

		for(int i = 0; i < (int)InventoryItem.Type.numTypes; i++) inventory[i] = null;
	}

	// property access to stats data
	public string name { get { return crewMemberName; } }
	public string baseName { get { return crewMemberBaseName; } }
	/// <summary>
	/// The setter appends a space and Utils.GetRomanNumeral(value) to the current display name, not
	/// to baseName, so each positive assignment adds another suffix; values of 0 or below only
	/// store the number. SetName clears the suffixes.
	/// </summary>
	public int cloneGeneration {
		get { return generation; }
		set {
			generation = value;
			if(value > 0) {
				crewMemberName = crewMemberName + " " + Utils.GetRomanNumeral(value);
			}
		}
	}

	public bool partOfCrew {
		get { return isPartOfCrew; }
		set { isPartOfCrew = value; }
	}

	public bool dead {
		get { return isDead; }
		set { isDead = value; }
	}

	public byte marketIndex {
		get { return marketItemIndex; }
		set { marketItemIndex = value; }
	}

	public byte id {
		get { return memberIndex; }
		set { memberIndex = value; }
	}

	/// <summary>
	/// Writes are dropped silently while the LandingPartyInstantiator singleton reports
	/// orderingLocked, so the value read back may differ from the one just set; that singleton must
	/// exist whenever the setter runs.
	/// </summary>
	public byte order {
		get { return orderIndex; }
		set {
			if (MonoSingletonMultiScene<LandingPartyInstantiator>.instance.orderingLocked == false) {
				orderIndex = value;
			}
		}
	}

	public NetPlayer owner {
		get { return ownerPlayer; }
		set { ownerPlayer = value; }
	}

	/// <summary>
	/// Non-crew members are never locally owned. Among crew, a null owner counts as local, which
	/// covers single player, and otherwise the owner's local flag decides.
	/// </summary>
	public bool IsOwnedByLocalPlayer() {
		return ((isPartOfCrew) && // only player crew can be locally owned
			((ownerPlayer == null) || // if we have no owner player we either aren't in multiplayer or this is not a player crew member
			(ownerPlayer.local)));
	}
	/// <summary>
	/// A null or local player stands for this machine and defers to IsOwnedByLocalPlayer; any other
	/// player matches only by reference.
	/// </summary>
	public bool IsOwnedByPlayer(NetPlayer player) {
		if((player == null) || (player.local)) {
			return IsOwnedByLocalPlayer();
		}
		return (player == ownerPlayer); // are localPlayer and ownerPlayer the same non-null ref?
	}

	public EntityStats stats {
		get { return entityStats; }
	}

	/// <summary>
	/// Unlike the constructor, this does not call SetCrewMember on the new stats. InitActualStats
	/// builds actualStats from whatever this holds when it runs.
	/// </summary>
	public void SetStats(EntityStats stats) {
		entityStats = stats;
	}

	public GameEntityStats actualStats { // these are the calculated stats, not static data
		get { return gameEntityStats; }
		set { gameEntityStats = value; }
	}

	// accessor properties for the inventory
	public InventoryItem[] inventoryArray { get { return inventory; } }

	/// <summary>
	/// The cast requires the weapon slot to hold an InventoryWeaponItem or null; an unfilled slot
	/// returns null, not the empty placeholder.
	/// </summary>
	public InventoryWeaponItem weapon {
		get { return (InventoryWeaponItem)GetItem(InventoryItem.Type.weapon); }
		set { SetItem(InventoryItem.Type.weapon, value); }
	}

	/// <summary>
	/// The secondary weapon lives in the tool slot. The getter returns InventoryWeaponItem.empty,
	/// never null, when that slot is empty or holds a tool.
	/// </summary>
	public InventoryWeaponItem secondaryWeapon {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.tool);
			if((item != null) && (item.type == InventoryItem.Type.weapon))
				return (InventoryWeaponItem)item;
			else
				return InventoryWeaponItem.empty;
		}
		// Writing here replaces any tool in the shared slot. A real weapon makes the member a
		// marine; null or the empty placeholder sets the class to none.
		set {
			SetItem(InventoryItem.Type.tool, value);
			if((value != null) && (value != InventoryWeaponItem.empty))
				stats.SetCharacterClass(CharacterClass.marine);
			else
				stats.SetCharacterClass(CharacterClass.none);
		}
	}

	public InventoryArmorItem armor {
		get { return (InventoryArmorItem)GetItem(InventoryItem.Type.armour); }
		set { SetItem(InventoryItem.Type.armour, value); }
	}
	public InventoryHelmetItem helmet {
		get { return (InventoryHelmetItem)GetItem(InventoryItem.Type.helmet); }
		set { SetItem(InventoryItem.Type.helmet, value); }
	}

	/// <summary>
	/// Mirror of secondaryWeapon: returns InventoryToolItem.empty when the shared slot is empty or
	/// holds a weapon.
	/// </summary>
	public InventoryToolItem tool {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.tool);
			if((item != null) && (item.type == InventoryItem.Type.tool))
				return (InventoryToolItem)item;
			else
				return InventoryToolItem.empty;
		}
		// A non-null tool, including the empty placeholder, sets the class from its GetClassToggle
		// for this member. With null the slot has just been emptied, so secondaryWeapon reads its
		// placeholder and the class ends as none.
		set {
			SetItem(InventoryItem.Type.tool, value);
			if(value != null)
				stats.SetCharacterClass(value.baseStats.GetClassToggle(this));
			else {
				if((secondaryWeapon != null) && (secondaryWeapon != InventoryWeaponItem.empty))
					stats.SetCharacterClass(CharacterClass.marine);
				else
					stats.SetCharacterClass(CharacterClass.none);
			}
		}
	}

	/// <summary>
	/// Both null and the type's empty placeholder count as no item, here and in the three
	/// properties below.
	/// </summary>
	public bool hasWeapon {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.weapon);
			return ((item != null) && (item != InventoryWeaponItem.empty));
		}
	}

	public bool hasArmor {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.armour);
			return ((item != null) && (item != InventoryArmorItem.empty));
		}
	}

	public bool hasHelmet {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.helmet);
			return ((item != null) && (item != InventoryHelmetItem.empty));
		}
	}

	public bool hasTool {
		get {
			InventoryItem item = GetItem(InventoryItem.Type.tool);
			return ((item != null) && (item != InventoryToolItem.empty));
		}
	}

	/// <summary>
	/// True when the tool slot holds a real weapon and the primary slot does not hold
	/// InventoryWeaponItem.empty; GetAbilityInfo uses it to pick the dual-wield marine abilities.
	/// </summary>
	public bool dualWielding {
		get {
			if((secondaryWeapon != null) && (secondaryWeapon != InventoryWeaponItem.empty) &&
				(weapon != InventoryWeaponItem.empty)) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Crew owned on this machine read the start dialog's question at index 2 and get the bonus
	/// when its answer is 1; other crew read the flag on their owner. Reaching the second branch
	/// needs a non-null owner, since IsOwnedByLocalPlayer is true for a null owner.
	/// </summary>
	public bool hitRatingBonus {
		get {
			if(isPartOfCrew == false) {
				return false;
			} else {
				return (IsOwnedByLocalPlayer() ? // we don't need per player start question info about NPC clients (fellow players)
						(MonoSingletonMultiScene<StartGameDialogData>.instance.questions[2].answer == 1) :
						ownerPlayer.hitRatingBonusFromStartQuestion);
			}
		}
	}

	/// <summary>
	/// Sends the item to the matching property setter so equipping and class changes happen. A
	/// weapon goes to the shared tool slot only when secondary is true, replacing any tool there;
	/// types with no case are ignored.
	/// </summary>
	public void AddItem(InventoryItem item, bool secondary = false) {
		if(item == null) return;

		switch(item.type) {
			case InventoryItem.Type.weapon:
				if(secondary)
					secondaryWeapon = (InventoryWeaponItem)item;
				else
					weapon = (InventoryWeaponItem)item;
				break;
			case InventoryItem.Type.armour:
				armor = (InventoryArmorItem)item;
				break;
			case InventoryItem.Type.tool:
				tool = (InventoryToolItem)item;
				break;
			case InventoryItem.Type.helmet:
				helmet = (InventoryHelmetItem)item;
				break;
		}
	}

	/// <summary>
	/// A slot is cleared only if it holds this exact reference, checking the primary weapon before
	/// the secondary. The slot then gets its type's empty placeholder rather than null; for the
	/// tool, that placeholder's class toggle then sets the class.
	/// </summary>
	public void RemoveItem(InventoryItem item) {
		if(item == null) return;

		switch(item.type) {
			case InventoryItem.Type.weapon:
				if(weapon == item) {
					weapon = InventoryWeaponItem.empty;
				} else if(secondaryWeapon == item) {
					secondaryWeapon = InventoryWeaponItem.empty;
				}
				break;
			case InventoryItem.Type.armour:
				if(armor == item) {
					armor = InventoryArmorItem.empty;
				}
				break;
			case InventoryItem.Type.tool:
				if(tool == item) {
					tool = InventoryToolItem.empty;
				}
				break;
			case InventoryItem.Type.helmet:
				if(helmet == item) {
					helmet = InventoryHelmetItem.empty;
				}
				break;
		}
	}

	public void AddEmptyItems() { // no 'events' for the items
		// Each assignment goes through a setter and SetItem, so placeholders get equipped like
		// real items. The tool line goes through the tool getter, which never returns null, and
		// is skipped while a secondary weapon occupies the tool slot.
		weapon = weapon ?? InventoryWeaponItem.empty;
		armor = armor ?? InventoryArmorItem.empty;
		helmet = helmet ?? InventoryHelmetItem.empty;
		// The tool getter also returns the placeholder when a tool is equipped, so that case
		// passes too and the existing tool is assigned to itself: SetItem unequips and re-equips
		// it and the class is recalculated.
		if(secondaryWeapon == InventoryWeaponItem.empty)
			tool = tool ?? InventoryToolItem.empty;
	}

	public PaperdollItemIndex hairModel { get { return paperdollHairModel; } }
	public PaperdollItemIndex bodyModel { get { return paperdollBodyModel; } }
	public PaperdollItemIndex faceModel { get { return paperdollFaceModel; } }
	public PaperdollItemIndex accessoryModel { get { return paperdollAccessoryModel; } }
	public Color bodyColor { get { return paperdollBodyColor; } }
	public Color faceColor { get { return paperdollFaceColor; } }
	public Color accessoryColor { get { return paperdollAccColor; } }
	public Color hairColor { get { return paperdollHairColor; } }

	/// <summary>
	/// Builds the display record for one ability from a translated title, a second string key, a
	/// translated description and the locked flag. The three shared strings are translated on every
	/// call whatever the ability; abilities without a case get the default record with the Stealth
	/// key.
	/// </summary>
	public CharacterAbilityInfo GetInfo(CharacterAbility ability, bool locked = false) {
		// The bracketed codes are inserted around Ambush after translation, so translations must
		// keep the {0} and {1} placeholders.
		string ambushStr = string.Format(Language.GetTranslationByOriginal(
				"If used from stealth, turns into an {0}Ambush{1} shot which rewards 200 % more damage."),
			"[0090DA]", "[FFFFFF]");
		string aimsStr = Language.GetTranslationByOriginal(
			"Requires a stack of 5 Sniper's Aims.");
		string singleTargetStr = Language.GetTranslationByOriginal("Single massive damage hit to the selected target.");

		switch(ability) {
			case CharacterAbility.assassinate:
				// The only multi-part description: the shared target and ambush sentences, a blank
				// line, then the Sniper's Aims requirement.
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Assassinate"),
					"StealthAmbush",
					singleTargetStr + " " + ambushStr + "\n\n" + aimsStr,
					locked);
			case CharacterAbility.calmingWhisper:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Calming Whisper"),
					"Medic_CalmingWhisper",
					Language.GetTranslationByOriginal("Medic loses all threat for 10 seconds."),
					locked);
			case CharacterAbility.cleave:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Cleave"),
					"Cleave",
					Language.GetTranslationByOriginal("Inflicts AoE damage to closeby targets. Requires\n\n 4 Strike Combinations."),
					locked);
			case CharacterAbility.crushingBlow:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Crushing Blow"),
					"Crushing Blow",
					Language.GetTranslationByOriginal("Massive damage swing. Applies 400% damage to the target and leaves a +5% damage debuff.\n\nRequires 3 Strike Combinations."),
					locked);
			case CharacterAbility.deadlyMass:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Deadly Mass"),
					"Medic_DeadlyMass",
					Language.GetTranslationByOriginal("A medic can cast a deadly mass on an enemy target, which prevents the enemy from being revived."),
					locked);
			case CharacterAbility.dualStrike:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Dual Strike"),
					"Dual Strike",
					Language.GetTranslationByOriginal("Attacks the target with both weapons. Applies 200% damage to the target and leaves an overwhelming debuff.\n\nRequires 3 Strike Combinations."),
					locked);
			case CharacterAbility.electricDischarge:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Electric Discharge"),
					"Medic_ElectricDischarge",
					Language.GetTranslationByOriginal("An electric discharge from a defibrillator, which paralyzes closeby enemies for 3 seconds."),
					locked);
			case CharacterAbility.emp:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("EMP"),
					"Engineer_Emp",
					Language.GetTranslationByOriginal("Incapacitates nearby electronic devices (cyborgs, pacifiers, drones, turrets) for 5 seconds."),
					locked);
			case CharacterAbility.frenzy:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Battle Frenzy"),
					"Frenzy",
					Language.GetTranslationByOriginal("Removes and blocks incapacitating status effects for 10 seconds. Heals nearby characters for 10% of their total health."),
					locked);
			case CharacterAbility.hacking:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Hacking"),
					"Engineer_Hacking",
					Language.GetTranslationByOriginal("Hack locked doors, mechanical enemies or mines."),
					locked);
			case CharacterAbility.mutagenicGrowth:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Mutagenic Stream"),
					"Medic_HealInhibition",
					Language.GetTranslationByOriginal("Makes healing 80% less effective for the target. If the target receives enough healing, a tumor will spawn and attack the target."),
					locked);
			case CharacterAbility.overloadShot:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Overload Shot"),
					"Overload Shot",
					Language.GetTranslationByOriginal("Overloads the weapon and fires a powerful shot dealing 300% weapon max damage. Damage splashes to nearby enemies.\n\nRequires 4 Strike Combinations."),
					locked);
			case CharacterAbility.painSuppression:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Pain Suppression"),
					"PainSuppression",
					Language.GetTranslationByOriginal("Reduces all damage to target entity by 90% for 8 seconds."),
					locked);
			case CharacterAbility.pressureRelease:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Pressure Release"),
					"Medic_PressureRelease",
					Language.GetTranslationByOriginal("Releases excess pressure from an M-Phase Booster which causes an AoE knockback."),
					locked);
			case CharacterAbility.profanophone:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Universal Profanophone"),
					"Taunt",
					Language.GetTranslationByOriginal("Taunt all nearby enemies. This causes a lot of threat."),
					locked);
			case CharacterAbility.rapidFire:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Rapid Fire"),
					"Rapid Fire",
					Language.GetTranslationByOriginal("Quickly unleashes one clip worth of bullets on the target with 120% damage increase.\n\nRequires 5 Strike Combinations."),
					locked);
			case CharacterAbility.secondWind:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Second Wind"),
					"SecondWind",
					Language.GetTranslationByOriginal("User gains a health increase of 50% for 15 seconds."),
					locked);
			case CharacterAbility.smokeBomb:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Smoke Bomb"),
					"Engineer_SmokeBomb",
					Language.GetTranslationByOriginal("Deploys a smoke bomb which covers the landing party. Entities behind or inside a smoke cover can't be targeted."),
					locked);
			case CharacterAbility.stealth:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Stealth"),
					"Stealth",
					Language.GetTranslationByOriginal("Turns the character invisible. While using stealth, the character can not be seen by enemies."),
					locked);
			case CharacterAbility.suppressiveFire:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Suppressive Fire"),
					"SuppressiveFire",
					Language.GetTranslationByOriginal("Protects crew members behind the marine with suppressive fire reducing damage taken by 50%.\n\nRequires 3 Strike Combinations."),
					locked);
			case CharacterAbility.tractorBeam:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Tractor Beam"),
					"Tractor Beam",
					Language.GetTranslationByOriginal("Pulls the target towards the vanguard constantly."),
					locked);
			case CharacterAbility.tranquilizerDart:
				return new CharacterAbilityInfo
				(Language.GetTranslationByOriginal("Tranquilizer Dart"),
					"Tranquilizer Dart",
					Language.GetTranslationByOriginal("Puts a single target at a time to sleep until attacked. Tranquilizer Dart can be used while cloaked."),
					locked);
		}

		return new CharacterAbilityInfo("Default Name", "Stealth", "Default Description", locked);
	}

	/// <summary>
	/// Returns four slots: 0 needs no tier, 1 needs tech tier 2, 2 needs tier 3, and 3 is never
	/// filled here. Without the tier a slot stays null unless includeLocked asks for a locked
	/// entry. Example: a scout with tier 2 only and includeLocked true gets assassinate, stealth, a
	/// locked tranquilizer dart and null. Classes without a case get four nulls.
	/// </summary>
	public CharacterAbilityInfo[] GetAbilityInfo(bool includeLocked = false) {
		CharacterAbilityInfo[] infos = new CharacterAbilityInfo[4];

		// The tree is looked up for this member's owner, so crew of another player use that
		// player's tiers.
		TechTree tree = TechTree.GetPlayerTechTree(ownerPlayer);
		bool hasTier2 = tree.IsTierAvailable(2);
		bool hasTier3 = tree.IsTierAvailable(3);

		switch(entityStats.characterClass) {
			case CharacterClass.scout:
				infos[0] = GetInfo(CharacterAbility.assassinate);
				if(hasTier2) {
					infos[1] = GetInfo(CharacterAbility.stealth);
				} else if(includeLocked) {
					infos[1] = GetInfo(CharacterAbility.stealth, true);
				}
				if(hasTier3) {
					infos[2] = GetInfo(CharacterAbility.tranquilizerDart);
				} else if(includeLocked) {
					infos[2] = GetInfo(CharacterAbility.tranquilizerDart, true);
				}
				break;
			case CharacterClass.vanguard:
				infos[0] = GetInfo(CharacterAbility.profanophone);
				if(hasTier2) {
					infos[1] = GetInfo(CharacterAbility.tractorBeam);
				} else if(includeLocked) {
					infos[1] = GetInfo(CharacterAbility.tractorBeam, true);
				}
				if(hasTier3) {
					infos[2] = GetInfo(CharacterAbility.secondWind);
				} else if(includeLocked) {
					infos[2] = GetInfo(CharacterAbility.secondWind, true);
				}
				break;
			case CharacterClass.marine:
				// Reads weapon without a null check, so a marine must have something in the
				// primary slot. Melee versus ranged picks slots 0 and 1; dual wielding changes
				// slot 0 only.
				if(weapon.baseStats.isMelee) {
					if(dualWielding)
						infos[0] = GetInfo(CharacterAbility.dualStrike);
					else
						infos[0] = GetInfo(CharacterAbility.crushingBlow);
					if(hasTier2) {
						infos[1] = GetInfo(CharacterAbility.cleave);
					} else if(includeLocked) {
						infos[1] = GetInfo(CharacterAbility.cleave, true);
					}
				} else {
					if(dualWielding)
						infos[0] = GetInfo(CharacterAbility.rapidFire);
					else
						infos[0] = GetInfo(CharacterAbility.overloadShot);
					if(hasTier2) {
						infos[1] = GetInfo(CharacterAbility.suppressiveFire);
					} else if(includeLocked) {
						infos[1] = GetInfo(CharacterAbility.suppressiveFire, true);
					}
				}
				if(hasTier3) {
					infos[2] = GetInfo(CharacterAbility.frenzy);
				} else if(includeLocked) {
					infos[2] = GetInfo(CharacterAbility.frenzy, true);
				}
				break;
			case CharacterClass.engineer:
				infos[0] = GetInfo(CharacterAbility.smokeBomb);
				if(hasTier2) {
					infos[1] = GetInfo(CharacterAbility.hacking);
				} else if(includeLocked) {
					infos[1] = GetInfo(CharacterAbility.hacking, true);
				}
				if(hasTier3) {
					infos[2] = GetInfo(CharacterAbility.emp);
				} else if(includeLocked) {
					infos[2] = GetInfo(CharacterAbility.emp, true);
				}
				break;
			case CharacterClass.medic:
				infos[0] = GetInfo(CharacterAbility.calmingWhisper);
				if(hasTier2) {
					infos[1] = GetInfo(CharacterAbility.painSuppression);
				} else if(includeLocked) {
					infos[1] = GetInfo(CharacterAbility.painSuppression, true);
				}
				// The tool getter never returns null, so this always reaches the switch; tool
				// usages other than these four leave slot 2 empty.
				if(tool != null) {
					switch(tool.usageContainer.type) {
						case ToolUsage.defib:
							if(hasTier3) {
								infos[2] = GetInfo(CharacterAbility.electricDischarge);
							} else if(includeLocked) {
								infos[2] = GetInfo(CharacterAbility.electricDischarge, true);
							}
							break;
						case ToolUsage.tissue_repair:
							if(hasTier3) {
								infos[2] = GetInfo(CharacterAbility.deadlyMass);
							} else if(includeLocked) {
								infos[2] = GetInfo(CharacterAbility.deadlyMass, true);
							}
							break;
						case ToolUsage.nanobot_injection:
							if(hasTier3) {
								infos[2] = GetInfo(CharacterAbility.mutagenicGrowth);
							} else if(includeLocked) {
								infos[2] = GetInfo(CharacterAbility.mutagenicGrowth, true);
							}
							break;
						case ToolUsage.mphaseboost:
							if(hasTier3) {
								infos[2] = GetInfo(CharacterAbility.pressureRelease);
							} else if(includeLocked) {
								infos[2] = GetInfo(CharacterAbility.pressureRelease, true);
							}
							break;
					}
				}
				break;
		}
		return infos;
	}

	/// <summary>
	/// actualStats stays null until this first runs, and it is built from whichever stats object is
	/// current at the call.
	/// </summary>
	public void InitActualStats() {
		gameEntityStats = new GameEntityStats(stats, this);
		gameEntityStats.InitSecondaryStats();
	}

	/// <summary>
	/// Replays level-ups from 2 to charLevel (charLevel 4 runs OnGainLevel three times), zeroes
	/// experience, then spends free training points one at a time on class-weighted random stats;
	/// the loop ends only once ConsumeTB has brought freeTP to 0. Levels of 1 or below skip
	/// straight to spending.
	/// </summary>
	public static void GenerateRandomStats(int charLevel, ref CrewMember memb) {
		if(charLevel > 1) { // levels are 1-based, we start at level 1 - so the first "real" levelup would be to level 2
			for(int i = 2; i < (charLevel + 1); i++) {
				memb.stats.OnGainLevel();
			}
		}
		memb.stats.experience = 0; // gaining levels grants experience - we want this to be as close to a brand new character as possible
		while(memb.stats.freeTP > 0) {
			memb.stats.ConsumeTB(GetRandomStatToAllocate(memb));
		}
	}

	/// <summary>
	/// Rolls an integer from 0 to 99, since the int overload of Random.Range excludes its upper
	/// bound, and compares it to cumulative thresholds for the class. A roll of 57 for a marine is
	/// at least 20 but below 60, so agility. Classes without a case draw uniformly from the first
	/// six PrimaryStats values.
	/// </summary>
	public static EntityStats.PrimaryStats GetRandomStatToAllocate(CrewMember memb) {
		int chance = 0;
		chance = Random.Range(0, 100);
		switch(memb.stats.characterClass) {
			case CharacterClass.vanguard:

				// Vanguards below level 5 split evenly between strength and stamina; from level 5
				// the odds are 15% agility, 40% stamina, 20% speed and 25% strength.
				if(memb.stats.level < 5) {
					if(chance < 50)
						return EntityStats.PrimaryStats.strength;
					else
						return EntityStats.PrimaryStats.stamina;
				}

				if(chance < 15)
					return EntityStats.PrimaryStats.agility;
				else if(chance < 55)
					return EntityStats.PrimaryStats.stamina;
				else if(chance < 75)
					return EntityStats.PrimaryStats.speed;
				else
					return EntityStats.PrimaryStats.strength;
			// Marine odds: 20% stamina, 40% agility, 20% speed, 15% intelligence, 5% strength.
			case CharacterClass.marine:
				if(chance < 20)
					return EntityStats.PrimaryStats.stamina;
				else if(chance < 60)
					return EntityStats.PrimaryStats.agility;
				else if(chance < 80)
					return EntityStats.PrimaryStats.speed;
				else if(chance < 95)
					return EntityStats.PrimaryStats.intelligence;
				else
					return EntityStats.PrimaryStats.strength;
			// Scout odds: 15% stamina, 50% agility, 10% speed, 20% intelligence, 5% strength.
			case CharacterClass.scout:
				if(chance < 15)
					return EntityStats.PrimaryStats.stamina;
				else if(chance < 65)
					return EntityStats.PrimaryStats.agility;
				else if(chance < 75)
					return EntityStats.PrimaryStats.speed;
				else if(chance < 95)
					return EntityStats.PrimaryStats.intelligence;
				else
					return EntityStats.PrimaryStats.strength;
			// Medic odds: 3% strength, 7% stamina, 55% intelligence, 25% speed, 10% agility.
			case CharacterClass.medic:
				if(chance < 3)
					return EntityStats.PrimaryStats.strength;
				else if(chance < 10)
					return EntityStats.PrimaryStats.stamina;
				else if(chance < 65)
					return EntityStats.PrimaryStats.intelligence;
				else if(chance < 90)
					return EntityStats.PrimaryStats.speed;
				else
					return EntityStats.PrimaryStats.agility;
			// Engineer odds: 5% strength, 15% stamina, 10% intelligence, 35% agility, 35% speed.
			case CharacterClass.engineer:
				if(chance < 5)
					return EntityStats.PrimaryStats.strength;
				else if(chance < 20)
					return EntityStats.PrimaryStats.stamina;
				else if(chance < 30)
					return EntityStats.PrimaryStats.intelligence;
				else if(chance < 65)
					return EntityStats.PrimaryStats.agility;
				else
					return EntityStats.PrimaryStats.speed;
			default:
				return (EntityStats.PrimaryStats)Random.Range(0, 6);
		}
	}

	/// <summary>
	/// Face, accessory and hair take a random index below the sprite count in column 0 of
	/// PaperdollManager.numSprites for their texture, with 0 as the first index. Scaling
	/// Color.white scales alpha too, so the body colour is a grey with brightness and alpha between
	/// 0.2 and 1; accessory and hair get random opaque RGB and the face stays white.
	/// </summary>
	private void GenerateRandomLooks() {
		paperdollFaceModel = new PaperdollItemIndex(0, Random.Range(0, PaperdollManager.instance.numSprites[(int)PaperdollTexture.face, 0]));
		paperdollBodyModel = new PaperdollItemIndex(0, (entityStats.gender == EntityGender.male) ? 0 : 1);
		paperdollAccessoryModel = new PaperdollItemIndex(0, Random.Range(0, PaperdollManager.instance.numSprites[(int)PaperdollTexture.accessory, 0]));
		paperdollHairModel = new PaperdollItemIndex(0, Random.Range(0, PaperdollManager.instance.numSprites[(int)PaperdollTexture.hair, 0]));
		paperdollBodyColor = Color.white * Random.Range(0.2f, 1f);
		paperdollFaceColor = Color.white;
		paperdollAccColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
		paperdollHairColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
	}

	/// <summary>
	/// Arguments come grouped as face, body, hair and accessory, each as two indexes and a colour.
	/// Unlike GenerateRandomLooks, the body model is taken as given rather than derived from
	/// gender.
	/// </summary>
	public void SetLooks(
		int faceNum, int faceInd, Color faceCol,
		int bodyNum, int bodyInd, Color bodyCol,
		int hairNum, int hairInd, Color hairCol,
		int accNum, int accInd, Color accCol
	) {
		paperdollFaceModel = new PaperdollItemIndex(faceNum, faceInd);
		paperdollBodyModel = new PaperdollItemIndex(bodyNum, bodyInd);
		paperdollHairModel = new PaperdollItemIndex(hairNum, hairInd);
		paperdollAccessoryModel = new PaperdollItemIndex(accNum, accInd);
		paperdollBodyColor = bodyCol;
		paperdollFaceColor = faceCol;
		paperdollAccColor = accCol;
		paperdollHairColor = hairCol;
	}
	/// <summary>
	/// Re-derives the body from the current gender exactly as GenerateRandomLooks does, discarding
	/// any body indexes set through SetLooks.
	/// </summary>
	public void UpdateBodyModel()
	{
		paperdollBodyModel = new PaperdollItemIndex(0, (entityStats.gender == EntityGender.male) ? 0 : 1);
	}

	// helper - get item from a given slot in the loadout
	private InventoryItem GetItem(InventoryItem.Type slot) {
		return inventory[(int)slot];
	}

	/// <summary>
	/// Unequips the current occupant, maps the loadout slot to an equip slot, equips the new item
	/// and only then stores it. In the tool slot the mapping follows the new item's own type, tool
	/// or secondaryWeapon; any other type gets EquipSlotType.none. Null just empties the slot, and
	/// reassigning the current item unequips then re-equips it.
	/// </summary>
	private void SetItem(InventoryItem.Type slot, InventoryItem item) {
		// remove any item that was there before
		InventoryItem curItem = inventory[(int)slot];
		InventoryItem.EquipSlotType equipSlot = InventoryItem.EquipSlotType.none;
		if(curItem != null) {
			curItem.Unequip();
		}

		// equip the new one
		switch(slot) {
			case InventoryItem.Type.weapon:
				equipSlot = InventoryItem.EquipSlotType.weapon;
				break;
			case InventoryItem.Type.armour:
				equipSlot = InventoryItem.EquipSlotType.armour;
				break;
			case InventoryItem.Type.helmet:
				equipSlot = InventoryItem.EquipSlotType.helmet;
				break;
			case InventoryItem.Type.tool:
				if(item == null) {
					break;
				}
				if(item.type == InventoryItem.Type.tool) {
					equipSlot = InventoryItem.EquipSlotType.tool;
				} else if(item.type == InventoryItem.Type.weapon) {
					equipSlot = InventoryItem.EquipSlotType.secondaryWeapon;
				}
				break;
		}
		if(item != null) {
			item.Equip(this, equipSlot);
		}

		inventory[(int)slot] = item;
	}

	/// <summary>
	/// Hands every non-null slot item, empty placeholders included, to the InventoryManager for
	/// removal; the array still references them afterwards.
	/// </summary>
	public void DestroyItems() {
		for(int i = 0; i < (int)InventoryItem.Type.numTypes; i++) {
			InventoryItem item = inventory[i];
			if(item != null) {
				Singleton<InventoryManager>.instance.RemoveFromInventory(item);
			}
		}
	}

	/// <summary>
	/// Without a StartGameDialogData instance the price is a flat 1000. Otherwise it is floor(0.9 ×
	/// log base 20.145 of level × (level − 1) × 250 + 250): level 1 gives 250, level 2 gives 301
	/// and level 5 gives 732.
	/// </summary>
	public float GetHireCost() {
		if(MonoSingletonMultiScene<StartGameDialogData>.instance == null) {
			return (1000);
		}
		return (Mathf.Floor(0.9f * Mathf.Log(stats.level, 20.145f) * ((stats.level - 1) * 250f) + 250f));
	}

	/// <summary>
	/// One per level, so a level 7 member costs 7.
	/// </summary>
	public float GetTeleportCost() {
		return stats.level;
	}

	/// <summary>
	/// Sets both names, dropping any numerals cloneGeneration appended while generation keeps its
	/// value.
	/// </summary>
	public void SetName(string name) {
		crewMemberName = name;
		crewMemberBaseName = name;
	}

	// restarts leveling character to level 1
	public void ResetStats() {
		// Kept so the level can be rebuilt after the reset below.
		int crewLevel = entityStats.level;

		// Baseline values, then level 1 with 8 free points; OnGainLevel replays once per level
		// above 1 (old level 4 gives three calls) and experience is zeroed last, after those
		// level-ups. Points are left unspent.
		entityStats.SetPrimaryStats(1, 1, 1, 1, 1, 1, 100, 1, 0, "No name");
		entityStats.level = 1;
		entityStats.SetFreeTP(8);

		if(crewLevel > 1) {
			for(int i = 2; i <= crewLevel; i++) {
				entityStats.OnGainLevel();
			}
		}

		entityStats.experience = 0;
	}

	/// <summary>
	/// Switches the class only while spending, so GetRandomStatToAllocate uses the odds for
	/// charClass; the previous class is restored afterwards and only the point spread reflects
	/// charClass.
	/// </summary>
	public void AllocateTrainingPoints(CharacterClass charClass) {
		CharacterClass oldClass = entityStats.characterClass;
		entityStats.SetCharacterClass(charClass);
		while(entityStats.freeTP > 0) {
			entityStats.ConsumeTB(GetRandomStatToAllocate(this));
		}
		entityStats.SetCharacterClass(oldClass);
	}
}
