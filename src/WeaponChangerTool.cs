using UnityEngine;
using Extensions;
using System.Collections.Generic;
using System;

/// <summary>
/// Debug panel that cycles the selected character's weapon through every weapon loot template.
/// </summary>
public class WeaponChangerTool : MonoBehaviour 
{
	public UILabel weaponNameLabel;
    public bool OnlyRanged = false;
	public static WeaponChangerTool instance;
	Character currentCharacter;
	
	// Use this for initialization
	void Start () 
	{
		// Registers the static instance and hides itself, so it must start active in the scene for
		// the instance to be set at all.
		instance = this;
		gameObject.SetActive(false);
	}

	// we need current character's weapon name AND character itself for weapon switching
	public void UpdateCurrentWeaponName()
	{
		if(currentCharacter == null)
		{
			return;
		}
		weaponNameLabel.text = currentCharacter.weapon.actualStats.baseName;
	}
	
	/// <summary>
	/// Builds a fresh random item from each template at the character's level, then picks the one
	/// after or before the current weapon by base name, wrapping at both ends.
	/// </summary>
	public void ChangeSelectedCharacterWeapon(bool increase = true)
	{
		Character character = CombatUI.instance.selectedCharacter;
		if(character != null)
		{
			List<InventoryWeaponItem> weapons = new List<InventoryWeaponItem>();

			List<Loot> allWeaponLoots = LootHandler.instance.GetTemplates(x => x.type == LootType.weapon);

			foreach (Loot loot in allWeaponLoots)
			{
				InventoryItem item = InventoryManager.instance.CreateRandomFromModel(loot.lootName, character.stats.level);
				InventoryWeaponItem weapon = item as InventoryWeaponItem;

				// With OnlyRanged set, every non-melee weapon is kept; otherwise all of them are.
				if (OnlyRanged && weapon.baseStats.weaponType != WeaponItem.Type.melee)
				{
					weapons.Add(weapon);
				}
				else if (!OnlyRanged)
				{
					weapons.Add(weapon);
				}
			}

			// Read before the current weapon is destroyed, because the search below needs its
			// name.
			string weaponName = character.weapon.actualStats.baseName;
			// destroy current weapon
			character.DestroyCurrentWeapon();
			
			InventoryWeaponItem chosenNextWeapon = null;
			// get index of our current weapon in the list
			for(int i = 0; i < weapons.Count; ++i)
			{
				if(weapons[i].baseName == weaponName)
				{
					if(increase)
					{
						// if reached the end, loop to start
						if(i == weapons.Count-1)
						{
							chosenNextWeapon = weapons[0];
						}
						else
						{
							chosenNextWeapon = weapons[i+1];
						}
					}
					else
					{
						// if reached the start of list, loop to end
						if(i == 0)
						{
							chosenNextWeapon = weapons[weapons.Count-1];
						}
						else
						{
							chosenNextWeapon = weapons[i-1];
						}
					}
				}
			}
			// incase the weapon wasn't found, set it to first weapon in the list
			if(chosenNextWeapon == null)
			{
				// Falls back to the first entry when the current weapon is not in the list, for
				// example when it is melee and OnlyRanged is set.
				chosenNextWeapon = weapons[0];
			}
			// anchors have to be reassigned before we add the new weapon,
			// otherwise weapon's calls to ManualStart()/Start() will fail, cause target will hold a destroyed transform
			character.leftArm.GetComponent<CharacterArmController>().ManualStart();
			character.rightArm.GetComponent<CharacterArmController>().ManualStart();
	
			// call character.AddWeapon()	--> this calles weapon.Start()
			Weapon newWeaponCom = character.AddWeapon(chosenNextWeapon);
			// set newWeaponCom as current weapon
			character.SetCurrentWeapon(newWeaponCom);
			// debug
			Debug.Log("Set character\'s new weapon to " + chosenNextWeapon.baseName);
		}
	}
	public void Show()
	{
		currentCharacter = CombatUI.instance.selectedCharacter;
		gameObject.SetActive(true);
		UpdateCurrentWeaponName();
	}
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	/// <summary>
	/// Keeps the label in step with the selected character and maps the scroll wheel to weapon
	/// cycling.
	/// </summary>
	void Update () 
	{
		// if our window is closed, don't update
		if(!gameObject.activeInHierarchy)
		{
			return;
		}
		// if currentCharacter changed than update our window, name of weapon, etc
		if(currentCharacter == null || currentCharacter != CombatUI.instance.selectedCharacter)
		{
			currentCharacter = CombatUI.instance.selectedCharacter;
			UpdateCurrentWeaponName();
		}
		// on scroll up change to next weapon
		// on scroll down change to previous weapon
		if(Input.GetAxis("Mouse ScrollWheel") < 0)
		{
			OnPreviousWeaponButtonClicked();
		}
		if(Input.GetAxis("Mouse ScrollWheel") > 0)
		{
			OnNextWeaponButtonClicked();
		}
	}

	public void OnPreviousWeaponButtonClicked()
	{
		ChangeSelectedCharacterWeapon(false);
		UpdateCurrentWeaponName();
	}
	public void OnNextWeaponButtonClicked()
	{
		ChangeSelectedCharacterWeapon(true);
		UpdateCurrentWeaponName();
	}
}
