using UnityEngine;

public class EntityStats{
	
	public enum PrimaryStats{
		strength,
		agility,
		speed,
		intelligence,
		willpower,
		stamina,
		numStats
	}

	public string translationKey;
	
	private string pEntityName;
	private string pEntityModelName;
	private int entityLevel;
	private CharacterClass entityCharacterClass;
	private EntityGender entityGender;
	private int entityFreeTP;
	private byte entityTPFromCodexes;
	private int entityMinLevel;
	private float entityExperience;
	private float entityExperienceToNextLvl;
	private float entityMinXPGainedByKilling;
	private float entityBaseHP;
	private bool isCritter;
	private bool spawnsRandomly;
	private bool isValidBountyTarget;
	
	private float entityStrength;
	private float entityAgility;
	private float entitySpeed;
	private float entityIntelligence;
	private float entityWillpower;
	private float entityStamina;
	private float entityMovementBaseSpeed;
	
	private string defaultAIProfile;
	private string defaultWeaponModelName;
	
	private EventHint eventHint;
	
	protected float entityDangerCost;
	
	protected float entityHitRadius;
	
	private System.Type[] entityAbilities;

	private System.Type[] entityActions;
	
	private CrewMember crewMember;
	
	public EntityStats(){
		entityBaseHP = 100;
		entityLevel = 1;
		entityFreeTP = 8;
		entityExperience = 0;
		// This starts at 300, the threshold for level 1.
		entityExperienceToNextLvl = ExperienceNeededToLvl(entityLevel);
		entityStrength = 1;
		entityAgility = 1;
		entitySpeed = 1;
		entityIntelligence = 1;
		entityWillpower = 1;
		entityStamina = 1;
		// Enemies take this value from SetEnemyValues.
		entityMovementBaseSpeed = 0.55f; // 0.55 is "average speed" at speed 0
		pEntityName = "No Name";
		entityCharacterClass = CharacterClass.none;
		entityGender = EntityGender.male;
	}
	
	public static float ExperienceNeededToLvl(int level){
    	// Level 1 needs 100 + 0 + 0 + 200 = 300. Level 2 needs 200 + 24 + 24 + 200 = 448. The
    	// cubic term dominates at high levels.
    	return level*100f + (float)level*(level-1)*12f + level*(level-1)*(level-1)*12f + 200f;
	}
	
