/*
 * When the action has happened, spawns a grenade explosion at the landing party leader's position
 * and then kills that leader; nothing occurs if there is no leader.
 */
using UnityEngine;

public class Action_BlowUpPrivateer : EventCinematicAction
{
  public Action_BlowUpPrivateer() { }

  public override void Trigger()
  {
    if (!happened) return;

    Character c = MonoSingleton<LandingPartyHandler>.instance.leader;
    if (c != null)
    {
      Vector3 pos = c.transform.position;
      pos.z = -5f;
      MonoSingleton<ExplosionHandler>.instance.CreateExplosion(null, pos, ExplosionDamageSpot.feet, ExplosionType.greanadeExplosion, 0f, 1f, DamageType.physical, 2f, 0.075f, false, false, false);
      // Incapacitation is turned off only around the Kill call and is then set to true, not
      // restored to whatever value it had before.
      TutorialManager.instance.incapacitationEnabled = false;
      c.Kill(c);
      TutorialManager.instance.incapacitationEnabled = true;
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_BlowUpPrivateer clone = new Action_BlowUpPrivateer();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
