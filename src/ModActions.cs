/*
 * Defines the item modifier actions that the item system calls through Apply. Each one gives its
 * text through GetDescription and makes a copy bound to an item through Clone. Every Apply here
 * except DashInCombat's returns at once when NetworkManager.instance.isClient is set, so the rolls
 * and their effects only happen on the other side of the network. Two kinds of generic base use a
 * self-referencing type parameter, so a single Clone can build the concrete subclass with new T().
 * One kind spawns explosions; the other kind adds a status effect to the target or to the wielder,
 * skips when an effect of that type is already present, and lets ConstructEffect return null to
 * add nothing. Most subclasses only fix the chance, the effect type and the numbers passed to the
 * effect.
 */
using UnityEngine;
using System;
using System.IO;
using Random = UnityEngine.Random;

/// <summary>
/// On a hit from an attacker holding a bullet-type main weapon, this sometimes makes the hit entity
/// ricochet the bullet back. At most one ricochet per frame happens for each instance.
/// </summary>
public class ModAction_BulletBackfire : ItemModifierAction
{
    /// <summary>
    /// Holds Time.frameCount from the last successful ricochet. It starts at 0, so frame 0 would be
    /// blocked. It is per instance, so two copies of the modifier on different items don't block
    /// each other.
    /// </summary>
    protected int lastFrameApplied = 0;

    public override string GetDescription()
    {
        return "10% chance to reflect bullets";
    }

