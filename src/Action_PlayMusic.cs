/// <summary>
/// When the action has happened, plays the stored piece at once if it lies strictly between none
/// and numSounds; for none it waits ten seconds, then starts default combat music and resets combat
/// intensity.
/// </summary>
public class Action_PlayMusic : EventCinematicAction
{
MusicPiece piece = MusicPiece.none;

public Action_PlayMusic(MusicPiece musicPiece)
{
  piece = musicPiece;
}

public override void Trigger()
{
  if (!happened) return;

  if (piece > MusicPiece.none && piece < MusicPiece.numSounds)
  {
    AudioHandler.instance.PlayMusic(piece, 0f);
  }
  else if (piece == MusicPiece.none)
  {
    Utils.ExecuteAfter(() =>
    {
      AudioHandler.instance.PlayDefaultCombatMusic();
      CombatIntensityAnalyzator.instance.ResetIntensity();
    }, 10f);
  }
}

public override EventAction Clone(RandomEvent myEvent)
{
  Action_PlayMusic clone = new Action_PlayMusic(piece);
  clone.CloneFrom(this, myEvent);
  return clone;
}
}
