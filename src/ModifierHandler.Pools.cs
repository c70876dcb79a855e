/*
 * Builds per-item-type weighted pools of prefix, suffix and quality modifier templates on a
 * MonoBehaviour singleton, and hands out modifiers from them. Awake allocates one WeightedList per
 * item type for each pool, creates the shared empty modifier, then calls CreatePrefixes and
 * CreateSuffixes. The random prefix and suffix methods clone a template bound to the item and
 * retry until ValidateModifier accepts it, falling back to the empty modifier when the retry
 * counter runs out. GetModifier instead looks a template up by name in the modifiers dictionary.
 * The class also holds several string arrays of name words.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class ModifierHandler : MonoBehaviour {
	
	/// <summary>
	/// Returns myInstance, which stays null until some ModifierHandler has run Awake.
	/// </summary>
	public static ModifierHandler instance {
		get{
			return myInstance;
		}
	}
	
	void Awake() {
		// Only the first handler to wake becomes the instance; any later one still builds its own
		// pools, but instance never points to it.
		if(myInstance == null) {
			myInstance = this;
		}
		// numTypes serves as the count, so every pool array has one slot for each type value below
		// it, indexed by (int)item.type.
		int itemTypeCount = (int)InventoryItem.Type.numTypes;
		prefixTemplateList = new WeightedList<ItemModifier>[itemTypeCount];
		suffixTemplateList = new WeightedList<ItemModifier>[itemTypeCount];
		qualityTemplateList = new WeightedList<ItemModifier>[itemTypeCount];
		modifiers = new Dictionary<string, ItemModifier>();
		
		for(int x = 0; x < itemTypeCount; x++) {
			prefixTemplateList[x] = new WeightedList<ItemModifier>();
		}
		for(int x = 0; x < itemTypeCount; x++) {
			suffixTemplateList[x] = new WeightedList<ItemModifier>();
		}
		for(int x = 0; x < itemTypeCount; x++) {
			qualityTemplateList[x] = new WeightedList<ItemModifier>();
		}
		
		// A single shared modifier with an empty name and all four numbers zero, handed out
		// directly by the random methods rather than cloned.
		pEmptyModifier = new ItemModifier(string.Empty, 0, 0, 0, 0);

		// Runs only after the three pool arrays, their lists and the modifiers dictionary all
		// exist.
		CreatePrefixes();
		CreateSuffixes();
	}
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Each attempt picks a weighted random template for the item's type and clones it onto the
	/// item. The loop stops on the first clone ValidateModifier accepts or when safteyNet reaches
	/// 20. For example, if the third try validates, safteyNet is 3 and that clone is returned.
	/// </summary>
	public ItemModifier RandomPrefixModifier(InventoryItem item, int iLvl, bool allowNegativeModifiers = true) {
		ItemModifier chosenModifier;
		int safteyNet = 0;
		do {
            chosenModifier = prefixTemplateList[(int)item.type].GetRandom().Clone(item);
            safteyNet++;
        } while (!ValidateModifier(item, chosenModifier, allowNegativeModifiers) && safteyNet < 20);

        // Every stat-modifying sub-modifier of the final clone is cast to OnEquipModifier and
        // given the item as its parent. This runs before the fallback check, so it also touches a
        // clone that is then discarded.
        foreach (ItemSubModifier iSM in chosenModifier.onEquipModifiers) {
            if (iSM.statModifying) {
                OnEquipModifier oEM = (OnEquipModifier)iSM;
                oEM.SetParentItem(item);
            }
        }

        // Once the counter has reached 20, the result is replaced by the shared emptyModifier
        // regardless of the last clone.
        if (safteyNet >= 20) {
            chosenModifier = emptyModifier;
        }
		return chosenModifier;
	}
	
	/// <summary>
	/// Same retry, parent-binding and fallback flow as RandomPrefixModifier, drawing from
	/// suffixTemplateList instead.
	/// </summary>
	public ItemModifier RandomSuffixModifier(InventoryItem item, int iLvl, bool allowNegativeModifiers = true) {
		ItemModifier chosenModifier;
		int safteyNet = 0;
		do {
            chosenModifier = suffixTemplateList[(int)item.type].GetRandom().Clone(item);
            safteyNet++;
        } while (!ValidateModifier(item, chosenModifier, allowNegativeModifiers) && safteyNet < 20);

        foreach (ItemSubModifier iSM in chosenModifier.onEquipModifiers) {
            if (iSM.statModifying) {
                OnEquipModifier oEM = (OnEquipModifier)iSM;
                oEM.SetParentItem(item);
            }
        }

        if (safteyNet >= 20) {
            chosenModifier = emptyModifier;
        }
		return chosenModifier;
	}
	
	/// <summary>
	/// Returns the weighted-random template object itself, with no clone, no parent item and no
	/// validation.
	/// </summary>
	public ItemModifier RandomQualityModifier(InventoryItem.Type type) {
		return qualityTemplateList[(int)type].GetRandom();
	}
	
	/// <summary>
	/// Known names return a clone bound to parentItem. Unknown names fall back to the entry stored
	/// under the empty-string key, and that lookup throws KeyNotFoundException if no such entry was
	/// added.
	/// </summary>
	public ItemModifier GetModifier(string name, InventoryItem parentItem) {
        if (modifiers.ContainsKey(name)) {
            return modifiers[name].Clone(parentItem);
        } else {
            return modifiers[string.Empty].Clone(parentItem);
        }
	}
	
	/// <summary>
	/// Word pools for composing item names, each a flat array of plain strings; some arrays repeat
	/// a word, such as "Front" in the armor list.
	/// </summary>
	private string[] ultimateNames = {"Reckoning", "Abodemenet", "Abraidment", "Judgement",
		"Verdict", "Epiphany", "Law", "Axiom", "Thesis", "Proof", "Answer", "Review",
		"Command", "Directive", "Ukase", "Solution", "Purpose", "Result", "Explanation",
		"Statement", "Illumination", "Union", "Order", "Balancer", "Equinimity", "Reason",
		"End", "Beginning", "Conclusion", "Outcome", "Concept", "Form", "Signifigance",
		"Testament", "Truth", "Limit", "Substance", "Acceptance", "Thing", "Force", "Core",
		"Mass", "Origin", "Amplitude", "Extent", "Totality", "System", "Source", "Foundation",
		"Rudiment", "Point", "Increase", "Upgrade", "Journey", "Triumph", "Plan", "Support", 
		"Dominance", "Edge", "Sovereignty", "Supremacy", "Superiority", "Authority",
		"Erasement", "Annulment", "Maximum"};
	
	private string[] legendaryBaseNames = {"Postulation", "Hypothesis", "Prediction", "Answer",
		"Estimation", "Prognosis", "Realization", "Apprehension", "Resolution", "Proclamation",
		"Rumination", "Musing", "Reflections", "Pondering", "Echo", "Rebuttal", "Riposte",
		"Sign", "Eludication", "Exposition", "Iterpretation", "Vivification", "Definition",
		"Determination", "Resolve", "Principle", "Conviction", "Promise", "Guess", "Understanding",
		"Design", "Belief", "Approximation", "Essence", "Intention", "Unravelling", "Proposition",
		"Proposal", "Decision", "Doctrine", "Reply", "Defence", "Witness", "Bottom Line", "Consideration",
		"Means", "Prospects", "Rise", "Instrument", "Method", "Arrogance", "Assumption", "Confidence",
		"Gospel", "Dogma", "Glory", "Liturgy", "Dignity", "Grandeur", "Renown", "Honor"};
		
	/// <summary>
	/// Descriptive words, some with a leading "The", kept apart from the per-category base nouns
	/// below.
	/// </summary>
	private string[] artifactPrefixes = {"Ancient", "Archaic", "Timeworn", "Artificial",
		"Corrective", "Lunatic's", "The Red", "The Yellow", "The Blue", "The Neon", "Hard", "Soft",
		"Autonomous", "Despotic", "Abditive", "Alluring",
		"Peculiar", "Primeval", "Brilliant", "Splendid", "The Remarkable", "The Marvelous",
		"The Magnificent", "Triumphant", "Majestic", "The Famed", "The Celebrated", "The Exalted",
		"Terrible", "Dark", "Gloomy", "Horrible",
		"Infamous", "Insignificant", "Obscure", "Offensive", "Typical", "Ugly",
		"Stupid", "Unpleasant", "Sensational", "Universal", "Tragic", "Symmetrical",
		"Foxy", "Exquisite", "The Meat", "Unspeakable",
		"Pulsating", "Vibrating", "Penetrating", "Violating", "Deadly", "Snarling", "Liberating",
		"The Last", "Raging", "Flashy", "Arduous", "Avenging", "Sublime", "Fluffy", "Glimmering",
		"Agleam", "Inscrutable", "Radical", "Sick", "Deviated", "Master", "Mystic" };
		
	private string[] artifactWeaponBaseNames = {"Thorn", "Nail", "Pain", "Ruin", "Scourge",
		"Plague", "Disaster", "Calamity", "Blight", "Affliction",
		"Torment", "Adversity", "Anguish", "Misery", "Ordeal",
		"Helper", "Cleaner", "Eraser", "Hurt", "Grief", "Sorrow", "Heartbreak", "Concern", "Persecution",
		"Stick", "Rod", "Pipe", "Enforcer", "Oppressor", "Menace", "Teaser", "Hose", "Mouth", 
		"Agony", "Doom", "Annihilation", "Judgement", "Karma",
		"Wonder", "Hand" };
		
	private string[] artifactArmorBaseNames = {"Casket", "Chamber", "Cradle", "Chest", "Breast", "Center",
		"Naennir", "Front", "Bunker", "Safe", "Thorax",
		"Heart", "Shell", "Surface", "Burden", "Hub", "Kernel",
		"Suit", "Outfit", "Threads", "Costume", "Ensemble", "Garb",
		"Pride", "Posture", "Muscles", "Bones", "Tendons", "Nerves", "Skin", "Stance", "Disposition", "Bearing",
		"Front", "Hull", "Fortress", "Security", "Shelter", "Aegis", "Membrane" };
		
	private string[] artifactHelmetBaseNames = {"Bucket", "Crown", "Coronet", "Ark", 
		"Jar", "Topper", "Cover", "Glare", "Pout",
		"Sulk", "Gloat", "Glare", "Frown", "Grin", 
		"Smile", "Smirk", "Snort", "Chuckle", "Sneer", "Remark", 
		"Headset", "Face", "Visage", "Peak", "Mind", "Brain",
		"Roof", "Cloud", "Lid", "Grimace", "Grin", 
		"Semblance", "Crown", "Diadem", "Wreath", "Facade", "Guise",
		"Stare", "Attic", "Scalp", "Dome", "Capitulum", "Thinker", "Think Tank",
		"Nay", "Ken"};
		
	private string[] artifactToolBaseNames = {"Theorem", "Apparatus", "Appliance", "Contraption", "Convenience", "Instrument", "Invention",  
		"Machine", "Mechanism", "Device", "Accoutrement", "Paraphernalia", "Gizmo", "Gadget", "Invention", "Component", "Supplement", "Feature",
		"Module", "Detail", "Operator", "Box", "Technique", "Approach", "Adjustment", "System", "Assembly", "Arrangement", "Figure" };
		
	/// <summary>
	/// Returns the same object on every call, so any change made through it is seen by every holder
	/// of the empty modifier.
	/// </summary>
	public ItemModifier emptyModifier {
		get { return pEmptyModifier; }
	}
	
}
