/// <summary>
/// A leader-facing task that differs from its base only in its task type and in being non-blocking.
/// </summary>
public class GameEntityAITask_NPCFaceLeaderNonBlocking : GameEntityAITask_NPCFaceLeader
{
	public GameEntityAITask_NPCFaceLeaderNonBlocking(EntityAI ai) : base(ai)
	{
		this.taskType = GameEntityAITask.npcFaceLeaderNonBlocking;
		this.blocking = false;
	}
}
