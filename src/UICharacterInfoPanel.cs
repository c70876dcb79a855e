/*
 * Drives the crew member info panel. It fills stat labels and tooltips for one displayed crew
 * member, can show a second member's primary stats beside it for comparison, and lets the player
 * spend free training points before committing them. DisplayInfo is the main entry: it fills every
 * stat label, then calls UpdateComparisonView and ResetTrainingPoints, so the comparison and the
 * training tab are refreshed from the same member. Pending training choices live in the temp
 * fields and reach the member's stats only in ConfirmChanges, which then redraws everything
 * through DisplayInfo. The tab, stat page and comparison layout each have their own state field,
 * switched by SwitchTabs, ShowStatScreen and ToggleComparisonView.
 */
using UnityEngine;
using System;
using Extensions;
public class UICharacterInfoPanel : MonoBehaviour
{   
	/// <summary>
	/// Top-level tabs of the panel. SwitchTabs turns on the panel of exactly one of them and stores
	/// it in CurrentTab.
	/// </summary>
	public enum InfoPanelTabs
	{
		Character = 0,
		Training,
		Abilities,
	}

	/// <summary>
	/// Singleton reference assigned in Awake and read through instance. If more than one panel runs
	/// Awake, the last one assigned is the one returned.
	/// </summary>
	private static 	UICharacterInfoPanel 	myInstance;
	public static 	UICharacterInfoPanel 	instance { get { return myInstance; } }
	
	
	/// <summary>
	/// nameLabel holds the displayed member's name and nameLabel2 the compared member's name.
	/// </summary>
	public 			UILabel 				nameLabel;
	public 			UILabel 				nameLabel2;
    public	        GameObject              avatar;
    public          UISprite                deco;
    public          UISprite                deco2;
    public          UISprite                statsBackground;
    public          UISprite                panelBackground;

	public 			UISprite 				classIcon;
	public 			UISprite 				classIconCmp1;
	public 			UISprite 				classIconCmp2;
	
	/// <summary>
	/// The five containers are the pages of the stats view. ShowStatScreen keeps one of them
	/// active, and the two buttons page through them.
	/// </summary>
	public			UIWidget				primaryStatContainer;
	public			UIWidget				secondaryStatContainer;
	public			UIWidget				weaponStatContainer;
	public			UIWidget				combatStatContainer;
	public			UIWidget				armorStatContainer;
	public			UIButton				previousStatScreen;
	public			UIButton				nextStatScreen;
	
	/// <summary>
	/// Title labels carry the tooltip text and the plain labels next to them carry the value. The
	/// labels ending in 2 show the compared member's values and are enabled only in comparison
	/// view.
	/// </summary>
	public 			UIToolTipLabel 			levelTitle;
	public 			UIToolTipLabel 			healthTitle;
	public 			UIToolTipLabel 			strengthTitle;
	public 			UIToolTipLabel 			agilityTitle;
	public 			UIToolTipLabel 			speedTitle;
	public 			UIToolTipLabel 			intelligenceTitle;
	public 			UIToolTipLabel 			willpowerTitle;
	public 			UIToolTipLabel 			staminaTitle;
	public 			UILabel 				level;
	public 			UILabel 				health;
	public 			UILabel 				strength;
	public 			UILabel 				agility;
	public 			UILabel 				speed;
	public 			UILabel 				intelligence;
	public 			UILabel					willpower;
	public 			UILabel 				stamina;
	public 			UILabel 				level2;
	public 			UILabel 				health2;
	public 			UILabel 				strength2;
	public 			UILabel 				agility2;
	public 			UILabel 				speed2;
	public 			UILabel 				intelligence2;
	public 			UILabel					willpower2;
	public 			UILabel 				stamina2;
	
	public 			UIToolTipLabel 			experienceTitle;
	public 			UIToolTipLabel 			moraleTitle;
	public 			UIToolTipLabel 			movementSpeedTitle;
	public 			UIToolTipLabel 			carryAmountTitle;
	public 			UIToolTipLabel 			maxCarryAmountTitle;
	public 			UIToolTipLabel 			healingPowerTitle;
	public 			UIToolTipLabel 			toolHealingAmountTitle;
	public 			UILabel 				experience;
	public 			UILabel 				morale;
	public 			UILabel 				movementSpeed;
	public 			UILabel 				carryAmount;
	public 			UILabel 				maxCarryAmount;
	public 			UILabel 				healingPower;
	public 			UILabel 				toolHealingAmount;
	
	public 			UIToolTipLabel 			damageTitle;
	public			UIToolTipLabel 			fireDamageTitle;
	public			UIToolTipLabel 			corrDamageTitle;
	public			UIToolTipLabel 			radDamageTitle;
	public			UIToolTipLabel 			fireRateTitle;
	public			UIToolTipLabel 			reloadTimeTitle;
	public			UIToolTipLabel 			clipSizeTitle;
	public 			UIToolTipLabel 			rangeTitle;
	public 			UILabel 				damage;
	public 			UILabel 				fireDamage;
	public 			UILabel 				corrDamage;
	public 			UILabel 				radDamage;
	public 			UILabel 				fireRate;
	public 			UILabel 				reloadTime;
	public 			UILabel 				clipSize;
	public 			UILabel 				range;
	
	public 			UIToolTipLabel 			hitRatingTitle;
	public 			UIToolTipLabel 			critChanceTitle;
	public 			UIToolTipLabel 			critMultiplierTitle;
	public			UIToolTipLabel 			chanceToHitTitle;
	public 			UIToolTipLabel 			dodgeChanceTitle;
	public 			UIToolTipLabel 			blockChanceTitle;
	public 			UIToolTipLabel 			blockAmountTitle;
	public 			UILabel 				hitRating;
	public 			UILabel 				critChance;
	public 			UILabel 				critMultiplier;
	public 			UILabel 				chanceToHit;
	public 			UILabel 				dodgeChance;
	public 			UILabel 				blockChance;
	public 			UILabel 				blockAmount;
	
	public 			UIToolTipLabel 			armorTitle;
	public 			UIToolTipLabel 			fireResTitle;
	public 			UIToolTipLabel 			corrResTitle;
	public 			UIToolTipLabel 			radResTitle;
	public 			UIToolTipLabel 			armorDmgMitTitle;
	public 			UIToolTipLabel 			fireDmgMitTitle;
	public 			UIToolTipLabel 			corrDmgMitTitle;
	public 			UIToolTipLabel 			radDmgMitTitle;
	public 			UILabel 				armor;
	public 			UILabel 				fireRes;
	public 			UILabel 				corrRes;
	public 			UILabel 				radRes;
	public 			UILabel 				armorDmgMit;
	public 			UILabel 				fireDmgMit;
	public 			UILabel 				corrDmgMit;
	public 			UILabel 				radDmgMit;
	
	/// <summary>
	/// The first four backgrounds are the displayed member's equipment slots and the set ending in
	/// 2 belongs to the compared member. ClearSlotSurfaces and SetItemButtonPosition look up the
	/// drag-drop surface on each background object.
	/// </summary>
	public 			UISprite 				armourBG;
	public 			UISprite 				weaponBG;
	public 			UISprite 				toolBG;
	public 			UISprite 				helmetBG;
	public 			UISprite 				armourBG2;
	public 			UISprite 				weaponBG2;
	public 			UISprite 				toolBG2;
	public 			UISprite 				helmetBG2;
	public 			UIInventoryDragDropSurface armourSurface;
	public 			UIInventoryDragDropSurface weaponSurface;
	public 			UIInventoryDragDropSurface toolSurface;
	public 			UIInventoryDragDropSurface helmetSurface;
	
	/// <summary>
	/// leftHand shows either the mechanoArm sprite or a copy of rightHand's sprite, as chosen in
	/// DisplayInfo and UpdatePaperDoll.
	/// </summary>
	public 			CrewMemberPaperdoll 	infoPanelPaperdoll;
	public			SpriteRenderer			leftHand;
	public			SpriteRenderer			rightHand;
	public			Sprite					mechanoArm;
	
	/// <summary>
	/// container holds the stats and is active only while a member is displayed. guideLabel takes
	/// its place otherwise.
	/// </summary>
	public 			GameObject 				container;
	public 			GameObject 				guideLabel;
	
	public 			UIWidget 				infoPanel;
	public 			UIWidget 				tpPanel;
	
	/// <summary>
	/// Holds the tab last chosen by SwitchTabs. ShowCharacterTab and ShowTpAllocTab return early
	/// when it already matches.
	/// </summary>
	public 			UICharacterInfoPanel.InfoPanelTabs			CurrentTab;
	public 			UIToolTipButton 		characterTab;
	public 			UIToolTipButton 		upgradesTab;
	public 			UIToolTipButton 		abilitiesTab;
	public 			UILabel 				upgradesTabLabel;
	/// <summary>
	/// Runs while the displayed member has free training points. It is disabled when there are none
	/// or when no member is shown.
	/// </summary>
	public 			TweenAlpha 				upgradesAlphaTweener;
	/// <summary>
	/// Controls of the training tab. The Value labels show the pending temp values, and
	/// UpdateStatTooltips gives the level label, value label and increase button of a stat the same
	/// preview text.
	/// </summary>
	public 			UIToolTipLabel 			strengthLevel;
	public 			UIToolTipLabel 			agilityLevel;
	public 			UIToolTipLabel 			speedLevel;
	public 			UIToolTipLabel 			staminaLevel;
	public 			UIToolTipLabel 			willpowerLevel;
	public 			UIToolTipLabel 			intelligenceLevel;
	public 			UIToolTipLabel 			strengthLevelValue;
	public 			UIToolTipLabel 			agilityLevelValue;
	public 			UIToolTipLabel 			speedLevelValue;
	public 			UIToolTipLabel 			staminaLevelValue;
	public 			UIToolTipLabel 			willpowerLevelValue;
	public 			UIToolTipLabel 			intelligenceLevelValue;
    public			ShowTooltip				strengthIncButtonTooltip;
    public			ShowTooltip				agilityIncButtonTooltip;
    public			ShowTooltip				speedIncButtonTooltip;
    public			ShowTooltip				staminaIncButtonTooltip;
	public			ShowTooltip				intelligeceIncButtonTooltip;
	public 			UIButton 				decStrengthButton;
	public 			UIButton				incStrengthButton;
	public 			UIButton				decAgilityButton;
	public 			UIButton				incAgilityButton;
	public 			UIButton				decSpeedButton;
	public 			UIButton				incSpeedButton;
	public 			UIButton				decStaminaButton;
	public 			UIButton				incStaminaButton;
	public 			UIButton				decWillpowerButton;
	public 			UIButton				incWillpowerButton;
	public 			UIButton				decIntelligenceButton;
	public 			UIButton				incIntelligenceButton;
	public 			UILabel 				tpLeftLabel;
	public			UIButton				confirmButton;
	/// <summary>
	/// Converted to hex color tags for the training points header in UpdateTrainingPoints.
	/// </summary>
	public 			Color 					textColour;
	public 			Color 					valueColour;

