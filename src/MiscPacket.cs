/// <summary>
/// Subtypes of misc network packets: chat variants, signals, system messages and ship builder
/// entry, valued 0 to 6.
/// </summary>
public enum MiscPacket
{
    chat, chatInventoryItem, chatAction, chatCharacterSay, signal, systemMessage, enterShipBuilder
}
