/*
 * Stores a model's name and group tags. It derives two things from the order of those tags: a
 * primary group chosen from a fixed set of names, and a faction resolved through
 * Ship.GetFactionByName.
 */
using UnityEngine;

public class ModelInfo : MonoBehaviour
{
	public string modelName;
	public string[] modelGroups;

    public string GetEntityPrimaryGroup()
    {
        // The order of the tags decides the result: the first tag equal to any listed name wins,
        // so tags {"glorious", "cyborg"} return "glorious". Null means no tag matched.
        foreach (var s in modelGroups)
        {
            if (s == "cyborg") { return s; };
            if (s == "pacifier") { return s; };
            if (s == "imperium") { return s; };
            if (s == "desert_native") { return s; };
            if (s == "forest_native") { return s; };

            if (s == "snow_native") { return s; };
            if (s == "trychfilian") { return s; };
            if (s == "glorious") { return s; };
        }
        return null;
    }

    public Faction GetEntityFaction()
    {
        // Returns the first tag that maps to a faction other than Faction.none; returns
        // Faction.none when none do.
        foreach (var s in modelGroups)
        {
            Faction f = Ship.GetFactionByName(s);
            if (f != Faction.none) return f;
        }
        return Faction.none;
    }
}
