/*
 * Shows the target panel for a selected enemy: the name with its modifier list, the level, a
 * health bar and a stat panel. Each group of stat fields is revealed only if its tech tree entry
 * was achieved when Start ran. The entity shown is the override target when one is set, otherwise
 * the one passed to SetTarget. Both setters switch status effect icons on the entity, fill the
 * labels and call Update once so values appear at once. Show picks a background sprite by the
 * entity's kind, and a formation change moves the panel on narrow screens.
 */
using UnityEngine;

public class SkillBarEnemyStats : MonoBehaviour {

	public UIWidget statusEffectRoot;

	public UISprite mainPanel;
	public UISprite statPanel;
	
	public UILabel nameLabel;
	public UILabel levelLabel;

	public UISprite iconSprite;
	public UISprite healthSprite;
	public UISprite backgroundSprite;

	public UILabel strLabel;
	public UILabel strValueLabel;
	public UILabel agiLabel;
	public UILabel agiValueLabel;
	public UILabel spdLabel;
	public UILabel spdValueLabel;
	public UILabel staLabel;
	public UILabel staValueLabel;
	public UILabel wilLabel;
	public UILabel wilValueLabel;
	public UILabel intLabel;
	public UILabel intValueLabel;
	public UILabel dpsLabel;
	public UILabel dpsValueLabel;
	public UILabel hitChanceLabel;
	public UILabel hitChanceValueLabel;


	public UILabel aiTaskLabel;
	public UILabel aiTaskValueLabel;

	public Color titleColor;
	public Color valueColor;
	public Color disabledColor;

	
	/// <summary>
	/// These three flags are read once, in Start.
	/// </summary>
	private bool showAiTask;
	private bool showBaseStats;
	private bool showOtherStats;

	/// <summary>
	/// Taken from the health sprite's anchors in Start: the left offset and the full width between
	/// the left and right anchors.
	/// </summary>
	private float healthBarStart;
	private float healthBarWidth;

	public string bgSpriteEnemy = "EnemyHealthbarBackgroundTest";
	public string bgSpriteElite = "EnemyHealthbarELITE";
	public string bgSpriteBoss = "EnemyHealthbarBOSS";
	public string bgSpriteQuest = "EnemyHealthbarQUEST";
	
	private GameEntity myEnemy;

	[HideInInspector]
	public GameEntity overrideTarget;

	public GameEntity enemyTarget {
		get {
			if (overrideTarget != null) {
				return overrideTarget;
			}
			return myEnemy;
		}
	}

	private bool isVisible;
	public bool visible { get { return isVisible; } }
	/// <summary>
	/// Update fills the stat values only while this is true.
	/// </summary>
	private bool isStatPanelVisible;

	void Start() {
		showAiTask = TechTree.local.cultBehavModel.achieved;
		showBaseStats = TechTree.local.astrobioanatomy.achieved;
		showOtherStats = TechTree.local.evoGameTheory.achieved;
		healthBarStart = healthSprite.leftAnchor.absolute;
		healthBarWidth = healthSprite.rightAnchor.absolute - healthBarStart;
		// Set to true first so that Hide actually deactivates the panel, because Hide does nothing
		// when already invisible.
		isVisible = true;
		Hide();
		NGUITools.SetActive(statPanel.gameObject, false);
		MonoSingleton<LandingPartyHandler>.instance.party.formation.OnChangeFormation += OnChangeFormation;
	}

