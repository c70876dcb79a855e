/// <summary>
/// Singleton component with no members beyond its base class.
/// </summary>
public class DebugOptions : MonoSingletonMultiScene<DebugOptions> {

}