	#region accessors
	public string entityName{get{return pEntityName;}}
	public string entityModelName{get{return pEntityModelName;}}
	public int level{
		get{return entityLevel;}
		set{entityLevel=value;}
	}
	public CharacterClass characterClass{get{return entityCharacterClass;}}
	public EntityGender gender{get{return entityGender;}}
	public int freeTP{get{return entityFreeTP;}}
	public byte tpFromCodexes{get{return entityTPFromCodexes;}}
	public void SetFreeTP(int value){entityFreeTP = value;}
	public void SetTPFromCodexes(byte value){entityTPFromCodexes = value;}
	public int minLevel{get{return entityMinLevel;}}
	public float experience{
		get{return entityExperience;}
		set{entityExperience = value;}
	}
	public float experienceToNextLvl{
		get{return entityExperienceToNextLvl;}
		set{entityExperienceToNextLvl = value;}
	}
	public float minXPGainedByKilling{get{return entityMinXPGainedByKilling;} }
	/// <summary>
	/// Experience one kill of this entity is worth to a killer of the given level. It reads the
	/// party size from LandingPartyHandler and the difficulty from SettingsManager, so both
	/// singletons must exist before this is called.
	/// </summary>
	public float XPGainedByKilling(int killerLevel){
		// new XP model: XP = log(kill level) * (kill level)  X (victim level)
		int tempKillerLevel = killerLevel;
		
		// The base rises with the killer's level through a base-1.029 logarithm and with this
		// entity's level, and it scales with minXPGainedByKilling. If minXPGainedByKilling is
		// zero, the result is zero however the levels compare.
		float experienceGain = (Mathf.Log((float)tempKillerLevel + 1.6f, 1.029f) * (((float)entityLevel + 2.5f) / 1.3f * minXPGainedByKilling) + minXPGainedByKilling) / 135f;
		
		// scale down XP for low level characters
		if(tempKillerLevel < 8){
			
			if(tempKillerLevel == 1){
				// For levels 1 to 3 the party size enters here as well. With 4 crew members at
				// level 1 the factor is 0.83 + 0.5 * (8 - 4) / 8 = 1.08. With more than 8 members
				// the added term turns negative.
				experienceGain *= 0.83f + 0.5f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 2){
				experienceGain *= 0.53f + 0.25f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 3){
				experienceGain *= 0.66f  + 0.15f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 4){
				experienceGain *= 0.6f;
			}
			if(tempKillerLevel == 5){
				experienceGain *= 0.7f;
			}
			if(tempKillerLevel == 6){
				experienceGain *= 0.8f;
			}
			if(tempKillerLevel == 7){
				experienceGain *= 0.9f;
			}
		}
		else{
			// scale up XP for high level characters
			if(tempKillerLevel > 8 && tempKillerLevel < 20){
				// Only levels 9 to 19 get this extra factor. At level 14 it is 0.9 + 6/12 * 0.1 =
				// 0.95.
				float clampedLevel = Mathf.Clamp(tempKillerLevel, 8,20);
				experienceGain *= 0.9f + (clampedLevel - 8f)/12f * 0.1f;
			}
			// Every level from 8 up gets this factor. At level 14 it is 1 + 6/22 * 0.56, about
			// 1.153, and it stops growing at 1.56 from level 30 on.
			float fixedLevel = Mathf.Clamp(tempKillerLevel, 8,30);
			experienceGain *= 1f + (fixedLevel - 8f)/22f * 0.56f;
			if(tempKillerLevel == 8){
				experienceGain *= 0.98f;
			}
		}

		// scale down XP for level difference
		// bonus XP for defeating higher level enemy
		if(killerLevel <= entityLevel - 4){
			experienceGain *= 1.5f;
		}
		else if(killerLevel == entityLevel - 3){
			experienceGain *= 1.35f;
		}
		else if(killerLevel == entityLevel - 2){
			experienceGain *= 1.2f;
		}
		else if(killerLevel == entityLevel - 1){
			experienceGain *= 1.1f;
		}
		// malus XP for defeating lower level enemy
		else if(killerLevel == entityLevel + 1){
			experienceGain *= 0.9f;
		}
		else if(killerLevel == entityLevel + 2){
			experienceGain *= 0.7f;
		}
		else if(killerLevel == entityLevel + 3){
			experienceGain *= 0.3f;
		}
		else if(killerLevel >= entityLevel + 4){
			experienceGain *= 0.03f;
		}
		
		// scale XP by crew member count
		switch( LandingPartyHandler.instance.crewMemberTotalCount){
		case 1:
			experienceGain *= 0.5f;
			break;
		case 2:
			experienceGain *= 1f;
			break;
		case 3:
			experienceGain *= 2f;
			break;
		case 4:
			experienceGain *= 3f;
			break;
		case 5:
			experienceGain *= 4f;
			break;
		case 6:
			experienceGain *= 5f;
			break;
		case 7:
			experienceGain *= 6f;
			break;
		case 8:
			experienceGain *= 7f;
			break;
		case 9:
			experienceGain *= 8f;
			break;
		case 10:
			experienceGain *= 9f;
			break;
		case 11:
			experienceGain *= 10f;
			break;
		case 12:
			experienceGain *= 11f;
			break;
		}
		
		// Difficulty levels above 3 add 5% per step over 4. Level 4 gives a factor of 1.0 and
		// level 6 gives 1.1.
		if((int)Singleton<SettingsManager>.instance.actualASSLevel > 3){
			experienceGain *= 1 + 0.05f * ((int)Singleton<SettingsManager>.instance.actualASSLevel - 4);
		}
		
		return experienceGain;
	}
	
