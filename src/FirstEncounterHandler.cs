/*
 * Records, for each enemy encounter group, whether it has been met and on which planet. It keeps
 * one set for local play and one for multiplayer, and the states and planets properties choose the
 * multiplayer set when this machine is a client. Awake sizes all four arrays to the configured
 * encounters, and every lookup indexes them by (int)EnemyEncounterGroup, so group values in use
 * must be below encounters.Length. RoomTypeHasHadEncounterBefore ties a room to a group through
 * each entry's zone or room types.
 */
using System;
using UnityEngine;

public class FirstEncounterHandler : MonoSingletonMultiScene<FirstEncounterHandler>
{
  public FirstEncounter[] encounters;

  bool[] eventStates;
  bool[] multiplayerEventStates;

  ushort[] encounterPlanets;
  ushort[] multiplayerEncounterPlanets;

  bool[] states { get { return MonoSingletonMultiScene<NetworkManager>.instance.isClient ? multiplayerEventStates : eventStates; } }
  ushort[] planets { get { return MonoSingletonMultiScene<NetworkManager>.instance.isClient ? multiplayerEncounterPlanets : encounterPlanets; } }

  protected override void  Awake()
  {
    base.Awake();

    eventStates = new bool[encounters.Length];
    multiplayerEventStates = new bool[encounters.Length];

    encounterPlanets = new ushort[encounters.Length];
    multiplayerEncounterPlanets = new ushort[encounters.Length];
  }

  /// <summary>
  /// Returns false and sets encounterGroup for the first matching group in forestNative..trychfilian
  /// that is new, has no target, or matches the recorded planet. Returns true when none matches.
  /// </summary>
  public bool RoomTypeHasHadEncounterBefore(Room room, ref EnemyEncounterGroup encounterGroup, ushort targetID = 0)
  {
    if (room is OutsideRoom)
    {
      // Assumes an outside room's parent map is an OutsideMap; the cast throws otherwise.
      OutsideMap map = (OutsideMap)room.parentMap;
      // Groups are tried in enum order, so when several list the same zone the earliest wins;
      // groups outside this range are never returned.
      for (EnemyEncounterGroup encounter = EnemyEncounterGroup.forestNative; encounter <= EnemyEncounterGroup.trychfilian; encounter++)
      {
        foreach (OutsideZoneType zone in encounters[(int)encounter].zoneType)
        {
          if (map.zoneType == zone)
          {
            // targetID 0 accepts any matching group. Otherwise a group already met matches only on
            // its recorded planet: if it was met on planet 7, targetID 7 matches and 9 moves on to
            // the next group.
            if (!HasBeenEncountered(encounter) || targetID == 0 || targetID == planets[(int)encounter])
            {
              encounterGroup = encounter;
              return false;
            }
          }
        }
      }
    }
    else if (room is InsideRoom)
    {
      for (EnemyEncounterGroup encounter = EnemyEncounterGroup.forestNative; encounter <= EnemyEncounterGroup.trychfilian; encounter++)
      {
        foreach (InsideRoomType inside in encounters[(int)encounter].roomType)
        {
          if (room.insideRoomType == inside)
          {
            if (!HasBeenEncountered(encounter) || targetID == 0 || targetID == planets[(int)encounter])
            {
              encounterGroup = encounter;
              return false;
            }
          }
        }
      }
    }

    // Also reached for a room that is neither outside nor inside.
    return true;
  }

  public bool HasBeenEncountered(EnemyEncounterGroup encounterGroup, bool alwaysLocalInfo = false)
  {
    // alwaysLocalInfo reads the local set even on a client.
    return alwaysLocalInfo ? eventStates[(int)encounterGroup] : states[(int)encounterGroup];
  }

  public ushort GetEncounterPlanet(EnemyEncounterGroup encounterGroup, bool alwaysLocalInfo = false)
  {
    return alwaysLocalInfo ? encounterPlanets[(int)encounterGroup] : planets[(int)encounterGroup];
  }

  public string GetEncounterEventTableName(EnemyEncounterGroup encounterGroup)
  {
    return encounters[(int)encounterGroup].eventTable;
  }

  public void SetGroupEncountered(EnemyEncounterGroup encounterGroup, bool encountered, ushort encounterPlanet,  bool alwaysLocalInfo = false)
  {
    if (alwaysLocalInfo)
    {
      eventStates[(int)encounterGroup] = encountered;
      encounterPlanets[(int)encounterGroup] = encounterPlanet;
    }
    else
    {
      // Writes to whichever set the client flag selects, matching the reads.
      states[(int)encounterGroup] = encountered;
      planets[(int)encounterGroup] = encounterPlanet;
    }
  }

  /// <summary>
  /// Writes the multiplayer set directly, whatever this machine's role.
  /// </summary>
  public void SetMultiplayerEncountered(EnemyEncounterGroup encounterGroup, bool encountered, ushort encounterPlanet)
  {
    multiplayerEventStates[(int)encounterGroup] = encountered;
    multiplayerEncounterPlanets[(int)encounterGroup] = encounterPlanet;
  }

  public static EnemyEncounterGroup ParseEncounterGroup(string text)
  {
    // Enum.Parse is case-sensitive and throws on null, empty or unknown names, all of which map to
    // invalid; a numeric string parses to that number even if no member has it.
    try
    {
      EnemyEncounterGroup encounterGroup = (EnemyEncounterGroup)Enum.Parse(typeof(EnemyEncounterGroup), text);
      return encounterGroup;
    }
    catch
    {
      return EnemyEncounterGroup.invalid;
    }
  }

  public int GetEncounterGroupDistanceFromStartRoom(EnemyEncounterGroup group)
  {
    // Returns the configured value from the group's entry in encounters.
    return encounters[(int)group].distanceFromStartRoom;
  }
}
