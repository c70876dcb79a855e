/*
 * Shows a guiding arrow and picks its target in a fixed order. A UI target, when set, takes
 * priority and ends the call. Otherwise a scene target picks a door, a door button or a
 * neighbouring room, judged against the x position of the event room's safe boundaries. If the
 * scene target finds nothing, or none is set, targetId is looked up first as an event object and
 * then as an event entity. Object and scene paths pass the stored offsets, rotation mode, prefab
 * index and distance to PointyArrowSystem; the entity path passes only rotation mode and prefab.
 */
using System;
using UnityEngine;

public class Action_PointyArrow : EventCinematicAction
{
    public enum UIObjects
    {
        None,
        TeleportButton,
        RaidFrame1,
        PanicBar,
    }

    /// <summary>
    /// Scene targets resolved from the event room's doors. None, and any value with no case in
    /// Trigger, falls through to the ID lookup.
    /// </summary>
    public enum SceneObjects
    {
        None,
        RightDoorButton,
        RightDoor,
        LeftDoor,
        RightRoom,
        LeftRoom,
    }

    private UIObjects uiTarget;
    private SceneObjects sceneTarget;
    private string targetId;
    private float xOffset;
    private float yOffset;
    private Int32 arrowPrefab;
    private PointyArrow.RotationModes rotationMode;
    private float distance;
    private bool clearExistingArrows;

    public Action_PointyArrow(string targetId, float xOffset = 0f, float yOffset = 0f, UIObjects uiTarget = UIObjects.None, Int32 arrowPrefab = 0, PointyArrow.RotationModes rotationMode = PointyArrow.RotationModes.Top, float distance = 0f, SceneObjects sceneTarget = SceneObjects.None, bool clearExistingArrows = false)
    {
        this.targetId = targetId;
        this.xOffset = xOffset;
        this.yOffset = yOffset;
        this.uiTarget = uiTarget;
        this.arrowPrefab = arrowPrefab;
        this.rotationMode = rotationMode;
        this.distance = distance;
        this.sceneTarget = sceneTarget;
        this.clearExistingArrows = clearExistingArrows;
    }

