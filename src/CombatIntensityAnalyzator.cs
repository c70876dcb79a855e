/*
 * Tracks a 0–100 combat intensity score and a landing-party health factor, and shows the score on
 * an optional label and progress bar. Game code reports damage, actions, weapon fire and aggro
 * through the AddIntensityVia methods and AddAggroDangerBonus. These tallies build up until
 * Update, every dataGatherTime seconds of scaled time, runs ProcessData to fold them into one
 * amount, which is then fed in gradually over the next interval. Each frame the score also decays,
 * and the decay speeds up the longer little is added or the party is out of combat. Other code
 * reads the results through the static instance set in Awake, and a tool window can stop Update
 * and write the values directly.
 */
using UnityEngine;

public class CombatIntensityAnalyzator : MonoBehaviour 
{
	private static CombatIntensityAnalyzator myInstance;
	public GameObject progressBarGO;
    public GameObject labelGO;
    UIProgressBar progressBar;
    UILabel label;

    public float healthCurveStart;
    public float healthCurveEnd;
    /// <summary>
    /// The default keys give a straight line from (0,0) to (1,1), so the health factor equals the
    /// share of health still alive.
    /// </summary>
    public AnimationCurve healthCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    private float timeLandingPartyDead = 0f;
    /// <summary>
    /// Seconds of unscaled time over which the health factor climbs back from 0 to full after the
    /// whole party has died.
    /// </summary>
    private float musicNormalAfterDeadTime = 2f;
    private float landingPartyCurrentHealth = 0f;
    private float landingPartyTotalHealth = 0f;

    float intensity = 0f;
    private float maxIntensity = 100f;
    private float intensityDecayPerSecond = 1.5f;
    private float intensityToBeAddedThisInterval = 0f;
    private float lastGatherStarted = 0f;
    private float dataGatherTime = 2f;
    
	private float relativeDmgAdded = 0f;
	private int actionCount = 0;
	private float weaponFireCount = 0;
    private float aggroDangerBonus = 0;

    private float decayFactor = 1f;

    public bool OverrideFromToolWindow;

    public static CombatIntensityAnalyzator instance
	{
		get
		{
			return myInstance;
		}
	}

    public float combatIntensityFactor
    {
        get
        {
            return intensity / maxIntensity;
        }
    }

    public float landingPartyHealthFactor
    {
        get
        {
            // With no crew health recorded, either because there is no crew or because no Update
            // has run yet, the factor is 1 instead of dividing by zero.
            if (landingPartyTotalHealth == 0)
            {
                return 1f;
            }

            return healthCurve.Evaluate(landingPartyCurrentHealth / landingPartyTotalHealth);
        }
    }

    public float combatIntensityOverride
    {
        set
        {
            // Writes a 0–1 fraction as intensity, so 0.25 gives 25; the value only stays put while
            // OverrideFromToolWindow stops Update from decaying and clamping it.
            intensity = value * maxIntensity;
        }
        get
        {
            return intensity / maxIntensity;
        }
    }

    public float healthIntensityOverride
    {
        set
        {
            // Scales the total from the last UpdateLandingPartyHealth call, so while that total is
            // 0 the factor stays 1.
            landingPartyCurrentHealth = value * landingPartyTotalHealth;
        }
        get
        {
            return landingPartyHealthFactor;
        }
    }

	public void AddIntensityViaRelativeDmg( float relativeDmg )
	{
		relativeDmgAdded += relativeDmg;
	}

	public void AddIntensityViaAction()
	{
		actionCount ++;
	}

	public void AddIntensityViaWeaponFire( float weaponFireRate )
	{
		// Slower weapons count more per shot: a rate of 2 adds 2, and a rate of 8 adds 0.5.
		weaponFireCount += 4f / weaponFireRate;
	}

    public void AddAggroDangerBonus(float bonus)
    {
        // Replaces the stored bonus instead of adding to it, so only the last bonus given in an
        // interval counts.
        aggroDangerBonus = bonus;
    }