    /// <summary>
    /// Returns empty text, as every action in this file does. GetDescription carries the
    /// player-facing wording.
    /// </summary>
    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity attacker, InventoryItem item)
    {
        base.Apply(entity, attacker, item);

        if (NetworkManager.instance.isClient)
            return;
        // Guards against several Apply calls in one frame, for example a shot that hits more than
        // once. Only a successful ricochet stamps the frame, so a failed roll still lets later
        // hits in the same frame roll again.
        if (Time.frameCount != lastFrameApplied)
        {
            // The attacker must exist, must have a main weapon, and that weapon's base type must
            // be bullet. Any other weapon type never ricochets.
            if ((attacker != null))
            {
                if (attacker.mainWeapon != null)
                {
                    if (attacker.mainWeapon.actualStats.baseStats.weaponType == WeaponItem.Type.bullet)
                    {
                        // The integer Random.Range excludes its upper bound, so it yields 0..99.
                        // Ten of those hundred values are below 10, which gives the 10% that the
                        // description states.
                        if (UnityEngine.Random.Range(0, 100) < 10)
                        {
                            // The hit entity is passed both as the object called and as its first
                            // entity argument, with the attacker's weapon and the attacker himself
                            // as the source.
                            entity.ProcessBulletRicochet(attacker.mainWeapon, entity, attacker);
                            lastFrameApplied = Time.frameCount;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clone makes a fresh instance, so lastFrameApplied starts again at 0 for each item copy.
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        return new ModAction_BulletBackfire() { actionType = type, parentItem = parentItem };
    }
}
/// <summary>
/// Gives non-NPC crew members permanent dash availability while it is applied. It doesn't call
/// base.Apply and has no client check.
/// </summary>
public class ModAction_DashInCombat : ItemModifierAction
{
    public override string GetDescription()
    {
        return "Unlimited dash in combat";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // The cast to Character is reached only after the crewMember type check and the non-NPC
        // check. Nothing in this class ever sets the flag back to false.
        if ((!entity.isNPC) && (entity.IsType(GameEntityType.crewMember)))
            ((Character)entity).dashAlwaysAvailable = true;
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        return new ModAction_DashInCombat() { actionType = type, parentItem = parentItem };
    }
}
/// <summary>
/// Generic base for on-hit explosions. T must be the deriving class itself, so that Clone can build
/// the right subclass with new T() and still reach the protected fields.
/// </summary>
public class ModAction_ExplosionOfType<T> : ItemModifierAction where T : ModAction_ExplosionOfType<T>, new()
{
    /// <summary>
    /// The 0.05 initializer is always overwritten by the constructor's radius argument.
    /// </summary>
    protected float explosionRadius = 0.05f;
    /// <summary>
    /// Not set by the constructor or by Clone. It is rolled again on every proc just before the
    /// explosion is created.
    /// </summary>
    protected float explosionDamage;
    protected ExplosionType explosionType;
    protected ExplosionDamageSpot damageSpot;
    protected DamageType damageType;
    protected float knockback;
    protected float cameraShake;

    /// <summary>
    /// Compared with a float drawn from 0 to 1. For example, 0.1 gives about a 10% chance per Apply
    /// call that has a target.
    /// </summary>
    protected float procChance;

    public ModAction_ExplosionOfType(float procChance, ExplosionType type, DamageType damageType, ExplosionDamageSpot damageSpot, float radius, float knockback, float cameraShake)
    {
        this.explosionType = type;
        this.damageType = damageType;
        this.damageSpot = damageSpot;
        this.explosionRadius = radius;
        this.knockback = knockback;
        this.cameraShake = cameraShake;
        this.procChance = procChance;
    }

    /// <summary>
    /// The explosion is placed at the target's position, and the wielder (entity) is passed as its
    /// source.
    /// </summary>
    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);

        if (NetworkManager.instance.isClient)
            return;
        if (target != null)
        {
            // The float Random.Range includes both ends. A roll of exactly procChance fails
            // because the test is strict.
            float rnd = UnityEngine.Random.Range(0f, 1f);
            if (rnd < procChance)
            {
                // The damage rolls between the wielder's min and max damage for the weapon in hand
                // (an ability's hit may come before any shot), as the poison modifier's does.
                explosionDamage = Random.Range(entity.actualStatics.TotalMinDmg(entity.weapon.actualStats), entity.actualStatics.TotalMaxDmg(entity.weapon.actualStats));
                // Passes the stored spot, type, radius, knockback and camera shake together with
                // the freshly rolled damage.
                MonoSingleton<ExplosionHandler>.instance.CreateExplosion(entity, target.transform.position, damageSpot, explosionType, explosionDamage, explosionRadius, damageType, knockback, cameraShake);
            }
        }
    }

    /// <summary>
    /// Copies every configured field onto the new T, so a clone keeps the template's settings even
    /// if they differ from what T's constructor set. The parentItem comes from the argument and not
    /// from this instance.
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        T clone = new T();
        clone.actionType = type;
        clone.procChance = procChance;
        clone.explosionType = explosionType;
        clone.damageType = damageType;
        clone.damageSpot = damageSpot;
        clone.explosionRadius = explosionRadius;
        clone.knockback = knockback;
        clone.cameraShake = cameraShake;
        clone.parentItem = parentItem;
        return clone;
    }
}
/// <summary>
/// Electric burst with a 0.1 proc chance and a 0.05 radius, and with no knockback or camera shake.
/// </summary>
public class ModAction_ElecticBurst : ModAction_ExplosionOfType<ModAction_ElecticBurst>
{
    public ModAction_ElecticBurst() : base(0.1f, ExplosionType.explosionBlue, DamageType.physical, ExplosionDamageSpot.center, 0.05f, 0f, 0f)
    {

    }

    public override string GetDescription()
    {
        return "10% chance for electric burst on hit";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }
}
/// <summary>
/// Same as the electric burst apart from the explosion type and a three times larger radius, 0.15
/// against 0.05.
/// </summary>
public class ModAction_Explosion1 : ModAction_ExplosionOfType<ModAction_Explosion1>
{
    public ModAction_Explosion1() : base(0.1f, ExplosionType.explosion1, DamageType.physical, ExplosionDamageSpot.center, 0.15f, 0f, 0f)
    {
        
    }

    public override string GetDescription()
    {
        return "10% chance for explosion on hit";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }
}
/// <summary>
/// Base for effects placed on the hit target. Subclasses fix the effect type, the chance and
/// fire-rate scaling in their constructor, and they build the effect in ConstructEffect, which may
/// return null to add nothing.
/// </summary>
public abstract class ModAction_AddDebuffSimple<T> : ItemModifierAction where T : ModAction_AddDebuffSimple<T>, new()
{
    protected StatusEffectType se_type;
    protected float procChance;
    /// <summary>
    /// When true, the chance is divided by the wielder's total fire rate for the weapon he fired
    /// last.
    /// </summary>
    protected bool scaleByWeaponFireRate;

    /// <summary>
    /// Called only after the presence check and the roll have passed. The target passed in is the
    /// one the effect is then added to.
    /// </summary>
    protected abstract StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item);

    public ModAction_AddDebuffSimple(StatusEffectType se_type, float procChance, bool scaleByWeaponFireRate = false)
    {
        this.se_type = se_type;
        this.procChance = procChance;
        this.scaleByWeaponFireRate = scaleByWeaponFireRate;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);

        if (NetworkManager.instance.isClient)
            return;
        if (target != null)
        {
            // No stacking and no refresh: if the target already carries an effect of se_type,
            // nothing happens and no roll is made.
            if (!target.actualStatics.HasDebuffOfType(se_type))
            {
                // The value given to Utils.FlipCoin is procChance, or procChance divided by fire
                // rate. For example, procChance 0.1 with fire rate 2 gives 0.05 and with fire rate
                // 0.5 gives 0.2. This uses previouslyFiredWeapon and not the weapon in hand.
                if (Utils.FlipCoin(procChance / (scaleByWeaponFireRate ? entity.actualStatics.TotalFireRate(entity.previouslyFiredWeapon.actualStats) : 1)))
                {
                    StatusEffect effect = ConstructEffect(entity, target, item);
                    if (effect != null)
                    {
                        target.actualStatics.AddNewStatusEffect(effect);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies only se_type. procChance and scaleByWeaponFireRate come from T's own constructor
    /// through new T().
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        T clone = new T();
        clone.actionType = type;
        clone.se_type = this.se_type;
        clone.parentItem = parentItem;
        return clone;
    }
}
/// <summary>
/// Mirror of the target-debuff base, but the status effect goes on the wielder (entity) itself. The
/// presence check also runs on the wielder, using the same HasDebuffOfType query.
/// </summary>
public abstract class ModAction_AddBuffSimpleSelf<T> : ItemModifierAction where T : ModAction_AddBuffSimpleSelf<T>, new()
{
    protected StatusEffectType se_type;
    protected float procChance;
    protected bool scaleByWeaponFireRate;

    protected abstract StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item);

    public ModAction_AddBuffSimpleSelf(StatusEffectType se_type, float procChance, bool scaleByWeaponFireRate = false)
    {
        this.se_type = se_type;
        this.procChance = procChance;
        this.scaleByWeaponFireRate = scaleByWeaponFireRate;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);

        if (NetworkManager.instance.isClient)
            return;
        if (entity != null)
        {
            // An active effect of the same type on the wielder blocks a new one. Subclasses that
            // share a StatusEffectType, such as the base and the "2" variants, therefore block
            // each other.
            if (!entity.actualStatics.HasDebuffOfType(se_type))
            {
                // With procChance 1 and no scaling, the value given to FlipCoin is 1. Those
                // subclasses then add their effect whenever none of that type is active.
                if (Utils.FlipCoin(procChance / (scaleByWeaponFireRate ? entity.actualStatics.TotalFireRate(entity.previouslyFiredWeapon.actualStats) : 1)))
                {
                    StatusEffect effect = ConstructEffect(entity, target, item);
                    if (effect != null)
                    {
                        entity.actualStatics.AddNewStatusEffect(effect);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Like the debuff base, only se_type and the parent item are copied; the chance comes from T's
    /// constructor.
    /// </summary>
    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        T clone = new T();
        clone.actionType = type;
        clone.se_type = this.se_type;
        clone.parentItem = parentItem;
        return clone;
    }
}

public class ModAction_ApplyDecay : ModAction_AddDebuffSimple<ModAction_ApplyDecay>
{
    /// <summary>
    /// Decay uses a base chance of 0.05 that is divided by fire rate.
    /// </summary>
    public ModAction_ApplyDecay() : base(StatusEffectType.decay, 0.05f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to lower enemy health by 20% on hit";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // Bosses get null, so decay is rolled against them but never added. Other targets get an
        // SE_Decay built with 0.8 as its value.
        if (!target.IsType(GameEntityType.boss))
            return new SE_Decay(target, entity, 0.8f);
        else
            return null;
    }
}
public class ModAction_ApplyStun : ModAction_AddDebuffSimple<ModAction_ApplyStun>
{
    public ModAction_ApplyStun() : base(StatusEffectType.stunned, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to stun enemy on hit";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Stunned(target, entity);
    }
}
public class ModAction_ApplyRadiationPoisoning : ModAction_AddDebuffSimple<ModAction_ApplyRadiationPoisoning>
{
    public ModAction_ApplyRadiationPoisoning() : base(StatusEffectType.radiationPoisoning, 0.4f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to cause radiation poisoning on hit";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // The first number is itemLevel * 10 * quality / 6, and quality is cast to float so the
        // division keeps fractions. For example, level 5 and quality 3 give 50 * 0.5 = 25, where
        // integer division would give 0. The second number is fixed at 30.
        return new SE_RadiationPoisoning(target, entity, ((float)item.itemLevel * 10f) * ((float)item.quality / 6f), 30f);
    }
}

public class ModAction_ApplyAbsorbantPowder : ModAction_AddDebuffSimple<ModAction_ApplyAbsorbantPowder>
{
    public ModAction_ApplyAbsorbantPowder() : base(StatusEffectType.absorbantPowder, 0.2f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to apply vulnerability to radiation";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_AbsorbantPowder(target, entity);
    }
}

public class ModAction_ApplyKindled : ModAction_AddDebuffSimple<ModAction_ApplyKindled>
{
    public ModAction_ApplyKindled() : base(StatusEffectType.kindled, 0.2f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to apply vulnerability to fire";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Kindled(target, entity);
    }
}

public class ModAction_ApplyCatalyzingPowder : ModAction_AddDebuffSimple<ModAction_ApplyCatalyzingPowder>
{
    public ModAction_ApplyCatalyzingPowder() : base(StatusEffectType.catalyzingPowder, 0.2f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to apply vulnerability to corrosion";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_CatalyzingPowder(target, entity);
    }
}

public class ModAction_ApplyBlind : ModAction_AddDebuffSimple<ModAction_ApplyBlind>
{
    public ModAction_ApplyBlind() : base(StatusEffectType.blinded, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to blind the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Blinded(target, entity);
    }
}

public class ModAction_ApplyConfusion : ModAction_AddDebuffSimple<ModAction_ApplyConfusion>
{
    public ModAction_ApplyConfusion() : base(StatusEffectType.confused, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to confuse the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_Confused(target, entity);

    }
}
public class ModAction_ApplyBleed : ModAction_AddDebuffSimple<ModAction_ApplyBleed>
{
    public ModAction_ApplyBleed() : base(StatusEffectType.bleed, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to make the target bleed";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        // Scales linearly with item level: level 4 gives 4 * 8.5 = 34, with 5 as the second
        // number. Burning and chemical burns use the same formula.
        return new SE_Bleeding(target, entity, item.itemLevel * 8.5f, 5f);

    }
}
public class ModAction_ApplyBurning : ModAction_AddDebuffSimple<ModAction_ApplyBurning>
{
    public ModAction_ApplyBurning() : base(StatusEffectType.burning, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to make the target burn";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_Burning(target, entity, item.itemLevel * 8.5f, 5f);

    }
}
public class ModAction_ApplyChemicalBurns : ModAction_AddDebuffSimple<ModAction_ApplyChemicalBurns>
{
    public ModAction_ApplyChemicalBurns() : base(StatusEffectType.chemicalBurns, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to apply chemical burns on the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_ChemicalBurns(target, entity, item.itemLevel * 8.5f, 5f);

    }
}
public class ModAction_ApplyCrippled : ModAction_AddDebuffSimple<ModAction_ApplyCrippled>
{
    public ModAction_ApplyCrippled() : base(StatusEffectType.crippled, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to cripple the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_Crippled(target, entity);

    }
}
public class ModAction_ApplySpinalSpasms : ModAction_AddDebuffSimple<ModAction_ApplySpinalSpasms>
{
    public ModAction_ApplySpinalSpasms() : base(StatusEffectType.lethalSpinalSpasms, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to cause spinal spasm on the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        // The value is item level times 18, so level 3 gives 54.
        return new SE_LethalSpinalSpasms(target, entity, item.itemLevel * 18f);

    }
}
public class ModAction_ApplyPoisonousGas : ModAction_AddDebuffSimple<ModAction_ApplyPoisonousGas>
{
    public ModAction_ApplyPoisonousGas() : base(StatusEffectType.poisonousGas, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to poison the target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // Damage is rolled between the wielder's total min and max damage for the weapon fired
        // last. The float Random.Range can return either end.
        float damage = Random.Range(entity.actualStatics.TotalMinDmg(entity.previouslyFiredWeapon.actualStats), entity.actualStatics.TotalMaxDmg(entity.previouslyFiredWeapon.actualStats));
        return new SE_PoisonousGas(target, entity, damage, 5f);

    }
}
/// <summary>
/// Self-buff with a 0.1 chance that is divided by fire rate. It runs only while no burstAttack
/// effect is active on the wielder.
/// </summary>
public class ModAction_ApplyBurstAttack : ModAction_AddBuffSimpleSelf<ModAction_ApplyBurstAttack>
{
    public ModAction_ApplyBurstAttack() : base(StatusEffectType.burstAttack, 0.1f, true)
    {

    }

    public override string GetDescription()
    {
        return "Chance to gain Burst Attacks";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // This runs after the burstAttack presence check and the roll have passed. Rapid fire is
        // removed just before the burst effect is created, so the two are not left active together
        // by this path.
        if (entity.actualStatics.HasDebuffOfType(StatusEffectType.rapidFire))
        {
            // remove rapid fire in favor of burst, since rapid fire continues to activate and isn't a great experience.
            entity.actualStatics.RemoveStatusEffectsOfType(StatusEffectType.rapidFire);
        }

        return new SE_BurstAttack(entity, entity, 3f);

    }
}
/// <summary>
/// The chance is 1 and not scaled, so the effect is re-added every time Apply finds no instantCPR
/// effect on the wielder. The same holds for the four self-buffs that follow.
/// </summary>
public class ModAction_ApplyInstantCPR : ModAction_AddBuffSimpleSelf<ModAction_ApplyInstantCPR>
{
    public ModAction_ApplyInstantCPR() : base(StatusEffectType.instantCPR, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Helps downed characters back up";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_InstantCPR(entity, entity);
    }
}
public class ModAction_ApplyTerrifyingAppearance : ModAction_AddBuffSimpleSelf<ModAction_ApplyTerrifyingAppearance>
{
    public ModAction_ApplyTerrifyingAppearance() : base(StatusEffectType.terrifyingAppearance, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to occassionally fear nearby enemies";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_TerrifyingAppearance(entity, entity);
    }
}
public class ModAction_ApplyDampeningField : ModAction_AddBuffSimpleSelf<ModAction_ApplyDampeningField>
{
    public ModAction_ApplyDampeningField() : base(StatusEffectType.dampeningField, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to sometimes remove radiation effects";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_DampeningField(entity, entity);
    }
}
public class ModAction_ApplyCoolingSystem : ModAction_AddBuffSimpleSelf<ModAction_ApplyCoolingSystem>
{
    public ModAction_ApplyCoolingSystem() : base(StatusEffectType.coolingSystem, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to sometimes remove fire effects";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_CoolingSystem(entity, entity);
    }
}
public class ModAction_ApplyDilutorComplex : ModAction_AddBuffSimpleSelf<ModAction_ApplyDilutorComplex>
{
    public ModAction_ApplyDilutorComplex() : base(StatusEffectType.dilutorComplex, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to sometimes remove corrosion effects";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_DilutorComplex(entity, entity);
    }
}
public class ModAction_ApplyMPhaseScintillator : ModAction_AddBuffSimpleSelf<ModAction_ApplyMPhaseScintillator>
{
    public ModAction_ApplyMPhaseScintillator() : base(StatusEffectType.mphaseScintillator, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to sometimes heal nearby allies";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // Reads the level from parentItem, the field set by Clone, and not from the item argument;
        // level 4 gives 60. It relies on being a clone, because a bare new instance has no
        // parentItem.
        return new SE_MPhaseScintillator(entity, entity, parentItem.itemLevel * 15f);
    }
}

public class ModAction_ApplyAbsorbShield : ModAction_AddBuffSimpleSelf<ModAction_ApplyAbsorbShield>
{
    public ModAction_ApplyAbsorbShield() : base(StatusEffectType.castShield, 0.03f, false)
    {

    }

    public override string GetDescription()
    {
        return "Chance to gain absorb shield when attacking";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // The second number is 100 + itemLevel * 40, so level 5 gives 300; the first number is
        // fixed at 8. The castShield type is shared with the other shield actions, so any active
        // castShield blocks this one.
        return new SE_CastShieldEffect(entity, entity, 8f, 100f + (item.itemLevel * 40f));
    }
}
/// <summary>
/// HealersRevenge and HealersRevenge2 both use the healersRevenge type, so whichever effect is
/// active blocks the other. The only difference between them is the chance, 0.2 against 0.4.
/// </summary>
public class ModAction_ApplyHealersRevenge : ModAction_AddBuffSimpleSelf<ModAction_ApplyHealersRevenge>
{
    public ModAction_ApplyHealersRevenge() : base(StatusEffectType.healersRevenge, 0.2f, false)
    {

    }

    public override string GetDescription()
    {
        return "20% Chance of +20% Damage After Heal for 5s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_HealersRevenge(entity, entity);
    }
}
public class ModAction_ApplyHealersRevenge2 : ModAction_AddBuffSimpleSelf<ModAction_ApplyHealersRevenge2>
{
    public ModAction_ApplyHealersRevenge2() : base(StatusEffectType.healersRevenge, 0.4f, false)
    {

    }

    public override string GetDescription()
    {
        return "40% Chance of +20% Damage After Heal for 5s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_HealersRevenge(entity, entity);
    }
}
/// <summary>
/// The MedicsFlow pair works like the HealersRevenge pair, sharing the medicsFlow type and
/// differing only in the chance, 0.2 against 0.4.
/// </summary>
public class ModAction_ApplyMedicsFlow : ModAction_AddBuffSimpleSelf<ModAction_ApplyMedicsFlow>
{
    public ModAction_ApplyMedicsFlow() : base(StatusEffectType.medicsFlow, 0.2f, false)
    {

    }

    public override string GetDescription()
    {
        return "20% Chance of +20% Damage After Heal for 5s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_MedicsFlow(entity, entity);
    }
}
public class ModAction_ApplyMedicsFlow2 : ModAction_AddBuffSimpleSelf<ModAction_ApplyMedicsFlow2>
{
    public ModAction_ApplyMedicsFlow2() : base(StatusEffectType.medicsFlow, 0.4f, false)
    {

    }

    public override string GetDescription()
    {
        return "40% Chance of +20% Damage After Heal for 5s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_MedicsFlow(entity, entity);
    }
}
/// <summary>
/// The SteadyHands pair shares the steadyHands type and differs only in the chance, 0.2 against
/// 0.35.
/// </summary>
public class ModAction_ApplySteadyHands : ModAction_AddBuffSimpleSelf<ModAction_ApplySteadyHands>
{
    public ModAction_ApplySteadyHands() : base(StatusEffectType.steadyHands, 0.2f, false)
    {

    }

    public override string GetDescription()
    {
        return "20% Chance of +60% Tool Use Speed";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_SteadyHands(entity, entity);
    }
}
public class ModAction_ApplySteadyHands2 : ModAction_AddBuffSimpleSelf<ModAction_ApplySteadyHands2>
{
    public ModAction_ApplySteadyHands2() : base(StatusEffectType.steadyHands, 0.35f, false)
    {

    }

    public override string GetDescription()
    {
        return "35% Chance of +60% Tool Use Speed";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {

        return new SE_SteadyHands(entity, entity);
    }
}
/// <summary>
/// Grants flight only when health drops across the 0.2 relativeHealth threshold. This override
/// doesn't roll procChance and doesn't call base.Apply.
/// </summary>
public class ModAction_ApplyFlightOnHealthChange : ModAction_AddBuffSimpleSelf<ModAction_ApplyFlightOnHealthChange>
{
    /// <summary>
    /// Holds relativeHealth as read on the previous call. The start value of -10 fails the "lastHP
    /// &gt;= 0.2" test, so the very first call can never trigger; it only records health.
    /// </summary>
    protected float lastHP = -10;

    public ModAction_ApplyFlightOnHealthChange() : base(StatusEffectType.flight, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Under 20% health gain +60% movement speed";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        if (NetworkManager.instance.isClient)
            return;
        // All three parts are needed for a downward crossing. For example, 0.25 to 0.15 triggers,
        // but 0.15 to 0.10 doesn't, because lastHP is already below 0.2, and 0.15 to 0.18 doesn't
        // either, because health rose.
        if ((lastHP > entity.actualStatics.relativeHealth) &&
            (entity.actualStatics.relativeHealth < 0.2f) &&
            (lastHP >= 0.2f))
        {
            if (entity != null)
            {
                if (!entity.actualStatics.HasDebuffOfType(se_type))
                {
                    StatusEffect effect = ConstructEffect(entity, target, item);
                    if (effect != null)
                    {
                        entity.actualStatics.AddNewStatusEffect(effect);
                    }
                }
            }
        }
        // Updated on every call that isn't a client call, whether or not an effect was added.
        // Health must climb back to 0.2 or more before the next drop can trigger again.
        lastHP = entity.actualStatics.relativeHealth;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Flight(entity, entity);
    }
}
/// <summary>
/// Same threshold-crossing logic as the flight action, but it grants an absorb shield instead.
/// </summary>
public class ModAction_ApplyAbsorbShieldOnHealthChange : ModAction_AddBuffSimpleSelf<ModAction_ApplyAbsorbShieldOnHealthChange>
{
    protected float lastHP = -10;

    public ModAction_ApplyAbsorbShieldOnHealthChange() : base(StatusEffectType.castShield, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Under 20% health gain absorb shield";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        if (NetworkManager.instance.isClient)
            return;
        if ((lastHP > entity.actualStatics.relativeHealth) &&
            (entity.actualStatics.relativeHealth < 0.2f) &&
            (lastHP >= 0.2f))
        {
            if (entity != null)
            {
                if (!entity.actualStatics.HasDebuffOfType(se_type))
                {
                    StatusEffect effect = ConstructEffect(entity, target, item);
                    if (effect != null)
                    {
                        entity.actualStatics.AddNewStatusEffect(effect);
                    }
                }
            }
        }
        lastHP = entity.actualStatics.relativeHealth;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // The value is parentItem.itemLevel * 130, so level 3 gives 390. Like the scintillator, it
        // needs parentItem, which Clone sets.
        return new SE_CastShieldEffect(entity, entity, 8f, base.parentItem.itemLevel * 130f);
    }
}
/// <summary>
/// Despite the debuff base, the effect is a shield placed on the target (the heal target, per the
/// description) with the wielder as source. Any castShield the target already has blocks it.
/// </summary>
public class ModAction_ApplyAbsorbShieldTarget : ModAction_AddDebuffSimple<ModAction_ApplyAbsorbShieldTarget>
{
    public ModAction_ApplyAbsorbShieldTarget() : base(StatusEffectType.castShield, 0.15f, false)
    {

    }

    public override string GetDescription()
    {
        return "15% Chance to Apply Absorb Shield to Heal Target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        // Uses the same shield formula as the self version, 100 + itemLevel * 40, so level 2 gives
        // 180. The Target2 variant differs only in its 0.3 chance.
        return new SE_CastShieldEffect(target, entity, 8f, 100f + (item.itemLevel * 40f));
    }
}
public class ModAction_ApplyAbsorbShieldTarget2 : ModAction_AddDebuffSimple<ModAction_ApplyAbsorbShieldTarget2>
{
    public ModAction_ApplyAbsorbShieldTarget2() : base(StatusEffectType.castShield, 0.3f, false)
    {

    }

    public override string GetDescription()
    {
        return "30% Chance to Apply Absorb Shield to Heal Target";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_CastShieldEffect(target, entity, 8f, 100f + (item.itemLevel * 40f));
    }
}
/// <summary>
/// The chance is 1 and not scaled. Both Benumbed variants share the benumbed type, so an active one
/// from either blocks the other.
/// </summary>
public class ModAction_ApplyBenumbed : ModAction_AddDebuffSimple<ModAction_ApplyBenumbed>
{
    public ModAction_ApplyBenumbed() : base(StatusEffectType.benumbed, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Increases STA of the heal target by 10 for 10s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Benumbed(target, entity, 10f, 10f);
    }
}
public class ModAction_ApplyBenumbed2 : ModAction_AddDebuffSimple<ModAction_ApplyBenumbed2>
{
    public ModAction_ApplyBenumbed2() : base(StatusEffectType.benumbed, 1f, false)
    {

    }

    public override string GetDescription()
    {
        return "Increases STA of the heal target by 20 for 10s";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    protected override StatusEffect ConstructEffect(GameEntity entity, GameEntity target, InventoryItem item)
    {
        return new SE_Benumbed(target, entity, 20f, 10f);
    }
}
/// <summary>
/// When the target is dead on Apply, this places a mine at the target's floor position,
/// rate-limited through the base class's proc timing.
/// </summary>
public class ModAction_SpawnMine : ItemModifierAction
{
    public override string GetDescription()
    {
        return "Spawns a mine when target dies";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);

        if (NetworkManager.instance.isClient)
            return;
        // Needs a target, that target already dead, and timeSinceLastProc above 10. The timer is
        // only restarted when a mine is actually created.
        if ((target != null) && target.dead && (timeSinceLastProc > 10))
        {
            Room targetRoom = target.currentRoom;
            Vector3 position = target.transform.position;
            // A target with no current room yields no mine, and previousProc is not stamped, so
            // the next kill may try again at once.
            if (targetRoom != null)
            {
                float floorMinY;
                float floorMaxY;
                targetRoom.FloorBoundaries(position.x, position.y, false, out floorMinY, out floorMaxY);
                // Keeps the mine inside the floor band. For example, with floor bounds 1.0 and
                // 2.0, a y of 0.9 becomes 1.025 and a y of 1.95 becomes 1.9.
                position.y = Mathf.Clamp(position.y, floorMinY + 0.025f, floorMaxY - 0.1f);
                // Depth is computed from the clamped y as an offset from floorMinY, so it matches
                // the clamped spot and not the original target position.
                position.z = targetRoom.CalculateZFromFloorOffset(position.x, position.y - floorMinY);

                // The mine takes its level and quality from the item passed in, and the wielder is
                // passed as its owner.
                Trap.Create("trap_mine", item.itemLevel, item.quality, position, entity);
                previousProc = Time.time;
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        return new ModAction_SpawnMine() { actionType = type, parentItem = parentItem };
    }
}
public class ModAction_HealParentOnKill1 : ItemModifierAction
{
    public override string GetDescription()
    {
        return "Heal after each kill";
    }

    public override string GetActionDescription()
    {
        return string.Empty;
    }

    public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
    {
        base.Apply(entity, target, item);

        if (NetworkManager.instance.isClient)
            return;
        if (target != null)
        {
            // Integer Range gives 0..99, so values below 50 give a 50% chance. Apart from the null
            // check, nothing here tests whether the target died.
            if (UnityEngine.Random.Range(0, 100) < 50)
            {
                // Heals the wielder by a tenth of his total max health, so 400 max health heals
                // 40. The wielder is passed as both healer and healed.
                entity.OnHeal(entity, entity.actualStatics.TotalMaxHealth(false) * 0.1f, false, false, false);
            }
        }
    }

    public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
    {
        return new ModAction_HealParentOnKill1() { actionType = type, parentItem = parentItem };
    }
}