    public override void Trigger()
    {
        if ( !happened )
            return;

        // With no ID and no UI or scene target there is nothing to point at, so nothing is shown.
        if (string.IsNullOrEmpty(targetId) && uiTarget == UIObjects.None && sceneTarget == SceneObjects.None)
            return;

        GameObject targetObject = null;

        // The UI branch returns after PointAt whether or not an object was found, so targetId is
        // never consulted here.
        if ( uiTarget != UIObjects.None )
        {
            switch ( uiTarget )
            {
                case UIObjects.TeleportButton:
                    targetObject = SkillBar.instance.returnToShipButton.gameObject;
                    break;

                case UIObjects.RaidFrame1:
                    // RaidFrame1 points at the landing party grid button of the party leader.
                    targetObject = LandingPartyGrid.instance.GetCharacterButton(LandingPartyHandler.instance.leader).gameObject;
                    break;

                case UIObjects.PanicBar:
                    // Once the player has used the panic bar, no arrow is shown at all.
                    if ( TutorialManager.instance.hasUsedPanicBar )
                        return;

                    // The first entity in the room whose panic bar exists and is active in the
                    // hierarchy becomes the target.
                    foreach ( Entity entity in randomEvent.eventRoom.entities )
                    {
                        if ( entity.HealthBar.panicBar != null && entity.HealthBar.panicBar.gameObject.activeInHierarchy )
                        {
                            targetObject = entity.HealthBar.panicBar.gameObject;
                            break;
                        }
                    }
                    break;
            }

            PointyArrowSystem.instance.PointAt(targetObject, null, rotationMode, xOffset, yOffset, arrowPrefab, distance);
            return;
        }
        else if (sceneTarget != SceneObjects.None)
        {
            switch (sceneTarget)
            {
                case SceneObjects.RightDoorButton:
                    // A door whose x is greater than the safe boundaries' x counts as the right
                    // door, and one with a smaller x as the left door. Find returns the first
                    // match.
                    Door rightDoor = randomEvent.eventRoom.doors.Find(x => x.position.x > randomEvent.eventRoom.safeBoundaries.position.x);
                    // The button arrow is skipped when the event room or the room beyond the right
                    // door is an elevator. The case then falls through to the ID lookup.
                    if (rightDoor != null && !randomEvent.eventRoom.IsElevator() && !rightDoor.GetOtherRoom(randomEvent.eventRoom).IsElevator())
                    {
                        // Of the door's first two buttons, the one with the smaller x is chosen,
                        // which is the button on the event room's side of a right-hand door.
                        DoorControl rightDoorControl = rightDoor.doorButtons[0].transform.position.x < rightDoor.doorButtons[1].transform.position.x ? rightDoor.doorButtons[0] : rightDoor.doorButtons[1];
                        targetObject = rightDoorControl.roomControl.interactObject;
                        PointyArrowSystem.instance.PointAt(targetObject, null, rotationMode, xOffset, yOffset, arrowPrefab, distance);
                        return;
                    }
                    break;
                case SceneObjects.RightDoor:
                    Door rightDoor2 = randomEvent.eventRoom.doors.Find(x => x.position.x > randomEvent.eventRoom.safeBoundaries.position.x);
                    if (rightDoor2 != null)
                    {
                        // RightDoor and RightRoom point at a world position rather than an object.
                        // Here it is the doorway rectangle's centre; for RightRoom it is the
                        // neighbouring room's floor centre.
                        Vector3 targetPos = (Vector3)rightDoor2.ActualDoorwayRect.center;
                        PointyArrowSystem.instance.PointAt(targetPos, rotationMode, xOffset, yOffset, arrowPrefab, distance);
                        return;
                    }
                    break;
                case SceneObjects.LeftDoor:
                    Door leftDoor = randomEvent.eventRoom.doors.Find(x => x.position.x < randomEvent.eventRoom.safeBoundaries.position.x);
                    if (leftDoor != null)
                    {
                        // LeftDoor points at the door's automatic object instead of a button.
                        targetObject = leftDoor.automatic.gameObject;
                        PointyArrowSystem.instance.PointAt(targetObject, null, rotationMode, xOffset, yOffset, arrowPrefab, distance);
                        return;
                    }
                    break;
                case SceneObjects.RightRoom:
                    Door rightDoor4 = randomEvent.eventRoom.doors.Find(x => x.position.x > randomEvent.eventRoom.safeBoundaries.position.x);
                    if (rightDoor4 != null)
                    {
                        Vector3 roomCenter = (Vector3)rightDoor4.GetOtherRoom(randomEvent.eventRoom).floorBoundaries.center;
                        PointyArrowSystem.instance.PointAt(roomCenter, rotationMode, xOffset, yOffset, arrowPrefab, distance);
                        return;
                    }
                    break;
            }
        }

        // This is reached when no scene target matched. An event object with the ID takes
        // precedence over an entity with the same ID.
        targetObject = randomEvent.eventRoom.FindEventObjectByID(targetId);
        if (targetObject != null)
        {
            PointyArrowSystem.instance.PointAt(targetObject, null, rotationMode, xOffset, yOffset, arrowPrefab, distance);
            return;
        }

        Entity targetEntity = randomEvent.GetEntityByEventID(targetId);
        if (targetEntity != null)
        {
            // Game entities are pointed at through their status effect point instead of their root
            // object.
            if (targetEntity is GameEntity)
            {
                GameEntity targetGameEntity = targetEntity as GameEntity;
                targetObject = targetGameEntity.statusEffectPoint.gameObject;
            }
            else
            {
                targetObject = targetEntity.gameObject;
            }

            PointyArrowSystem.instance.PointAt(targetObject, rotationMode, arrowPrefab);
            return;
        }

        // Logged when neither an object nor an entity matches targetId, including the case where a
        // scene target found no door.
        Debug.LogError("No target found for pointy arrow!");
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_PointyArrow(targetId, xOffset, yOffset, uiTarget, arrowPrefab, rotationMode, distance, sceneTarget, clearExistingArrows);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
