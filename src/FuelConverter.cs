/*
 * Lets fuel costs be paid from matter or research points instead of fuel. Two toggle buttons start
 * hidden and are shown by this host or single-player instance once the right technologies are
 * achieved, either at start or through the tech-tree event. A client returns before that setup, so
 * its buttons stay hidden. The two modes exclude each other and can only change while the ship is
 * stationary. The five fuel methods test the same two flags, matter first, so the resource they
 * read, check or spend follows the active mode.
 */
using UnityEngine;

public class FuelConverter : MonoSingleton<FuelConverter> {
	/// <summary>
	/// Cost multipliers for ConvertFuel: 10 fuel needs 62 matter or 500 research points.
	/// </summary>
	public const float MatterToFuelRatio = 6.2f;
	public const float RpToFuelRatio = 50f;
	
	public UIButton matterConversionButton, rpConversionButton, matterConversionButtonText, rpConversionButtonText;
	public ShowTooltip matterConversionTooltip, rpConversionTooltip;

	private bool isMatterConversionEnabled, isRpConversionEnabled;
    public bool matterConversionEnabled { get { return isMatterConversionEnabled; } }
    public bool rpConversionEnabled { get { return isRpConversionEnabled; } }
	public bool toggled { get { return isMatterConversionEnabled || isRpConversionEnabled; } }

	public Color toggledButtonColor = Color.yellow;
	public Color defaultButtonColor = Color.white;
	public Color toggledButtonTextColor = Color.white;
	public Color defaultButtonTextColor = Color.white;

	private void Start() {
		NGUITools.SetActive(matterConversionButton.gameObject, false);
		NGUITools.SetActive(rpConversionButton.gameObject, false);

		matterConversionTooltip.TooltipText = Language.GetTranslationByOriginal("Toggle matter to fuel conversion");
		rpConversionTooltip.TooltipText = Language.GetTranslationByOriginal("Toggle research points to fuel conversion");

		// A client stops here, so it never schedules the button check or subscribes to the tech
		// event; OnDestroy repeats this test when unsubscribing.
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}
		
