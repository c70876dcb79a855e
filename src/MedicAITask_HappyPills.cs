public class MedicAITask_HappyPills : GameEntityAITask_UseToolOnTarget<EntityAction_HappyPills>
{
    public MedicAITask_HappyPills(EntityAI ai) : base(ai)
    {
        taskType = MedicAITask.happyPills;
        ignoreAutomaticUsageFlag = true;
        onlyUseInRange = true;
        discardTargetIfInaccessible = true;
    }

    public override string GetDescription()
    {
        return "Sharing happy pills" + ((targetEntity != null) ? " with " + targetEntity.stats.entityName : string.Empty);
    }

    protected override GameEntity GetTarget()
    {
        Room room = entity.currentRoom;
        // 2 is above any relative health, so the first usable crew member always sets the starting
        // value.
        float healthToBeat = 2f;
        Character result = null;
        foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            // Crew in another room count only when a door between the rooms is open.
            if (character.currentRoom != room && !room.IsDoorBetweenRoomsOpen(character.currentRoom))
            {
                continue;
            }
            if (!entity.IsLineOfSightClear(character, true))
            {
                continue;
            }
            float health = character.actualStatics.relativeHealth;
            if (tool.CanBeUsedOn(entity, character) && health < healthToBeat)
            {
                result = character;
                healthToBeat = health;
            }
        }
        return result;
    }
}
