/*
 * Holds every tech bundle of the science lab and decides which bundles the player may pick.
 * Initialize must run once before the per-class queries. It sorts each bundle into a class list,
 * and the order of that list sets the class requirement. Availability combines ScienceLabScreen's
 * temporary tech level, the picks within the bundle's tier and the picks earlier in its class
 * list. ResetBundles and RefreshBundles push the result into each bundle.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITechTree : MonoSingleton<UITechTree>
{
	private bool initialized;

	public List<TechBundle> TechBundles = new List<TechBundle>();
	
	public List<TechBundle> GenericBundles = new List<TechBundle>();
	public List<TechBundle> VanguardBundles = new List<TechBundle>();
	public List<TechBundle> MedicBundles = new List<TechBundle>();
	public List<TechBundle> MarineBundles = new List<TechBundle>();
	public List<TechBundle> EngineerBundles = new List<TechBundle>();
	public List<TechBundle> ScoutBundles = new List<TechBundle>();

	public UITechTree() {}

	public void Initialize()
	{
		// Guarded so that repeated calls do not add bundles to the class lists twice.
		if(initialized) return;

		foreach(TechBundle bundle in TechBundles)
		{
			bundle.Initialize();

			switch(bundle.BundleClass)
			{
				case TechBundle.BundleClasses.Generic: GenericBundles.Add(bundle); break;
				case TechBundle.BundleClasses.Engineer: EngineerBundles.Add(bundle); break;
				case TechBundle.BundleClasses.Marine: MarineBundles.Add(bundle); break;
				case TechBundle.BundleClasses.Medic: MedicBundles.Add(bundle); break;
				case TechBundle.BundleClasses.Scout: ScoutBundles.Add(bundle); break;
				case TechBundle.BundleClasses.Vanguard: VanguardBundles.Add(bundle); break;
			}
		}

		// Sorting uses the bundles' own ordering; RemainingBundleClassRequirement measures a
		// bundle's index in these lists.
		GenericBundles.Sort();
		EngineerBundles.Sort();
		MarineBundles.Sort();
		MedicBundles.Sort();
		ScoutBundles.Sort();
		VanguardBundles.Sort();

		initialized = true;
	}

	public int GetNumSelected(TechBundle.BundleClasses bundleClass)
	{
		List<TechBundle> bundleList = GetBundleList(bundleClass);
		int numSelected = 0;

		foreach(TechBundle bundle in bundleList)
		{
			// Counts only bundles whose primary tech is selected.
			if(bundle.PrimaryTech.State == UITechnology.UIStates.Selected) numSelected++;
		}

		return numSelected;
	}

	/// <summary>
	/// Any exception from the lookup is logged and treated as not selected. An ID with no matching
	/// UI technology also gives false.
	/// </summary>
	public bool IDSelected(int id)
	{
		UITechnology tech=null;
		try {
			tech = GetUITechnology(TechTree.local.getTechByID[id]);
		}
		catch {
			Debug.LogError("ID ei dictissä: "+id);
		}
		return tech != null && tech.State == UITechnology.UIStates.Selected;
	}

	/// <summary>
	/// With minor set, sums the minor picks of every bundle in the list, selected or not; otherwise
	/// counts the selected bundles.
	/// </summary>
	public int GetNumSelected(List<TechBundle> bundles, bool minor=false)
	{
		int numSelected = 0;

		foreach(TechBundle bundle in bundles)
		{
			if(minor)
			{
				numSelected += bundle.NumSelectedMinor;
				continue;
			}

			if(bundle.Selected) numSelected++;
		}

		return numSelected;
	}

	/// <summary>
	/// Returns 10000 when no bundle in the list is selected, so a tier with no picks passes the
	/// minor check in IsAvailable.
	/// </summary>
	public int GetMinAmountOfSelectedMinor(List<TechBundle> bundles)
	{
		int minAmount = 10000;

		foreach(TechBundle bundle in bundles)
		{
			if(bundle.Selected)
			minAmount = Mathf.Min(minAmount, bundle.NumSelectedMinor);
		}

		return minAmount;
	}

	public List<TechBundle> GetBundles(int tier)
	{
		List<TechBundle> bundles = new List<TechBundle>();

		foreach(TechBundle bundle in TechBundles)
		{
			if(bundle.Tier == tier) bundles.Add(bundle);
		}

		return bundles;
	}

	/// <summary>
	/// Tiers appear in the order first met, unsorted.
	/// </summary>
	public List<int> GetAllTiers()
	{
		List<int> tiers = new List<int>();

		foreach(TechBundle bundle in TechBundles)
		{
			if(!tiers.Contains(bundle.Tier)) tiers.Add(bundle.Tier);
		}

		return tiers;
	}

	public List<UITechnology> GetAllUITechnologies()
	{
		List<UITechnology> allTechs = new List<UITechnology>();

		foreach(TechBundle bundle in TechBundles)
		{
			allTechs.Add(bundle.PrimaryTech);
			allTechs.AddRange(bundle.SecondaryTechs);
		}

		return allTechs;
	}

	/// <summary>
	/// Returns the first primary or secondary tech that wraps the given technology, or null.
	/// </summary>
	public UITechnology GetUITechnology(Technology tech)
	{
		foreach(TechBundle bundle in TechBundles)
		{
			if(bundle.PrimaryTech.tech == tech) return bundle.PrimaryTech;
			foreach(UITechnology bundTech in bundle.SecondaryTechs)
			{
				if(bundTech.tech == tech) return bundTech;
			}
		}

		return null;
	}

	public int TotalSelected() {
		int totalSelected = 0;
		
		foreach(TechBundle bundle in TechBundles) {
			totalSelected += bundle.NumSelected;
		}
		
		return totalSelected;
	}
	
	private void SetTierMajorsAvailable(List<TechBundle> bundlesForTier, bool available)
	{
		foreach(TechBundle bundle in bundlesForTier)
		{
			if(!bundle.Selected) bundle.SetAvailable(available);
			else bundle.Refresh(false);
		}
	}

	/// <summary>
	/// After the bundles, the screen's temporary tech level is taken from the tree's new total, and
	/// the screen is redrawn.
	/// </summary>
	public void ResetBundles()
	{
		foreach(TechBundle bundle in TechBundles)
		{
			bundle.SetAvailable(false);
			bundle.SetAvailable(IsAvailable(bundle));
		}

		ScienceLabScreen.instance.TempTechLevel = TechTree.local.NewTotalLevel;
		ScienceLabScreen.instance.RefreshTechTreeUI();
		ScienceLabScreen.instance.OnResetButtonPressed();
	}

	/// <summary>
	/// Selected bundles are only refreshed; unselected ones get their availability recomputed.
	/// </summary>
	public void RefreshBundles()
	{
		int techLevel = ScienceLabScreen.instance.TempTechLevel;

		foreach(TechBundle bundle in TechBundles)
		{
			if(!bundle.Selected)
			{
				bundle.SetAvailable(IsAvailable(bundle));
				continue;
			}

			bundle.Refresh(false);
		}
	}

	public bool BundleClassRequirementMet(TechBundle bundle)
	{
		if(bundle.BundleClass==TechBundle.BundleClasses.Generic) {
			return true;
		}
		int rem = RemainingBundleClassRequirement(bundle);
		if(rem==0) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The first two bundles of a class list need no earlier picks; the bundle at position pos
	/// needs pos-2 selected bundles of its class. Example: the fourth bundle with one pick returns
	/// (4-2)-1 = 1. A bundle missing from its list has pos 0 and returns 0.
	/// </summary>
	public int RemainingBundleClassRequirement(TechBundle bundle)
	{
		if(bundle.BundleClass==TechBundle.BundleClasses.Generic) {
			return 0;
		}
		int selectedCount = GetNumSelected(bundle.BundleClass);
		int pos = GetBundleList(bundle.BundleClass).IndexOf(bundle)+1;
		if(pos==1 || pos==2) {
			return 0;
		} else {
			if(selectedCount < (pos-2)) {
				return (pos-2)-selectedCount;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// There are two ways to be available. Either the tier has fewer than two selected bundles and
	/// at least one minor pick, or the tech level reaches 6*(tier-1) and every selected bundle in
	/// the tier has a minor pick; tier 3, for example, needs level 12. In both cases the class
	/// requirement must also hold.
	/// </summary>
	private bool IsAvailable(TechBundle bundle)
	{
		int techLevel = ScienceLabScreen.instance.TempTechLevel;
		List<TechBundle> bundles = GetBundles(bundle.Tier);

		int numSelected = GetNumSelected(bundles);
		int numSelectedMinor = GetNumSelected(bundles, true);
		int neededHighestLevel = 6 * (bundle.Tier-1);
		int minSelectedMinor = GetMinAmountOfSelectedMinor(bundles);
		
		if(numSelected < 2 && numSelectedMinor > 0) {
			return BundleClassRequirementMet(bundle);
		}

		//if hightest level is over the level of previous tier and at least one other minor tech has been picked, this tech is available
		if(techLevel >= neededHighestLevel && minSelectedMinor >= 1) {
			return BundleClassRequirementMet(bundle);
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns null below the tier's level threshold. Otherwise returns the first selected bundle
	/// of the tier with no minor pick, which is what makes the level path of IsAvailable fail.
	/// </summary>
	public TechBundle GetBlockingBundle(TechBundle bundle)
	{
		if(ScienceLabScreen.instance.TempTechLevel < (6 * (bundle.Tier-1))) {
			return null;
		}
		
		List<TechBundle> bundles = GetBundles(bundle.Tier);
		
		foreach(TechBundle currentBundle in bundles) {
			if(currentBundle.Selected && currentBundle.NumSelectedMinor==0) {
				return currentBundle;
			}
		}
		
		return null;
	}
	
	public bool IsTierAvailable(int tier)
	{
		return false;
	}

	/// <summary>
	/// Returns null for a class that the switch does not handle.
	/// </summary>
	private List<TechBundle> GetBundleList(TechBundle.BundleClasses bundleClass)
	{
		List<TechBundle> bundleList = null;

		switch(bundleClass)
		{
			case TechBundle.BundleClasses.Generic: bundleList = GenericBundles; break;
			case TechBundle.BundleClasses.Engineer: bundleList = EngineerBundles; break;
			case TechBundle.BundleClasses.Marine: bundleList = MarineBundles; break;
			case TechBundle.BundleClasses.Medic: bundleList = MedicBundles; break;
			case TechBundle.BundleClasses.Scout: bundleList = ScoutBundles; break;
			case TechBundle.BundleClasses.Vanguard: bundleList = VanguardBundles; break;
		}

		return bundleList;
	}

	/// <summary>
	/// Returns the first bundle of the class with the given tier, or null.
	/// </summary>
	private TechBundle GetBundle(TechBundle.BundleClasses bundleClass, int tier)
	{
		List<TechBundle> bundles = GetBundleList(bundleClass);

		foreach(TechBundle bundle in bundles)
		{
			if(bundle.Tier == tier) return bundle;
		}

		return null;
	}
}
