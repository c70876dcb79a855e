/*
 * Offers the player the ship held by the current ship event through two chained confirmation
 * dialogs. Trigger asks whether to take command, and accepting schedules AcceptNewShip, which then
 * asks whether to clean up. Both answers of the second dialog install the ship through
 * ReplaceShip, which carries over the old ship's NPCs and vacuum cleaners. The clean-up answer
 * also converts infested rooms with CleanUpShip. Every dialog answer ends by telling the landing
 * party handler that the local player has chosen rewards.
 */
using System;

public class Action_GiveCurrentShipToPlayer : EventCinematicAction
{
    public Action_GiveCurrentShipToPlayer()
    {
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // Without a ship event or a current ship there is nothing to offer, so no dialog is shown.
        if (!MonoSingletonMultiScene<GameManager>.instance.shipEventSet || MonoSingletonMultiScene<GameManager>.instance.currentShip == null)
            return;

        ShipData currentShip = MonoSingletonMultiScene<GameManager>.instance.currentShip;

        CautionBox.instance.Display(Language.GetTranslationByOriginal("NEW SHIP"), String.Format(Language.GetTranslationByOriginal("Do you want to take command of {0}? This will replace your current ship.{1}{1}{0} has four rooms, one of them is buildable."),
            currentShip.name, System.Environment.NewLine), delegate (Boolean lol)
            {
                // The follow-up dialog is not opened directly; it is deferred through
                // Utils.ExecuteAfter with an argument of 2.
                Utils.ExecuteAfter(AcceptNewShip, 2);
            }, delegate
            {
                MonoSingleton<LandingPartyHandler>.instance.LocalPlayerHasChosenRewards();
            },
            Language.GetTranslationByOriginal("PROCEED"), Language.GetTranslationByOriginal("CANCEL"),
            false);
    }

    private void AcceptNewShip()
    {
        // The ship is read again here, after the delay, and captured for both answers of the
        // clean-up dialog.
        var sdata = MonoSingletonMultiScene<GameManager>.instance.currentShip;
        CautionBox.instance.Display(Language.GetTranslationByOriginal("NEW SHIP"), Language.GetTranslationByOriginal("Do you want to clean up your new ship and remove all the Glorious junk?"), delegate (Boolean lol) {
            // The ship is replaced before clean-up runs, and clean-up works on the same ShipData
            // object that was just installed.
            ReplaceShip(sdata);
            CleanUpShip(sdata);
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.companyEncounterNewShip);
            MonoSingleton<LandingPartyHandler>.instance.LocalPlayerHasChosenRewards();
        }, delegate {
            ReplaceShip(sdata);
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.companyEncounterNewShip);
            MonoSingleton<LandingPartyHandler>.instance.LocalPlayerHasChosenRewards();
        }, Language.GetTranslationByOriginal("CLEAN UP"), Language.GetTranslationByOriginal("DON'T CLEAN UP"), false);
    }

    private void ReplaceShip(ShipData ship)
    {
        // NPCs and vacuum cleaners are copied from the old ship onto the new data before it is
        // installed, so the switch keeps them.
        ShipData oldShip = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip;
        ship.SetNPCs(oldShip.npcs);
        ship.SetHasVacuumCleaners(oldShip.vacuumCleaners);

        MonoSingletonMultiScene<GameManager>.instance.ship.SetShipData(ship, true);
    }

    private void CleanUpShip(ShipData ship)
    {
        // Each infested room type maps to its normal counterpart. Any other room type is left
        // unchanged.
        foreach (ShipRoomData room in ship.rooms)
        {
            switch (room.roomType)
            {
                case MainShipRoomType.infestedCantine:
                    room.ChangeRoomType(MainShipRoomType.cantine);
                    break;
                case MainShipRoomType.infestedCommandBridge:
                    room.ChangeRoomType(MainShipRoomType.commandBridge);
                    break;
                case MainShipRoomType.infestedEngineRoom:
                    room.ChangeRoomType(MainShipRoomType.engineRoom);
                    break;
                case MainShipRoomType.infestedStorageRoom:
                    room.ChangeRoomType(MainShipRoomType.storageRoom);
                    break;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_GiveCurrentShipToPlayer();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
