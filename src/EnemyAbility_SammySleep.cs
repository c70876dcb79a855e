/// <summary>
/// Tracks an entity that starts asleep, with a looping sleep sound attached to it. Use wakes it by
/// turning off invincibility, allowing attacks, playing special action 3 and stopping the loop. On
/// the non-client side it also says a wake-up line. The asleep flag is only set back to true by the
/// constructor.
/// </summary>
public class EnemyAbility_SammySleep : EnemyAbilityHandler
{
    bool isAsleep;
    FMOD.Studio.EventInstance sleepSoundLoop;
    public bool asleep { get { return isAsleep; } }

    public EnemyAbility_SammySleep(GameEntity parent) : base(parent)
	{
        // Tool data
        hasTarget = false;
        usageType = ToolUsage.enemy_sammy_sleep;
        isAsleep = true;
        sleepSoundLoop = AudioHandler.instance.AttachSoundToGameObject(CombatSound.president_sammy_sleeps_loop, parent.gameObject);
	}

    public override void Use(GameEntity user) {
        base.Use(user);
        StopUsing(user, true);

        isAsleep = false;

        // Make sammy vulnerable and trigger animation
        user.SetInvincible(false);
        user.canbeAttacked = true;

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(3);
        }

        if (sleepSoundLoop != null) AudioHandler.instance.StopAttachedSound(sleepSoundLoop);
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) user.SayLine("presidential_guard_wake_up");
    }
}
