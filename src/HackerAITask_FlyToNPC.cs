/// <summary>
/// Flies a character to an NPC and calls the NPC's Interact on arrival, using the base flow for
/// waiting on the group and holding position. The target is the NPC's position when the task is
/// made, so later NPC movement is not followed. Arrival is accepted within 0.25 in x instead of
/// 0.1. A loss-of-direction debuff replaces this with a fly task to the mirrored position.
/// </summary>
public class HackerAITask_FlyToNPC : HackerAITask_FlyToPosition
{
	private GameEntity npc;

	public HackerAITask_FlyToNPC(EntityAI ai, GameEntity targetNPC, bool waitForFormation = false)
		: base(ai, targetNPC.transform.position, waitForFormation)
	{
		taskType = HackerAITask.flyToNPC;
		npc = targetNPC;
		maxDistance = 0.25f;
		if (character.incapacitated)
		{
			flaggedForDeletion = true;
		}
		else if (character.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
		{
			character.RemoveAllControlTasks();
			character.ai.AddTask(new HackerAITask_FlyToPosition(ai, Utils.GetMirroredPositionFromEntity(character, targetNPC.transform.position)), 0);
			flaggedForDeletion = true;
		}
	}

	public override bool Process()
	{
		if (reachedPosition)
		{
			if (otherEntities.TrueForAll((GameEntity e) => e.reachedTargetPosition || e.dead))
			{
				Complete();
			}
			return false;
		}
		character.reachedTargetPosition = false;
		if (hoverEntity.usingTool && hoverEntity.hasToolTarget)
		{
			UnableToProceed();
			return false;
		}
		if (character.GetState(Entity.State.zombified) || character.HoldingPosition())
		{
			UnableToProceed();
			return false;
		}
		// Resumes toward the NPC's spot saved by UnableToProceed.
		if (holdingPosition)
		{
			thruster.SetTargetPosition(targetPosition);
		}
		if (IsInTargetRange())
		{
			Complete();
			return true;
		}
		holdingPosition = false;
		character.formation.updating = !character.formation.broken;
		return ProcessBase();
	}

	protected override void DoStuffonCompletion()
	{
		npc.Interact(character);
	}

	public override void Destroy()
	{
		base.Destroy();
		character.reachedTargetPosition = true;
		character.SetState(Entity.State.waitForFormation, enabled: false);
	}
}