	void Update() {
		if (enemyTarget == null || !isVisible) {
			return;
		}

		// Example: with a start of 10, a width of 200 and health 30 of 60, the percent is 0.5 and
		// the right anchor moves to 110. The int cast truncates.
		float healthPercent = (enemyTarget != null) ? enemyTarget.actualStatics.health / enemyTarget.actualStatics.TotalMaxHealth() : 0;
		healthSprite.rightAnchor.absolute = (int)(healthBarStart + healthBarWidth * healthPercent);

		if (!isStatPanelVisible) {
			return;
		}
		
		if (showAiTask) {
			// Shows Idle when the AI has no active task, otherwise the description of the
			// previously executed task.
			aiTaskValueLabel.text = (!enemyTarget.ai.activeTask) ? "Idle" : enemyTarget.ai.previouslyExecutedTask.GetDescription();
		}
		
		if (showBaseStats) {
			strValueLabel.text = enemyTarget.actualStatics.ActualStrength().ToString("N0");
			agiValueLabel.text = enemyTarget.actualStatics.ActualAgility().ToString("N0");
			spdValueLabel.text = enemyTarget.actualStatics.ActualSpeed().ToString("N0");
			staValueLabel.text = enemyTarget.actualStatics.ActualStamina().ToString("N0");
			wilValueLabel.text = enemyTarget.actualStatics.ActualWillpower().ToString("N0");
			intValueLabel.text = enemyTarget.actualStatics.ActualIntelligence().ToString("N0");
		}

		if (showOtherStats) {
			dpsValueLabel.text = enemyTarget.damagePerSecond.ToString("N1");
			// ChanceToHit's fraction is scaled to a percent with one decimal, so 0.754 becomes
			// 75.4%.
			hitChanceValueLabel.text = (100f * enemyTarget.actualStatics.ChanceToHit(enemyTarget.stats.level, enemyTarget.weapon.actualStats)).ToString("N1") + "%";
		}
	}

	/// <summary>
	/// Switches off the regular enemy's icons. Show runs before the labels so the background
	/// matches the override, which takes precedence in enemyTarget.
	/// </summary>
	public void SetOverrideTarget(GameEntity target) {
		if (myEnemy != null) {
			myEnemy.ToggleStatusEffectIcons(false);
		}
		overrideTarget = target;
		Show();
		nameLabel.text = enemyTarget.stats.entityName + GetEnemyModifierString(enemyTarget as Enemy);
		levelLabel.text = enemyTarget.stats.level.ToString();
		enemyTarget.ToggleStatusEffectIcons(true);
		ToggleLabelColorsBasedOnTechs();
		Update();
		return;
	}

	/// <summary>
	/// Returns to the regular target through SetTarget so its labels and icons are restored, or
	/// hides the panel when there is none.
	/// </summary>
	public void ResetOverrideTarget() {
		if (overrideTarget != null) {
			overrideTarget.ToggleStatusEffectIcons(false);
		}
		overrideTarget = null;
		if (myEnemy != null) {
			SetTarget(myEnemy);
		} else {
			Hide();
		}
	}

	/// <summary>
	/// Icons are switched off for the previous enemy only when the entity changes. A null entity
	/// hides the panel and forgets the enemy, but overrideTarget keeps its value.
	/// </summary>
	public void SetTarget(GameEntity entity) {
		if (myEnemy != null && myEnemy != entity) {
			myEnemy.ToggleStatusEffectIcons(false);
		}
		if (entity == null) {
			Hide();
			myEnemy = null;
			return;
		}
		
		myEnemy = entity;
		Show();
		nameLabel.text = entity.stats.entityName + GetEnemyModifierString(entity as Enemy);
		levelLabel.text = entity.stats.level.ToString();
		myEnemy.ToggleStatusEffectIcons(true);
		ToggleLabelColorsBasedOnTechs();
		
		Update();
	}

	/// <summary>
	/// Example: modifiers named A and B give " (A, B) ", with the trailing space included.
	/// Non-Enemy entities and enemies without modifiers give an empty string.
	/// </summary>
	private string GetEnemyModifierString(Enemy enemy) {
		if (enemy == null || enemy.modifiers.Count == 0) {
			return string.Empty;
		}
		
		string mods = " (";
		bool first = true;
		foreach (EnemyModifier modifier in enemy.modifiers) {
			if (!first) {
				mods += ", ";
			}
			mods += modifier.name;
			first = false;
		}
		mods += ") ";
		
		return mods;
	}

