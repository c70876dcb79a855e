/*
 * Creates clone crew members from templates, one at a time or in batches, and holds the result
 * until a timed process finishes. A start call rolls for failure and builds the clone's looks,
 * stats, training points and gear from tech tree unlocks and difficulty. It then sets a start and
 * end time. Process has to be polled; once the end time passes it raises the single or multi
 * finish event, chosen by the latest start's mode. It then resets the timer and the stored
 * results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CloningLabManager : Singleton<CloningLabManager> {

	public delegate void OnCloningProcessFinishCB(CrewMember template, CrewMember clone);
	public delegate void OnMultiCloningProcessFinishCB(List<CrewMember> originals, List<CrewMember> clones);
	
	/// <summary>
	/// Raised by Process once the timer expires, with the template and the clone; the clone is null
	/// after a failed roll.
	/// </summary>
	public event OnCloningProcessFinishCB OnCloningProcessFinish;
	public event OnMultiCloningProcessFinishCB OnMultiCloningProcessFinish;
	
	/// <summary>
	/// Batch state, filled by StartMultiCloningProcess and cleared by Process after the multi
	/// event.
	/// </summary>
	List<CrewMember> templates = new List<CrewMember>();
	List<CrewMember> clonedCrewMembers = new List<CrewMember>();
	
	/// <summary>
	/// Single-clone state, set by StartCloningProcess and cleared by Process.
	/// </summary>
	CrewMember templateCrewMember;
	CrewMember clonedCrewMember;
	
	/// <summary>
	/// Timer in Time.time seconds; an end time of 0 means no process is running.
	/// </summary>
	float processStarted;
	float processEnds;
	bool multimode = false;
	
	public bool MultiMode { get { return multimode; } }
	
	public float cloningProgress {
		// Fraction elapsed: a 4 second process started at time 10 gives 0.5 at time 12. The value
		// keeps growing past 1 until Process resets the timer.
		get { return (Time.time - processStarted) / GetCloningProcessTime(); }
	}
	
	public float cloningStarted {
		get { return processStarted; }
	}
	
	public float cloningEnds {
		get { return processEnds; }
	}
	
	public bool processRunning {
		get { return (processEnds != 0); }
	}

	public bool isActive {
		get { return TechTree.local.basicCloCha.achieved; }
	}

	/// <summary>
	/// A living member costs 22 per level, so level 10 costs 220. On normal difficulty with a
	/// medical bay on the player ship, the result is cut by a quarter.
	/// </summary>
	public float GetCloneMatterCost (CrewMember member) {
		GameManager gameManager=MonoSingletonMultiScene<GameManager>.instance;
		float cloneMatter = member.stats.level * 22;

		if (member.dead) {
			// A dead member costs level squared over 10, so level 10 costs 10, plus the level
			// again in combat mode for 20.
			cloneMatter = 1000 * member.stats.level * member.stats.level / 10000f;
			if (gameManager.scene == GameManager.Scene.combatMode)
				cloneMatter += member.stats.level;
		}

		//easy gets a 25 % cloning cost cut
		if (gameManager.difficulty == Difficulty.normal && gameManager.ship.playerShip.HasModuleOfType(MainShipRoomType.medicalBay))
			cloneMatter *= 0.75f;
		//harder difficulties cost the same
		//no increase in costs - better is good, but shouldn't be too difficult to milk
		return cloneMatter;
	}

	/// <summary>
	/// The highest unlock wins: 0.9, else 0.75, else 0.5.
	/// </summary>
	float GetCloneQuality () {
		float quality = 0.5f;

		if (TechTree.local.neuroTempAcc.achieved)
			quality = 0.9f;
		else if (TechTree.local.stemCellStiBea.achieved)
			quality = 0.75f;

		return quality;
	}
	
	/// <summary>
	/// The rate is 0.5, halved to 0.25 by the genome unlock; the start methods use it as a factor
	/// on a 0.5 threshold.
	/// </summary>
	float GetCloneFailureRate () {
		float failRate = 0.5f;
		if (TechTree.local.impGenomAss.achieved)
			failRate *= 0.5f;

		return failRate;
	}
	
	/// <summary>
	/// Four seconds, or three once the protein unlock is achieved.
	/// </summary>
	float GetCloningProcessTime () {
		float timeTaken = 4f;
		if (TechTree.local.rapidProteinStrAlign.achieved)
			timeTaken *= 0.75f;
		return timeTaken;
	}
	
	/// <summary>
	/// Builds one clone per member into the shared list, adding failed rolls as null entries, and
	/// returns that list. Returns null when basic cloning is not unlocked.
	/// </summary>
	public List<CrewMember> StartMultiCloningProcess (List<CrewMember> members) {
		// Set before the unlock check, so it changes even when the method returns null.
		multimode = true;
		if (!TechTree.local.basicCloCha.achieved)
			return null;
		// Clearing here drops any clones from an earlier batch still waiting in Process.
		clonedCrewMembers.Clear();
		foreach (CrewMember member in members) {
			// The generation is copied unchanged, whereas the single start adds one for a living
			// template.
			int cloneGeneration=member.cloneGeneration;
			CrewMember clone = new CrewMember(member.baseName,false);
			clone.cloneGeneration=cloneGeneration;
			// roll "dice"
			float failRate=MonoSingletonMultiScene<GameManager>.instance.difficulty==Difficulty.normal? 10:UnityEngine.Random.Range(0.0f, 1.0f); 
			// On normal difficulty failRate is 10 and the coefficient is 1, so the failure check
			// is never true. Otherwise a roll from 0 to 1 fails below 0.25, or below 0.125 with
			// the genome unlock.
			float diffCoef=MonoSingletonMultiScene<GameManager>.instance.difficulty==Difficulty.normal? 1.0f:GetCloneFailureRate();
			// Quality stays 1, so stats copy over with a floor of 1: a stat of 0.4 becomes 1, and
			// a stat of 7 stays 7.
			float cloneQuality=1f;
			// A failed clone still restarts the timer and leaves a null in the list, keeping each
			// entry at its template's index.
			if (failRate < 0.5f * diffCoef) {
				clone = null;
				processStarted = Time.time;
				processEnds = processStarted + GetCloningProcessTime();
				clonedCrewMembers.Add(clone);
			} else {
				clone.SetLooks(member.faceModel.sheetNumber, member.faceModel.sheetIndex, member.faceColor, member.bodyModel.sheetNumber, member.bodyModel.sheetIndex, member.bodyColor, member.hairModel.sheetNumber, member.hairModel.sheetIndex, member.hairColor,member.accessoryModel.sheetNumber, member.accessoryModel.sheetIndex, member.accessoryColor);
				
				float strength = Mathf.Max(1f, cloneQuality * member.stats.strength);
				float agility = Mathf.Max(1f, cloneQuality * member.stats.agility);
				float speed = Mathf.Max(1f, cloneQuality * member.stats.speed);
				float stamina = Mathf.Max(1f, cloneQuality * member.stats.stamina);
				float will = Mathf.Max(1f, cloneQuality * member.stats.willpower);
				float intelligence = Mathf.Max(1f, cloneQuality * member.stats.intelligence);
				
				// The level is truncated to int, then floored at 1.
				int level = Mathf.Max(1, (int) (cloneQuality * member.stats.level));
				
				int freeTP = 0;
				byte tpFromCodexes = 0;
				
				// A dead template passes on its unspent and codex points; a living one starts from
				// zero plus unlock bonuses.
				if (member.dead) {
					freeTP = member.stats.freeTP;
					tpFromCodexes = member.stats.tpFromCodexes;
				} else {
					if (TechTree.local.psychopatternRepla.achieved) {
						// Both unlocks read the same refund toggle, so a living template gets 0,
						// 20 or 40 points.
						if (CloningLabScreen.instance.refundPointsTechLabel.GetComponentInChildren<UIToggle>().value)
							freeTP += 20;
					}
					if (TechTree.local.chemContSCG.achieved) {
						if (CloningLabScreen.instance.refundPointsTechLabel.GetComponentInChildren<UIToggle>().value)
							freeTP += 20;
					}
					// Points gained from codexes are taken back from the bonus first. With 40
					// bonus and 15 codex points, 25 stay free. With 20 and 30, freeTP becomes 0
					// and 10 points come off stats.
					if (member.stats.tpFromCodexes != 0) {
						if (freeTP >= member.stats.tpFromCodexes) {
							freeTP -= member.stats.tpFromCodexes;
						} else {
							int pointsToRemove = member.stats.tpFromCodexes - freeTP;
							freeTP = 0;
							// Weights are the stat values at this moment and are not updated as
							// stats drop, so higher stats are drawn more often.
							WeightedList<EntityStats.PrimaryStats> weightedList = new WeightedList<EntityStats.PrimaryStats>();
							weightedList.Add(EntityStats.PrimaryStats.strength, strength);
							weightedList.Add(EntityStats.PrimaryStats.agility, agility);
							weightedList.Add(EntityStats.PrimaryStats.speed, speed);
							weightedList.Add(EntityStats.PrimaryStats.intelligence, intelligence);
							weightedList.Add(EntityStats.PrimaryStats.stamina, stamina);
							weightedList.CalculateWeightSums();
							// Each pass takes one point off a randomly drawn stat; points still
							// owed once all five stats reach 1 are dropped without effect.
							while (pointsToRemove-- > 0) {
								bool removed = false;
								// Redraws until a stat above 1 is found; stops once all five are at 1.
								while (!removed && (strength > 1 || agility > 1 || speed > 1 || intelligence > 1 || stamina > 1)) {
									switch (weightedList.GetRandom()) {
										case EntityStats.PrimaryStats.strength:
											if (strength > 1) { strength--; removed = true; }
											break;
										
										case EntityStats.PrimaryStats.agility:
											if (agility > 1) { agility--; removed = true; }
											break;
										
										case EntityStats.PrimaryStats.speed:
											if (speed > 1) { speed--; removed = true; }
											break;
										
										case EntityStats.PrimaryStats.intelligence:
											if (intelligence > 1) { intelligence--; removed = true; }
											break;
										
										case EntityStats.PrimaryStats.stamina:
											if (stamina > 1) { stamina--; removed = true; }
											break;

										// Any other drawn value ends the redraw for this point
										// without lowering a stat.
										default:
											removed = true;
											break;
									}
								}
							} 
						}
					}
				}
				// stats
				clone.stats.SetFreeTP(freeTP);
				clone.stats.SetTPFromCodexes(tpFromCodexes);
				// Willpower is copied but never lowered by the codex point removal.
				clone.stats.SetPrimaryStats(strength, agility, speed, stamina, intelligence, will, member.stats.baseHP);
				clone.stats.SetName(clone.name);
				clone.stats.level = level;
				clone.stats.experience = member.stats.experience;
				// Experience is copied for every template here, living or dead.
				clone.stats.experienceToNextLvl = member.stats.experienceToNextLvl;	// needed for corpse
				
				// The clone starts with empty slots; gear is only added by the two steps below.
				clone.weapon = InventoryWeaponItem.empty;
				clone.secondaryWeapon = InventoryWeaponItem.empty;
				clone.armor = InventoryArmorItem.empty;
				clone.helmet = InventoryHelmetItem.empty;
				clone.tool = InventoryToolItem.empty;
				
				// With the side reaction unlock there is a 5% chance of copying one
				// common-or-lower item.
				if (TechTree.local.advSideReact.achieved && UnityEngine.Random.Range(0f, 1f) < 0.05f)
					CloneRandomItem(member, clone);
				
				// A dead template has all its gear copied, overwriting any slot filled by the
				// random item.
				if (member.dead)
					CloneItems(member, clone);
				
				// Called last, once stats and gear are assigned.
				clone.InitActualStats();
				
				processStarted = Time.time;
				// Reset per clone, so the timer runs from the last one rolled.
				processEnds = processStarted + GetCloningProcessTime();
				// finish process
				clonedCrewMembers.Add(clone);
			}
		}
		// Stores the caller's list itself rather than a copy, so Process clearing it empties the
		// caller's list too.
		templates = members;
		// The returned list is the shared field that Process clears after raising the multi event.
		return clonedCrewMembers;
	}
	
	/// <summary>
	/// Builds one clone for immediate use and starts the timer; the finish event reports it later.
	/// Returns null when basic cloning is locked or the roll fails. A failed roll still starts the
	/// timer, so Process later reports a null clone.
	/// </summary>
	public CrewMember StartCloningProcess (CrewMember member, bool isResurrect) {
		multimode = false;
		if (!TechTree.local.basicCloCha.achieved)
			return null;
		// roll "dice"
		float failRate = MonoSingletonMultiScene<GameManager>.instance.difficulty==Difficulty.normal? 10:UnityEngine.Random.Range(0.0f, 1.0f); 
		float diffCoef=MonoSingletonMultiScene<GameManager>.instance.difficulty==Difficulty.normal? 1.0f:GetCloneFailureRate();
		float cloneQuality = 1f;
		// Failure is decided exactly as in the batch start, so it never happens on normal
		// difficulty.
		if (failRate < 0.5f * diffCoef) {
			templateCrewMember = member;	// pass template member
			clonedCrewMember = null;		// go to Update thus wait a few seconds
			processStarted = Time.time;
			processEnds = processStarted + GetCloningProcessTime();
			return null;
		} else {
			int cloneGeneration=member.cloneGeneration;
			CrewMember clone = new CrewMember(member.baseName,false);
			// Only a living, non-resurrected template raises the generation: generation 2 gives a
			// clone of generation 3. A resurrection or a dead template keeps 2.
			clone.cloneGeneration=cloneGeneration+(isResurrect||member.dead?0:1);
			clone.SetLooks(member.faceModel.sheetNumber, member.faceModel.sheetIndex, member.faceColor, member.bodyModel.sheetNumber, member.bodyModel.sheetIndex, member.bodyColor, member.hairModel.sheetNumber, member.hairModel.sheetIndex, member.hairColor,member.accessoryModel.sheetNumber, member.accessoryModel.sheetIndex, member.accessoryColor);
			
			float strength = Mathf.Max(1f, cloneQuality * member.stats.strength);
			float agility = Mathf.Max(1f, cloneQuality * member.stats.agility);
			float speed = Mathf.Max(1f, cloneQuality * member.stats.speed);
			float stamina = Mathf.Max(1f, cloneQuality * member.stats.stamina);
			float will = Mathf.Max(1f, cloneQuality * member.stats.willpower);
			float intelligence = Mathf.Max(1f, cloneQuality * member.stats.intelligence);
			
			int level = Mathf.Max(1, (int) (cloneQuality * member.stats.level));

			int freeTP = 0;
			byte tpFromCodexes = 0;

			if (member.dead) {
				freeTP = member.stats.freeTP;
				tpFromCodexes = member.stats.tpFromCodexes;
			} else {
				if (TechTree.local.psychopatternRepla.achieved) {
					if (CloningLabScreen.instance.refundPointsTechLabel.GetComponentInChildren<UIToggle>().value)
						freeTP += 20;
				}
				if (TechTree.local.chemContSCG.achieved) {
					if (CloningLabScreen.instance.refundPointsTechLabel.GetComponentInChildren<UIToggle>().value)
						freeTP += 20;
				}
				if (member.stats.tpFromCodexes != 0) {
					if (freeTP >= member.stats.tpFromCodexes) {
						freeTP -= member.stats.tpFromCodexes;
					} else {
						int pointsToRemove = member.stats.tpFromCodexes - freeTP;
						freeTP = 0;
						WeightedList<EntityStats.PrimaryStats> weightedList = new WeightedList<EntityStats.PrimaryStats>();
						weightedList.Add(EntityStats.PrimaryStats.strength, strength);
						weightedList.Add(EntityStats.PrimaryStats.agility, agility);
						weightedList.Add(EntityStats.PrimaryStats.speed, speed);
						weightedList.Add(EntityStats.PrimaryStats.intelligence, intelligence);
						weightedList.Add(EntityStats.PrimaryStats.stamina, stamina);
						weightedList.CalculateWeightSums();
						while (pointsToRemove-- > 0) {
							bool removed = false;
							while (!removed && (strength > 1 || agility > 1 || speed > 1 || intelligence > 1 || stamina > 1)) {
								switch (weightedList.GetRandom()) {
									case EntityStats.PrimaryStats.strength:
										if (strength > 1) { strength--; removed = true; }
										break;
									
									case EntityStats.PrimaryStats.agility:
										if (agility > 1) { agility--; removed = true; }
										break;
									
									case EntityStats.PrimaryStats.speed:
										if (speed > 1) { speed--; removed = true; }
										break;
									
									case EntityStats.PrimaryStats.intelligence:
										if (intelligence > 1) { intelligence--; removed = true; }
										break;
									
									case EntityStats.PrimaryStats.stamina:
										if (stamina > 1) { stamina--; removed = true; }
										break;

									default:
										removed = true;
										break;
								}
							}
						} 
					}
				}
			}
			// stats
			clone.stats.SetFreeTP(freeTP);
			clone.stats.SetTPFromCodexes(tpFromCodexes);
			clone.stats.SetPrimaryStats(strength, agility, speed, stamina, intelligence, will, member.stats.baseHP);
			clone.stats.SetName(clone.name);
			clone.stats.level = level;
			// Experience to next level is reset from the new level, then replaced below for a dead
			// template.
			clone.stats.experienceToNextLvl =EntityStats.ExperienceNeededToLvl(level);
			
			if (member.dead) {			// to preserve dead member level progress
				clone.stats.experience = member.stats.experience;
				clone.stats.experienceToNextLvl = member.stats.experienceToNextLvl;
			}
			
			clone.weapon = InventoryWeaponItem.empty;
			clone.secondaryWeapon = InventoryWeaponItem.empty;
			clone.armor = InventoryArmorItem.empty;
			clone.helmet = InventoryHelmetItem.empty;
			clone.tool = InventoryToolItem.empty;
			
			if (TechTree.local.advSideReact.achieved && UnityEngine.Random.Range(0f, 1f) < 0.05f) {
				UnityEngine.Debug.Log("Cloning random piece of equipment");
				CloneRandomItem(member, clone);
			}
			
			if (member.dead)
				CloneItems(member, clone);
			
			clone.InitActualStats();
			
			// Stored for Process, which passes them to the single finish event.
			templateCrewMember = member;
			clonedCrewMember = clone;
			processStarted = Time.time;
			processEnds = processStarted + GetCloningProcessTime();
			
			return clone;
		}
	}
	
	/// <summary>
	/// Copies every non-empty slot of the template with each item's Clone, then recalculates that
	/// item's stats.
	/// </summary>
	void CloneItems(CrewMember member, CrewMember clone) {
		if (member.helmet != null && member.helmet != InventoryHelmetItem.empty) {
			clone.helmet = (InventoryHelmetItem)member.helmet.Clone();
			clone.helmet.CalculateActualStats();
		}
		if (member.armor != null && member.armor != InventoryArmorItem.empty) {
			clone.armor = (InventoryArmorItem)member.armor.Clone();
			clone.armor.CalculateActualStats();
		}
		if (member.weapon != null && member.weapon != InventoryWeaponItem.empty) {
			clone.weapon = (InventoryWeaponItem)member.weapon.Clone();
			clone.weapon.CalculateActualStats();
		}
		if (member.secondaryWeapon != null && member.secondaryWeapon != InventoryWeaponItem.empty) {
			clone.secondaryWeapon = (InventoryWeaponItem)member.secondaryWeapon.Clone();
			clone.secondaryWeapon.CalculateActualStats();
		}
		if (member.tool != null && member.tool != InventoryToolItem.empty) {
			clone.tool = (InventoryToolItem)member.tool.Clone();
			clone.tool.CalculateActualStats();
		}
	}
	
	/// <summary>
	/// Collects the template's non-empty items whose quality is common or lower, each with weight
	/// 1, so any one is equally likely.
	/// </summary>
	WeightedList<InventoryItem> GetAvailableGear (CrewMember member) {
		WeightedList<InventoryItem> itemList = new WeightedList<InventoryItem>();
		if (member.helmet != null && member.helmet != InventoryHelmetItem.empty && member.helmet.actualQuality <= ItemQuality.common)			// no exotic gear cloning - only common
			itemList.Add(member.helmet, 1f);
		if (member.armor != null && member.armor != InventoryArmorItem.empty && member.armor.actualQuality <= ItemQuality.common)
			itemList.Add(member.armor, 1f);
		if (member.weapon != null && member.weapon != InventoryWeaponItem.empty && member.weapon.actualQuality <= ItemQuality.common)
			itemList.Add(member.weapon, 1f);
		if (member.secondaryWeapon != null && member.secondaryWeapon != InventoryWeaponItem.empty && member.secondaryWeapon.actualQuality <= ItemQuality.common)
			itemList.Add(member.secondaryWeapon, 1f);
		if (member.tool != null && member.tool != InventoryToolItem.empty && member.tool.actualQuality <= ItemQuality.common)
			itemList.Add(member.tool, 1f);
		return itemList;
	}
	
	void CloneRandomItem (CrewMember member, CrewMember clone) {
		WeightedList<InventoryItem> itemList = GetAvailableGear(member);
		// Nothing is copied when no item qualifies.
		if (itemList.Count == 0)
			return;
		InventoryItem itemTemplate = itemList.GetRandom();
		if (itemTemplate is InventoryHelmetItem) {
			clone.helmet = (InventoryHelmetItem)itemTemplate.Clone();
			clone.helmet.CalculateActualStats();
		}
		if (itemTemplate is InventoryArmorItem) {
			clone.armor = (InventoryArmorItem)itemTemplate.Clone();
			clone.armor.CalculateActualStats();
		}
		if (itemTemplate is InventoryWeaponItem) {
			// The weapon goes to the primary slot only when it is the template's primary weapon
			// object; otherwise it fills the secondary slot.
			if (itemTemplate == member.weapon) {
				clone.weapon = (InventoryWeaponItem)itemTemplate.Clone();
				clone.weapon.CalculateActualStats();
			} else {
				clone.secondaryWeapon = (InventoryWeaponItem)itemTemplate.Clone();
				clone.secondaryWeapon.CalculateActualStats();
			}
		}
		if (itemTemplate is InventoryToolItem) {
			clone.tool = (InventoryToolItem)itemTemplate.Clone();
			clone.tool.CalculateActualStats();
		}
	}
	
	/// <summary>
	/// Makes an exact stat copy of member, with no floor, codex point removal or experience, while
	/// the random item is drawn from original's gear. Both unlock bonuses apply without reading the
	/// refund toggle, giving up to 40 free points.
	/// </summary>
	public CrewMember Copy (CrewMember original, CrewMember member) {
		CrewMember clone = new CrewMember(member.baseName,false);
		clone.cloneGeneration=member.cloneGeneration;
		clone.SetLooks(member.faceModel.sheetNumber, member.faceModel.sheetIndex, member.faceColor, member.bodyModel.sheetNumber, member.bodyModel.sheetIndex, member.bodyColor, member.hairModel.sheetNumber, member.hairModel.sheetIndex, member.hairColor,member.accessoryModel.sheetNumber, member.accessoryModel.sheetIndex, member.accessoryColor);
		float strength = member.stats.strength;
		float agility = member.stats.agility;
		float speed = member.stats.speed;
		float stamina = member.stats.stamina;
		float will = member.stats.willpower;
		float intelligence = member.stats.intelligence;
		int level = member.stats.level;
		
		int freeTP = 0;
		
		if (TechTree.local.psychopatternRepla.achieved)
			freeTP += 20;
		if (TechTree.local.chemContSCG.achieved)
			freeTP += 20;
		
		clone.stats.SetFreeTP(freeTP);
		clone.stats.SetPrimaryStats(strength, agility, speed, stamina, intelligence, will, member.stats.baseHP);
		clone.stats.SetName(clone.name);
		clone.stats.level = level;
		clone.stats.experienceToNextLvl = EntityStats.ExperienceNeededToLvl(level);
		
		clone.weapon = InventoryWeaponItem.empty;
		clone.secondaryWeapon = InventoryWeaponItem.empty;
		clone.armor = InventoryArmorItem.empty;
		clone.helmet = InventoryHelmetItem.empty;
		clone.tool = InventoryToolItem.empty;

		if (TechTree.local.advSideReact.achieved && UnityEngine.Random.Range(0f, 1f) < 0.05f)
			CloneRandomItem(original, clone);		
		
		return clone;
	}
	
	/// <summary>
	/// Has to be called repeatedly. It does nothing while idle; once Time.time passes the end time,
	/// it raises the event matching the latest start mode and resets the timer.
	/// </summary>
	public void Process () {
		if (processEnds == 0)
			return;
		if (Time.time > processEnds) {
			if (multimode) {
				if (OnMultiCloningProcessFinish != null)
					OnMultiCloningProcessFinish(templates, clonedCrewMembers);
				processStarted = 0;
				processEnds = 0;
				// Clearing happens after the handlers return, so a handler has to copy any list it
				// keeps.
				templates.Clear();
				clonedCrewMembers.Clear();
			} else {
				if (OnCloningProcessFinish != null)
					OnCloningProcessFinish(templateCrewMember, clonedCrewMember);
				processStarted = 0;
				processEnds = 0;
				templateCrewMember = null;
				clonedCrewMember = null;
			}
		}
	}
}
