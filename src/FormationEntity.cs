/*
 * Holds one entity's formation state: the group it belongs to, the entity it follows, its follow
 * distance and its vertical offset. FormationGroup fills these values through SetGroup and
 * SetFormation, and only the offset is pushed into the wrapped entity right away.
 */
using UnityEngine;

public class FormationEntity
{
	private GameEntity formationEntity;
	public GameEntity entity
	{
		get
		{
			return formationEntity;
		}
	}

	private FormationGroup formationGroup;
	public FormationGroup group
	{
		get
		{
			return formationGroup;
		}
	}

	private GameEntity formationTargetEntity;
	public GameEntity target
	{
		get
		{
			return formationTargetEntity;
		}
	}

	private float formDistance;
	public float formationDistance
	{
		get
		{
			return formDistance;
		}
	}

	private float formOffset;
	public float formationOffset
	{
		get
		{
			return formOffset;
		}
	}

	private bool formationUpdating;
	public bool updating 
	{
		get
		{
			return formationUpdating;
		}

		set
		{
			formationUpdating = value;
		}
	}

	// true if the unit either broke from formation or from a group that broke
	public bool broken
	{
		get
		{
			// Writing false clears only this unit's own flag, so the getter stays true for as long
			// as the group is marked broken.
			return hasBrokenFromFormation || (formationGroup != null && formationGroup.broken);
		}
		set
		{
			hasBrokenFromFormation = value;
		}
	}

	// true if the unit actually broke from formation
	public bool actuallyBrokenFormation
	{
		get
		{
			return hasBrokenFromFormation;
		}
	}
	
	private bool hasBrokenFromFormation;

	public FormationEntity (GameEntity entity)
	{
		formationEntity = entity;
		formationGroup = null;
	}

	public void SetFormation(GameEntity targetToFollow, float distance, float level)
	{
		formationTargetEntity = targetToFollow;
		formDistance = distance;
		formOffset = level;

		// The level goes straight into the entity's target floor offset, while the target and
		// distance are only stored here for readers of the getters.
		formationEntity.targetFloorOffset = level;
	}

	public void SetGroup(FormationGroup group)
	{
		formationGroup = group;
		// Leaving a group also clears any target marker the entity still shows.
		if (group == null && entity.targetMarker != null) entity.SetTargetMarker(null);
	}
}