	/// <summary>
	/// Locked sections show ??? in disabledColor on the value labels only. Update does not
	/// overwrite them, because it checks the same flags.
	/// </summary>
	private void ToggleLabelColorsBasedOnTechs() {
		// AI TASK

		if (showAiTask) {
			aiTaskLabel.color = titleColor;
			aiTaskValueLabel.color = valueColor;
		} else {
			aiTaskValueLabel.color = disabledColor;
			aiTaskValueLabel.text = "???";
		}

		// BASE STATS

		if (showBaseStats) {
			strLabel.color = titleColor;
			strValueLabel.color = valueColor;
			agiLabel.color = titleColor;
			agiValueLabel.color = valueColor;
			spdLabel.color = titleColor;
			spdValueLabel.color = valueColor;
			staLabel.color = titleColor;
			staValueLabel.color = valueColor;
			wilLabel.color = titleColor;
			wilValueLabel.color = valueColor;
			intLabel.color = titleColor;
			intValueLabel.color = valueColor;
		} else {
			strValueLabel.color = disabledColor;
			strValueLabel.text = "???";
			agiValueLabel.color = disabledColor;
			agiValueLabel.text = "???";
			spdValueLabel.color = disabledColor;
			spdValueLabel.text = "???";
			staValueLabel.color = disabledColor;
			staValueLabel.text = "???";
			wilValueLabel.color = disabledColor;
			wilValueLabel.text = "???";
			intValueLabel.color = disabledColor;
			intValueLabel.text = "???";
		}
		
		// OTHER STATS
		if (showOtherStats) {
			dpsLabel.color = titleColor;
			dpsValueLabel.color = valueColor;
			hitChanceLabel.color = titleColor;
			hitChanceValueLabel.color = valueColor;
		} else {
			dpsValueLabel.color = disabledColor;
			dpsValueLabel.text = "???";
			hitChanceValueLabel.color = disabledColor;
			hitChanceValueLabel.text = "???";
		}
	}
	
	/// <summary>
	/// Activates the panel only once, but picks the background on every call. Bounty is checked
	/// first, then elite, then boss quality or boss entity type, so a bounty elite gets the quest
	/// background.
	/// </summary>
	public void Show() {
		if (!isVisible) {
			NGUITools.SetActive(gameObject, true);
			NGUITools.SetActive(statusEffectRoot.gameObject, true);
			isVisible = true;
		}

		GameEntity t = overrideTarget ?? myEnemy;
		if (t != null) {
			Enemy enemy = t as Enemy;
			if (t.IsBountyTarget) {
				backgroundSprite.spriteName = bgSpriteQuest;
			} else if (enemy != null && enemy.enemyQuality == EnemyQuality.elite) {
				backgroundSprite.spriteName = bgSpriteElite;
			} else  if ((enemy != null && enemy.enemyQuality == EnemyQuality.boss) || t.IsType(GameEntityType.boss)) {
				backgroundSprite.spriteName = bgSpriteBoss;
			} else {
				backgroundSprite.spriteName = bgSpriteEnemy;
			}
		}
	}
	
	public void Hide() {
		if (isVisible) {
			NGUITools.SetActive(gameObject, false);
			NGUITools.SetActive(statusEffectRoot.gameObject, false);
			isVisible = false;
		}
	}

	/// <summary>
	/// Any missing panel or anchor leaves the layout untouched.
	/// </summary>
	private void OnChangeFormation(Formation formation) {
		if (mainPanel == null) {
			return;
		}
		if (mainPanel.bottomAnchor == null) {
			return;
		}
		if (mainPanel.topAnchor == null) {
			return;
		}
		// When the DPI-adjusted width is under 1100, the crew has at least 4 members and the
		// formation is line1, the panel moves down 86 units and keeps its 86-unit height. Any
		// other case restores the default offsets.
		if (NGUIMath.AdjustByDPI(Screen.width) < 1100 && MonoSingleton<LandingPartyHandler>.instance.crew.Count >= 4 && formation == Formation.line1) {
			mainPanel.bottomAnchor.absolute = -170;
			mainPanel.topAnchor.absolute = -84;
		} else {
			mainPanel.bottomAnchor.absolute = -84;
			mainPanel.topAnchor.absolute = 2;
		}
	}
}
