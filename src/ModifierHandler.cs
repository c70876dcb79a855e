/*
 * Holds weighted prefix, suffix and quality modifier pools and a string-keyed modifier table for
 * this component.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ModifierHandler : MonoBehaviour 
{
	public WeightedList<ItemModifier>[] prefixTemplateList;
	public WeightedList<ItemModifier>[] suffixTemplateList;
	public WeightedList<ItemModifier>[] qualityTemplateList;
	public Dictionary<string, ItemModifier> modifiers;
	
	/// <summary>
	/// Static, so every ModifierHandler shares this one reference.
	/// </summary>
	static ModifierHandler myInstance;
	ItemModifier pEmptyModifier;
}
