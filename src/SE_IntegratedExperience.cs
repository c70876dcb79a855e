/// <summary>
/// Represents a permanent crew bonus whose description promises 10% more combat experience. The
/// class grants nothing itself, and its Process only runs the base step without ever flagging
/// removal.
/// </summary>
public class SE_IntegratedExperience : StatusEffect
{
    public SE_IntegratedExperience(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        effectType = StatusEffectType.integratedExperiences;
        duration = 0.0f; //instant
        timeSinceStartup = 0;
        effectGlobalStacking = false;
        stackAmount = 1;

        statusEffectIconName = "SEIcon_IntegratedExperience";
        statusEffectDescription = Language.GetTranslationByOriginal("Therapy room module on your ship allows your crew members to integrate their new experiences more effectively. Experience gained during combat increased by 10%.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Integrated Experiences");
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }

        base.Process();

    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        // No data beyond the base is sent, so the receiver builds an identical effect.
        return new SE_IntegratedExperience(parent, caster);
    }
}
