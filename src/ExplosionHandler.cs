using System.Linq;
using UnityEngine;

/// <summary>
/// Handles everything relating to explosives.
/// </summary>
public class ExplosionHandler : MonoSingleton<ExplosionHandler>
{
    //Explosion Prefabs
    public GameObject[] explosionPrefabs;

    /// <summary>
    /// Creates an explosion.
    /// </summary>
    /// <param name="explosionCreator">The entity that caused the explosion.</param>
    /// <param name="explosionPosition">The position of the explosion.</param>
    /// <param name="damageSpot">Should entities be damaged pased on what their feet are touching only or their heads too?</param>
    /// <param name="type">The type of the explosion prefab to use.</param>
    /// <param name="explosionDamage">How much base damage per hit.</param>
    /// <param name="explosionRadius">The radius of the explosion.</param>
    /// <param name="dmgType">The type of damage.</param>
    /// <param name="explosionKnockback">How much knockback to apply. (0 for no knockback).</param>
    /// <param name="shakeEffect">How much shake to the screen to apply.</param>
    /// <param name="friendlyFire">Should player explosives hurt players too?</param>
    /// <param name="isSynced">The call was initiated by the network.</param>
    /// <param name="isChildExplosion">If true, spiders won't spawn</param>
    public void CreateExplosion(Entity explosionCreator, Vector3 explosionPosition, ExplosionDamageSpot damageSpot = ExplosionDamageSpot.feet, ExplosionType type = ExplosionType.explosion1, float explosionDamage = 100f, float explosionRadius = 1f, DamageType dmgType = DamageType.physical, float explosionKnockback = 2f, float shakeEffect = 0.075f, bool friendlyFire = false, bool isSynced = false, bool isChildExplosion = false)
    {
        // Check if this is a client and Only process the explosion after it has been processed in the network
        //  - otherwise collision detection could fail if the entity doesn't exist locally yet
        var nm = NetworkManager.instance;
        // A client only runs this once the host's sync message arrives with isSynced set, so each
        // explosion is processed once per machine and only after the entities it touches exist
        // locally.
        if (nm.isClient && !isSynced)
            return;

        // Store the damage spot in the handler to avoid passing lots of parameters
        this.damageSpot = damageSpot;
        // An explosion outside every room does nothing at all: no sync, no effects, no damage.
        Room room = IMap.instance.GetRoom(explosionPosition);
        if (room == null)
            return;

        if (nm.isHost)
        {
            // Only the host broadcasts; clients re-enter with isSynced true, and the client check
            // further down stops them before damage. The explosion damage, child flag and spider
            // spawning are not part of this message.
            HostSend.WorldSync.CreateExplosion(
                (GameEntity)explosionCreator,
                explosionPosition,
                damageSpot,
                type,
                explosionRadius,
                dmgType,
                explosionKnockback,
                shakeEffect,
                friendlyFire
            );
        }

        // These fields carry the explosion's settings into the HandleExplosion callbacks, so they
        // are overwritten by every call and read only while this call runs.
        creator = explosionCreator;
        position = explosionPosition;
        baseDamage = explosionDamage;
        radius = explosionRadius;
        damageType = dmgType;
        knockback = explosionKnockback;
        allowFriendlyFire = friendlyFire;

        // Spawn the explosion visuals and sounds
        if (type != ExplosionType.none && (int)type < 44)
        {
            // Create the explosion
            var explosion = (GameObject)Instantiate(this.explosionPrefabs[(int)type], position, Quaternion.Euler(0, 0, 0));
            // Every shown explosion gets this impact sound and the generic circle effect; the
            // switch below may add a second, type-specific sound.
            AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.melee_impact_piercing);
            MonoSingleton<EffectContainer>.instance.SpawnEffect(MonoSingleton<EffectContainer>.instance.generic_explosion_circle, room, position);
            switch (type)
            {
                case ExplosionType.spiderTrapExplosion:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.spiderTrapExplosion);
                    break;
                case ExplosionType.overloadExplosion1:
                case ExplosionType.overloadExplosion2:
                case ExplosionType.overloadExplosion3:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.overloadShotSplash);
                    break;
                case ExplosionType.greanadeExplosion:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.grenadeExplosion);
                    break;
                case ExplosionType.explosionForestEnemy:
                case ExplosionType.colossusLanding:
                    break;
                case ExplosionType.explosionBlue:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.glitch_fist_explosion);
                    break;
                case ExplosionType.squishyExplosionSmall1:
                case ExplosionType.squishyExplosionSmall2:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.swamp_bloat_explode);
                    break;
                case ExplosionType.mortarExplosion:
                case ExplosionType.mineExplosion:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.exploMine);
                    break;
                case ExplosionType.scintillatorExplotion:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.pacifier_dude_scintillator_impact);
                    break;
                case ExplosionType.disruptorExplosion:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.pacifier_dude_disruptor_impact);
                    break;
                // The default sits before the squishyExplosion case, but case order in a C# switch
                // does not matter, so squishyExplosion still plays no extra sound.
                default:
                    AudioHandler.instance.PlaySoundFromGO(explosion, CombatSound.exploTorpoid);
                    break;
                case ExplosionType.squishyExplosion:
                    break;
            }
        }

        // Create an explosion decal on the ground if it affects feet
        if (damageSpot == ExplosionDamageSpot.feet)
        {
            // Any type without its own squishy decal, including none, leaves a grenade mark when
            // the damage spot is feet.
            switch (type)
            {
                case ExplosionType.squishyExplosion:
                    FloorDecal.CreateDecal(DecalSprite.squishyDecal, position, room);
                    break;
                case ExplosionType.squishyExplosionSmall1:
                case ExplosionType.squishyExplosionSmall2:
                    FloorDecal.CreateDecal(DecalSprite.squishyDecalSmall, position, room);
                    break;
                default:
                    FloorDecal.CreateDecal(DecalSprite.grenadeDecal, position, room);
                    break;
            }
        }

        // Shake the screen
        LandingPartyCamera.instance.ShakeCamera(shakeEffect);

        // Don't process explosion damage on client
        if (nm.isClient)
            return;

        // An exception while damaging entities or objects is logged and swallowed, so the
        // explosion's effects remain even if damage is only partly applied.
        try
        {
            // Get all coll objects within our explosion.
            var gameEntity = (GameEntity)explosionCreator;
            // Every collision entity and destroyable object in the room is visited; the distance
            // check inside each handler decides whether it is hit, so nothing outside the
            // explosion's room is affected.
            room.ForEachCollisionEntity(HandleExplosion);
            room.ForEachDestroyableObject(HandleExplosion);

            // Spawn a bunch of little baby spiders
            if (gameEntity != null && !gameEntity.isNPC && gameEntity.techs.acidophRoboaracs.achieved && !isChildExplosion)
                SpawnRoboticSpiders(gameEntity, room, position);
        }
        // Known issue - currently unable to repro - please log and upload a save if you have this happen to you.
        catch (System.Exception ex)
        {
            Debug.LogError("ExplosionHandler exploded! Please report this and upload your save and log.");
            Debug.Log("Exception: " + ex.Message);
            Debug.Log("Call stack: " + ex.StackTrace);
        }
    }

    /// <summary>
    /// Deals damage to ALL CollisionObjects in range.
    /// </summary>
    /// <param name="coll">the collisionObject to damage</param>
    void HandleExplosion(CollisionEntity coll)
    {
        // Entities take falloff damage and knockback; anything else only gets a random push below.
        if (coll.entity != null)
        {
            // Only damage on the host
            if (!NetworkManager.instance.isClient)
                ProcessEntityExplosionDamage(coll.entity, damageSpot);
            return;
        }

        // If not an entity - just apply an impulse... (For now we are restricting 2D only - so we won't apply forces to Z axis for inanimate objects as it currently poses issues)
        var dist = Vector2.Distance(coll.transform.position, position);
        // Kinematic bodies are skipped because setting their velocity would not move them
        // physically.
        if (dist < radius && !coll.rigidbody.isKinematic)
        {
            // The y part is never negative, so loose objects are always thrown sideways and
            // upward. Speed falls linearly with distance, e.g. radius 2 and dist 0.5 give 0.75
            // times a random direction.
            Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f), 0);
            coll.rigidbody.velocity = (((radius - dist) / radius) * dir);
        }
    }

    /// <summary>
    /// Deals damage to ALL DestroyableObjects in range.
    /// </summary>
    /// <param name="destroyable">the destroyableObject to damage</param>
    void HandleExplosion(DestroyableObject destroyable)
    {
        // Calculate the damage for this entity
        float dist = Vector2.Distance(destroyable.transform.position, position);
        // Linear falloff from full damage at the centre to zero at the edge, e.g. baseDamage 100,
        // radius 2, dist 1 gives 50. Objects outside the radius are still passed zero damage.
        float dmg = dist < radius ? (1f - (dist / radius)) * baseDamage : 0;

        // Apply the damage
        destroyable.OnDamage(creator as GameEntity, null, dmg, damageType);
    }

    /// <summary>
    /// Returns an increased damage multiplier for NPCs, depending on the number of crew.
    /// </summary>
    /// <returns>A damage multiplier.</returns>
    float CharacterCountMultiplier()
    {
        // Grows with the square of the crew count, e.g. 6 crew: 1 + (0.25*36/36)*0.4 = 1.1.
        float multiplier = 1 + ((0.25f * (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount * MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount)) / 36) * 0.4f;
        // Crew-size scaling: 1 crew gives 1.0044*0.35 ≈ 0.35, 4 crew gives 1.0444*0.75 ≈ 0.78. A
        // count of 0 or less is left unscaled.
        if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 1)
            multiplier *= 0.35f;
        if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 2)
            multiplier *= 0.55f;
        if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount == 3)
            multiplier *= 0.7f;
        if (MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount >= 4)
            multiplier *= 0.75f;

        // Halved, plus 0.15 per actualASSLevel above 3, e.g. 1 crew at level 3 or below gives
        // about 0.35*0.5 = 0.18 and 6 crew at level 8 gives 0.825*1.25 ≈ 1.03.
        multiplier *= 0.5f + 0.15f * Mathf.Max(0, (int)Singleton<SettingsManager>.instance.actualASSLevel - 3);
        return multiplier;
    }

    void ProcessEntityExplosionDamage(Entity entity, ExplosionDamageSpot spot = ExplosionDamageSpot.feet)
    {
        // Entities that are disabled, not yet started, or inside a hatch take neither damage nor
        // knockback.
        if (entity.disabled || !((GameEntity)entity).hasStarted)
            return;

        if (((GameEntity)entity).occupiedHatch != null)
            return;

        // Vertical offset added to the entity's position for the knockback direction: 0 for feet,
        // full height for head, half height otherwise.
        float height = spot == ExplosionDamageSpot.feet ? 0f : spot == ExplosionDamageSpot.head ? entity.entityHeight : (entity.entityHeight / 2);
        if (entity.collisionEntity.entityTriggerCollider == null)
        {
            Debug.LogError(entity + " has no triggerCollider! Unable to process explosion damage!");
            return;
        }
        var aabb = entity.collisionEntity.entityTriggerCollider.bounds;
        // Distance is measured to the nearest point of the trigger collider's bounds, using the
        // bounds' own z, so it stays 2D and a blast touching the collider counts as distance 0.
        var dist = Mathf.Sqrt(aabb.SqrDistance(new Vector3(position.x, position.y, entity.collisionEntity.entityTriggerCollider.bounds.center.z)));
        var dmg = dist < radius ? (1f - (dist / radius)) * baseDamage : 0;
        GameEntity gameCreator = creator as GameEntity;
        if (gameCreator != null && gameCreator is Enemy)
        {
            dmg *= CharacterCountMultiplier();
        }
        // With no GameEntity creator, no target counts as friendly.
        bool isFriendly = gameCreator != null ? gameCreator.IsSupposedToBeFriendly((GameEntity)entity) : false;

        // Apply damage for non-friendly
        if (dmg > 0f && (allowFriendlyFire || !isFriendly))
        {
            // Reduce dmg taken based on explosion damage reduction
            float dmgReduction = ((GameEntity)entity).actualStatics.TotalDmgReductionToDmgSource(DamageSource.explosion);
            if (dmgReduction > 0f)
            {
                // Reduction of 1 or more clamps the damage to 0, but OnDamage is still called.
                dmg *= (1f - dmgReduction);
                if (dmg < 0f)
                    dmg = 0f;
            }

            // With no creator, the entity itself is passed as the damage source.
            entity.OnDamage(creator ?? entity, null, dmg, damageType);
        }

        // Apply physics only for rigidbody entities which aren't kinematic.
        if (entity.rigidbody == null || entity.rigidbody.isKinematic)
            return;

        if (dist < radius)
        {
            if (allowFriendlyFire || !isFriendly)
            {
                if (!((GameEntity)entity).ignoreKnockbacks)
                {
                    // Get world position of damaged entity as well as a normalized Vector2 from position to it
                    Vector3 pos = entity.transform.position + (new Vector3(0, height, 0));
                    Vector3 dir = (pos - position);
                    dir.z = 0f;
                    dir.Normalize();                    

                    // Reduce knockback taken based on worn equipment
                    float kbReduction = Mathf.Clamp(((GameEntity)entity).actualStatics.TotalKnockbackReduction(), 0f, 1f);
                    float actualKnockback = knockback;
                    if (kbReduction > 0f)
                        actualKnockback *= (1f - kbReduction);
                    // Knockback falls off linearly and is divided by mass, e.g. knockback 2, half
                    // the radius, mass 2 gives speed 0.5 along dir.
                    entity.SetVelocity((actualKnockback * ((radius - dist) / radius)) * dir / entity.rigidbody.mass);
                }
            }   
        }
    }

    void SpawnRoboticSpiders(GameEntity spawner, Room room, Vector3 position)
    {
        var subEntityModel = EntityModelManager.instance.GetModel("subentity_spider");
        if (subEntityModel != null)
        {
            // The spawner is capped at 5 child entities; each explosion adds between 2 and 5 (the
            // upper bound of Random.Range is exclusive), limited by the room left under that cap.
            int spidersToCreate = Mathf.Max(0, 5 - spawner.GetChildEntityCount());
            spidersToCreate = Mathf.Min(spidersToCreate, Random.Range(2, 6));
            for (int i = spidersToCreate - 1; i >= 0; --i)
            {
                // Create subentity
                var newSpider = SubEntity.SpawnSubEntity(subEntityModel, room, position, spawner, true, true) as GameEntity;
                Vector3 velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(0.2f, 1.13f), 0);
                newSpider.SetVelocity(velocity);
                // Spiders give no loot or XP, so they can't be farmed by blowing them up.
                newSpider.SetSpawnLootOnDeath(false);
                newSpider.SetRewardsXpOnDeath(false);
                // Register the subentity as a child of the spawner
                spawner.AddChildEntity(newSpider);
            }
        }
    }

    private Entity creator;
    private Vector3 position;
    private float baseDamage;
    private float radius;
    private float knockback;
    private DamageType damageType;
    private bool allowFriendlyFire;
    private ExplosionDamageSpot damageSpot;
}
