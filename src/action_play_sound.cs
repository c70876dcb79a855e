/*
 * Three cinematic actions drive event sounds. Attaching starts a sound on an event object found by
 * ID and stores the returned instance in a static table keyed by object and sound. Stopping looks
 * that pair up, stops the instance and removes the entry. The third action plays a sound from an
 * event entity, else an event object, else the camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class Action_AttachSoundToObject : EventCinematicAction
{
  /// <summary>
  /// Shared by every attach and stop action across events; it is created by the first attach
  /// constructor and stays null until then, which the stop action checks.
  /// </summary>
  public static Dictionary<GameObject, Dictionary<CombatSound, FMOD.Studio.EventInstance>> attachedSoundInstances = null;
  private float duckTime = -1f;

  private CombatSound sound;
  private string objectID;

  public Action_AttachSoundToObject(CombatSound sound, string objectID, float duckTime = -1f)
  {
    this.sound = sound;
    this.objectID = objectID;
    this.duckTime = duckTime;

    if (attachedSoundInstances == null)
    {
      attachedSoundInstances = new Dictionary<GameObject, Dictionary<CombatSound, FMOD.Studio.EventInstance>>();
    }
  }

  public override void Trigger()
  {
    if (!happened) return;

    GameObject targetObject = randomEvent.eventRoom.FindEventObjectByID(objectID);
    // Only sounds strictly between none and numSounds are attached; other values and missing
    // objects are ignored.
    if (targetObject != null && sound > CombatSound.none && sound < CombatSound.numSounds)
    {
      if (!attachedSoundInstances.ContainsKey(targetObject))
      {
        attachedSoundInstances.Add(targetObject, new Dictionary<CombatSound, FMOD.Studio.EventInstance>());
      }
      // A sound already attached to this object is left running and not started again, so each
      // object holds at most one instance per sound.
      if (!attachedSoundInstances[targetObject].ContainsKey(sound))
      {
        attachedSoundInstances[targetObject].Add(sound, AudioHandler.instance.AttachSoundToGameObject(sound, targetObject, duckTime));
      }
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_AttachSoundToObject clone = new Action_AttachSoundToObject(sound, objectID, duckTime);
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}

public class Action_StopAttachedSound : EventCinematicAction
{
  private CombatSound sound;
  private string objectID;
  private float duckTime = -1f;

  public Action_StopAttachedSound(CombatSound sound, string objectID, float duckTime = -1f)
  {
    this.sound = sound;
    this.objectID = objectID;
    this.duckTime = duckTime;
  }

  public override void Trigger()
  {
    if (!happened) return;

    GameObject targetObject = randomEvent.eventRoom.FindEventObjectByID(objectID);
    if (targetObject != null && Action_AttachSoundToObject.attachedSoundInstances != null && Action_AttachSoundToObject.attachedSoundInstances.ContainsKey(targetObject))
    {
      // Stopping a pair that was never attached, or was already stopped, does nothing.
      if (Action_AttachSoundToObject.attachedSoundInstances[targetObject].ContainsKey(sound))
      {
        AudioHandler.instance.StopAttachedSound(Action_AttachSoundToObject.attachedSoundInstances[targetObject][sound]);
        // Removing the entry lets a later attach action start the same sound on this object again.
        Action_AttachSoundToObject.attachedSoundInstances[targetObject].Remove(sound);
      }
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_StopAttachedSound clone = new Action_StopAttachedSound(sound, objectID, duckTime);
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}

public class Action_PlaySound : EventCinematicAction
{
  private CombatSound sound;

  private string entityID;
  private string objectID;

  public Action_PlaySound(CombatSound sound, string entityID, string objectID)
  {
    this.sound = sound;
    this.entityID = entityID;
    this.objectID = objectID;
  }

  public override void Trigger()
  {
    if (!happened) return;

    if (sound > CombatSound.none && sound < CombatSound.numSounds)
    {
      // An entity ID takes precedence over an object ID; if the named target is not found, nothing
      // plays rather than falling through to the next option.
      if (!string.IsNullOrEmpty(entityID))
      {
        GameEntity target = randomEvent.GetEntityByEventID(entityID) as GameEntity;
        if (target != null)
        {
          AudioHandler.instance.PlaySoundFromGO(target.gameObject, sound);
        }
      }
      else if (!string.IsNullOrEmpty(objectID))
      {
        GameObject target = randomEvent.eventRoom.FindEventObjectByID(objectID);
        if (target != null)
        {
          AudioHandler.instance.PlaySoundFromGO(target, sound);
        }
      }
      else
      {
        // Play without a gameobject target
        LandingPartyCamera camera = LandingPartyCamera.instance;
        AudioHandler.instance.PlaySoundFromGO(camera.gameObject, sound);
      }
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_PlaySound clone = new Action_PlaySound(sound, entityID, objectID);
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
