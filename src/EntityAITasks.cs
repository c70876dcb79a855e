/// <summary>
/// Task priorities for EntityAI.AddTask. Profile tasks run at 0 to 5, abilities and the idle waits
/// they need at 100.
/// </summary>
public static class EntityAITasks
{
    public static class Priority
    {
        /// <summary>
        /// Orders the player gives the landing party.
        /// </summary>
        public const int control = 10;
        /// <summary>
        /// Tasks that answer a change around the entity and go before its orders.
        /// </summary>
        public const int reaction = 20;
    }
}
