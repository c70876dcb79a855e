/*
 * Spawns extra critters one at a time in rooms the map picks at random during PostGenerate. Each
 * pick is rerolled until the room has a critter type defined.
 */
using UnityEngine;

/// <summary>
/// Spawns any enemies (eg to simulate reinforcements to an ongoing battle) from an event
/// </summary>
public class Action_SpawnAdditionalCritters : EventAction
{
    int critterCount;
    public Action_SpawnAdditionalCritters( int count )
    {
        critterCount = count;
        this.ignoreWhenCompleted = true;
    }

    public override void PostGenerate()
    {
        if( !WillHappen() )
            return;

        int remainingCritters = critterCount;
        while(remainingCritters -- >= 0 )
        {
            Room room = null;
            // Bounds the reroll to at most 21 picks. After that, the last room picked is used even
            // if its critter type is undefined.
            int depthCheck = 20;
            do
            {
                room = MonoSingleton<IMap>.instance.GetRandomRoom( this.randomEvent.eventRoom );
            } while( ! room.critterTypeDefined && depthCheck -- > 0 );

            if( room != null )
                room.InstantiateRandomCritters( 1 );
        } 
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_SpawnAdditionalCritters( critterCount );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
