/*
 * When triggered, starts a named conversation, either with an entity (the party leader or an event
 * entity) or with a talking object in the event room, and then notifies the event that it began.
 * The end of the conversation is routed back through randomEvent.OnConversationEnd, which is
 * passed to ConversationManager as the callback together with the event.
 */
using UnityEngine;

public class Action_StartConversation : EventCinematicAction
{
    private string entity;
    private string objectID;
    private string conversation;
    private bool confirmationRequired;
    private bool lockControls;

    public Action_StartConversation(string entityID, string objID, string conversationName, bool confirmationRequired, bool convoLocksControls)
    {
        entity = entityID;
        objectID = objID;
        conversation = conversationName;
        // Every instance is flagged as needing all players to be present.
        requiresAllPlayersToBePresent = true;
        this.confirmationRequired = confirmationRequired;
        lockControls = convoLocksControls;
    }

    public override void Trigger()
    {
        // An invalid conversation name stops here, before any lookup.
        if (!MonoSingleton<ConversationManager>.instance.IsValidConversation(conversation)) { return; }

        // entity takes precedence; objectID is used only when entity is null or empty.
        if (!string.IsNullOrEmpty(entity))
        {
            GameEntity interlocutor = null;
            if (entity == "leader")
            {
                interlocutor = MonoSingleton<LandingPartyHandler>.instance.leader;
            }
            else
            {
                interlocutor = randomEvent.GetEntityByEventID(entity) as GameEntity;
            }
            // A dead or incapacitated speaker, or an ID that resolves to no GameEntity, starts
            // nothing.
            if (interlocutor != null && (!interlocutor.dead && !interlocutor.incapacitated))
            {
                MonoSingleton<ConversationManager>.instance.StartConversation(conversation, interlocutor, null, new ConversationManager.OnConversationEndCB(randomEvent.OnConversationEnd), randomEvent, confirmationRequired, lockControls);
                // OnConversationStart runs only after StartConversation has been called.
                randomEvent.OnConversationStart();
            }
        }
        else if (!string.IsNullOrEmpty(objectID))
        {
            GameObject eventObj = randomEvent.eventRoom.FindEventObjectByID(objectID);
            if (eventObj != null)
            {
                // The object must carry a TalkingObject component; otherwise nothing starts.
                TalkingObject talkingObj = eventObj.GetComponent<TalkingObject>();
                if (talkingObj != null)
                {
                    MonoSingleton<ConversationManager>.instance.StartConversation(conversation, null, talkingObj, new ConversationManager.OnConversationEndCB(randomEvent.OnConversationEnd), randomEvent, confirmationRequired, lockControls);
                    randomEvent.OnConversationStart();
                }
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_StartConversation clone = new Action_StartConversation(entity, objectID, conversation, confirmationRequired, lockControls);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
