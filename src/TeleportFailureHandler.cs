/*
 * On a difficulty other than normal, when the crew has teleported into a room whose map state is
 * false, this code rolls for a teleport failure on the host or in a local game. A failure shows a
 * timed warning label with two FMOD alert sounds and, when hosting, notifies clients through
 * HostSend. It then either kills a random landing-party character or empties one equipped slot of
 * a random crew member, falling back to a kill if no item is found. The sound instances are kept
 * in fields so that the warning coroutine can stop the ones it started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class TeleportFailureHandler : MonoSingleton<TeleportFailureHandler>
{
    const float FailureChance = 0.33f;
    const float FailureCasualtyChance = 0.18f;

    public GameObject failureLabelGO;
    public UIPlayTween failureTweener;
    public UIPlayTween failureTweenerOff;
    public UITweener firstAlphaTweener;

    private FMOD.Studio.EventInstance alertLoopInstance;
    private FMOD.Studio.EventInstance alertBGInstance;

	public void HandleFailure()
    {
        // Clients return here, so the roll happens once and clients learn the outcome from
        // HostSend instead of rolling for themselves.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient) { return; }
        if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal) { return; }

        if(CrewManager.instance != null && CrewManager.instance.hasTeleported && !MapManager.instance.map.GetRoomState(CrewManager.instance.teleportRoomID))
        {
            if (Utils.FlipCoin(FailureChance))
            {
                DisplayFailureWarning();

                if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                {
                    HostSend.GameState.TeleportFailure();
                }

                // Per eligible call the chance of a death roll is 0.33 × 0.18 ≈ 0.059, and of an
                // item roll 0.33 × 0.82 ≈ 0.27.
                if (Utils.FlipCoin(FailureCasualtyChance))
                {
                    StartCoroutine(KillCrewMember());
                }
                else
                {
                    StartCoroutine(DestroyItem());
                }
            }
        }
	}

    private void StartFailureSounds()
    {
        // Each call creates new event instances and overwrites both fields, which
        // StopFailureSounds later stops and releases.
        alertLoopInstance = FMOD_StudioSystem.instance.GetEvent(CombatSoundContainer.instance.soundAssets[54]);
        alertBGInstance = FMOD_StudioSystem.instance.GetEvent(CombatSoundContainer.instance.soundAssets[53]);

        AudioHandler.instance.SetEvent3DAttributes(alertLoopInstance, AudioHandler.instance.transform.position);
        AudioHandler.instance.SetEvent3DAttributes(alertBGInstance, AudioHandler.instance.transform.position);

        alertLoopInstance.start();
        alertBGInstance.start();
    }

    private void StopFailureSounds()
    {
        // ALLOWFADEOUT lets each sound fade out, and release frees the instance once it has
        // stopped.
        alertBGInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        alertBGInstance.release();

        alertLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        alertLoopInstance.release();
    }

    public void DisplayFailureWarning()
    {
        StartCoroutine(StartFailureWarning());
    }

    /// <summary>
    /// Timeline: 2.5 s before the label appears, 5 s shown, then 0.75 s for the off tween, so the
    /// label is destroyed and the sounds stop about 8.25 s after the call.
    /// </summary>
    IEnumerator StartFailureWarning()
    {
        yield return new WaitForSeconds(2.5f);

        NGUITools.SetActive(failureLabelGO, true);

        failureTweener.Play(true);

        StartFailureSounds();

        yield return new WaitForSeconds(5);

        // The null check makes this tweener optional.
        if (firstAlphaTweener != null) { firstAlphaTweener.enabled = false; }

        failureTweenerOff.Play(true);

        yield return new WaitForSeconds(0.75f);

        NGUITools.Destroy(failureLabelGO);

        StopFailureSounds();
    }

    IEnumerator KillCrewMember()
    {
        yield return new WaitForSeconds(3.5f);

        // The victim is drawn from the LandingPartyHandler characters, not from the CrewMember
        // lists used by DestroyItem.
        List<Character> crew = MonoSingleton<LandingPartyHandler>.instance.crew;

        Character victim = crew.GetRandom();
        Character otherCharacter = null;

        victim.Kill(victim);

        // The count check is needed because with one character the loop could only ever pick the
        // victim and would never end.
        if(crew.Count > 1)
        {
            do
            {
                otherCharacter = crew.GetRandom();
            }
            while (otherCharacter == victim);

            if(otherCharacter != null)
            {
                otherCharacter.SayLine("teleport_failure_member_death", victim.stats.entityName);
            }
        }
    }

    IEnumerator DestroyItem()
    {
        List<CrewMember> crew = MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer ? MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetAllMultiplayerLandingPartyMembers() : MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(null);

        CrewMember member = null;
        InventoryItem.Type itemType = InventoryItem.Type.numTypes;
        bool itemFound = false;

        // Up to 40 tries are made. Random.Range with int arguments returns 0 to 3, cast to
        // InventoryItem.Type, and a try succeeds only if that type is one of the four checked
        // slots and the chosen member has that item.
        for(int i = 40;i > 0;i--)
        {
            member = crew.GetRandom();

            itemType = (InventoryItem.Type)Random.Range(0, 4);

            if (itemType == InventoryItem.Type.weapon && member.hasWeapon)
            {
                itemFound = true;
                break;
            }
            else if (itemType == InventoryItem.Type.armour && member.hasArmor)
            {
                itemFound = true;
                break;
            }
            else if (itemType == InventoryItem.Type.helmet && member.hasHelmet)
            {
                itemFound = true;
                break;
            }
            else if(itemType == InventoryItem.Type.tool && member.hasTool)
            {
                itemFound = true;
                break;
            }
        }

        // If all 40 tries miss, the item loss becomes a crew death instead.
        if(!itemFound)
        {
            StartCoroutine(KillCrewMember());
            yield break;
        }

        string itemString = DestroyCrewMemberItem(member, itemType);

        float waitTime = 0f;

        // Waits frame by frame and ends once 3.5 s have passed or gameReady becomes true. The
        // do-while always waits at least one frame.
        do
        {
            waitTime += Time.deltaTime;
            yield return null;
        }
        while(waitTime < 3.5f && !MonoSingleton<InitGame>.instance.gameReady);//Wait for the gate to deactivate

        // The speaker is the character linked to the edited member. If there is none, no line is
        // spoken.
        Character dude = MonoSingleton<LandingPartyHandler>.instance.crew.Find(c => { return c.crewMember == member; });

        if (dude != null)
        {
            dude.SayLine("teleport_failure_item", itemString);
        }
    }

    /// <summary>
    /// Sets the slot to that type's empty item and returns the noun for the dialogue line. Any
    /// other type leaves the member unchanged and returns an empty string.
    /// </summary>
    public string DestroyCrewMemberItem(CrewMember member, InventoryItem.Type itemType)
    {
        string itemString = string.Empty;

        switch (itemType)
        {
            case InventoryItem.Type.armour:
                member.armor = InventoryArmorItem.empty;
                itemString = "armor";
                break;
            case InventoryItem.Type.weapon:
                member.weapon = InventoryWeaponItem.empty;
                itemString = "weapon";
                break;
            case InventoryItem.Type.helmet:
                member.helmet = InventoryHelmetItem.empty;
                itemString = "helmet";
                break;
            case InventoryItem.Type.tool:
                member.tool = InventoryToolItem.empty;
                itemString = "tool";
                break;
        }

        // The host forwards the loss so that clients clear the same slot.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.GameState.TeleportFailureItemLoss(member, itemType);
        }

        return itemString;
    }
}
