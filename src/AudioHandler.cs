using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's sound front end. Plays the FMOD events of the sound containers (CombatSoundContainer,
/// MetagameSoundContainer, MainMenuSoundContainer, MusicContainer, CombatAmbienceContainer) for
/// the game's sound enums, keeps one music piece, one room ambience and the combat atmosphere
/// going, and applies the music and sound effect volume levels. Sounds attached to an object stay
/// with it and stop when it is destroyed or deactivated. It sits where the listener is: UI sounds
/// are played at its position. It survives scene loads.
/// </summary>
public class AudioHandler : MonoSingletonMultiScene<AudioHandler>
{
    /// <summary>
    /// Seconds the previous music piece takes to fade out when another one starts.
    /// </summary>
    public float musicFadeOutTime = 2f;

    /// <summary>
    /// Fraction of the music volume left while a sound ducks the music.
    /// </summary>
    public float duckedMusicLevel = 0.3f;

    /// <summary>
    /// Signal readers of the cantina band, indexed by Musician.
    /// </summary>
    public InstumentSyncHandler[] instruments;

    /// <summary>
    /// Set when less than 70% of the crew is alive.
    /// </summary>
    public bool sadnessEncountered;

    /// <summary>
    /// Set when a map other than the ship is claimed.
    /// </summary>
    public bool happynessEncountered;

    private class AttachedSound
    {
        public GameObject target;
        public FMOD.Studio.EventInstance instance;
    }

    private float musicVolume = 1f;
    private float soundFXVolume = 1f;
    private float musicDuckEnds;

    private MusicPiece currentMusic = MusicPiece.none;
    private FMOD.Studio.EventInstance musicInstance;
    private FMOD.Studio.EventInstance fadingMusicInstance;
    private float musicFadeStarted;

    private AmbienceSound currentAmbience;
    private FMOD.Studio.EventInstance ambienceInstance;

    private List<FMOD.Studio.EventInstance> atmoInstances = new List<FMOD.Studio.EventInstance>();
    private float atmoVolume;

    private FMOD.Studio.EventInstance warpLoopInstance;
    private FMOD.Studio.EventInstance elevatorLoopInstance;
    private GameObject elevatorPlatform;

    private List<AttachedSound> attachedSounds = new List<AttachedSound>();

    public MusicPiece musicCurrentlyPlaying
    {
        get { return currentMusic; }
    }

    /// <summary>
    /// True while the previous music piece is still fading out.
    /// </summary>
    public bool MusicFading
    {
        get { return fadingMusicInstance != null; }
    }

    public bool isAmbiencePlaying
    {
        get { return ambienceInstance != null; }
    }

    /// <summary>
    /// Volume of the combat atmosphere, 0 to 1, following the combat intensity.
    /// </summary>
    public float currentAtmoVolume
    {
        get { return atmoVolume; }
    }

    protected override void Awake()
    {
        base.Awake();
        if (!isInstance)
        {
            return;
        }

        instruments = new InstumentSyncHandler[(int)Musician.numMusicians];
        for (int i = 0; i < instruments.Length; i++)
        {
            instruments[i] = new InstumentSyncHandler((Musician)i);
        }
    }

    private void Start()
    {
        if (Singleton<SettingsManager>.instance != null)
        {
            SetMusicVolumeLevel(Singleton<SettingsManager>.instance.musicLevel);
            SetSoundFXVolumeLevel(Singleton<SettingsManager>.instance.soundLevel);
        }
    }

