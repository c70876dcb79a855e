/// <summary>
/// During generation, and only if the action will happen, this creates an environmental effect in
/// the event room with the configured starting active state. "plasma_furnace" selects the plasma
/// furnace. "gas_chamber", any other string and null all produce a gas chamber, because a null
/// string also reaches the default case. The effect receives an eventID and is registered on the
/// room by name only when an identifier was given; without one it is created but never named.
/// </summary>
public class Action_CreateEnvironmentalEffect : EventAction
{
	private string effectType;

	private string effectIdentifier;

	private bool activeAtStart;

	public Action_CreateEnvironmentalEffect(string type, string identifier, bool active)
	{
		effectType = type;
		effectIdentifier = identifier;
		activeAtStart = active;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
        }
        EnvironmentalEffect environmentalEffect;
		switch (effectType)
		{
		default:
			environmentalEffect = EnvironmentalEffect.Create(EnvironmentalEffectType.gasChamber, activeAtStart, randomEvent.eventRoom);
			break;
		case "gas_chamber":
			environmentalEffect = EnvironmentalEffect.Create(EnvironmentalEffectType.gasChamber, activeAtStart, randomEvent.eventRoom);
			break;
		case "plasma_furnace":
			environmentalEffect = EnvironmentalEffect.Create(EnvironmentalEffectType.plasmaFurnace, activeAtStart, randomEvent.eventRoom);
			break;
		}
		if (effectIdentifier != null)
		{
			environmentalEffect.eventID = effectIdentifier;
			randomEvent.eventRoom.AddEnvironmentalEffectWithName(environmentalEffect, effectIdentifier);
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_CreateEnvironmentalEffect action_CreateEnvironmentalEffect = new Action_CreateEnvironmentalEffect(effectType, effectIdentifier, activeAtStart);
		action_CreateEnvironmentalEffect.CloneFrom(this, myEvent);
		return action_CreateEnvironmentalEffect;
	}
}
