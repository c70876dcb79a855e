/// <summary>
/// Represents a permanent bonus described as a 10% higher loot drop chance. The class changes no
/// drops itself, and its Process only runs the base step without ever flagging removal.
/// </summary>
public class SE_LootPreservator : StatusEffect
{
	public SE_LootPreservator(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		effectType = StatusEffectType.lootPreservator;
		duration = 0.0f; //instant
		timeSinceStartup = 0;
		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_LootPreservator";
		statusEffectDescription = Language.GetTranslationByOriginal("Armory ship module gives you an ability to preserve enemy items during combat better. Loot drop chance increased by 10%");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Loot Preservator");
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
		// Carries no extra packet data; the receiver recreates the same fixed effect.
		return new SE_LootPreservator(parent, caster);
	}
}
