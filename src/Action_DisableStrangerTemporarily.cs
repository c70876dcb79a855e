/*
 * Two event actions that add or remove the bar patron NPC on the current ship. The first adds it
 * only when the current ship is the player's ship. The second removes it in Generate and puts it
 * back in PostGenerate only if it was aboard before the removal. The strangerIsAboard field
 * carries that fact between the two calls.
 */
using UnityEngine;

public class Action_StrangerHasEnteredTheBuilding : EventAction
{
    public Action_StrangerHasEnteredTheBuilding( )
    {
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        if ((MonoSingletonMultiScene<GameManager>.instance.currentShip == MonoSingletonMultiScene<GameManager>.instance.ship.playerShip))
        {
            MonoSingletonMultiScene<GameManager>.instance.currentShip.AddNPC( ShipNPC.numBarPatrons );
        }
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_StrangerHasEnteredTheBuilding();
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}

public class Action_DisableStrangerTemporarily : EventAction
{
    bool strangerIsAboard;

    public Action_DisableStrangerTemporarily( )
    {
    }

    public override void Generate()
    {
        if( !WillHappen() )
            return;

        // Read before RemoveNPC, because afterwards the NPC is gone and PostGenerate could no
        // longer tell whether to restore it.
        strangerIsAboard = MonoSingletonMultiScene<GameManager>.instance.currentShip.HasNPC( ShipNPC.numBarPatrons );
        MonoSingletonMultiScene<GameManager>.instance.currentShip.RemoveNPC( ShipNPC.numBarPatrons );
    }

    public override void PostGenerate()
    {
        if( !happened )
            return;

        // If the patron was not aboard when Generate ran, nothing is added back.
        if( strangerIsAboard )
            MonoSingletonMultiScene<GameManager>.instance.currentShip.AddNPC( ShipNPC.numBarPatrons );
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_DisableStrangerTemporarily();
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
