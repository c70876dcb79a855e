/// <summary>
/// Hover task that holds the entity at the position it had when the task was created, at altitude
/// 1.2 and thruster power 0.7.
/// </summary>
public class GameEntityAITask_BandSingerSings : EntityAITask_Hover
{
    public GameEntityAITask_BandSingerSings(EntityAI ai)
        : base(ai)
    {
        taskType = GameEntityAITask.bandSingerSings;
        thruster.SetTargetPosition(((UnityEngine.Component)hoverEntity).transform.position);
        ai.entity.TurnTowards(false);
    }
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(1.2f);
        thruster.SetPower(0.7f);
    }
}
