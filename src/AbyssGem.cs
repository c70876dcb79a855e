/*
 * Lets a player place a collected abyss gem into its socket through a room control. On start the
 * gem's sprites are hidden unless the gem store already records this gem type as placed. Using the
 * control while it is allowed moves the gem from the collected set to the placed set and plays a
 * teleport effect and sound. The host then forwards the placement to clients.
 */
using UnityEngine;

public class AbyssGem : MonoBehaviour
{
    public AbyssGemMiscItem.Type gemType;
    public RoomControl roomControl;
    public SpriteRenderer[] gemSprites;

    EventQuest quest;

    bool gemActive = true;

    // Start is called before the first frame update
    void Start()
    {
        // Gives the room control this object's usability check, so the control uses CanBeUsed to
        // decide whether it can be used.
        roomControl.CanBeUsed = CanBeUsed;

        if (!MonoSingletonMultiScene<GameManager>.instance.gems.HasPlacedGem(gemType))
            ToggleGemActive(false);

        // Caches the quest of the current map's quest event, or null when there is none; with
        // null, CanBeUsed returns false.
        quest = ((GameMap)MonoSingleton<IMap>.instance).questEvent != null ? ((GameMap)MonoSingleton<IMap>.instance).questEvent.quest : null;
    }

    public void ToggleGemActive(bool active)
    {
        foreach (SpriteRenderer gemSprite in gemSprites)
            gemSprite.enabled = active;

        gemActive = active;

        // Only activation moves the gem between the collected and placed sets; deactivating just
        // turns the sprites off.
        if (active)
        {
            Instantiate(MonoSingleton<EffectContainer>.instance.itemTeleportPrefab, transform.position + new Vector3(0.0f, 0.02f, 0.0f), Quaternion.identity);
            AudioHandler.instance.PlaySoundFromPosition(transform.position, CombatSound.itemTransport);

            MonoSingletonMultiScene<GameManager>.instance.gems.RemoveCollectedGem(gemType);
            MonoSingletonMultiScene<GameManager>.instance.gems.AddPlacedGem(gemType);
        }
    }

    bool CanBeUsed()
    {
        // Usable only when not running as a client, while the gem is still hidden and a quest
        // exists, and only once the planet has been visited or the final boss event is active.
        return !MonoSingletonMultiScene<NetworkManager>.instance.isClient
            && !gemActive
            && quest != null
            && (quest.GetVariable("planet_visited") != 0 || MonoSingleton<ProgressManager>.instance.IsEventActive(StoryLineEvent.finalBossActive));
    }

    private void OnUseRoomControl(RoomControlEventArgs args)
    {
        Character invoker = args.entity as Character;
        if (invoker == null || !CanBeUsed())
            return;

        bool localRequest = true; // this control is being used by the local client
        // In multiplayer the invoker counts as local only if owned by the client's host player or
        // by the host's own local player; any other request just gets a refusal line.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            NetPlayer localPlayer = MonoSingletonMultiScene<NetworkManager>.instance.isClient ?
                MonoSingletonMultiScene<NetworkManager>.instance.client.hostPlayer : MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;

            if (!invoker.IsOwnedByPlayer(localPlayer))
                localRequest = false;
        }
        if (!localRequest || !MonoSingletonMultiScene<GameManager>.instance.gems.HasCollectedGem(gemType))
            invoker.SayLine("abyss_gem_cant_use");
        else
        {
            ToggleGemActive(true);

            // send to clients
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.WorldSync.PlaceAbyssGem(this);
        }
    }
}
