/*
 * A decoy entity that takes on its owning Character's texture and weapon and renders with a
 * flickering holographic material. Start copies the owner's paper-doll texture, rebuilds the
 * weapon from the owner's weapon stats and caps the cloak alpha at the material's alpha. Each
 * Update then drives the material's additive colour and the particle emission from the Perlin
 * noise channel built in Awake. Death routes through DeactivateAndFadeOut, which fades the entity
 * out with the stealth effect. Every weapon change passes through
 * MakeWeaponShootHolographicBullets so bullet and energy weapons fire overrideBulletPrefab.
 */
using UnityEngine;

public class HolographicEntity : GameEntity
{
    public MeshRenderer hologramRenderer;
    public ParticleSystem hologramParticles;
    public GameObject overrideBulletPrefab;

    private Character parentCharacter;
    private Material hologramMaterial;

    private Noise holographicNoise;
    private Color baseAdditiveColour;

    public Character parent { get { return parentCharacter; } }
    public float parentFollowrFloorOffset { get; set; }

    protected override void Awake()
    {
        base.Awake();

        // OR-ing the flag adds the decoy type and keeps any type flags base.Awake already set.
        this.gameEntityType |= GameEntityType.decoy;

        holographicNoise = new Noise();
        // A single "Color" channel with 4 fractal octaves. Both the colour flicker and the
        // particle emission sample it.
        holographicNoise.addChannel(new Channel("Color", Algorithm.Perlin3d, 125, NoiseStyle.Second, 0, 1f, Edge.Smooth).setFractal(4, 2, 0.5f));
    }

    protected override void Start()
    {
        base.Start();

        // Reading Renderer.material gives this renderer its own material instance, so the
        // per-frame colour changes below stay on this hologram.
        hologramMaterial = hologramRenderer.material;
        // The authored colour is cached so each frame's flicker is an offset from it and does not
        // build up over time.
        baseAdditiveColour = hologramMaterial.GetColor("_AdditiveColor");

        parentCharacter = ownerEntity as Character;
        if (parentCharacter != null)
        {
            hologramMaterial.SetTexture("_MainTex", parentCharacter.paperDoll.theRealActualRenderer.material.mainTexture);

            // The weapon the prefab spawned with is replaced by one built from the parent's
            // current stats. SetCurrentWeapon is overridden below, so the bullet swap also happens
            // here.
            DestroyCurrentWeapon();
            Weapon newWep = AddWeapon(parentCharacter.weapon.actualStats);
            SetCurrentWeapon(newWep);
        }

        // This runs whether or not the owner is a Character, so weapon must already exist at this
        // point.
        SpriteRenderer wepSprite = weapon.instance.GetComponent<SpriteRenderer>();
        if (wepSprite != null)
        {
            wepSprite.material = hologramMaterial;
        }

        DeathDissolve dissolver = weapon.instance.GetComponent<DeathDissolve>();
        if (dissolver != null)
        {
            dissolver.enabled = false;
        }

        // The same spawn effect is played again by DeactivateAndFadeOut when the hologram goes
        // away.
        EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.hologramSpawnPrefab);

        //override cloakAmount (hijacking CharacterStealthHandler effect)
        tintEntity.SetMaxCloakAlpha(hologramMaterial.color.a);
        // This is applied after SetMaxCloakAlpha so the stealth effect uses the hologram
        // material's alpha as its ceiling.
        ApplyStealthEffect(false, false, false);
    }

    protected override void Update()
    {
        base.Update();

        // Dead holograms stop flickering, which also keeps the zero emission set in
        // DeactivateAndFadeOut from being raised again.
        if (isDead)
            return;

        ProcessHolographicEffect();
    }

    private void ProcessHolographicEffect()
    {
        float noiseOffset = 300f * Time.time;
        // A noise sample of 0.175 leaves the colour unchanged. A sample of 1 adds (4/17)*0.825 ≈
        // 0.194 to each RGB channel, and a sample of 0 subtracts about 0.041.
        float colorOffset = (4f / 17f) * (holographicNoise.getNoise(new Vector3(noiseOffset, 0f, noiseOffset), "Color") - 0.175f);
        Color additiveColour = baseAdditiveColour + new Color(colorOffset, colorOffset, colorOffset);

        hologramMaterial.SetColor("_AdditiveColor", additiveColour);

        if (hologramParticles != null)
        {
            // This samples the x/y plane instead of the x/z plane used for colour, so emission
            // varies apart from the flicker. For example, a sample of 0.5 gives 15 particles per
            // second.
            float particleEmission = 30f * holographicNoise.getNoise(new Vector3(noiseOffset, noiseOffset, 0f), "Color");
            hologramParticles.emissionRate = particleEmission;
        }
    }

    public override void OnDeath(Entity killer)
    {
        // isStatic is set before base.OnDeath so the base death handling already sees the entity
        // as static.
        isStatic = true;

        base.OnDeath(killer);

        DeactivateAndFadeOut();
    }

    public void DeactivateAndFadeOut()
    {
        Deactivate(1f, true);

        // The guard keeps SetDead to a single call when this runs after OnDeath has already marked
        // the entity dead.
        if (!isDead)
            SetDead();

        bleedTimeAfterDeath = 0f;

        // Dropping the minimum cloak alpha to 0 lets the stealth effect applied next fade the
        // entity out completely.
        tintEntity.SetMinCloakAlpha(0f);
        ApplyStealthEffect(true, false, false);

        if (hologramParticles != null)
            hologramParticles.emissionRate = 0f;

        EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.hologramSpawnPrefab);
    }

    protected override bool ProcessSprinting()
    {
        // The entity sprints only while walking, out of combat, and more than 1 unit from its
        // parent. currentSprintTime rises 1 per second while sprinting and falls 3 per second
        // otherwise, clamped to 0..1. After 0.5 s of sprinting it is 0.5, and about 0.17 s without
        // sprinting brings it back to 0. The method returns true while any sprint time remains.
        isSprinting = false;
        if (isWalking && parentCharacter != null && !isInCombat)
        {
            float dist = Vector2.Distance(transform.position, parentCharacter.transform.position);
            if (dist > 1f)
            {
                isSprinting = true;
            }
        }

        currentSprintTime += isSprinting ? Time.deltaTime : -3f * Time.deltaTime;
        currentSprintTime = Mathf.Clamp01(currentSprintTime);

        return currentSprintTime > 0f;
    }

    public override void SetCurrentWeapon(Weapon wep)
    {
        base.SetCurrentWeapon(wep);

        MakeWeaponShootHolographicBullets(wep);
    }

    public override void SetCurrentSecondaryWeapon(Weapon wep)
    {
        base.SetCurrentSecondaryWeapon(wep);

        MakeWeaponShootHolographicBullets(wep);
    }

    private void MakeWeaponShootHolographicBullets(Weapon wep)
    {
        // Only bullet and energy weapons whose settings already hold a bullet prefab are changed,
        // so other weapon types keep their settings.
        if (overrideBulletPrefab != null
            && (wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet
                || wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy))
        {
            if (wep.GetSettings().bulletPrefab != null)
            {
                wep.GetSettings().bulletPrefab = overrideBulletPrefab;
            }
        }
    }
}
