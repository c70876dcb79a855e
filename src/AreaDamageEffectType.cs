/// <summary>
/// Shape of an AreaDamageEffect.DamageArea.
/// </summary>
public enum AreaDamageEffectType
{
    rectangle,
    sector
}
