/*
 * Captures a copy of settings values from a SettingsManager by reflection. The constructor lists
 * the manager's public and non-public instance fields. For each one whose name matches a field
 * declared here, it copies the current value into this snapshot. Fields with no same-named
 * counterpart on the manager keep the initializers given here.
 */
using System;
using System.Reflection;
using UnityEngine;

public class SettingSnapshot {

	private int screenResWidth;
	private int screenResHeight;
	private bool bloomEnabled;
	/// <summary>
	/// This is the only public read access on the snapshot, and every other captured value stays
	/// private to this class.
	/// </summary>
	public WindowMode ScreenWindowMode { get { return screenWindowMode; } }
	private WindowMode screenWindowMode;
	private float musicVolumeLevel;
	private float soundVolumeLevel;
	private float textScrollSpeed;
	private bool useCloudSaves;
	/// <summary>
	/// Initializers such as this true are the values kept when the manager has no field of the same
	/// name.
	/// </summary>
	private bool networkStatsEnabled = true;
	private bool enableDamageTexts;
	private bool enableHealTexts;
	private bool enableSpecialDamageTexts;
	private bool enableAutoPause;
	private bool enableAutoRun;
	private bool useRTSCamera;
	private bool tutorialsEnabled = true;
	private bool scrollCameraWithMouse;
	private bool showCooldownNumbers;
	private bool hasSplashScreenBeenDisplayed;
	private NetworkVisibility networkVisibilitySetting;
	private ItemTagMode itemTagModeSetting;
	private MultiplayerDialogueMode multiplayerDialogueModeSetting;
	private bool autoResDeadCrewMembers;
	private bool multiplayerTeamColorChanged;
	private Color multiplayerTeamColor = Color.cyan;
	private int storedCrewLevel;
	private bool useImageEffects = true;
	private bool useBackgroundStars = true;
	private bool useBloodAndGoreEffects = true;
	private bool atmosphericEffects = true;

	private bool disintegrateWarning;
	private bool loadFuelWarning;
	private bool dismissCrewMemberWarning;
	private bool sellAllWarning;
	private bool sellReplicasWarning;
	private bool lowMatterOrFuelWarning;
	private bool lowerDifficultyNotification;
	private bool fuelConversionWarning;
	private Formation partyFormation = Formation.triangle;
	private ASSLevel gameASSLevel = ASSLevel.radioSilence;
	private ASSLevel multiplayerGameASSLevel = ASSLevel.radioSilence;
	private SortTypeFlags invSortFlags = SortTypeFlags.weapon;
	private SortType invSortType = SortType.primaryStat;
	private float lowHPWarningLimit;
	private float screenShakeIntensity;
	private bool screenShakeEnabled;
	private bool showCrewHealthBarsWhenFull;
	private bool showTaskIcons;

	private string multiplayerLobbyPassword;
	private bool lobbyPasswordEnabled;

	public SettingSnapshot(SettingsManager manager) {
		FieldInfo[] fields = manager.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
		for (int i = 0; i < fields.Length; i++) {
			Type thisType = typeof(SettingSnapshot);
			// Matching is by exact field name only, so renaming a field on either class silently
			// stops it being copied.
			FieldInfo field = thisType.GetField(fields[i].Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if (field != null) {
				// The value is assigned without conversion, so if the two same-named fields have
				// incompatible types, SetValue throws an ArgumentException and construction fails.
				field.SetValue(this, fields[i].GetValue(manager));
			}
		}
	}
}