	/// <summary>
	/// Shift used when entering comparison view. It is subtracted from the helmet and tool slot
	/// parents on entry and added back on exit. statLabelOffset's x moves the level label's left
	/// and right anchors the same way.
	/// </summary>
	private static	Vector3 				inventoryGridOffset = new Vector3(154,0,0);
	private static	Vector3					statLabelOffset = new Vector3(75, 0, 0);
	/// <summary>
	/// True while the slot grid and level label sit in their normal place. It makes
	/// ToggleComparisonView apply each shift once, so repeated calls with the same flag do not move
	/// anything again.
	/// </summary>
	private 		bool                    itemlistRight = true;
		
	/// <summary>
	/// Pending training state. Each temp stat starts at the committed stat and changes by one per
	/// click, and tempUsedTP changes with it. As a result tempUsedTP always equals the total amount
	/// by which the temp stats exceed their committed values.
	/// </summary>
	private 		int 					tempUsedTP;
	private 		float 					tempStrength;
	private 		float 					tempAgility;
	private 		float 					tempSpeed;
	private 		float 					tempStamina;
	private 		float 					tempWillpower;
	private 		float 					tempIntelligence;

	
	/// <summary>
	/// The member shown on the left. Null means nothing is selected, and most methods then return
	/// early.
	/// </summary>
	private 		CrewMember 				displayedCrewMember;
	public 			CrewMember 				crewMember { get { return displayedCrewMember; } }
	/// <summary>
	/// The member shown beside the first one. The comparison is visible only while both this field
	/// and displayedCrewMember are set.
	/// </summary>
	private 		CrewMember 				comparedCrewMember;
	public 			CrewMember 				compared { get { return comparedCrewMember; } }
	
	/// <summary>
	/// Pages of the stats view in paging order. ShowNextStatScreen and ShowPreviousStatScreen step
	/// through the numeric values, so the declared order is the page order and primary and armor
	/// are the two ends.
	/// </summary>
	private enum StatScreen
	{
		primary = 0,
		secondary,
		weapon,
		combat,
		armor
	};
	/// <summary>
	/// Starts at primary, the enum's default, so the ShowStatScreen call in Start opens the first
	/// page.
	/// </summary>
	private StatScreen statScreen;
	
	//Init the class
	void Awake(){
		// Assigned in Awake so that Unity's Start of other components can already reach the panel
		// through instance.
		myInstance = this;
	}

	
	void Start()
	{
		// Puts the panel into its empty state. Both members are cleared, the character tab is
		// shown, the stats are hidden behind the guide label, and the training tab is inactive
		// with a hint tooltip.
		displayedCrewMember = null;
		comparedCrewMember = null;
		SwitchTabs(InfoPanelTabs.Character);
		ToggleStatsView(false);
		
		upgradesTab.tooltipText = Language.GetTranslationByOriginal("Select a character first");
		upgradesTab.isActive = false;
		upgradesAlphaTweener.enabled = false;

		// The subscription to this static event is removed in OnDestroy, so a destroyed panel no
		// longer receives it.
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;

		// Update the tooltips
		string strTooltip = Language.GetTranslationByOriginal("STRENGTH\n * Melee Damage\n * Maximum Equipment Load");
		string agiTooltip = Language.GetTranslationByOriginal("AGILITY\n * Hit Rating\n * Dodge Chance");
		string speedTooltip = Language.GetTranslationByOriginal("SPEED\n * Movement Speed\n * Melee Attack Rate\n * Block Chance\n * Reload Time Decrease\n * Tool Use Speed");
		string intelligenceTooltip = Language.GetTranslationByOriginal("INTELLIGENCE\n * Critical Hit Chance\n * Healing Power\n * Ability Cooldown Reduction");
		string willpowerTooltip = Language.GetTranslationByOriginal("WILLPOWER increases maximum morale, healing amount of healing abilities, weight of the equipment character can carry, change to scare, absorb shields' absorb amount and block amount when wielding a shield.");
		string staminaTooltip = Language.GetTranslationByOriginal("STAMINA\n * Maximum Health\n * Block Amount\n * Absorb Shield Power");
		// The stats page titles and the training tab level labels get the same translated text per
		// stat. UpdateStatTooltips later replaces the training tab texts with before/after
		// previews.
		strengthTitle.tooltipText = strTooltip;
		agilityTitle.tooltipText = agiTooltip;
		speedTitle.tooltipText = speedTooltip;
		intelligenceTitle.tooltipText = intelligenceTooltip;
		willpowerTitle.tooltipText = willpowerTooltip;
		staminaTitle.tooltipText = staminaTooltip;
		strengthLevel.tooltipText = strTooltip;
		agilityLevel.tooltipText = agiTooltip;
		speedLevel.tooltipText = speedTooltip;
		intelligenceLevel.tooltipText = intelligenceTooltip;
		staminaLevel.tooltipText = staminaTooltip;
		
		// Tooltips that do not depend on the member are set once here. The weapon, combat and
		// mitigation tooltips are rebuilt per member in DisplayInfo because they include the level
		// or the hand count.
		experienceTitle.tooltipText = Language.GetTranslationByOriginal("Experience required to reach the next level");
		moraleTitle.tooltipText = Language.GetTranslationByOriginal("Maximum morale");
		movementSpeedTitle.tooltipText = Language.GetTranslationByOriginal("Movement speed");
		carryAmountTitle.tooltipText = Language.GetTranslationByOriginal("Weight of the equipment the character is carrying");
		maxCarryAmountTitle.tooltipText = Language.GetTranslationByOriginal("Maximum weight the character can carry");
		healingPowerTitle.tooltipText = "The total healing power of a character";
		toolHealingAmountTitle.tooltipText = 		"The healing amount of the equipped tool";
		armorTitle.tooltipText = 			Language.GetTranslationByOriginal("Total armor");
		fireResTitle.tooltipText = 			Language.GetTranslationByOriginal("Fire damage resistance");
		corrResTitle.tooltipText = 			Language.GetTranslationByOriginal("Corrosion damage resistance");
		radResTitle.tooltipText = 			Language.GetTranslationByOriginal("Radiation damage resistance");

		// Shows the page held in statScreen and disables the arrow at that end.
		ShowStatScreen();
	}

	/// <summary>
	/// The technology event is unsubscribed whether or not a GameManager instance exists.
	/// </summary>
	void OnDestroy()
	{
		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
	}

	/// <summary>
	/// Acts only when the local tech tree gains advMedicalization; other technologies and trees are
	/// ignored. Each shown member's class is re-derived from their tool through SetCharacterClass,
	/// and the class icons are redrawn to match.
	/// </summary>
	void OnAchieveNewTechnology(TechTree tree, Technology tech)
	{
		if (TechTree.local != null && tech == TechTree.local.advMedicalization)
		{
			if (displayedCrewMember != null)
			{
				displayedCrewMember.stats.SetCharacterClass(displayedCrewMember.tool);
				classIcon.spriteName = GetClassIconName(displayedCrewMember.stats.characterClass);
				classIconCmp1.spriteName = GetClassIconName(displayedCrewMember.stats.characterClass);
			}

			if (comparedCrewMember != null)
			{
				comparedCrewMember.stats.SetCharacterClass(comparedCrewMember.tool);
				classIconCmp2.spriteName = GetClassIconName(comparedCrewMember.stats.characterClass);
			}
		}
	}
	
