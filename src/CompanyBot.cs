/*
 * Lets a character use the bot's room control to open the quest reward window. Start makes the
 * control usable locally only until the local player has chosen a reward. On use, the window opens
 * directly for a locally owned character, or the host tells the owning remote player to open it. A
 * use is ignored once the relevant player has already chosen. On destroy, the bot is removed from
 * the elevator platform if its room is an elevator.
 */
using UnityEngine;
using Extensions;
public class CompanyBot : MonoSingleton<CompanyBot>
{
    public GameObject QuestSymbol;
    public Animator animator;
    public RoomControl roomControl;

    void Start()
    {
        roomControl.CanBeUsedByLocal = delegate () { return !MonoSingleton<QuestRewardHandler>.instance.localPlayerChosenReward; };
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (roomControl.room.IsElevator())
        {
            ((ElevatorShaft)roomControl.room).elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }
    }

    void OnUseRoomControl(RoomControlEventArgs args)
    {
        Character character = args.entity as Character;
        // if we're not in multiplayer, and we have already chosen a reward
        // OR character is null, return
        if ((!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingleton<QuestRewardHandler>.instance.localPlayerChosenReward) ||
            character == null)
        {
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && MonoSingleton<QuestRewardHandler>.instance.HasPlayerChosenRewardType(character))
        {
            return;
        }
        if (character.IsOwnedByLocalPlayer())
        {
            DisplayQuestWindow();
        }
        else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            if (character.crewMember.owner != null)
            {
                HostSend.WorldSync.DisplayQuestWindow(character.crewMember.owner);
            }
        }
    }

    public void DisplayQuestWindow()
    {
        QuestSymbol.SetActive(false);
        PointyArrowSystem.instance.ClearPointers();
        MonoSingleton<QuestWindow>.instance.Show();
    }
}