	/// <summary>
	/// Static version of the formula with a fixed base of 100 and the victim at the killer's own
	/// level. It is the same pipeline as XPGainedByKilling without the 0.98 factor at level 8, so a
	/// change to one formula needs the matching change in the other.
	/// </summary>
	public static float LogXPGainedByKilling(int killerLevel)
	{
		int tempKillerLevel = killerLevel;
	
		float minXPGainedByKilling = 100;
		
		float experienceGain = (Mathf.Log((float)tempKillerLevel + 1.6f, 1.029f) * (((float)killerLevel + 2.5f) / 1.3f * minXPGainedByKilling) + minXPGainedByKilling) / 135f;
		
		// scale down XP for low level characters
		if(tempKillerLevel < 8){
			
			if(tempKillerLevel == 1){
				experienceGain *= 0.83f + 0.5f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 2){
				experienceGain *= 0.53f + 0.25f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 3){
				experienceGain *= 0.66f  + 0.15f * ((8f - LandingPartyHandler.instance.crewMemberTotalCount)/8f);
			}
			if(tempKillerLevel == 4){
				experienceGain *= 0.6f;
			}
			if(tempKillerLevel == 5){
				experienceGain *= 0.7f;
			}
			if(tempKillerLevel == 6){
				experienceGain *= 0.8f;
			}
			if(tempKillerLevel == 7){
				experienceGain *= 0.9f;
			}
		}
		else{
			// scale up XP for high level characters
			if(tempKillerLevel > 8 && tempKillerLevel < 20){
				float clampedLevel = Mathf.Clamp(tempKillerLevel, 8,20);
				experienceGain *= 0.9f + (clampedLevel - 8f)/12f * 0.1f;
			
			}
			float fixedLevel = Mathf.Clamp(tempKillerLevel, 8,30);
			experienceGain *= 1f + (fixedLevel - 8f)/22f * 0.56f;
		}
		
		// scale down XP for level difference
		// bonus XP for defeating higher level enemy
		if(killerLevel <= tempKillerLevel - 4){
			experienceGain *= 1.5f;
		}
		else if(killerLevel == tempKillerLevel - 3){
			experienceGain *= 1.35f;
		}
		else if(killerLevel == tempKillerLevel - 2){
			experienceGain *= 1.2f;
		}
		else if(killerLevel == tempKillerLevel - 1){
			experienceGain *= 1.1f;
		}
		// malus XP for defeating lower level enemy
		else if(killerLevel == tempKillerLevel + 1){
			experienceGain *= 0.9f;
		}
		else if(killerLevel == tempKillerLevel + 2){
			experienceGain *= 0.7f;
		}
		else if(killerLevel == tempKillerLevel + 3){
			experienceGain *= 0.3f;
		}
		else if(killerLevel >= tempKillerLevel + 4){
			experienceGain *= 0.03f;
		}
		
		// scale XP by crew member count
		switch( LandingPartyHandler.instance.crewMemberTotalCount){
		case 1:
			experienceGain *= 0.5f;
			break;
		case 2:
			experienceGain *= 1f;
			break;
		case 3:
			experienceGain *= 2f;
			break;
		case 4:
			experienceGain *= 3f;
			break;
		case 5:
			experienceGain *= 4f;
			break;
		case 6:
			experienceGain *= 5f;
			break;
		case 7:
			experienceGain *= 6f;
			break;
		case 8:
			experienceGain *= 7f;
			break;
		case 9:
			experienceGain *= 8f;
			break;
		case 10:
			experienceGain *= 9f;
			break;
		case 11:
			experienceGain *= 10f;
			break;
		case 12:
			experienceGain *= 11f;
			break;
		}
		
		
		if((int)Singleton<SettingsManager>.instance.actualASSLevel > 3){
			experienceGain *= 1 + 0.05f * ((int)Singleton<SettingsManager>.instance.actualASSLevel - 4);
		}
		return experienceGain;
	}
	
	public float baseHP{get{return entityBaseHP;}}
	public bool critter{get{return isCritter;}}
	public bool randomSpawn{get{return spawnsRandomly;}}
	public bool validBountyTarget{get{return isValidBountyTarget;}}
	public float unmodifiedMaxHealth{
		get{
			// With the constructor defaults this is 100 + 1*1*8 + 1*50 = 158. Stamina only counts
			// multiplied by level.
			return baseHP + (level * stamina * 8) + (level * 50);
		}
	}
	public float strength{get{return entityStrength;}}
	public float agility{get{return entityAgility;}}
	public float speed{get{return entitySpeed;}}
	public float intelligence{get{return entityIntelligence;}}
	public float willpower{get{return entityWillpower;}}
	public float stamina{get{return entityStamina;}}
	public float movementBaseSpeed{get{return entityMovementBaseSpeed;}}
	/// <summary>
	/// With both stats at the default of 1 this gives 10.
	/// </summary>
	public float hitRating{get{return 5*entityAgility + 5*intelligence;}}
	public float inventoryCapacity{
		get{
			// Capacity shrinks slowly with level. With strength 10 at level 1 it is 25 * (1 -
			// 1/161), about 24.84, and at level 160 the factor has fallen to half.
			return strength * 2.5f * (1.0f - (level*1f)/(level*1f+160));
		}
	}
	public string aiProfile{get{return defaultAIProfile;}}
	public string weaponName{get{return defaultWeaponModelName;}}
	public EventHint hint{get{return eventHint;}}
	public float dangerCost{get{return entityDangerCost;}}
	public float hitRadius{get{return entityHitRadius;}}
	public System.Type[] abilities{get{return entityAbilities;}}
	public System.Type[] actions{get{return entityActions;}}
	public CrewMember member{get{return crewMember;}}
	#endregion
	public void SetCrewMember(CrewMember member){
		crewMember = member;
	}
	/// <summary>
	/// Each call raises one stat by exactly one and spends one point. It does nothing when no free
	/// points are left, or when given numStats.
	/// </summary>
	public void ConsumeTB(PrimaryStats stat){
		if(entityFreeTP > 0){
			switch (stat){
			case PrimaryStats.strength:
				entityStrength++;
				entityFreeTP--;
				break;
			case PrimaryStats.agility:
				entityAgility++;
				entityFreeTP--;
				break;
			case PrimaryStats.speed:
				entitySpeed++;
				entityFreeTP--;
				break;
			case PrimaryStats.intelligence:
				entityIntelligence++;
				entityFreeTP--;
				break;
			case PrimaryStats.willpower:
				entityWillpower++;
				entityFreeTP--;
				break;
			case PrimaryStats.stamina:
				entityStamina++;
				entityFreeTP--;
				break;
			}
		}
	}
	