    /// <summary>
    /// The ambience and the combat atmosphere belong to the scene that started them.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        StopAmbience();
        StopAtmosphere();
    }

    private void Update()
    {
        // The fade-out runs on real time, so it also ends while the game is paused.
        if (fadingMusicInstance != null)
        {
            float fade = (Time.unscaledTime - musicFadeStarted) / musicFadeOutTime;
            if (fade >= 1f)
            {
                StopAndRelease(fadingMusicInstance, FMOD.Studio.STOP_MODE.IMMEDIATE);
                fadingMusicInstance = null;
            }
            else
            {
                fadingMusicInstance.setVolume(CurrentMusicLevel() * (1f - fade));
            }
        }

        if (musicInstance != null)
        {
            musicInstance.setVolume(CurrentMusicLevel());
        }

        if (atmoInstances.Count > 0 && CombatIntensityAnalyzator.instance != null)
        {
            atmoVolume = CombatIntensityAnalyzator.instance.combatIntensityFactor;
            foreach (FMOD.Studio.EventInstance atmo in atmoInstances)
            {
                atmo.setVolume(CurrentMusicLevel() * atmoVolume);
            }
        }

        UpdateAttachedSounds();
    }

    private float CurrentMusicLevel()
    {
        return Time.unscaledTime < musicDuckEnds ? musicVolume * duckedMusicLevel : musicVolume;
    }

    /// <summary>
    /// Attached sounds stop when their object is gone or inactive. Sounds whose event has ended
    /// and been freed are dropped.
    /// </summary>
    private void UpdateAttachedSounds()
    {
        for (int i = attachedSounds.Count - 1; i >= 0; i--)
        {
            AttachedSound attached = attachedSounds[i];
            if (!IsValid(attached.instance))
            {
                attachedSounds.RemoveAt(i);
            }
            else if (attached.target == null || !attached.target.activeInHierarchy)
            {
                StopAndRelease(attached.instance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                attachedSounds.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// A released event is freed once it has stopped; its handle then answers with an error.
    /// </summary>
    private static bool IsValid(FMOD.Studio.EventInstance instance)
    {
        float volume;
        return instance.getVolume(out volume) == FMOD.RESULT.OK;
    }

    private void StopAndRelease(FMOD.Studio.EventInstance instance, FMOD.Studio.STOP_MODE mode)
    {
        instance.stop(mode);
        instance.release();
    }

    private static FMODAsset GetAsset(FMODAsset[] assets, int index)
    {
        if (assets == null || index < 0 || index >= assets.Length)
        {
            return null;
        }
        return assets[index];
    }

    private static FMODAsset GetCombatAsset(CombatSound sound)
    {
        return CombatSoundContainer.instance != null ? GetAsset(CombatSoundContainer.instance.soundAssets, (int)sound) : null;
    }

    /// <summary>
    /// Starts an event at a position with the given volume; null without an asset.
    /// </summary>
    private FMOD.Studio.EventInstance StartEvent(FMODAsset asset, Vector3 position, float volume)
    {
        if (asset == null)
        {
            return null;
        }

        FMOD.Studio.EventInstance instance = FMOD_StudioSystem.instance.GetEvent(asset);
        instance.setVolume(volume);
        SetEvent3DAttributes(instance, position);
        instance.start();
        return instance;
    }

    /// <summary>
    /// A one-shot is released at once and freed when it ends.
    /// </summary>
    private void PlayOneShot(FMODAsset asset, Vector3 position)
    {
        FMOD.Studio.EventInstance instance = StartEvent(asset, position, soundFXVolume);
        if (instance != null)
        {
            instance.release();
        }
    }

    /// <summary>
    /// The FMOD stand-in places no sound in space, so the position is not kept.
    /// </summary>
    public void SetEvent3DAttributes(FMOD.Studio.EventInstance instance, Vector3 position)
    {
    }

    public void PlaySoundFromGO(GameObject go, CombatSound sound)
    {
        PlayOneShot(GetCombatAsset(sound), go.transform.position);
    }

    public void PlaySoundFromGO(GameObject go, FMODAsset asset)
    {
        PlayOneShot(asset, go.transform.position);
    }

    public void PlaySoundFromPosition(Vector3 position, CombatSound sound)
    {
        PlayOneShot(GetCombatAsset(sound), position);
    }

    public void PlayUISound(FMODAsset asset)
    {
        PlayOneShot(asset, transform.position);
    }

    public void PlayUISound(CombatSound sound)
    {
        PlayUISound(GetCombatAsset(sound));
    }

    public void PlayUISound(MetagameSound sound)
    {
        if (MetagameSoundContainer.instance != null)
        {
            PlayUISound(GetAsset(MetagameSoundContainer.instance.soundAssets, (int)sound));
        }
    }

    public void PlayUISound(MainMenuSound sound)
    {
        if (MainMenuSoundContainer.instance != null)
        {
            PlayUISound(GetAsset(MainMenuSoundContainer.instance.soundAssets, (int)sound));
        }
    }

    public void UIPlayButtonClickSound(MetagameSound sound)
    {
        PlayUISound(sound);
    }

    public void MainMenuPlayClickSound()
    {
        PlayUISound(MainMenuSound.clickButton);
    }

    public void MainMenuDeleteSaveSound()
    {
        PlayUISound(MainMenuSound.deleteSave);
    }

    /// <summary>
    /// Starts a sound that stays with the object until StopAttachedSound, or until the object is
    /// destroyed or deactivated. A duckTime above zero lowers the music for that many seconds.
    /// Returns null when the sound has no asset.
    /// </summary>
    public FMOD.Studio.EventInstance AttachSoundToGameObject(CombatSound sound, GameObject go, float duckTime = -1f)
    {
        FMOD.Studio.EventInstance instance = StartEvent(GetCombatAsset(sound), go.transform.position, soundFXVolume);
        if (instance == null)
        {
            return null;
        }

        AttachedSound attached = new AttachedSound();
        attached.target = go;
        attached.instance = instance;
        attachedSounds.Add(attached);

        if (duckTime > 0f)
        {
            musicDuckEnds = Mathf.Max(musicDuckEnds, Time.unscaledTime + duckTime);
        }
        return instance;
    }

    /// <summary>
    /// For speech. The speaker's pitch is not applied: the speech event plays as authored.
    /// </summary>
    public FMOD.Studio.EventInstance AttachSoundToGameObject(GameObject go, CombatSound sound, float pitch, float duckTime)
    {
        return AttachSoundToGameObject(sound, go, duckTime);
    }

    public void StopAttachedSound(FMOD.Studio.EventInstance instance)
    {
        attachedSounds.RemoveAll(x => x.instance == instance);
        StopAndRelease(instance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// A looping scream that stays with the transform; its owner stops and releases it.
    /// </summary>
    public FMOD.Studio.EventInstance ScreamerStartSound(Transform source, CombatSound sound)
    {
        return AttachSoundToGameObject(sound, source.gameObject);
    }

    public void DoorOpenSound(GameObject door)
    {
        PlaySoundFromGO(door, CombatSound.mechanicalDoorOpen);
    }

    public void DoorCloseSound(GameObject door)
    {
        PlaySoundFromGO(door, CombatSound.mechanicalDoorClose);
    }

    public void PlayWeaponFireSound(Weapon weapon, GameEntity shooter)
    {
        if (weapon.GetSettings().weaponFireSound != CombatSound.none)
        {
            PlaySoundFromGO(shooter.gameObject, weapon.GetSettings().weaponFireSound);
        }
    }

    public void PlayWeaponWarmupSound(Weapon weapon, GameEntity shooter)
    {
        if (weapon.GetSettings().weaponWarmupSound != CombatSound.none)
        {
            PlaySoundFromGO(shooter.gameObject, weapon.GetSettings().weaponWarmupSound);
        }
    }

    /// <summary>
    /// A hit on a boss shield, a blocked hit and a hit on a mechanical target sound metallic; melee
    /// hits sound by the kind of weapon: blades slash, hammers, clubs and chains are blunt, the
    /// rest pierce.
    /// </summary>
    public void PlayImpactSound(GameEntity target, InventoryWeaponItem weaponStats, GameEntity attacker, bool blocked = false, bool shieldHit = false)
    {
        if (shieldHit)
        {
            PlaySoundFromGO(target.gameObject, CombatSound.colossus_shield_bullet_hit);
            return;
        }

        bool metal = blocked || target.IsType(GameEntityType.mechanical);
        if (weaponStats == null || !weaponStats.baseStats.isMelee)
        {
            PlaySoundFromGO(target.gameObject, metal ? CombatSound.impact_metal : CombatSound.impact_fleshy);
            return;
        }

        switch (weaponStats.baseStats.meleeWeaponType)
        {
            case WeaponItem.MeleeWeaponType.sword:
            case WeaponItem.MeleeWeaponType.axe:
                PlaySoundFromGO(target.gameObject, metal ? CombatSound.melee_metal_impact_slashing : CombatSound.melee_impact_slashing);
                break;
            case WeaponItem.MeleeWeaponType.hammer:
            case WeaponItem.MeleeWeaponType.club:
            case WeaponItem.MeleeWeaponType.chain:
                PlaySoundFromGO(target.gameObject, metal ? CombatSound.melee_metal_impact_blunt : CombatSound.melee_impact_blunt);
                break;
            default:
                PlaySoundFromGO(target.gameObject, metal ? CombatSound.melee_metal_impact_piercing : CombatSound.melee_impact_piercing);
                break;
        }
    }

    /// <summary>
    /// The death cry of the entity's kind: crew by gender, drones, cyborgs and the glorious and
    /// trychfilian creatures. Others die silently here.
    /// </summary>
    public void PlayDeathSound(GameEntity entity)
    {
        CombatSound sound = CombatSound.none;
        if (entity.IsType(GameEntityType.drone))
            sound = CombatSound.droneDeath;
        else if (entity.IsType(GameEntityType.crewMember))
            sound = entity.stats.gender == EntityGender.female ? CombatSound.chatter_crew_death_female : CombatSound.chatter_crew_death_male;
        else if (entity.faction == Faction.cyborg)
            sound = CombatSound.chatter_cyborg_death;
        else if (entity.faction == Faction.glorious)
            sound = CombatSound.glorious_generic_death;
        else if (entity.faction == Faction.trychfilian)
            sound = CombatSound.trychfilian_generic_death;

        if (sound != CombatSound.none)
        {
            PlaySoundFromGO(entity.gameObject, sound);
        }
    }

    /// <summary>
    /// Chatter of a speaking crew member (by gender) or cyborg; other speakers are silent.
    /// </summary>
    public void PlayGenericChatter(Entity entity)
    {
        GameEntity speaker = entity as GameEntity;
        if (speaker == null)
        {
            return;
        }

        if (speaker.IsType(GameEntityType.crewMember))
            PlaySoundFromGO(speaker.gameObject, speaker.stats.gender == EntityGender.female ? CombatSound.femaleChatterGeneric : CombatSound.maleChatterGeneric);
        else if (speaker.faction == Faction.cyborg)
            PlaySoundFromGO(speaker.gameObject, CombatSound.chatter_cyborg);
    }

    /// <summary>
    /// The sound of an item put down in the inventory, by what the item is.
    /// </summary>
    public void PlayItemDragDropReleaseSound(InventoryItem item)
    {
        MetagameSound sound;
        switch (item.type)
        {
            case InventoryItem.Type.weapon:
                WeaponItem weapon = ((InventoryWeaponItem)item).baseStats;
                if (weapon.isMelee)
                    sound = weapon.isTwoHanded ? MetagameSound.INV_blade : MetagameSound.INV_small_blade;
                else
                    sound = weapon.weaponType == WeaponItem.Type.energy ? MetagameSound.INV_small_energy_gun : MetagameSound.INV_small_bullet_gun;
                break;
            case InventoryItem.Type.armour:
                sound = ((InventoryArmorItem)item).baseStats.armorType == ArmorType.heavy ? MetagameSound.INV_armor_heavy : MetagameSound.INV_armor_light;
                break;
            case InventoryItem.Type.helmet:
                sound = MetagameSound.INV_helmet_light;
                break;
            case InventoryItem.Type.tool:
                sound = MetagameSound.INV_device1;
                break;
            default:
                sound = MetagameSound.INV_small1;
                break;
        }
        PlayUISound(sound);
    }

    public void ElevatorStartSound(GameObject platform, FMODAsset loopSound, FMODAsset startSound)
    {
        PlayOneShot(startSound, platform.transform.position);
        if (elevatorLoopInstance != null)
        {
            StopAttachedSound(elevatorLoopInstance);
        }

        elevatorPlatform = platform;
        elevatorLoopInstance = StartEvent(loopSound, platform.transform.position, soundFXVolume);
        if (elevatorLoopInstance != null)
        {
            AttachedSound attached = new AttachedSound();
            attached.target = platform;
            attached.instance = elevatorLoopInstance;
            attachedSounds.Add(attached);
        }
    }

    public void ElevatorStopSound(FMODAsset stopSound)
    {
        if (elevatorLoopInstance != null)
        {
            StopAttachedSound(elevatorLoopInstance);
            elevatorLoopInstance = null;
        }
        PlayOneShot(stopSound, elevatorPlatform != null ? elevatorPlatform.transform.position : transform.position);
    }

    public void WarpStartSound()
    {
        PlayUISound(MetagameSound.warpStart);
        if (warpLoopInstance == null && MetagameSoundContainer.instance != null)
        {
            warpLoopInstance = StartEvent(GetAsset(MetagameSoundContainer.instance.soundAssets, (int)MetagameSound.warpLoop), transform.position, soundFXVolume);
        }
    }

    public void WarpStopSound()
    {
        if (warpLoopInstance != null)
        {
            StopAndRelease(warpLoopInstance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            warpLoopInstance = null;
        }
        PlayUISound(MetagameSound.warpStop);
    }

    /// <summary>
    /// The warp loop swells toward the middle of the flight from the last node to the next one and
    /// dies down toward its end.
    /// </summary>
    public void UpdateWarpLoopValues(Vector3 from, Vector3 current, Vector3 to)
    {
        if (warpLoopInstance == null)
        {
            return;
        }

        float length = Vector3.Distance(from, to);
        float progress = length > 0f ? Mathf.Clamp01(Vector3.Distance(from, current) / length) : 1f;
        warpLoopInstance.setVolume(soundFXVolume * Mathf.Sin(progress * Mathf.PI));
    }

    /// <summary>
    /// Switches to another music piece, starting it at startTime seconds; the previous piece fades
    /// out. Asking for the piece that is already playing changes nothing.
    /// </summary>
    public void PlayMusic(MusicPiece piece, float startTime)
    {
        if (piece == currentMusic && musicInstance != null)
        {
            return;
        }

        if (musicInstance != null)
        {
            if (fadingMusicInstance != null)
            {
                StopAndRelease(fadingMusicInstance, FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
            fadingMusicInstance = musicInstance;
            musicFadeStarted = Time.unscaledTime;
            musicInstance = null;
        }

        currentMusic = piece;
        if (MusicContainer.instance == null)
        {
            return;
        }

        musicInstance = StartEvent(GetAsset(MusicContainer.instance.soundAssets, (int)piece), transform.position, CurrentMusicLevel());
        if (musicInstance != null)
        {
            musicInstance.setTimelinePosition((int)(startTime * 1000f));
        }
    }

    /// <summary>
    /// Starts the current music over from its beginning.
    /// </summary>
    public void SmallMethod()
    {
        if (musicInstance != null)
        {
            musicInstance.setTimelinePosition(0);
        }
    }

    /// <summary>
    /// The standard combat music, with the combat atmosphere under it at the level of the combat
    /// intensity.
    /// </summary>
    public void PlayDefaultCombatMusic()
    {
        PlayMusic(MusicPiece.combatStandard, 0f);

        if (atmoInstances.Count == 0 && CombatSoundContainer.instance != null && CombatSoundContainer.instance.atmoAssets != null)
        {
            foreach (FMODAsset asset in CombatSoundContainer.instance.atmoAssets)
            {
                FMOD.Studio.EventInstance atmo = StartEvent(asset, transform.position, 0f);
                if (atmo != null)
                {
                    atmoInstances.Add(atmo);
                }
            }
        }
    }

    private void StopAtmosphere()
    {
        foreach (FMOD.Studio.EventInstance atmo in atmoInstances)
        {
            StopAndRelease(atmo, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        atmoInstances.Clear();
        atmoVolume = 0f;
    }

    public MusicPiece GetRandomCantineSong()
    {
        return (MusicPiece)Random.Range((int)MusicPiece.cantineSong1, (int)MusicPiece.cantineSong3 + 1);
    }

    /// <summary>
    /// Replaces the room ambience; the same ambience keeps playing.
    /// </summary>
    public void NewAmbience(AmbienceSound ambience)
    {
        if (ambienceInstance != null && ambience == currentAmbience)
        {
            return;
        }

        StopAmbience();
        currentAmbience = ambience;
        if (CombatAmbienceContainer.instance != null)
        {
            ambienceInstance = StartEvent(GetAsset(CombatAmbienceContainer.instance.soundAssets, (int)ambience), transform.position, soundFXVolume);
        }
    }

    private void StopAmbience()
    {
        if (ambienceInstance != null)
        {
            StopAndRelease(ambienceInstance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            ambienceInstance = null;
        }
    }

    public void SetMusicVolumeLevel(float level)
    {
        musicVolume = level;
        if (musicInstance != null)
        {
            musicInstance.setVolume(CurrentMusicLevel());
        }
    }

    /// <summary>
    /// Applies to new sounds and to the ambience and the attached sounds already playing.
    /// </summary>
    public void SetSoundFXVolumeLevel(float level)
    {
        soundFXVolume = level;
        if (ambienceInstance != null)
        {
            ambienceInstance.setVolume(level);
        }
        foreach (AttachedSound attached in attachedSounds)
        {
            attached.instance.setVolume(level);
        }
    }

    /// <summary>
    /// A dead musician's part of the cantina song is muted.
    /// </summary>
    public void KillMusician(Musician musician)
    {
        instruments[(int)musician].musicianDead = true;
        instruments[(int)musician].MuteInstrument();
    }

    public void SetMusicianDead(Musician musician, bool dead)
    {
        instruments[(int)musician].musicianDead = dead;
    }
}