		// The coroutine runs on the GameManager instance, not on this component.
		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(ToggleButtonsSometimeInTheFuture());
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;
	}

	public void RefreshButtons() {
		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(ToggleButtonsSometimeInTheFuture());
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		// NetworkManager may already be gone during teardown, so its null check comes before
		// isClient is read.
		if(MonoSingletonMultiScene<NetworkManager>.instance == null || MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
	}

	private System.Collections.IEnumerator ToggleButtonsSometimeInTheFuture() {
		// Polls once per frame until the local tech tree exists, because the availability checks
		// below read from it.
		while (TechTree.local == null) {
			yield return null;
		}
		
		// In combat mode the buttons are left as they are, which is hidden after Start.
		if(MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode) {
			yield break;
		}
		
		bool matterConversionAvailable = TechTree.local.highEneMolRe.achieved || TechTree.local.mattConvFueInj.achieved;
		bool rpConversionAvailable = TechTree.local.fuelConsumpOptimiza.achieved;
		
		NGUITools.SetActive(matterConversionButton.gameObject, matterConversionAvailable);
		NGUITools.SetActive(rpConversionButton.gameObject, rpConversionAvailable);
	}

	/// <summary>
	/// Only ever shows a button and never hides one; a technology matching neither check is
	/// ignored.
	/// </summary>
	private void OnAchieveNewTechnology(TechTree tree, Technology tech) {
		if(TechTree.local == null) {
			return;
		}
		if(tech == TechTree.local.highEneMolRe || tech == TechTree.local.mattConvFueInj) {
			NGUITools.SetActive(matterConversionButton.gameObject, true);
		}else if(tech == TechTree.local.fuelConsumpOptimiza) {
			NGUITools.SetActive(rpConversionButton.gameObject, true);
		}
	}

	/// <summary>
	/// If matter mode is on, this turns it off. Otherwise it turns matter mode on and RP mode off,
	/// so at most one mode is active.
	/// </summary>
	public void ToggleMatterConversion() {
		if(!MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary) {
			return;
		}
		
		if (isMatterConversionEnabled) {
			SetMatterConversionEnabled(false);
			return;
		}
		SetMatterConversionEnabled(true);
		if (isRpConversionEnabled) {
			SetRPConversionEnabled(false);
		}
	}

	public void ToggleRpConversion() {
		if(!MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary) {
			return;
		}
		
		if (isRpConversionEnabled) {
			SetRPConversionEnabled(false);
			return;
		}
		SetRPConversionEnabled(true);
		if (isMatterConversionEnabled) {
			SetMatterConversionEnabled(false);
		}
	}

	/// <summary>
	/// Keeps the flag and the button and label colours in step; the text colour only changes if the
	/// toggled and default text colours differ.
	/// </summary>
	private void SetMatterConversionEnabled(bool enabled) {
		isMatterConversionEnabled = enabled;
		matterConversionButton.defaultColor = enabled ? toggledButtonColor : defaultButtonColor;
		matterConversionButtonText.defaultColor = enabled ? toggledButtonTextColor : defaultButtonTextColor;
	}

	private void SetRPConversionEnabled(bool enabled) {
		isRpConversionEnabled = enabled;
		rpConversionButton.defaultColor = enabled ? toggledButtonColor : defaultButtonColor;
		rpConversionButtonText.defaultColor = enabled ? toggledButtonTextColor : defaultButtonTextColor;
	}

	/// <summary>
	/// Scales a fuel amount into the active resource: with matter mode, 10 becomes 62; with RP
	/// mode, 500; with neither, it stays 10.
	/// </summary>
	public float ConvertFuel(float fuelAmount) {
		if (isMatterConversionEnabled) {
			return MatterToFuelRatio * fuelAmount;
		}
		
		if (isRpConversionEnabled) {
			return RpToFuelRatio * fuelAmount;
		}
		
		return fuelAmount;
	}

	public float GetCurrentFuel() {
		if (isMatterConversionEnabled) {
			return MonoSingletonMultiScene<GameManager>.instance.ship.matter;
		}
		if (isRpConversionEnabled) {
			return ResearchManager.instance.researchPoints;
		}
		return MonoSingletonMultiScene<GameManager>.instance.ship.fuel;
	}

	/// <summary>
	/// Returns the active resource left after spending fuelAmount, without applying a ratio; in RP
	/// mode the amount is truncated toward zero first, so 7.9 subtracts 7.
	/// </summary>
	public float CalculateTargetFuel(float fuelAmount) {
		if (isMatterConversionEnabled) {
			return MonoSingletonMultiScene<GameManager>.instance.ship.matter - fuelAmount;
		}
		if (isRpConversionEnabled) {
			return ResearchManager.instance.researchPoints - (int)fuelAmount;
		}

		return MonoSingletonMultiScene<GameManager>.instance.ship.fuel - fuelAmount;
	}

	/// <summary>
	/// Removes exactly the given amount from the active resource without applying a ratio; for
	/// research points it is truncated to an int.
	/// </summary>
	public void ConsumeFuel(float fuelAmount) {
		if (isMatterConversionEnabled) {
			MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(fuelAmount);
		} else if (isRpConversionEnabled) {
			ResearchManager.instance.RemoveResearchPoints((int)fuelAmount);
		} else {
			MonoSingletonMultiScene<GameManager>.instance.ship.RemoveFuel(fuelAmount);
		}
	}

	/// <summary>
	/// Converts before comparing, so in matter mode a cost of 10 needs at least 62 matter on the
	/// ship.
	/// </summary>
	public bool HasEnoughFuel(float fuelAmount) {
		fuelAmount = ConvertFuel(fuelAmount);
		if (isMatterConversionEnabled) {
			return fuelAmount <= MonoSingletonMultiScene<GameManager>.instance.ship.matter;
		}
		if (isRpConversionEnabled) {
			return fuelAmount <= ResearchManager.instance.researchPoints;
		}
		return MonoSingletonMultiScene<GameManager>.instance.ship.fuel >= fuelAmount;
	}
}
