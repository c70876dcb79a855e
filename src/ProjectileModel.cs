/// <summary>
/// Projectile model kinds; numProjectileModels sits last, equals 21 and counts the models above it,
/// including the several declared on one line.
/// </summary>
public enum ProjectileModel
{
    grenade,
    cyborgMissile,
    bomb, noxiousSludgeSpit,

    slimyVomit,
    corrosiveSmegma,

    empGrenade,
    miniGrenade,

    grenadeNoExplosion,
    airStrikeMissile,
    dummyProjectile,

    happyPills,
    smokeBomb,
    mine,
    waxSpit, flyMindGoo, tumor,
    fireBomb, explodingClip, adonisShit, behemothProjectile,
    numProjectileModels
}
