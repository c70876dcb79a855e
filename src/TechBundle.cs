using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Groups one primary technology with its secondary technologies on the tech tree screen.
/// Initialize binds each UITechnology to its tech by ID, routes hover and click events to
/// ScienceLabScreen, and sets the starting states. Refresh and SetAvailable then recompute the
/// secondary states from the primary's state, the achieved flags and the requirements selected in
/// UITechTree. Bundles sort by Tier through CompareTo.
/// </summary>
public class TechBundle : MonoBehaviour, IComparable {
	
	public enum BundleClasses
	{
		Generic = 0,
		Vanguard,
		Medic,
		Marine,
		Engineer,
		Scout
	};

	public BundleClasses BundleClass;
	public UISprite InactiveSprite;
	public UISprite ActiveSprite;
	public UISprite classIcon;
	public UITechnology PrimaryTech;
	public int Tier = 1;
	public List<UITechnology> SecondaryTechs = new List<UITechnology>();
	
	/// <summary>
	/// Orders bundles by ascending Tier; obj must be a TechBundle.
	/// </summary>
	public int CompareTo(object obj) {
		var other = obj as TechBundle;
		if (other.Tier < Tier) return 1;
		if (other.Tier > Tier) return -1;
		return 0;
	}

	/// <summary>
	/// Counts the primary and each secondary in the Selected state, so the result ranges from 0 to
	/// SecondaryTechs.Count + 1.
	/// </summary>
	public int NumSelected
	{
		get {
			int numSelected = 0;
			if (PrimaryTech.State == UITechnology.UIStates.Selected)
				numSelected++;

			foreach (var minor in SecondaryTechs) {
				if (minor.State == UITechnology.UIStates.Selected)
					numSelected++;
			}

			return numSelected;
		}
	}

	public int NumSelectedMinor
	{
		get {
			int numSelected = 0;

			foreach (var minor in SecondaryTechs) {
				if (minor.State == UITechnology.UIStates.Selected)
					numSelected++;
			}
			
			return numSelected;
		}
	}

	public bool Selected
	{
		get {
			return PrimaryTech.State == UITechnology.UIStates.Selected;
		}
	}

	public void Initialize()
	{
		PrimaryTech.tech = TechTree.local.getTechByID[PrimaryTech.TechIndex];
		PrimaryTech.OnMouseHover = OnHover;
		PrimaryTech.OnMouseClick = OnClick;
		PrimaryTech.SetState(UITechnology.UIStates.Unavailable);

		// A tier-1 primary starts Available only when the total level is zero; an achieved tech
		// overrides this to Selected just below.
		if (Tier == 1 && TechTree.local.NewTotalLevel == 0)
		{
			PrimaryTech.SetState (UITechnology.UIStates.Available);
		}

		if (PrimaryTech.tech!= null && PrimaryTech.tech.achieved)
		{
			PrimaryTech.SetState(UITechnology.UIStates.Selected);
		}

		foreach(UITechnology minor in SecondaryTechs)
		{
			minor.OnMouseHover = OnHover;
			minor.OnMouseClick = OnClick;

			minor.tech = TechTree.local.getTechByID[minor.TechIndex];

			if (minor.tech != null)
			{
				if (minor.tech.achieved)
				{
					minor.SetState(UITechnology.UIStates.Selected);
				}
				else
				{
					// Skill does not have a tech requirement, it's automatically available
					if (PrimaryTech.State == UITechnology.UIStates.Selected && (minor.techRequirement < 0 || MonoSingleton<UITechTree>.instance.IDSelected(minor.techRequirement)))
					{
						minor.SetState(UITechnology.UIStates.Available);
					}
					else
					{
						minor.SetState(UITechnology.UIStates.Unavailable);
					}
				}
				
			}
			else
			{
				minor.SetState(UITechnology.UIStates.Unavailable);
			}
		}
	}

	/// <summary>
	/// Achieved secondaries become Selected. With a selected primary, the rest become Available
	/// when makeAvailable is set, and then those with a positive requirement are set Unavailable or
	/// Available by whether UITechTree has that ID selected. Without a selected primary, every
	/// non-achieved secondary is Unavailable.
	/// </summary>
	public void Refresh(bool makeAvailable = true)
	{
		foreach(UITechnology minor in SecondaryTechs)
		{
			if (minor.tech != null && minor.tech.achieved)
			{
				minor.SetState(UITechnology.UIStates.Selected);
			}
			else if (PrimaryTech.State == UITechnology.UIStates.Selected)
			{	
				// Make it available because the primary tech was chosen.
				if (minor.State != UITechnology.UIStates.Selected && makeAvailable)
				{
						minor.SetState (UITechnology.UIStates.Available);
				}

				if (minor.techRequirement > 0 && minor.State != UITechnology.UIStates.Selected)
				{
					if (!MonoSingleton<UITechTree>.instance.IDSelected(minor.techRequirement))
					{
						minor.SetState(UITechnology.UIStates.Unavailable);
					}
					else
					{
						var oldState = minor.State;
						minor.SetState(UITechnology.UIStates.Available);
						// Flashes only a secondary that has just become reachable, not one that
						// was already Available.
						if (oldState == UITechnology.UIStates.Unavailable)
						{
							minor.Flash (true);
						}
					}
				}
			}
			else
			{
				minor.SetState(UITechnology.UIStates.Unavailable);
			}
		}

	}
	/// <summary>
	/// An achieved primary keeps its state and only refreshes the secondaries; otherwise the
	/// primary follows the available flag before the secondaries are recomputed.
	/// </summary>
	public void SetAvailable(bool available)
	{
		if (PrimaryTech.tech!= null && PrimaryTech.tech.achieved)
		{
			Refresh();
			return;
		}

		if (!available)
		{
			PrimaryTech.SetState(UITechnology.UIStates.Unavailable);
			Refresh();
		}
		else
		{
			PrimaryTech.SetState(UITechnology.UIStates.Available);
			Refresh();
		}
	}

	/// <summary>
	/// Coroutine that waits 0.15 seconds, then flashes each secondary in list order, 0.15 seconds
	/// apart.
	/// </summary>
	public System.Collections.IEnumerator FlashMinors()
	{
		int minorIndex = 0;
		yield return new WaitForSeconds(0.15f);
		while (minorIndex < SecondaryTechs.Count)
		{
			SecondaryTechs[minorIndex++].Flash(true);
			yield return new WaitForSeconds(0.15f);
		}
	}

	public void OnHover(UITechnology tech, bool over)
	{
		ScienceLabScreen.instance.OnMouseHoverOverTechnology(tech, over);
	}

	public void OnClick(UITechnology tech, bool down)
	{
		ScienceLabScreen.instance.OnMouseClickTechnology(tech, down);
	}
}
