/*
 * Holds one float standing per faction in an eight-slot array indexed by the faction's integer
 * value. It also keeps one static table per faction, which Initialize fills in and
 * GetTableForFaction looks up. Each default table gives its own faction the maximum standing and
 * every other faction 0, so IsFriendlyToFaction is true only toward itself until the values
 * change.
 */
using UnityEngine;

/* Stores reputation from each faction and keeps track on how we're doing.*/
public class ReputationTable {
  /// <summary>
  /// int.MaxValue stored as a float, about 2.147e9.
  /// </summary>
  const float maxReputation = int.MaxValue;

  public static ReputationTable player;
  public static ReputationTable native;
  public static ReputationTable cyborg;
  public static ReputationTable imperium;
  public static ReputationTable pacifier;
  public static ReputationTable glorious;
  public static ReputationTable trychfilian;
  public static ReputationTable primordial;

  private float[] reputation;

  public ReputationTable(
      float player = 0f,
      float native = 0f,
      float cyborg = 0f,
      float imperium = 0f,
      float pacifier = 0f,
      float glorious = 0f,
      float trychfilian = 0f,
      float primordial = 0f) {

    // The indexer needs each Faction value to cast to 0–7, otherwise the array access throws
    // IndexOutOfRangeException.
    reputation = new float[8];

    // give faction reputation
    this[Faction.player] = player;
    // Faction.none holds the native standing.
    this[Faction.none] = native;
    this[Faction.cyborg] = cyborg;
    this[Faction.imperium] = imperium;
    this[Faction.pacifier] = pacifier;
    this[Faction.glorious] = glorious;
    this[Faction.trychfilian] = trychfilian;
    this[Faction.primordial] = primordial;
  }

  // create clone
  public ReputationTable Clone() {
    // Copies the eight values into a new array, so later changes to the clone leave this table
    // untouched.
    ReputationTable table = new ReputationTable(
      this[Faction.player],
      this[Faction.none],
      this[Faction.cyborg],
      this[Faction.imperium],
      this[Faction.pacifier],
      this[Faction.glorious],
      this[Faction.trychfilian],
      this[Faction.primordial]
    );

    return table;
  }

  // get reputation
  public float this[Faction faction] {
    get {
      return reputation[(int)faction];
    }

    set {
      reputation[(int)faction] = value;
    }
  }

  // return if our faction standing is over 0
  public bool IsFriendlyToFaction(Faction faction) {
    // Strictly above zero: a standing of exactly 0 counts as not friendly.
    if (this[faction] > 0f) {
      return true;
    }

    return false;
  }

  public static void Initialize() {
    // Local faction defaults
    player = new ReputationTable(player: maxReputation);
    native = new ReputationTable(native: maxReputation);
    cyborg = new ReputationTable(cyborg: maxReputation);
    imperium = new ReputationTable(imperium: maxReputation);
    pacifier = new ReputationTable(pacifier: maxReputation);
    glorious = new ReputationTable(glorious: maxReputation);
    trychfilian = new ReputationTable(trychfilian: maxReputation);
    primordial = new ReputationTable(primordial: maxReputation);
  }

  public static ReputationTable GetTableForFaction(Faction faction) {
    switch (faction) {
    case Faction.none:
      return native;
    case Faction.player:
      return player;
    case Faction.cyborg:
      return cyborg;
    case Faction.imperium:
      return imperium;
    case Faction.pacifier:
      return pacifier;
    case Faction.glorious:
      return glorious;
    case Faction.trychfilian:
      return trychfilian;
    case Faction.primordial:
      return primordial;
    }

    // Any other faction gives null, and so does every faction before Initialize has run.
    return null;
  }


}