	/// <summary>
	/// Example: 0.4 relative damage and 10 actions, with no fire or aggro, give 0.6 + 2 = 2.6. With
	/// two survivors this becomes 1.3, which is then capped so that intensity plus the amount
	/// cannot pass maxIntensity.
	/// </summary>
	private void ProcessData()
	{
		intensityToBeAddedThisInterval = 0f;
		
		intensityToBeAddedThisInterval += relativeDmgAdded * 1.5f;
		intensityToBeAddedThisInterval += actionCount / 5f;
		intensityToBeAddedThisInterval += weaponFireCount;
        intensityToBeAddedThisInterval += aggroDangerBonus;

        // Clears the tallies so each interval counts only what was reported since the previous
        // one.
        relativeDmgAdded = 0f;
		actionCount = 0;
		weaponFireCount = 0f;
        aggroDangerBonus = 0f;

        // Divides by the living squad size, so a fight with fewer survivors counts more per
        // member; a count of zero is treated as one.
        intensityToBeAddedThisInterval /= Mathf.Max(1, LandingPartyHandler.instance.aliveMembersCount);
   
        // The cap uses intensity as it is now, before this interval's decay and gain are applied.
        intensityToBeAddedThisInterval = Mathf.Clamp(intensityToBeAddedThisInterval, 0f, maxIntensity - intensity);
	}

    public void ResetIntensity()
    {
        intensity = 0;
    }
	
	private void Awake()
	{
		myInstance = this;
	}
	
	// Use this for initialization
	private void Start() 
	{
        progressBar = progressBarGO.GetComponent<UIProgressBar>();
        label = labelGO.GetComponent<UILabel>();

        if (label == null)
        {
            Debug.Log("label horror!");
        }

        lastGatherStarted = Time.time;
	}

    private void UpdateLandingPartyHealth()
    {
        landingPartyTotalHealth = 0f;
        landingPartyCurrentHealth = 0f;
        foreach (Character character in LandingPartyHandler.instance.crew)
        {
            landingPartyTotalHealth += character.actualStatics.TotalMaxHealth(false);

            if (!character.dead)
            {
                landingPartyCurrentHealth += character.actualStatics.health;
            }            
        }

        // Zero current health means every member is dead or there is no crew. Instead of staying
        // at 0, current health ramps back up: one second after death, with the 2-second window, it
        // is half the total.
        if (landingPartyCurrentHealth == 0f)
        {
            timeLandingPartyDead += Time.unscaledDeltaTime;
            if (timeLandingPartyDead > musicNormalAfterDeadTime)
            {
                timeLandingPartyDead = musicNormalAfterDeadTime;
            }

            landingPartyCurrentHealth = (timeLandingPartyDead / musicNormalAfterDeadTime) * landingPartyTotalHealth;
        }
        else
        {
            timeLandingPartyDead = 0f;
        }
    }

	// Update is called once per frame
	private void Update () 
	{
        if (OverrideFromToolWindow)
        {
            return;
        }

        // Gathering uses scaled time, while the decay and gain below use unscaled time.
        if (Time.time - lastGatherStarted > dataGatherTime)
		{
			ProcessData ();

			lastGatherStarted = Time.time;
		}

		// While the interval brought in almost nothing or the party is out of combat, the decay
		// multiplier grows by 0.4% per frame, reaching about 1.49 after 100 frames. Any real gain
		// during combat resets it to 1.
		if (intensityToBeAddedThisInterval <= 0.001f || !LandingPartyHandler.instance.party.inCombat)
		{
            decayFactor *= 1.004f;
		}
		else
		{
			decayFactor = 1f;
		}

        intensity -= intensityDecayPerSecond * decayFactor * Time.unscaledDeltaTime;

        if (LandingPartyHandler.instance.party.inCombat)
        {
            // The pending amount stays set for the whole interval, so adding it divided by
            // dataGatherTime per second delivers roughly the full amount over that interval.
            intensity += (intensityToBeAddedThisInterval / dataGatherTime) * Time.unscaledDeltaTime;
        }

        intensity = Mathf.Clamp (intensity, 0.0f, maxIntensity);

        UpdateLandingPartyHealth();

        if (label != null)
        {
            // For example, an intensity of 42.25 is shown as 42.250 followed by 42%.
            label.text = intensity.ToString("N3") + "  (" + ((combatIntensityFactor) * 100).ToString("N0") + "%)";
        }

        if (progressBar != null)
        {
            progressBar.value = combatIntensityFactor;
        }
	}
}
