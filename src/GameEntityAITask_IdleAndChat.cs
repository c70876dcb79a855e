using UnityEngine;
public class GameEntityAITask_IdleAndChat : EntityAITask
{
    private string chatStringsKey;
    private float chatTimer;
    private GameEntity entity;
    public GameEntityAITask_IdleAndChat(EntityAI ai, string chatStringsKey)
        : base(ai)
    {
        this.chatStringsKey = chatStringsKey;
        entity = ai.entity as GameEntity;
        // The timer is an absolute Time.time deadline, not a countdown, so it keeps running while
        // Process is not called.
        chatTimer = Time.time + Random.Range(5f, 10f);
        taskType = GameEntityAITask.idleAndChat;
    }
    public override string GetDescription()
    {
        return "Idling and the occasional chat";
    }
    public override bool Process()
    {
        if (Time.time > chatTimer)
        {
            chatTimer = Time.time + Random.Range(5f, 10f);
            entity.SayLine(chatStringsKey);
        }
        return true;
    }
}
