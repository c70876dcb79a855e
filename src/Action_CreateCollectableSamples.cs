/*
 * Places one pickable sample object for each real collectible of the map target's quest, then has
 * the event's item handler generate its collectibles. For each sample it gathers candidate rooms
 * from the sample's inside room type, or from all outside rooms plus the cave type that matches
 * its outside zone. When nothing matched, it falls back to all outside rooms. It then drops the
 * sample's prefab at a random floor spot in one randomly picked candidate.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

/// <summary>
/// Creates a new collectible sample from an event that you can pick up at the event to add to your samples collection
/// </summary>
public class Action_CreateCollectableSamples : EventAction
{
    int critterCount;
    public Action_CreateCollectableSamples()
    {
        this.ignoreWhenCompleted = true;
    }

    public override void PostGenerate()
    {
        if( !WillHappen() )
            return;

        // We use all of the final target's unlocked Collectibles.
        MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
        foreach( var sample in quest.RealCollectibles )
        {
            List<Room> possibleRooms = new List<Room>();

            // A sample can have both an inside room type and an outside zone. Both blocks then add
            // rooms, and a room found by both appears twice in the candidate list.
            if( sample.insideRoomType != null )
            {
				possibleRooms.AddRange( ((GameMap)MonoSingleton<IMap>.instance).GetRoomsOfType( sample.insideRoomType.Value, true, RoomType.elevator, RoomType.slopeRoom ) );
            }

            if( sample.outsideZoneType != null )
            {
                possibleRooms.AddRange( ((GameMap)MonoSingleton<IMap>.instance).GetAllOutsideRooms( ) );
                // Each outside zone adds rooms of one matching cave type: snow adds snowCave,
                // forest adds forestCave, palmDesert adds desertCave and mushroomForest adds
                // gloriousCave. Contains skips caves already listed.
                if( sample.outsideZoneType == OutsideZoneType.snow )
                {
					var caveRooms = ((GameMap)MonoSingleton<IMap>.instance).GetRoomsOfType( InsideRoomType.snowCave, true, RoomType.elevator, RoomType.slopeRoom );
                    foreach( var caveRoom in caveRooms )
                    {
                        if( ! possibleRooms.Contains( caveRoom ) )
                            possibleRooms.Add( caveRoom );
                    }
                }

                if( sample.outsideZoneType == OutsideZoneType.forest )
                {
					var caveRooms = ((GameMap)MonoSingleton<IMap>.instance).GetRoomsOfType( InsideRoomType.forestCave, true, RoomType.elevator, RoomType.slopeRoom );
                    foreach( var caveRoom in caveRooms )
                    {
                        if( ! possibleRooms.Contains( caveRoom ) )
                            possibleRooms.Add( caveRoom );
                    }
                }
                
                if( sample.outsideZoneType == OutsideZoneType.palmDesert )
                {
					var caveRooms = ((GameMap)MonoSingleton<IMap>.instance).GetRoomsOfType( InsideRoomType.desertCave, true, RoomType.elevator, RoomType.slopeRoom );
                    foreach( var caveRoom in caveRooms )
                    {
                        if( ! possibleRooms.Contains( caveRoom ) )
                            possibleRooms.Add( caveRoom );
                    }
                }

                if( sample.outsideZoneType == OutsideZoneType.mushroomForest )
                {
					var caveRooms = ((GameMap)MonoSingleton<IMap>.instance).GetRoomsOfType( InsideRoomType.gloriousCave, true, RoomType.elevator, RoomType.slopeRoom );
                    foreach( var caveRoom in caveRooms )
                    {
                        if( ! possibleRooms.Contains( caveRoom ) )
                            possibleRooms.Add( caveRoom );
                    }
                }
            }

            // With no candidates, for example when the sample's inside room type has no rooms on
            // this map, all outside rooms are used instead.
            if( possibleRooms.Count == 0 )
            {
                Debug.LogError( "Could not find any legit rooms for the EnvirnomentSample " + sample.ItemName + ", falling back to outside rooms" );
                possibleRooms.AddRange( ((GameMap)MonoSingleton<IMap>.instance).GetAllOutsideRooms( ) );
            }

            // Checked again because the fallback itself can return no rooms. In that case the
            // sample is skipped with an error log.
            if( possibleRooms.Count > 0 )
            {
                var destinationRoom = possibleRooms.GetRandom( );

				// The random floor point is converted to normalized floor coordinates before its x
				// and y are passed to AddEventObject.
				var position = destinationRoom.GetNormalizedFloorPosition( destinationRoom.GetRandomPositionOnFloor( reducePositionXAreaByPrc: 0.37f ) );

                // The sample's prefab is spawned by name, with the remaining arguments passed as
                // null and zeros.
                destinationRoom.AddEventObject( sample.PrefabName, null, position.x, position.y, 0, 0, 0 );
            }
            else
            {
                Debug.LogError( "STILL Could not find any legit rooms for the EnvirnomentSample " + sample.ItemName );
            }
        }

        // Runs once after the loop, whether or not any sample found a room.
        this.randomEvent.itemHandler.GenerateCollectibles();
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_CreateCollectableSamples();
        clone.CloneFrom( this, myEvent );
        return clone;
    }

}
