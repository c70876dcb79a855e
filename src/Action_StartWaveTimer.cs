/*
 * Stores a wave timer duration, its text and its format string on the owning event when the event
 * generates. This class only assigns the three values and does not run a timer itself.
 */
using UnityEngine;

/// <summary>
/// Starts a wave subwave timer from an event - setting the duration and text of the timer
/// </summary>
public class Action_StartWaveTimer : EventAction
{
    float waveTimerDuration;

    string waveTimerText;

    string waveTimerFormatString;

    public Action_StartWaveTimer(float waveTimerDuration, string timerText, string formatString )
    {
        this.waveTimerDuration = waveTimerDuration;
        waveTimerText = timerText;
        waveTimerFormatString = formatString;
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // All three values are written together, so a later run of this action replaces any
        // earlier timer settings on the event.
        randomEvent.eventWaveTimer = waveTimerDuration;
        randomEvent.eventWaveTimerString = waveTimerText;
        randomEvent.eventWaveTimerFormatString = waveTimerFormatString;
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_StartWaveTimer(waveTimerDuration, waveTimerText, waveTimerFormatString);
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
