/*
 * A design helper that holds a catalogue of 65 enemy behaviour ideas, each a translated name and
 * description. When the B key is released, it logs three random picks to the console. The list is
 * filled in Start and read only in Update, which Unity calls after Start, so a draw never sees an
 * empty list. Nothing in the class acts on an enemy; the ideas exist only as text.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// enemy ai planning helper class
/// </summary>
public class EnemyPlanner : MonoBehaviour
{
    /// <summary>
    /// An immutable pair of name and description: both are set once in the constructor and exposed
    /// through read-only properties.
    /// </summary>
    class EnemyPatternIdea
    {
        protected string patternName;
        protected string patternDescription;

        public EnemyPatternIdea(string name, string desc)
        {
            patternName = name;
            patternDescription = desc;
        }

        public string name { get { return patternName; } }
        public string description { get { return patternDescription; } }
    }

    /// <summary>
    /// The number of ideas drawn per key press, which is also the length of chosenPatterns.
    /// </summary>
    const int numPatterns = 3;
    /// <summary>
    /// The full catalogue; each entry is equally likely to be drawn.
    /// </summary>
    private List<EnemyPatternIdea> patterns;
    /// <summary>
    /// This array is replaced on every press, so only the latest draw is kept.
    /// </summary>
    private EnemyPatternIdea[] chosenPatterns;

    void Start()
    {
        patterns = new List<EnemyPatternIdea>();
        // Names and descriptions are looked up by their English originals. Each logged line shows
        // whatever the translation lookup returns for the active language.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Stomper"), Language.GetTranslationByOriginal("no target, hops around damaging dudes which get hit.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Mimic"), Language.GetTranslationByOriginal("copies target movement and shooting patterns.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Doppelganger"), Language.GetTranslationByOriginal("Copies target's looks.")));
        // The five-second recovery window exists only in this text; no timer in this class
        // enforces it.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Turtle"), Language.GetTranslationByOriginal("Hides itself into an invulnerable shell when it gets damaged. Becomes vulnerable again if not damaged for 5s.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Exploding"), Language.GetTranslationByOriginal("explodes upon death.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Suiciding"), Language.GetTranslationByOriginal("low hp, tries to desperately die.")));
        // These four spawner ideas differ only in what triggers the spawn: death, an action,
        // simply being alive, or being hit.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Corpse Spawner"), Language.GetTranslationByOriginal("spawns child enemies when dead.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Active Spawner"), Language.GetTranslationByOriginal("spawns child enemies through actions.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Passive Spawner"), Language.GetTranslationByOriginal("spawns child enemies just by being alive.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Hit Spawner"), Language.GetTranslationByOriginal("spawns enemies when being hit.")));
        // Spiky and Proximity damage both deal damage without an attack; one reacts to hits, the
        // other to distance.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Spiky"), Language.GetTranslationByOriginal("does damage when being hit.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Proximity damage"), Language.GetTranslationByOriginal("does damage when character is near it.")));
        // Charger, Beamer and Arc projectile cover movement and ranged attacks. Like every entry,
        // they are only logged and never applied.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Charger"), Language.GetTranslationByOriginal("sprints towards target with high speed.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Beamer"), Language.GetTranslationByOriginal("shoots beam that pierces characters in a straight line.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Arc projectile"), Language.GetTranslationByOriginal("shoots a projectile in an arc.")));
        // Growth, Growth spawner and Damage Growth split on damage: the first two act when the
        // enemy is not hit, the last when it is hit.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Growth"), Language.GetTranslationByOriginal("grows if not hit and eventually mutates.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Growth spawner"), Language.GetTranslationByOriginal("eventually spawns enemies if not damaged in certain period of time.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Damage Growth"), Language.GetTranslationByOriginal("grows / mutates if being hit.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Death mutation"), Language.GetTranslationByOriginal("when killed, changes form (= two stage enemy).")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Face Invulnerability"), Language.GetTranslationByOriginal("Only hittable from behind.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Wall climber"), Language.GetTranslationByOriginal("moves in a certain pattern on the back wall.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Group mutator"), Language.GetTranslationByOriginal("If enough smaller enemies combine a bigger more powerful enemy will appear.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Threat variation"), Language.GetTranslationByOriginal("attacks some other target than the most threatening.")));
        // Blind and Blind Walker differ only in movement; neither targets characters.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Blind"), Language.GetTranslationByOriginal("stationary, does not target characters.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Blind Walker"), Language.GetTranslationByOriginal("walks but does not target enemies.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Burrower"), Language.GetTranslationByOriginal("can dig itself underground to hide.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Timid"), Language.GetTranslationByOriginal("tries to run away from aggressive characters.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Body Part Thrower"), Language.GetTranslationByOriginal("throws a body part at the target.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Event Ghost"), Language.GetTranslationByOriginal("invulnerable entity which dies only when the current event is completed.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Stealt"), Language.GetTranslationByOriginal("can cloak itself invisible.")));
        // Four healing ideas follow: resurrection, heal over time, an area pulse and a single
        // target.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Resurrector"), Language.GetTranslationByOriginal("resurrects friendly characters.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("HoT Healer"), Language.GetTranslationByOriginal("adds hots to friendly characters.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("AoE healer"), Language.GetTranslationByOriginal("heals nearby enemies in one big pulse or faster smaller one. Can be passive or active.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Direct healer"), Language.GetTranslationByOriginal("heals single target.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Health link"), Language.GetTranslationByOriginal("the health of two characters are linked (friendly or non friendly).")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Health Leech"), Language.GetTranslationByOriginal("leeches health when hitting target or when being hit.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Interrupter"), Language.GetTranslationByOriginal("interrupts tool usages or reloading.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Hotspot Entity"), Language.GetTranslationByOriginal("Has a targettable hotspot entity and linked invulnerable entity parts. Only hotspot can be killed.")));
        // The slash-separated name is one lookup key, so its translation entry must match the
        // whole string exactly.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Toxic/fiery/radioactive pool"), Language.GetTranslationByOriginal("entity spawns areas on the ground which damage or slow characters who walk over it.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Parasite"), Language.GetTranslationByOriginal("attaches itself to the target.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Proximity rager"), Language.GetTranslationByOriginal("the closer a character is to it, the more aggressive and faster it becomes.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Corpse eater"), Language.GetTranslationByOriginal("gains health or growth by eating corpses.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Corpse implantter"), Language.GetTranslationByOriginal("implants corpses with eggs which act as new entities.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Bullet time"), Language.GetTranslationByOriginal("can stop bullets & projectiles in the air.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Shielder"), Language.GetTranslationByOriginal("has kinetic, prolate or dome shield.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Smoke bomb"), Language.GetTranslationByOriginal("has an ability to spawn a cloud of smoke losing the line of sight from other side of the smoke cloud.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Insane Rager"), Language.GetTranslationByOriginal("kills friendly characters and gets more powerful, swaps target erratically.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Flying"), Language.GetTranslationByOriginal("character has ability fly, periodically or constantly.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Highly Armored"), Language.GetTranslationByOriginal("physical damage mitigation very high.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Reflective"), Language.GetTranslationByOriginal("reflects energy weapon damage.")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Mind controller"), Language.GetTranslationByOriginal("gains control of the target character (psychological debuff)")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Bloodlust"), Language.GetTranslationByOriginal("buffs nearby enemies to be more aggressive (speed, hit rating, crit rating)")));
        // The immunity and resistance entries share one description string, so a single
        // translation covers all eleven of them.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Stun Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Fear Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Panic Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Cripple Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("AoE Damage Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Neurologic Effect Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Psychologic Effect Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Weapon Effect Immunity"), Language.GetTranslationByOriginal("self explanatory")));
        // This is the only description not passed through translation; it is System.String.Empty
        // as written.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Taunt Immunity"), System.String.Empty));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Fire resistance"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Corrosion resistance"), Language.GetTranslationByOriginal("self explanatory")));
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Radiation resistance"), Language.GetTranslationByOriginal("self explanatory")));
        // This is the last of 65 entries. Adding or removing entries changes each draw's odds,
        // which are now 1 in 65.
        patterns.Add(new EnemyPatternIdea(Language.GetTranslationByOriginal("Mount"), Language.GetTranslationByOriginal("Can be mounted by other beings.")));
    }

    void Update()
    {
        // GetKeyUp fires once, on the frame the key is released, so holding B down triggers only
        // one draw.
        if(Input.GetKeyUp(KeyCode.B))
        {
            chosenPatterns = new EnemyPatternIdea[numPatterns];
            for(int i = 0; i < numPatterns; i++)
            {
                // Draws are independent and made with replacement, so the same idea can appear
                // twice. The chance that all three differ is 64/65 × 63/65 ≈ 0.954.
                chosenPatterns[i] = patterns[Random.Range(0, patterns.Count)];
            }

            // Logging starts only after every slot is filled, so the three lines appear together.
            for(int i = 0; i < numPatterns; i++)
            {
                // Each line reads as the name, then " -- ", then the description.
                Debug.Log(chosenPatterns[i].name + " -- " + chosenPatterns[i].description);
            }
        }
    }
}