	/// <summary>
	/// The order matters. The excess is taken against the old threshold, and only then is the
	/// threshold recalculated for the new level. Reversing these steps would subtract the larger
	/// threshold.
	/// </summary>
	public void OnGainLevel(){
		level++;
		// The parity is that of the new level, since level was already raised. Reaching level 2
		// gives 3 points and reaching level 3 gives 2.
		entityFreeTP += (level % 2 == 0 ? 3 : 2); //Gives more TPs later on (but not to many that it's overpowered)
		
		experience = experience - experienceToNextLvl; //Takes the excess exp amount and carries it to next level (allows for multiple levels per kill)
		experienceToNextLvl = ExperienceNeededToLvl(level); //Recalculate for new level
	}
	
	/// <summary>
	/// The comparison is strict, so experience exactly equal to the threshold does not level up.
	/// Any excess is carried over by OnGainLevel.
	/// </summary>
	public void GainXP(float amount){
		experience += amount;
		if(experience > experienceToNextLvl){ //For gaining more than one level
			do{
				OnGainLevel(); //Gains all the levels, one by one
			}while(experience > experienceToNextLvl);
		}
	}
	/// <summary>
	/// Sets all the primary stats at once.
	/// </summary>
	/// <param name='strength'>
	/// Strength value to set.
	/// </param>
	/// <param name='agility'>
	/// Agility value to set.
	/// </param>
	/// <param name='speed'>
	/// Speed value to set.
	/// </param>
	/// <param name='stamina'>
	/// Stamina value to set.
	/// </param>
	/// <param name='intelligence'>
	/// Intelligence value to set.
	/// </param>
	/// <param name='willpower'>
	/// Willpower value to set.
	/// </param>
	/// <param name='baseHP'>
	/// Base Hit Point value to set.
	/// </param>
	public void SetPrimaryStats(float strength, float agility, float speed, float stamina, float intelligence, float willpower, float baseHP, int minimumLevel = 1, float minimumXPGainedByKilling = 0f, string name = "No name"){
		entityStrength = strength;
		entityAgility = agility;
		entitySpeed = speed;
		entityStamina = stamina;
		entityIntelligence = intelligence;
		entityWillpower = willpower;
		entityMinLevel = minimumLevel;
		entityMinXPGainedByKilling = minimumXPGainedByKilling;
		entityBaseHP = baseHP;
		pEntityName = name; 
	}
	/// <summary>
	/// Sets the enemy values. 
	/// Can only be used by Entity class objects, objects which don't contain an enemy AI, need not fill this in.
	/// </summary>
	/// <param name='aiProfile'>
	/// Artificial Intelligence profile file name, to be loaded.
	/// </param>
	/// <param name='weaponName'>
	/// Weapon name.
	/// </param>
	/// <param name='hint'>
	/// Pre-event going clear hint icon.
	/// </param>
	/// <param name='enemyDangerCost'>
	/// Enemy danger cost. This cost is used to determine 
	/// maximum number of enemies. Higher danger cost means
	/// there will be less enemies. (Roughly 50 for major boss)
	/// </param>
	/// <param name='hitRadius'>
	/// Hit radius. The smallest sphere size the entity
	/// could be inside of, and superscribe.
	/// For example, a humanoid should be slightly larger
	/// than their capsule collider.
	/// </param>
	/// <param name='modelName'>
	/// Model name, for prefabs which have multiple entites
	/// and multiple models. This field is used to load a specific
	/// model. Without this, prefabs must be unique and set
	/// specifically which model will appear.
	/// </param>
	/// <param name='critter'>
	/// Whether or not it's a critter, will determines if it 
	/// gets critter sounds when not in combat.
	/// </param>
	/// <param name='randomSpawn'>
	/// If this is true, it will allow this entity to randomly spawn
	/// if it's a part of the enemylist. Otherwise, if it doesn't have
	/// this flag, then it's considered notable and cannot be removed.
	/// </param>
	/// <param name='validBounty'>
	/// If this is true, this enemy will be a valid
	/// bounty target, but if it does not have the necessary
	/// values and isn't assigned by the bounty manager,
	/// it will not spawn.
	/// </param>
	/// <param name='movementSpeed'>
	/// The base movement speed of the unit. Zero Speed is 0.55, which is about the speed of an average human.
	/// </param>
	public void SetEnemyValues(string aiProfile, string weaponName, EventHint hint, float enemyDangerCost, float hitRadius, float movementSpeed, string modelName, bool critter, 
	                           bool randomSpawn, bool validBounty, System.Type[] enemyAbilities, System.Type[] enemyActions){
		defaultAIProfile = aiProfile;
		defaultWeaponModelName = weaponName;
		eventHint = hint;
		entityDangerCost = enemyDangerCost;
		entityHitRadius = hitRadius;
		pEntityModelName = modelName;
		isCritter = critter;
		spawnsRandomly = randomSpawn;
		isValidBountyTarget = validBounty;
		entityAbilities = enemyAbilities;
		entityActions = enemyActions;
		entityMovementBaseSpeed = movementSpeed;
	}
	/// <summary>
	/// Unlike SetPrimaryStats, this leaves base HP, minimum level, minimum XP and the name as they
	/// are.
	/// </summary>
	public void UpdatePrimaryStats(float strength, float agility, float speed, float stamina, float intelligence, float willpower){
		entityStrength = strength;
		entityAgility = agility;
		entitySpeed = speed;
		entityStamina = stamina;
		entityIntelligence = intelligence;
		entityWillpower = willpower;
	}
	/// <summary>
	/// Sets the name.
	/// </summary>
	/// <param name='name'>
	/// Name to change entity name to.
	/// </param>
	public void SetName(string name){
		pEntityName = name;
	}
	public void SetCharacterClass(InventoryToolItem tool){
		// The empty item is recognised by reference, and passing it leaves the current class
		// unchanged. Otherwise the class comes from the tool, based on the crew member set through
		// SetCrewMember.
		if(!System.Object.ReferenceEquals(tool, InventoryToolItem.empty)){
			entityCharacterClass = tool.baseStats.GetClassToggle(crewMember);
		}
	}
	public void SetCharacterClass(CharacterClass classi){
		entityCharacterClass = classi;
	}
	public void SetGender(EntityGender gender){
		entityGender = gender;
	}
	/// <summary>
	/// Returns clone of this EntityStats instance.
	/// Of note, a "clone" will be unique.
	///	Therefore it takes the name, not the object.
	///	Unique modifications made to one won't modify
	///	the other.
	/// To apply modifications to all instances,
	/// perform them to the object which is being awned.
	/// </summary>
	public EntityStats Clone(){
		// Only the values passed through SetPrimaryStats and SetEnemyValues are carried over.
		// Level, experience, free and codex TP, class, gender, crewMember and translationKey come
		// back at the constructor defaults.
		EntityStats returnStats = new EntityStats();
		returnStats.SetPrimaryStats(entityStrength, entityAgility, entitySpeed, entityStamina, entityIntelligence, entityWillpower, entityBaseHP, entityMinLevel, entityMinXPGainedByKilling, entityName);
		// The abilities and actions arrays are passed on as the same references, so both instances
		// hold the same arrays.
		returnStats.SetEnemyValues(aiProfile, weaponName, eventHint, entityDangerCost, entityHitRadius, entityMovementBaseSpeed, pEntityModelName, isCritter, spawnsRandomly, isValidBountyTarget, entityAbilities, entityActions);
		return returnStats;
	}
}
