/// <summary>
/// Integer task-type identifiers, 160 to 164, for the marine's grenade, door, haste field, reloader
/// and aerosol tasks.
/// </summary>
public class MarineAITask : CharacterAITask
{
    public const int throwGrenades = 160;
    public const int useGrenadeToOpenDoor = 161;
    public const int useHasteField = 162;
    public const int useAutomaticReloader = 163;
    public const int useAerosol = 164;
}