	/// <summary>
	/// Fills every label of the panel for member. For null it returns the panel to its empty state
	/// instead. ConfirmChanges calls it again after training points are committed.
	/// </summary>
	public void DisplayInfo(CrewMember member)
	{
		// Null restores the empty state that Start sets up, and the early return skips every label
		// update below.
		if (member == null)
		{
			SwitchTabs(InfoPanelTabs.Character);
			ToggleStatsView(false);
			displayedCrewMember = null;
			upgradesTab.isActive = false;
			upgradesAlphaTweener.enabled = false;
			return;
		}
		upgradesTab.isActive = true;
		// Enabled only while points are unspent. For example, freeTP 2 starts it and freeTP 0
		// stops it.
		upgradesAlphaTweener.enabled = !(member.stats.freeTP == 0);
		ToggleStatsView(true);
		displayedCrewMember = member;
		infoPanelPaperdoll.SetParentCrewMember(member);
		infoPanelPaperdoll.ApplyTextures();
		// An engineer whose owner has achieved the mechanoArm technology gets the mechano arm
		// sprite on the left hand with a z of -1.5. Every other case copies the right hand's
		// sprite with a z of -0.5. UpdatePaperDoll repeats this choice.
		if(TechTree.GetPlayerTechTree(displayedCrewMember.owner).mechanoArm.achieved && displayedCrewMember.stats.characterClass == CharacterClass.engineer){
			leftHand.sprite = mechanoArm;
			leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y, - 1.5f);
		}else{
			leftHand.sprite = rightHand.sprite;
			leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y, - 0.5f);
		}

		// Both hands count as armed only when each slot is neither null nor the shared empty item.
		// This flag decides whether weapon stats show main / secondary pairs and whether the
		// tooltips get the "(primary/secondary)" suffix.
		bool hasWeaponsInBothHands = member.weapon != null && member.weapon != InventoryWeaponItem.empty && member.secondaryWeapon != null && member.secondaryWeapon != InventoryWeaponItem.empty;
		string mainSecLabel = Language.GetTranslationByOriginal("(primary/secondary)");

		// The suffix is empty when at most one hand is armed, so the tooltips read as
		// single-weapon ones.
		string primarySecondaryLabel = hasWeaponsInBothHands ? " " + mainSecLabel : string.Empty;

		damageTitle.tooltipText = 			Language.GetTranslationByOriginal("Non-elemental damage caused by a hit (min - max)") + primarySecondaryLabel;
		fireDamageTitle.tooltipText = 		Language.GetTranslationByOriginal("Fire damage caused by a hit") + primarySecondaryLabel;
		corrDamageTitle.tooltipText = 		Language.GetTranslationByOriginal("Corrosion damage caused by a hit") + primarySecondaryLabel;
		radDamageTitle.tooltipText = 		Language.GetTranslationByOriginal("Radiation damage caused by a hit") + primarySecondaryLabel;
		fireRateTitle.tooltipText = 		Language.GetTranslationByOriginal("Shots/swings per second") + primarySecondaryLabel;
		reloadTimeTitle.tooltipText = 		Language.GetTranslationByOriginal("Weapon reload time") + primarySecondaryLabel;
		clipSizeTitle.tooltipText = 		Language.GetTranslationByOriginal("Ammo in one clip") + primarySecondaryLabel;
		rangeTitle.tooltipText = 			Language.GetTranslationByOriginal("Maximum range of the weapon") + primarySecondaryLabel;
		hitRatingTitle.tooltipText = 		Language.GetTranslationByOriginal("Hit rating, higher means better hit chance") + primarySecondaryLabel;
		critChanceTitle.tooltipText = 		Language.GetTranslationByOriginal("Critical hit chance") + primarySecondaryLabel;
		critMultiplierTitle.tooltipText = 	Language.GetTranslationByOriginal("Critical hit damage bonus") + primarySecondaryLabel;
		// Formatted with the member's own level, which matches the ChanceToHit and mitigation
		// calls below that also pass member.stats.level.
		chanceToHitTitle.tooltipText = String.Format(Language.GetTranslationByOriginal("Chance to hit a level {0} target"), member.stats.level) + primarySecondaryLabel;
		dodgeChanceTitle.tooltipText = 		Language.GetTranslationByOriginal("Chance to dodge a melee attack");
		blockChanceTitle.tooltipText = 		Language.GetTranslationByOriginal("Chance to block an attack");
		blockAmountTitle.tooltipText = 		Language.GetTranslationByOriginal("Amount of damage mitigated when a block is successful");

		armorDmgMitTitle.tooltipText = 		String.Format(Language.GetTranslationByOriginal("Damage mitigation against a level {0} enemy"), member.stats.level);
		fireDmgMitTitle.tooltipText = 		String.Format(Language.GetTranslationByOriginal("Fire damage mitigation against a level {0} enemy"), member.stats.level);
		corrDmgMitTitle.tooltipText = 		String.Format(Language.GetTranslationByOriginal("Corrosion damage mitigation against a level {0} enemy"), member.stats.level);
		radDmgMitTitle.tooltipText = 		String.Format(Language.GetTranslationByOriginal("Radiation damage mitigation against a level {0} enemy"), member.stats.level);
		
		nameLabel.text =					"<< " + member.name.ToUpper() + " >>";
		
		level.text = 						member.stats.level.ToString();
		// Shows the unmodified maximum health, with the total maximum from actualStats in
		// brackets.
		health.text =						member.stats.unmodifiedMaxHealth.ToString("N0") + " (" + member.actualStats.TotalMaxHealth(false).ToString("N0") + ")";
		
		// Each primary stat shows the base value, then the actual value in brackets wrapped in a
		// color tag. The tag is picked by comparing the two values truncated to int: actual
		// higher, actual lower, or equal. For example, base 10.4 and actual 10.9 both truncate to
		// 10, so the equal tag is used, while N0 rounding prints "10 (11)".
		if( (int) member.stats.strength < (int) member.actualStats.ActualStrength())		strength.text = member.stats.strength.ToString("N0")		+ " ([55FF55]" + member.actualStats.ActualStrength().ToString("N0") + "[-])";
		else if( (int) member.stats.strength > (int) member.actualStats.ActualStrength())	strength.text = member.stats.strength.ToString("N0")		+ " ([FF5555]" + member.actualStats.ActualStrength().ToString("N0") + "[-])";
		else																				strength.text = member.stats.strength.ToString("N0")		+ " ([FFFFFF]" + member.actualStats.ActualStrength().ToString("N0") + "[-])";
		
		if( (int) member.stats.agility < (int) member.actualStats.ActualAgility())			agility.text = member.stats.agility.ToString("N0")			+ " ([55FF55]" + member.actualStats.ActualAgility().ToString("N0") + "[-])";
		else if( (int) member.stats.agility > (int) member.actualStats.ActualAgility())		agility.text = member.stats.agility.ToString("N0")			+ " ([FF5555]" + member.actualStats.ActualAgility().ToString("N0") + "[-])";
		else																				agility.text = member.stats.agility.ToString("N0")			+ " ([FFFFFF]" + member.actualStats.ActualAgility().ToString("N0") + "[-])";
		
		if( (int) member.stats.speed < (int) member.actualStats.ActualSpeed())				speed.text = member.stats.speed.ToString("N0")				+ " ([55FF55]" + member.actualStats.ActualSpeed().ToString("N0") + "[-])";
		else if( (int) member.stats.speed > (int) member.actualStats.ActualSpeed())			speed.text = member.stats.speed.ToString("N0")				+ " ([FF5555]" + member.actualStats.ActualSpeed().ToString("N0") + "[-])";
		else																				speed.text = member.stats.speed.ToString("N0")				+ " ([FFFFFF]" + member.actualStats.ActualSpeed().ToString("N0") + "[-])";
		
		
		if( (int) member.stats.intelligence < (int) member.actualStats.ActualIntelligence())	intelligence.text = member.stats.intelligence.ToString("N0")	+ " ([55FF55]" + member.actualStats.ActualIntelligence().ToString("N0") + "[-])";
		else if( (int) member.stats.intelligence > (int) member.actualStats.ActualIntelligence())intelligence.text = member.stats.intelligence.ToString("N0")	+ " ([FF5555]" + member.actualStats.ActualIntelligence().ToString("N0") + "[-])";
		else																					intelligence.text = member.stats.intelligence.ToString("N0")	+ " ([FFFFFF]" + member.actualStats.ActualIntelligence().ToString("N0") + "[-])";
		
		if( (int) member.stats.willpower < (int) member.actualStats.ActualWillpower())		willpower.text = member.stats.willpower.ToString("N0")		+ " ([55FF55]" + member.actualStats.ActualWillpower().ToString("N0") + "[-])";
		else if( (int) member.stats.willpower > (int) member.actualStats.ActualWillpower())	willpower.text = member.stats.willpower.ToString("N0")		+ " ([FF5555]" + member.actualStats.ActualWillpower().ToString("N0") + "[-])";
		else																				willpower.text = member.stats.willpower.ToString("N0")		+ " ([FFFFFF]" + member.actualStats.ActualWillpower().ToString("N0") + "[-])";
		
		if( (int) member.stats.stamina < (int) member.actualStats.ActualStamina())			stamina.text = member.stats.stamina.ToString("N0")			+ " ([55FF55]" + member.actualStats.ActualStamina().ToString("N0") + "[-])";
		else if( (int) member.stats.stamina > (int) member.actualStats.ActualStamina())		stamina.text = member.stats.stamina.ToString("N0")			+ " ([FF5555]" + member.actualStats.ActualStamina().ToString("N0") + "[-])";
		else																				stamina.text = member.stats.stamina.ToString("N0")			+ " ([FFFFFF]" + member.actualStats.ActualStamina().ToString("N0") + "[-])";
		
		// Shows progress as current/required experience. N0 adds the current culture's group
		// separators.
		experience.text = 					member.stats.experience.ToString("N0") 		+ "/" + member.stats.experienceToNextLvl.ToString("N0");
		morale.text = 						member.actualStats.TotalMaxMorale().ToString("N0");
		movementSpeed.text = 				member.actualStats.ActualMovementSpeed().ToString("N2");
		// The "{0} KG" pattern goes through translation so each language can place the unit. The
		// value is formatted to one decimal first.
		carryAmount.text = 					string.Format(Language.GetTranslationByOriginal("{0} KG"),member.actualStats.CarryAmount().ToString("N1"));
		maxCarryAmount.text = 				string.Format(Language.GetTranslationByOriginal("{0} KG"), member.actualStats.MaxCarryAmount().ToString("N1"));
		healingPower.text =					string.Format("{0}", member.actualStats.TotalHealingBonus().ToString("N1"));
		// Stays 0 when no tool is equipped or when the tool's usage is none of the three healing
		// kinds. Each healing kind is cast to its own container class, and tissue repair is given
		// null as its second argument.
		float actualHealAmount = 0;
		if(member.tool != InventoryToolItem.empty){
		if(member.tool.usageContainer.type == ToolUsage.nanobot_injection)
			actualHealAmount = ((NanobotInjection)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
		else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.tissue_repair)
			actualHealAmount = ((TissueRepair)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats, null);
		else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.mphaseboost)
			actualHealAmount = ((MPhaseBooster)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
		}
		
		toolHealingAmount.text =			string.Format("{0}", actualHealAmount.ToString("N1"));

		// Picks the weapon that fills the single-value labels. If only one hand is armed and the
		// main slot is empty, the secondary weapon is used; otherwise the main weapon is. Example:
		// main empty with a rifle in secondary gives the rifle's stats, a sword in main with
		// secondary empty gives the sword, and both empty falls to the secondary slot's item.
		InventoryWeaponItem mainWeapon = (!hasWeaponsInBothHands) && (member.weapon == InventoryWeaponItem.empty) ? member.secondaryWeapon : member.weapon;
		InventoryWeaponItem secWeapon = member.secondaryWeapon;
		
		// Melee weapons use the Melee damage calls, ranged weapons the Total ones. For melee,
		// reload time and clip size show N/A.
		bool isMelee = mainWeapon.baseStats.isMelee;
		
		damage.text = 				isMelee ? crewMember.actualStats.MeleeMinDmg(mainWeapon).ToString("N0") + " - " + crewMember.actualStats.MeleeMaxDmg(mainWeapon).ToString("N0")
													: crewMember.actualStats.TotalMinDmg(mainWeapon).ToString("N0") + " - " + crewMember.actualStats.TotalMaxDmg(mainWeapon).ToString("N0");
		
		fireDamage.text = 			crewMember.actualStats.TotalFireDmg(mainWeapon).ToString("N0");
		corrDamage.text = 			crewMember.actualStats.TotalCorrDmg(mainWeapon).ToString("N0");
		radDamage.text = 			crewMember.actualStats.TotalRadDmg(mainWeapon).ToString("N0");
		fireRate.text = 			crewMember.actualStats.TotalFireRate(mainWeapon).ToString("N1");
		reloadTime.text = 			!isMelee ? crewMember.actualStats.TotalReloadTime(mainWeapon).ToString("N1")
							: 				Language.GetTranslationByOriginal("N/A");
		clipSize.text = 			!isMelee ? ((int)crewMember.actualStats.TotalClipSize(mainWeapon)).ToString()
							: 				Language.GetTranslationByOriginal("N/A");
		range.text = 				crewMember.actualStats.TotalRange(mainWeapon).ToString("N1");
		
		hitRating.text = 			crewMember.actualStats.ActualHitRating(mainWeapon).ToString("N1");
		// Chance and multiplier values arrive as fractions and are multiplied by 100 for display.
		// For example, 0.125 becomes "12.5%".
		critChance.text = 			(100* crewMember.actualStats.TotalCritChance(mainWeapon)).ToString("N1") + "%";
		critMultiplier.text = 		(100* crewMember.actualStats.TotalCritDmgMult(mainWeapon)).ToString("N1") + "%";
		chanceToHit.text = 			(100 * crewMember.actualStats.ChanceToHit(member.stats.level, mainWeapon)).ToString("N1") + "%";
		dodgeChance.text = 			(100 * crewMember.actualStats.DodgeChance()).ToString("N1") + "%";

		// Dodge, block chance and block amount take no weapon, so the two-hand branch below leaves
		// them as single values.
		blockChance.text = 			(100 * crewMember.actualStats.TotalBlockChance()).ToString("N1")+ "%";
		blockAmount.text = 			(crewMember.actualStats.TotalBlockAmount()).ToString("N0");

		// Secondary weapon uses?
		if(hasWeaponsInBothHands)
		{
			// isMelee is recomputed so the secondary weapon gets its own melee or ranged formulas
			// and N/A handling. Each weapon label then gets " / " plus the secondary value,
			// reading as main / secondary, for example "12 - 18 / 8 - 10".
			isMelee = secWeapon.baseStats.isMelee;
			
			damage.text += " / " + (isMelee ? (crewMember.actualStats.MeleeMinDmg(secWeapon)).ToString("N0") + " - " + (crewMember.actualStats.MeleeMaxDmg(secWeapon)).ToString("N0")
										: (crewMember.actualStats.TotalMinDmg(secWeapon)).ToString("N0") + " - " + (crewMember.actualStats.TotalMaxDmg(secWeapon)).ToString("N0"));
			
			fireDamage.text 	+= " / " + (crewMember.actualStats.TotalFireDmg(secWeapon)).ToString("N0");
			corrDamage.text 	+= " / " + (crewMember.actualStats.TotalCorrDmg(secWeapon)).ToString("N0");
			radDamage.text  	+= " / " + (crewMember.actualStats.TotalRadDmg(secWeapon)).ToString("N0");
			fireRate.text 		+= " / " + (crewMember.actualStats.TotalFireRate(secWeapon)).ToString("N1");
			reloadTime.text 	+= " / " + (!isMelee ? (crewMember.actualStats.TotalReloadTime(secWeapon)).ToString("N1")
										: Language.GetTranslationByOriginal("N/A"));
			clipSize.text 		+= " / " + (!isMelee ? ((int)crewMember.actualStats.TotalClipSize(secWeapon)).ToString()
										: Language.GetTranslationByOriginal("N/A"));
			range.text 			+= " / " + (crewMember.actualStats.TotalRange(secWeapon)).ToString("N1");
			
			hitRating.text 		+= " / " + (crewMember.actualStats.ActualHitRating(secWeapon)).ToString("N1");
			critChance.text 	+= " / " + (100* crewMember.actualStats.TotalCritChance(secWeapon)).ToString("N1") + "%";
			critMultiplier.text += " / " + (100* crewMember.actualStats.TotalCritDmgMult(secWeapon)).ToString("N1") + "%";
			chanceToHit.text 	+= " / " + (100 * crewMember.actualStats.ChanceToHit(member.stats.level, secWeapon) ).ToString("N1") + "%";
		}
		
		// Armor stats
		
		armor.text = 			crewMember.actualStats.TotalArmor().ToString("N0");
		// Resistances show one decimal, while the armor total above shows none.
		fireRes.text = 			crewMember.actualStats.TotalFireResistance().ToString("N1");
		corrRes.text = 			crewMember.actualStats.TotalCorrosionResistance().ToString("N1");
		radRes.text = 			crewMember.actualStats.TotalRadiationResistance().ToString("N1");
		
		// Mitigation is computed against an enemy of the member's own level and shown as a
		// percentage.
		armorDmgMit.text = 		(100 * crewMember.actualStats.ArmorDamageMitigation(member.stats.level)).ToString("N1") + "%";
		fireDmgMit.text = 		(100 * crewMember.actualStats.FireResistanceDamageMitigation(member.stats.level)).ToString("N1") + "%";
		corrDmgMit.text = 		(100 * crewMember.actualStats.CorrosionResistanceDamageMitigation(member.stats.level)).ToString("N1") + "%";
		radDmgMit.text = 		(100 * crewMember.actualStats.RadiationResistanceDamageMitigation(member.stats.level)).ToString("N1") + "%";

		// Only the main icon gets the class tooltip. classIconCmp1 shows the same class in the
		// comparison layout.
		classIcon.spriteName = GetClassIconName(member.stats.characterClass);
		classIcon.GetComponent<UIToolTipper>().ToolTip = GetToolTipForClass(member);
		classIconCmp1.spriteName = GetClassIconName(member.stats.characterClass);

		// Runs after displayedCrewMember has been set above, so an already chosen comparison is
		// redrawn against the new member.
		UpdateComparisonView();

		// Discards any pending training choices and re-seeds them from the member's committed
		// stats.
		ResetTrainingPoints();
	}

	/// <summary>
	/// Re-applies the paperdoll textures and repeats DisplayInfo's left-hand choice without
	/// touching any labels. It reads displayedCrewMember directly, so call it only while a member
	/// is displayed.
	/// </summary>
	public void UpdatePaperDoll()
	{
		infoPanelPaperdoll.ApplyTextures();
		if(TechTree.GetPlayerTechTree(displayedCrewMember.owner).mechanoArm.achieved && displayedCrewMember.stats.characterClass == CharacterClass.engineer){
			leftHand.sprite = mechanoArm;
			leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y, - 1.5f);
		}else{
			leftHand.sprite = rightHand.sprite;
			leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y, - 0.5f);
		}
	}
	
	/// <summary>
	/// Stores the member to compare with. Passing null hides the comparison view on the update that
	/// follows.
	/// </summary>
	public void DisplayComparedInfo(CrewMember member)
	{
		comparedCrewMember = member;
		UpdateComparisonView();
	}
	
	/// <summary>
	/// Shows the comparison only when both members exist. Each row prints the compared member's
	/// values and colors the label relative to the displayed member.
	/// </summary>
	private void UpdateComparisonView()
	{
		if (displayedCrewMember == null || comparedCrewMember == null)
		{
			ToggleComparisonView(false);
			return;
		}
		ToggleComparisonView(true);
		
		CrewMember member = displayedCrewMember;
		CrewMember bCmp = comparedCrewMember;

		nameLabel2.text = 	bCmp.name.ToUpper();
		
		SetComparisonText(level2, 			(float)member.stats.level,	 					(float)bCmp.stats.level);
		// These rows pass both base and actual values. The text shows both, but the color follows
		// only the base difference.
		SetComparisonText(health2, 		    member.stats.unmodifiedMaxHealth, 	 	        bCmp.stats.unmodifiedMaxHealth,     member.actualStats.TotalMaxHealth(false),   bCmp.actualStats.TotalMaxHealth(false));
		SetComparisonText(strength2, 		member.stats.strength,	 						bCmp.stats.strength,	                            member.actualStats.ActualStrength(), 				bCmp.actualStats.ActualStrength());
		SetComparisonText(agility2, 		member.stats.agility,							bCmp.stats.agility,	                                member.actualStats.ActualAgility(),	 				bCmp.actualStats.ActualAgility());
		SetComparisonText(speed2, 			member.stats.speed, 							bCmp.stats.speed,	                                member.actualStats.ActualSpeed(), 					bCmp.actualStats.ActualSpeed());
		SetComparisonText(intelligence2,	member.stats.intelligence, 						bCmp.stats.intelligence,                            member.actualStats.ActualIntelligence(),	 			bCmp.actualStats.ActualIntelligence());
		SetComparisonText(willpower2,	    member.stats.willpower,                         bCmp.stats.willpower,                               member.actualStats.ActualWillpower(),	 			bCmp.actualStats.ActualWillpower());
		SetComparisonText(stamina2,	        member.stats.stamina,	                        bCmp.stats.stamina,                                 member.actualStats.ActualStamina(),	 				bCmp.actualStats.ActualStamina());

		classIconCmp2.spriteName = GetClassIconName(comparedCrewMember.stats.characterClass);
	}

	/// <summary>
	/// The label shows value2 with actualValue2 in brackets. After both base values are truncated
	/// to int, it turns red when the compared value is lower, green when higher and white when
	/// equal. Example: value1 10.9 and value2 11.2 give 11 - 10 = 1, so green, even though the gap
	/// is 0.3.
	/// </summary>
	private void SetComparisonText(UILabel label, float value1, float value2, float actualValue1, float actualValue2)
	{
		int valueDiff = (int)value2 - (int)value1;
		int actualValueDiff = (int)actualValue2 - (int)actualValue1;

		label.text = string.Format("{0} ({1})", value2.ToString("N0"), actualValue2.ToString("N0"));

		if(valueDiff < 0)
			label.color = Color.red;
		else if(valueDiff > 0)
			label.color = Color.green;
		else
			label.color = Color.white;
	}

	/// <summary>
	/// Single-value variant used for the level row. It prints value2 with default float formatting,
	/// so level 5 shows "5".
	/// </summary>
	private void SetComparisonText(UILabel label, float value1, float value2)
	{
		int valueDiff = (int)value2 - (int)value1;
		label.text = value2.ToString();
		
		if(valueDiff < 0)
			label.color = Color.red;
		else if(valueDiff > 0)
			label.color = Color.green;
		else
			label.color = Color.white;
	}

	/// <summary>
	/// Swaps the stats container with the guide label and hides the name label while nothing is
	/// shown.
	/// </summary>
	private void ToggleStatsView(bool visible)
	{
		NGUITools.SetActive(container, visible);
		NGUITools.SetActive(guideLabel, !visible);
		nameLabel.enabled = visible;
	}
	
	/// <summary>
	/// Display comparison labels + image in characterinfo screen
	/// </summary>
	/// <param name="visible">If set to <c>true</c> visible.</param>
	public void ToggleComparisonView(bool visible)
	{
		level2.enabled = 			visible;
		health2.enabled = 			visible;
		strength2.enabled = 		visible;
		agility2.enabled = 			visible;
		speed2.enabled = 			visible;
		intelligence2.enabled = 	visible;
		willpower2.enabled = 		visible;
		stamina2.enabled = 			visible;
		
		armourBG2.enabled = 		visible;
		weaponBG2.enabled = 		visible;
		toolBG2.enabled = 			visible;
		helmetBG2.enabled = 		visible;
		
		// In comparison view the avatar, second decoration, stats background and main class icon
		// give way to the two small class icons and the compared labels and slot backgrounds.
		avatar.SetActive(!visible);
		deco.spriteName = visible ? "Crew Info deco Compare" : "Crew Info deco Actual Shit2";
		deco2.enabled = !visible;
		statsBackground.enabled = !visible;
		classIcon.enabled = !visible;
		classIconCmp1.enabled = visible;
		classIconCmp2.enabled = visible;
		
		// The slot grid and level anchors move only on a real change of state, tracked by
		// itemlistRight. Entering comparison moves the helmet and tool slot parents by -154 on x
		// and both level anchors by -75. A second call with true changes nothing, and a call with
		// false moves them back.
		if(visible && itemlistRight == true){
			helmetBG.transform.parent.localPosition = helmetBG.transform.parent.localPosition - inventoryGridOffset;
			toolBG.transform.parent.localPosition = toolBG.transform.parent.localPosition - inventoryGridOffset;
			level.leftAnchor.absolute -= (int)statLabelOffset.x;
			level.rightAnchor.absolute -= (int)statLabelOffset.x;
			itemlistRight = false;
		}else if(!visible && itemlistRight == false){
			helmetBG.transform.parent.localPosition = helmetBG.transform.parent.localPosition + inventoryGridOffset;
			toolBG.transform.parent.localPosition = toolBG.transform.parent.localPosition + inventoryGridOffset;
			level.leftAnchor.absolute += (int)statLabelOffset.x;
			level.rightAnchor.absolute += (int)statLabelOffset.x;
			itemlistRight = true;
		}
	}
	
	/// <summary>
	/// crewSlots selects the displayed member's four surfaces, otherwise the compared member's.
	/// Each selected surface is emptied.
	/// </summary>
	public void ClearSlotSurfaces(bool crewSlots)
	{
		ClearSlotSurface(crewSlots ? armourBG.gameObject : armourBG2.gameObject);
		ClearSlotSurface(crewSlots ? toolBG.gameObject   :    toolBG2.gameObject);
		ClearSlotSurface(crewSlots ? weaponBG.gameObject : weaponBG2.gameObject);
		ClearSlotSurface(crewSlots ? helmetBG.gameObject : helmetBG2.gameObject);
	}
	
	/// <summary>
	/// Objects without a drag-drop surface component are skipped.
	/// </summary>
	void ClearSlotSurface(GameObject surfObj)
	{
		UIInventoryDragDropSurface surf = surfObj.GetComponent<UIInventoryDragDropSurface>();
		if (surf != null)
		{
			surf.SetDroppedItem(null);
		}
	}
	
	/// <summary>
	/// Places an item button on the surface for its type, with crewItem choosing the displayed or
	/// the compared set. A weapon flagged secondary goes to the tool slot surface, so a second
	/// pistol lands on toolBG rather than weaponBG. Any item type outside the four cases leaves
	/// surfObj null, and nothing happens.
	/// </summary>
	public void SetItemButtonPosition(UIInventoryItem item, bool crewItem, bool secondary)
	{
		GameObject surfObj = null;
		switch(item.item.type)
		{
		case InventoryItem.Type.armour: 	surfObj = crewItem ? armourBG.gameObject : armourBG2.gameObject;	break;
		case InventoryItem.Type.weapon: 	surfObj = secondary ? ( crewItem ? toolBG.gameObject : toolBG2.gameObject ) : ( crewItem ? weaponBG.gameObject : weaponBG2.gameObject );	break;
		case InventoryItem.Type.tool: 		surfObj = crewItem ? toolBG.gameObject : toolBG2.gameObject;		break;
		case InventoryItem.Type.helmet: 	surfObj = crewItem ? helmetBG.gameObject : helmetBG2.gameObject;	break;
		}
		
		if (surfObj != null)
		{
			UIInventoryDragDropSurface surf = surfObj.GetComponent<UIInventoryDragDropSurface>();
			if (surf != null)
			{
				surf.SetDroppedItem(item);
				
				// We need to keep the item button in the hierarchy where it's supposed to be
				item.ReparentTo(surf.transform.parent.gameObject, true);
			}
		}
	}
	
	/// <summary>
	/// In the tutorial galaxy, coming back to the character tab after training points were
	/// allocated queues the next tutorial message.
	/// </summary>
	public void ShowCharacterTab()
	{
		if (CurrentTab == InfoPanelTabs.Character)
			return;
		
		if(GameManager.instance.currentlyInTutorialGalaxy )
		{
			if(TutorialManager.instance.hasAllocatedTrainingPoints)
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen6);
		}
		
		SwitchTabs(InfoPanelTabs.Character);
	}
	
	/// <summary>
	/// Opens only while a member is displayed. In the tutorial it queues a message and records that
	/// the tab was clicked.
	/// </summary>
	public void ShowTpAllocTab()
	{
		if (CurrentTab == InfoPanelTabs.Training)
			return;
		
		if (displayedCrewMember == null)
			return;
		
		if(GameManager.instance.currentlyInTutorialGalaxy )
		{
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen4);
			TutorialManager.instance.hasClickedTrainingTab = true;
		}
		
		SwitchTabs(InfoPanelTabs.Training);
	}
	
	/// <summary>
	/// Deselects every tab, hides every panel, resets the background and closes the rename box,
	/// then turns on only the chosen tab. Calling it with the current tab therefore re-applies that
	/// tab's state. The training tab is the only one that sets the "Menu Narrow B" background.
	/// </summary>
	public void SwitchTabs(InfoPanelTabs newTab)
	{
		// Deselect old one
		characterTab.isSelected = false;
		upgradesTab.isSelected = false;
		abilitiesTab.isSelected = false;
		
		// Hide all panels
		infoPanel.gameObject.SetActive(false);
		tpPanel.gameObject.SetActive(false);
		AbilityTab.instance.Hide();
		
		panelBackground.spriteName = "Menu Narrow";
		CrewScreen.instance.HideRenameBox();
		
		switch (newTab)
		{
		case InfoPanelTabs.Character:
			infoPanel.gameObject.SetActive(true);
			characterTab.isSelected = true;
			break;
			
		case InfoPanelTabs.Training:
			tpPanel.gameObject.SetActive(true);
			upgradesTab.isSelected = true;
			panelBackground.spriteName = "Menu Narrow B";
			break;

		case InfoPanelTabs.Abilities:
			abilitiesTab.isSelected = true;
			AbilityTab.instance.Show();
			break;
		}
		CurrentTab = newTab;
	}
	
	/// <summary>
	/// Maps each listed class to its icon sprite name. Any other value returns an empty string.
	/// </summary>
	string GetClassIconName(CharacterClass charClass)
	{
		switch (charClass)
		{
		case CharacterClass.engineer:	return "Engineer2";
		case CharacterClass.marine:		return "Marine2";
		case CharacterClass.medic:		return "Medic2";
		case CharacterClass.scout:		return "Scout2";
		case CharacterClass.vanguard:	return "Vanguard2";
		case CharacterClass.none:		return "No Class2";
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Any member other than the displayed one is treated as the compared member and updates only
	/// classIconCmp2.
	/// </summary>
	public void UpdateCharacterClass(CrewMember member)
	{
		if (member == displayedCrewMember)
		{
			classIcon.spriteName = GetClassIconName(member.stats.characterClass);
			classIcon.GetComponent<UIToolTipper>().ToolTip = GetToolTipForClass(member);
			classIconCmp1.spriteName = GetClassIconName(member.stats.characterClass);
		}
		else
			classIconCmp2.spriteName = GetClassIconName(member.stats.characterClass);
	}
	
	/// <summary>
	/// Classes not listed, including none, fall to the default text, which asks for a tool or
	/// weapon in the tool slot.
	/// </summary>
	string GetToolTipForClass(CrewMember member)
	{
		switch (member.stats.characterClass)
		{
		case CharacterClass.engineer:	return Language.GetTranslationByOriginal("Engineer - Can open locked doors and provide distractions.");
		case CharacterClass.marine:		return Language.GetTranslationByOriginal("Marine - A Sturdy soldier specializing in shooting of all kind");
		case CharacterClass.medic:		return Language.GetTranslationByOriginal("Medic - Heals wounds, provides buffs and removes harmful status effects");
		case CharacterClass.scout:		return Language.GetTranslationByOriginal("Scout - Stealth, spotting, disarming and so forth...");
		case CharacterClass.vanguard:	return Language.GetTranslationByOriginal("Vanguard - A sturdy fighter who can take a beating and protect others from damage. Generates 30% more threat than other classes. Taunts enemies when attacking, making them attack the vanguard instead.");
		default:						return Language.GetTranslationByOriginal("No class - Place a tool or a weapon on the tool slot to assign class");
		}
	}

	/// <summary>
	/// Uses the same routing as UpdateCharacterClass. The displayed member's name goes to nameLabel
	/// and any other member's name goes to nameLabel2.
	/// </summary>
	public void UpdateCrewMemberName(CrewMember member)
	{
		if (member == displayedCrewMember)
			nameLabel.text = member.name.ToUpper();
		else
			nameLabel2.text = member.name.ToUpper();
	}
	
	/// <summary>
	/// Stops at the last page. Incrementing the enum walks the pages in their declared order.
	/// </summary>
	public void ShowNextStatScreen()
	{
		if (statScreen == StatScreen.armor)
			return;
		
		statScreen++;
		ShowStatScreen();
	}
	
	/// <summary>
	/// Stops at the first page and otherwise steps back one page.
	/// </summary>
	public void ShowPreviousStatScreen()
	{
		if (statScreen == StatScreen.primary)
			return;
		
		statScreen--;
		ShowStatScreen();
	}
	
	void ShowStatScreen()
	{
		// Both arrows are enabled first, and only the one at an end page is disabled afterwards,
		// so stepping off an end enables it again.
		previousStatScreen.isEnabled = true;
		nextStatScreen.isEnabled = true;
		
		switch (statScreen)
		{
		// Each case activates one container and deactivates the other four.
		case StatScreen.primary:
			primaryStatContainer.gameObject.SetActive(true);
			secondaryStatContainer.gameObject.SetActive(false);
			weaponStatContainer.gameObject.SetActive(false);
			combatStatContainer.gameObject.SetActive(false);
			armorStatContainer.gameObject.SetActive(false);
			
			previousStatScreen.isEnabled = false;
			break;
		case StatScreen.secondary:
			primaryStatContainer.gameObject.SetActive(false);
			secondaryStatContainer.gameObject.SetActive(true);
			weaponStatContainer.gameObject.SetActive(false);
			combatStatContainer.gameObject.SetActive(false);
			armorStatContainer.gameObject.SetActive(false);
			break;
			
		case StatScreen.weapon:
			primaryStatContainer.gameObject.SetActive(false);
			secondaryStatContainer.gameObject.SetActive(false);
			weaponStatContainer.gameObject.SetActive(true);
			combatStatContainer.gameObject.SetActive(false);
			armorStatContainer.gameObject.SetActive(false);
			break;
		case StatScreen.combat:
			primaryStatContainer.gameObject.SetActive(false);
			secondaryStatContainer.gameObject.SetActive(false);
			weaponStatContainer.gameObject.SetActive(false);
			combatStatContainer.gameObject.SetActive(true);
			armorStatContainer.gameObject.SetActive(false);
			break;
			
		case StatScreen.armor:
			primaryStatContainer.gameObject.SetActive(false);
			secondaryStatContainer.gameObject.SetActive(false);
			weaponStatContainer.gameObject.SetActive(false);
			combatStatContainer.gameObject.SetActive(false);
			armorStatContainer.gameObject.SetActive(true);
			
			nextStatScreen.isEnabled = false;
			break;
		}
	}
	
	/// <summary>
	/// Copies the committed primary stats into the temp fields, zeroes the spent count and redraws
	/// the training tab.
	/// </summary>
	private void ResetTrainingPoints()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		tempUsedTP = 	0;
		tempStrength = 	member.stats.strength;
		tempAgility = 	member.stats.agility;
		tempSpeed = 	member.stats.speed;
		tempStamina = 	member.stats.stamina;
		tempWillpower = member.stats.willpower;
		tempIntelligence = member.stats.intelligence;
		
		UpdateTrainingPoints();
	}
	
	/// <summary>
	/// Sets all three color tags to grey when grey is true and to their normal values otherwise.
	/// Lines that do not apply to the current equipment are shown greyed this way.
	/// </summary>
	private void GreyOut(ref string white, ref string green, ref string cyan, bool grey)
	{
		white 			= grey? "[505050]" : "[ffffff]";
		green 			= grey? "[505050]" : "[00dd00]";
		cyan  			= grey? "[505050]" : "[00dddd]";
	}
	
	/// <summary>
	/// Restores the normal tags after a run of greyed lines, whatever the previous GreyOut call
	/// chose.
	/// </summary>
	private void ResetColors(ref string white, ref string green, ref string cyan)
	{
		white 			= "[ffffff]";
		green 			= "[00dd00]";
		cyan  			= "[00dddd]";
	}
	
	/// <summary>
	/// Builds before/after preview tooltips for the primary stats on the training tab. The
	/// committed stats are saved, the pending temp values are written into the member's stats, each
	/// derived value is read as the "after" figure, and the committed stats are written back. The
	/// "before" figures are then read live while the text is built.
	/// </summary>
	private void UpdateStatTooltips()
	{
		float actualStrength = 			displayedCrewMember.stats.strength;
		float actualAgility = 			displayedCrewMember.stats.agility;
		float actualSpeed = 			displayedCrewMember.stats.speed;
		float actualStamina = 			displayedCrewMember.stats.stamina;
		float actualIntelligence = 		displayedCrewMember.stats.intelligence;
		float actualWillpower = 		displayedCrewMember.stats.willpower;
		float actualMeleeMainDmg = 		0;
		float actualMeleeSecDmg = 		0;
		float actualCarryAmt = 			0;
		float actualBlockChance = 		0;
		float actualBlockAmt = 			0;
		float actualHitRating = 		0;
		float actualCTH = 				0;
		float actualHitRatingSec = 		0;
		float actualCTHSec = 			0;
		float actualDodgeChance = 		0;
		float actualMoveSpeed = 		0;
		float actualFireRate = 			0;
		float actualFireRateSec = 		0;
		float actualBlockChanceWithTU = 0;
		float actualReloadTime = 		0;
		float actualReloadTimeSec = 	0;
		float actualTUMult = 			0;
		float actualHealth = 			0;
		float actualMaxHitRating = 		0;
		float actualMaxCTH = 			0;
		float actualMaxHitRatingSec = 	0;
		float actualMaxCTHSec = 		0;
		float actualCritChance = 		0;
		float actualCritChanceSec = 	0;
		float actualAbilityCDMult = 	0;
		float actualDroneTurretCD = 	0;
		// Read before the temp stats are applied, so these hold the "before" figures for the tool
		// healing and absorb lines.
		float currentHealBonus = 		0;
		float actualMorale = 			0;
		float actualHealBonus = 		0;
		float actualAbsorbAmount =		0;
		float currentAbsorbAmount =		0;
		
		if(displayedCrewMember.tool != InventoryToolItem.empty){
			if(displayedCrewMember.tool.usageContainer.type == ToolUsage.nanobot_injection)
				currentHealBonus = ((NanobotInjection)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.tissue_repair)
				currentHealBonus = ((TissueRepair)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats, null);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.mphaseboost)
				currentHealBonus = ((MPhaseBooster)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.cast_shield)
				currentAbsorbAmount = ((CastShield)displayedCrewMember.tool.usageContainer).ActualAbsorbAmount(displayedCrewMember.actualStats);
		}
		
		// From here until the restore below, derived values read from actualStats reflect the
		// pending temp stats.
		displayedCrewMember.stats.UpdatePrimaryStats(tempStrength, tempAgility, tempSpeed, tempStamina, tempIntelligence, tempWillpower);
		
		actualMeleeMainDmg = 		displayedCrewMember.actualStats.MeleeMinDmg(displayedCrewMember.weapon);
		actualMeleeSecDmg = 		displayedCrewMember.actualStats.MeleeMinDmg(displayedCrewMember.secondaryWeapon);
		actualCarryAmt = 			displayedCrewMember.actualStats.MaxCarryAmount();
		actualBlockChance = 		displayedCrewMember.actualStats.TotalBlockChance();
		actualBlockAmt = 			displayedCrewMember.actualStats.TotalBlockAmount();
		actualHitRating =			displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.weapon);
		actualCTH = 				displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.weapon);
		actualHitRatingSec = 		displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.secondaryWeapon);
		actualCTHSec = 				displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.secondaryWeapon);
		actualDodgeChance = 		displayedCrewMember.actualStats.DodgeChance();
		actualMoveSpeed = 			displayedCrewMember.actualStats.ActualMovementSpeed();
		actualFireRate = 			displayedCrewMember.actualStats.TotalFireRate(displayedCrewMember.weapon);
		actualFireRateSec = 		displayedCrewMember.actualStats.TotalFireRate(displayedCrewMember.secondaryWeapon);
		// Same call as actualBlockChance. The block chance line uses this value as its "after"
		// figure.
		actualBlockChanceWithTU = 	displayedCrewMember.actualStats.TotalBlockChance();
		actualReloadTime = 			displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.weapon);
		actualReloadTimeSec = 		displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.secondaryWeapon);
		actualTUMult = 				displayedCrewMember.actualStats.TotalToolUsageMultiplier();
		actualHealth = 				displayedCrewMember.actualStats.TotalMaxHealth(false);
		actualMaxHitRating =		displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.weapon);
		actualMaxCTH = 				displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.weapon);
		actualMaxHitRatingSec = 	displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.secondaryWeapon);
		actualMaxCTHSec = 			displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.secondaryWeapon);
		actualCritChance = 			displayedCrewMember.actualStats.TotalCritChance(displayedCrewMember.weapon);
		actualCritChanceSec = 		displayedCrewMember.actualStats.TotalCritChance(displayedCrewMember.secondaryWeapon);
		actualAbilityCDMult = 		displayedCrewMember.actualStats.TotalAbilityCDMultiplier();
		actualDroneTurretCD = 		displayedCrewMember.actualStats.DroneTurretDmgIntBonus();
		actualMorale = 				displayedCrewMember.actualStats.TotalMaxMorale();
		if(displayedCrewMember.tool != InventoryToolItem.empty){
			if(displayedCrewMember.tool.usageContainer.type == ToolUsage.nanobot_injection)
				actualHealBonus = ((NanobotInjection)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.tissue_repair)
				actualHealBonus = ((TissueRepair)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats, null);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.mphaseboost)
				actualHealBonus = ((MPhaseBooster)displayedCrewMember.tool.usageContainer).ActualTotalHeal(displayedCrewMember.actualStats);
			else if(displayedCrewMember.tool.usageContainer.type == ToolUsage.cast_shield)
				actualAbsorbAmount = ((CastShield)displayedCrewMember.tool.usageContainer).ActualAbsorbAmount(displayedCrewMember.actualStats);
		}
		// Writes the committed values back. This must run before the text below, because the
		// "before" figures are read from actualStats there.
		displayedCrewMember.stats.UpdatePrimaryStats(actualStrength, actualAgility, actualSpeed, actualStamina, actualIntelligence, actualWillpower);
		
		// Each tooltip line reads as label, before value, arrow, after value. The white, green and
		// cyan tags color its parts.
		string white, green, cyan;
		white 			= "[ffffff]";
		green 			= "[00dd00]";
		cyan  			= "[00dddd]";
		
		string strLabel = white + Language.GetTranslationByOriginal("STRENGTH");
		// Melee damage lines are greyed when the hand is empty or holds a ranged weapon.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty || !displayedCrewMember.weapon.baseStats.isMelee ));
		strLabel += white 	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Main hand melee damage"))
			+ green 		+ displayedCrewMember.actualStats.MeleeMinDmg(displayedCrewMember.weapon).ToString("N0") + white + " -> " + cyan + actualMeleeMainDmg.ToString("N0");
		
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty || !displayedCrewMember.secondaryWeapon.baseStats.isMelee ));
		strLabel += white 	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Secondary hand melee damage"))
			+ green 		+ displayedCrewMember.actualStats.MeleeMinDmg(displayedCrewMember.secondaryWeapon).ToString("N0") + white + " -> " + cyan + actualMeleeSecDmg.ToString("N0");
		ResetColors(ref white, ref green, ref cyan);
		// Carry capacity always applies, so the normal tags are restored first.
		strLabel += white 	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Carry capacity"))
			+ green 		+ displayedCrewMember.actualStats.MaxCarryAmount().ToString("N1") + white + " -> " + cyan + actualCarryAmt.ToString("N1") + white + " " +  Language.GetTranslationByOriginal("kg");
		strengthLevel.tooltipText = strLabel;
		strengthLevelValue.tooltipText = strLabel;
		strengthIncButtonTooltip.TooltipText = strLabel;
		string agiLabel = white + Language.GetTranslationByOriginal("AGILITY");
		
		// Hit rating and chance-to-hit lines are greyed for an empty hand.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty ));
		agiLabel += white 	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Main hand hit rating"))
			+ green 		+ displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.weapon).ToString("N0") + white + " -> " + cyan + actualHitRating.ToString("N0");
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty ));
		agiLabel += white 	+ string.Format("{0}{1} ", "\n", (string.Format(Language.GetTranslationByOriginal("Main hand's chance to hit lvl {0} enemy"), displayedCrewMember.stats.level)))
			+ green 		+ (displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.weapon) * 100f).ToString("N1") + "%" + white + " -> " + cyan + (actualCTH * 100f).ToString("N1") + "%";
		
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty ));
		agiLabel += white 	+ string.Format("{0}{1} ", "\n", "Secondary hand hit rating")
			+ green 		+ displayedCrewMember.actualStats.ActualHitRating(displayedCrewMember.secondaryWeapon).ToString("N0") + white + " -> " + cyan + actualHitRatingSec.ToString("N0");
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty ));
		agiLabel += white 	+ string.Format("{0}{1} ", "\n", (string.Format(Language.GetTranslationByOriginal("Secondary hand's chance to hit lvl {0} enemy"), displayedCrewMember.stats.level)))
			+ green 		+ (displayedCrewMember.actualStats.ChanceToHit(displayedCrewMember.stats.level, displayedCrewMember.secondaryWeapon) * 100f).ToString("N1") + "%" + white + " -> " + cyan + (actualCTHSec * 100f).ToString("N1") + "%";
		
		ResetColors(ref white, ref green, ref cyan);
		agiLabel += white 	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Dodge chance"))
			+ green 		+ (displayedCrewMember.actualStats.DodgeChance() * 100f).ToString("N1") + "%" + white + " -> " + cyan + (actualDodgeChance * 100f).ToString("N1")  + "%";
		agilityLevel.tooltipText = agiLabel;
		agilityLevelValue.tooltipText = agiLabel;
		agilityIncButtonTooltip.TooltipText = agiLabel;
		
		// Movement speed always applies and uses the normal tags that ResetColors left in place.
		string speedLabel = white + Language.GetTranslationByOriginal("SPEED");
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Movement speed") )
			+ green 		+ displayedCrewMember.actualStats.ActualMovementSpeed().ToString("N1") + white + " -> " + cyan + actualMoveSpeed.ToString("N1") + white  + " " + Language.GetTranslationByOriginal("u/s");
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty ));
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Main hand attack rate"))
			+ green 		+ displayedCrewMember.actualStats.TotalFireRate(displayedCrewMember.weapon).ToString("N1") + white + " -> " + cyan + actualFireRate.ToString("N1") + white  + " " + Language.GetTranslationByOriginal("a/s");
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty ));
		// A reload time of 0 or less prints N/A, checked separately on each side of the arrow.
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Main hand reload time"))
			+ green			+ ((displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.weapon) <= 0) ? Language.GetTranslationByOriginal("N/A") : displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.weapon).ToString("N1")) + white + " -> " + cyan + ((actualReloadTime <= 0) ? Language.GetTranslationByOriginal("N/A") : actualReloadTime.ToString("N1")) + white  + " s";
		
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty ));
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Secondary hand attack rate"))
			+ green 		+ displayedCrewMember.actualStats.TotalFireRate(displayedCrewMember.secondaryWeapon).ToString("N1") + white + " -> " + cyan + actualFireRateSec.ToString("N1") + white  + " " + Language.GetTranslationByOriginal("a/s");
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty ));
		speedLabel += white	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Secondary hand reload time"))
			+ green 		+ ((displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.secondaryWeapon) <= 0) ? Language.GetTranslationByOriginal("N/A") : displayedCrewMember.actualStats.TotalReloadTime(displayedCrewMember.secondaryWeapon).ToString("N1")) + white + " -> " + cyan + ((actualReloadTimeSec <= 0) ? Language.GetTranslationByOriginal("N/A") : actualReloadTimeSec.ToString("N1")) + white  + " s";
		
		// Block chance is greyed unless the tool is a personal shield or an assault frame.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.tool == InventoryToolItem.empty || (displayedCrewMember.tool.usageContainer.type != ToolUsage.personal_shield && displayedCrewMember.tool.usageContainer.type != ToolUsage.assault_frame) ));
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Chance to block"))
			+ green 		+ (displayedCrewMember.actualStats.TotalBlockChance() * 100f).ToString("N1") + "%" + white + " -> " + cyan + (actualBlockChanceWithTU * 100f).ToString("N1")  + "%";
		
		// Tool speed is shown as a bonus percentage, 100 minus the multiplier times 100. For
		// example, a multiplier of 0.85 shows 15.0%.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.tool == InventoryToolItem.empty ));
		speedLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Tool Use Speed Bonus"))
			+ green 		+ (100f - displayedCrewMember.actualStats.TotalToolUsageMultiplier() * 100f).ToString("N1") + "%" + white + " -> " + cyan + (100f - actualTUMult * 100f).ToString("N1")  + "%";
		ResetColors(ref white, ref green, ref cyan);
		speedLevel.tooltipText = speedLabel;
		speedLevelValue.tooltipText = speedLabel;
		speedIncButtonTooltip.TooltipText = speedLabel;

		string staminaLabel = white + Language.GetTranslationByOriginal("STAMINA");
		staminaLabel += white	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Health points"))
			+ green 		+ displayedCrewMember.actualStats.TotalMaxHealth(false).ToString("N0") + white + " -> " + cyan + actualHealth.ToString("N0");
		
		// Block absorption uses the same shield or frame check as block chance.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.tool == InventoryToolItem.empty || (displayedCrewMember.tool.usageContainer.type != ToolUsage.personal_shield && displayedCrewMember.tool.usageContainer.type != ToolUsage.assault_frame) ));
		staminaLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Block damage absorbtion"))
			+ green 		+ displayedCrewMember.actualStats.TotalBlockAmount().ToString("N1") + white + " -> " + cyan + (actualBlockAmt).ToString("N1");
		ResetColors(ref white, ref green, ref cyan);
		
		// The absorb line is added only when a cast shield tool is equipped. Its "before" value
		// was read before the temp stats were applied.
		if(displayedCrewMember.tool != InventoryToolItem.empty && displayedCrewMember.tool.usageContainer.type == ToolUsage.cast_shield)
		staminaLabel += white 	+ string.Format("{0}{1} ", "\n",  Language.GetTranslationByOriginal("Prolate shield damage absorption"))
			+ green		+ currentAbsorbAmount.ToString("N0") + white + " -> " + cyan + actualAbsorbAmount.ToString("N0");
		
		staminaLevel.tooltipText = staminaLabel;
		staminaLevelValue.tooltipText = staminaLabel;
		staminaIncButtonTooltip.TooltipText = staminaLabel;
		
		string intLabel = white + Language.GetTranslationByOriginal("INTELLIGENCE");
		
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.weapon == InventoryWeaponItem.empty ));
		intLabel += white 	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Main hand's chance to crit"))
			+ green 		+ (displayedCrewMember.actualStats.TotalCritChance(displayedCrewMember.weapon) * 100f).ToString("N1") + "%"  + white + " -> " + cyan + (actualCritChance * 100f).ToString("N1") + "%";
		
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.secondaryWeapon == InventoryWeaponItem.empty ));
		intLabel += white 	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Secondary hand's chance to crit"))
			+ green 		+ (displayedCrewMember.actualStats.TotalCritChance(displayedCrewMember.secondaryWeapon) * 100f).ToString("N1") + "%"  + white + " -> " + cyan + (actualCritChanceSec * 100f).ToString("N1") + "%";
		
		// Tool healing is greyed unless the tool is one of the three healing kinds.
		GreyOut(ref white, ref green, ref cyan, ( displayedCrewMember.tool == InventoryToolItem.empty || ( displayedCrewMember.tool.usageContainer.type != ToolUsage.nanobot_injection && displayedCrewMember.tool.usageContainer.type != ToolUsage.tissue_repair && displayedCrewMember.tool.usageContainer.type != ToolUsage.mphaseboost ) ));
		intLabel += white 	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Tool healing amount"))
			+ green 		+ currentHealBonus.ToString("N0") + white + " -> " + cyan + actualHealBonus.ToString("N0");
		
		ResetColors(ref white, ref green, ref cyan);
		// Cooldown reduction uses the same 100 minus multiplier form. For example, 0.9 shows
		// 10.0%.
		intLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Ability Cooldown Reduction"))
			+ green 		+ (100f - displayedCrewMember.actualStats.TotalAbilityCDMultiplier() * 100f).ToString("N1") + "%"  + white + " -> " + cyan + (100f - actualAbilityCDMult * 100f).ToString("N1")  + "%";
		
		intLabel += white	+ string.Format("{0}{1} ", "\n", Language.GetTranslationByOriginal("Drone & Turret Damage Bonus"))
			+ green 		+ displayedCrewMember.actualStats.DroneTurretDmgIntBonus().ToString("N0") + white + " -> " + cyan + actualDroneTurretCD.ToString("N0");
		intelligenceLevel.tooltipText = intLabel;
		intelligenceLevelValue.tooltipText = intLabel;
		intelligeceIncButtonTooltip.TooltipText = intLabel;
	}
	
	/// <summary>
	/// Redraws the training tab from the temp state: first the tooltips, then the values, then
	/// which buttons are usable.
	/// </summary>
	private void UpdateTrainingPoints()
	{
		if (displayedCrewMember == null)
			return;
		
		UpdateStatTooltips();
		CrewMember member = 			displayedCrewMember;

		strengthLevelValue.text = 		tempStrength.ToString("N0");
		agilityLevelValue.text = 		tempAgility.ToString("N0");
		speedLevelValue.text = 			tempSpeed.ToString("N0");
		staminaLevelValue.text = 		tempStamina.ToString("N0");
		willpowerLevelValue.text = 		tempWillpower.ToString("N0");
		intelligenceLevelValue.text = 	tempIntelligence.ToString("N0");
		
		// A decrease button is enabled only while the pending value is above the committed one.
		// Choices can be undone but never taken below the committed stats.
		decStrengthButton.isEnabled = 	tempStrength > 		member.stats.strength;
		decAgilityButton.isEnabled = 	tempAgility > 		member.stats.agility;
		decSpeedButton.isEnabled = 		tempSpeed > 		member.stats.speed;
		decStaminaButton.isEnabled = 	tempStamina > 		member.stats.stamina;
		decWillpowerButton.isEnabled = 	tempWillpower > 	member.stats.willpower;
		decIntelligenceButton.isEnabled = 	tempIntelligence > 	member.stats.intelligence;
		
		// Points left are free points minus the pending spend, so freeTP 3 after two clicks leaves
		// 1. An increase button needs at least one point left and a pending value under 100.
		int tpLeft = member.stats.freeTP - tempUsedTP;
		incStrengthButton.isEnabled = 	tpLeft > 0 && tempStrength < 100;
		incAgilityButton.isEnabled =    tpLeft > 0 && tempAgility < 100;
		incSpeedButton.isEnabled = 		tpLeft > 0 && tempSpeed < 100;
		incStaminaButton.isEnabled = 	tpLeft > 0 && tempStamina < 100;
		incWillpowerButton.isEnabled =	tpLeft > 0 && tempWillpower < 100;
		incIntelligenceButton.isEnabled = tpLeft > 0 && tempIntelligence < 100;
		// Confirm is enabled once at least one point is pending.
		confirmButton.isEnabled = tempUsedTP > 0;
		
		string xLabel = Language.GetTranslationByOriginal("TRAINING POINTS");
		
		// {0} is the translated header and {1} the remaining points. {2} and {3} are hex strings
		// from textColour and valueColour, used as color tags around them.
		tpLeftLabel.text = string.Format("[{2}]{0}: [[{3}]{1}[{2}]]", xLabel, tpLeft, Extensions.Extensions.ToHex(textColour), Extensions.Extensions.ToHex(valueColour));
	}

	/// <summary>
	/// Commits pending choices. It writes the temp stats into the member, deducts the spent points,
	/// re-seeds the temp state, redraws the panel, re-applies the current tab and passes the member
	/// to CrewManager. When nothing is pending, only the ready-state cancel happens.
	/// </summary>
	public void ConfirmChanges()
	{
		if (displayedCrewMember == null)
			return;
		// Runs before the pending check, so it happens even when there is nothing to commit.
		QuestScreen.instance.CancelReadyStateIfNecessary();
		
		CrewMember member = displayedCrewMember;
		
		if (tempUsedTP != 0)
		{
			member.stats.UpdatePrimaryStats(tempStrength, tempAgility, tempSpeed, tempStamina, tempIntelligence, tempWillpower);
			member.stats.SetFreeTP(member.stats.freeTP - tempUsedTP);
			
			// Must come after UpdatePrimaryStats and SetFreeTP, because it copies the
			// now-committed stats and zeroes tempUsedTP.
			ResetTrainingPoints();
			DisplayInfo(member);
			// DisplayInfo does not change tabs, so this re-applies the active tab's panels and
			// selection.
			SwitchTabs(CurrentTab);
			Singleton<CrewManager>.instance.UpdateCrewMember(member);
			
			// Stops the pulse once every point is spent.
			upgradesAlphaTweener.enabled = !(member.stats.freeTP == 0);
			
			if(GameManager.instance.currentlyInTutorialGalaxy ){
	            TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen5);
				TutorialManager.instance.hasAllocatedTrainingPoints = true;
			}
			
			AudioHandler.instance.PlayUISound(MetagameSound.click19);
			AudioHandler.instance.PlayUISound(MetagameSound.click07);
		}
	}
	
	/// <summary>
	/// Checks only that points remain. The 100 cap per stat is applied through the increase
	/// buttons' enabled state in UpdateTrainingPoints.
	/// </summary>
	private bool CanUpgradeStat()
	{
		if (displayedCrewMember == null)
			return false;
		
		CrewMember member = displayedCrewMember;
		int tpLeft = member.stats.freeTP - tempUsedTP;
		return tpLeft > 0;
	}
	
	/// <summary>
	/// Spends one point on strength and redraws. A click with no points left does nothing.
	/// </summary>
	public void IncreaseStrengthLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempStrength++;
		
		UpdateTrainingPoints();
		// Any change to pending training cancels the quest screen's ready state.
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same steps as IncreaseStrengthLevel, applied to agility.
	/// </summary>
	public void IncreaseAgilityLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempAgility++;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same steps, applied to speed.
	/// </summary>
	public void IncreaseSpeedLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempSpeed++;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same steps, applied to stamina.
	/// </summary>
	public void IncreaseStaminaLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempStamina++;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same steps, applied to willpower. Its preview tooltip is not built by UpdateStatTooltips.
	/// </summary>
	public void IncreaseWillpowerLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempWillpower++;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}

	/// <summary>
	/// Same steps, applied to intelligence.
	/// </summary>
	public void IncreaseIntelligenceLevel()
	{
		if (!CanUpgradeStat())
			return;
		
		tempUsedTP++;
		tempIntelligence++;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Refunds one point only while strength is above its committed value, which keeps tempUsedTP
	/// from going below zero.
	/// </summary>
	public void DecreaseStrengthLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempStrength <= member.stats.strength)
			return;
		
		tempUsedTP--;
		tempStrength--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same refund rule, applied to agility.
	/// </summary>
	public void DecreaseAgilityLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempAgility <= member.stats.agility)
			return;
		
		tempUsedTP--;
		tempAgility--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same refund rule, applied to speed.
	/// </summary>
	public void DecreaseSpeedLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempSpeed <= member.stats.speed)
			return;
		
		tempUsedTP--;
		tempSpeed--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same refund rule, applied to stamina.
	/// </summary>
	public void DecreaseStaminaLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempStamina <= member.stats.stamina)
			return;
		
		tempUsedTP--;
		tempStamina--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same refund rule, applied to willpower.
	/// </summary>
	public void DecreaseWillpowerLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempWillpower <= member.stats.willpower)
			return;
		
		tempUsedTP--;
		tempWillpower--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
	
	/// <summary>
	/// Same refund rule, applied to intelligence.
	/// </summary>
	public void DecreaseIntelligenceLevel()
	{
		if (displayedCrewMember == null)
			return;
		
		CrewMember member = displayedCrewMember;
		if (tempIntelligence <= member.stats.intelligence)
			return;
		
		tempUsedTP--;
		tempIntelligence--;
		
		UpdateTrainingPoints();
		QuestScreen.instance.CancelReadyStateIfNecessary();
	}
}
