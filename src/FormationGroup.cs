/*
 * Arranges up to eight entities into one of several formations by giving each a follow target, a
 * follow distance and a vertical floor offset read from the Offsets table. Update drops dead and
 * self-broken members, measures the floor height of the leader's room, and makes every live member
 * follow the first one, scaling table distances by tightness and table heights by that floor
 * height. SetFormation switches the shape or tightness, rebuilds through Update, then fires
 * OnChangeFormation and informs the multiplayer grid and the local formation panel. A group built
 * from a list of entities starts from their current spacing, with the rightmost entity as leader.
 */
using UnityEngine;
using System.Collections.Generic;

public class FormationGroup
{	
	/// <summary>
	/// Matches the second and third dimensions of Offsets; Update leaves positions untouched when
	/// more live members than this remain.
	/// </summary>
	public const int MaxGroupSlots = 8;

    public delegate void OnChangeFormationCB(Formation formation);
    /// <summary>
    /// Raised only when the formation itself changes, after the rebuild, and not for a change of
    /// tightness alone.
    /// </summary>
    public event OnChangeFormationCB OnChangeFormation;

	private int groupIndex;
	public int id
	{
		get
		{
			return groupIndex;
		}
	}

	private List<FormationEntity> groupMembers;
	public List<FormationEntity> members
	{
		get
		{
			return groupMembers;
		}
	}

	private GameEntity groupLeader;
	public GameEntity leader
	{
		get
		{
			return groupLeader;
		}
	}

	private Formation groupFormation;
	public Formation formation
	{
		get
		{
			return groupFormation;
		}
	}

	/// <summary>
	/// Multiplies the first column of Offsets, so with 0.25 a table distance of 2.00 becomes a
	/// follow distance of 0.5.
	/// </summary>
	private float formationTightness = 0.25f;
	public float tightness
	{
		get
		{
			return formationTightness;
		}
		set
		{
			formationTightness = value;
		}
	}

	private bool holdFormationPosition;
	public bool holdPosition 
	{
		get
		{
			return holdFormationPosition;
		}
	}

	private bool hasFormationBeenBroken;
	public bool broken
	{
		get
		{
			return hasFormationBeenBroken;
		}
		set
		{
			hasFormationBeenBroken = value;
		}
	}

	private float formationMovementSpeed = 1.0f;
	public float movementSpeed
	{
		get
		{
			return formationMovementSpeed;
		}

		set
		{
			formationMovementSpeed = value;
		}
	}

	private NetPlayer ownerPlayer;
	public NetPlayer player
	{
		get
		{
			return ownerPlayer;
		}

		set
		{
			ownerPlayer = value;
		}
	}

	private Entity overrideTargetEntity;
	public Entity target
	{
		get
		{
			return overrideTargetEntity;
		}

		set
		{
			overrideTargetEntity = value;
		}
	}

	private DestroyableObject overrideDestroyable;
	public DestroyableObject destroyable
	{
		get
		{
			return overrideDestroyable;
		}

		set
		{
			overrideDestroyable = value;
		}
	}

	/// <summary>
	/// Written only by SetMovementDirection.
	/// </summary>
	private bool isMovingLeft = false;

	public FormationGroup(int index)
	{
		groupIndex = index;
		groupMembers = new List<FormationEntity>();
	}

	/// <summary>
	/// Builds a group from entities already on screen: index -1, formation line1 and speed 0.75 are
	/// set before the members are added, and MakeGroupFromEntities does not run Update, so the
	/// members keep their present spacing until the next rebuild.
	/// </summary>
	public FormationGroup(List<GameEntity> entities)
	{
		groupIndex = -1;
		groupMembers = new List<FormationEntity>();
		groupFormation = Formation.line1;
		formationMovementSpeed = 0.75f;
		MakeGroupFromEntities(entities);
	}

    public void SetGroupIndex(int index)
    {
		groupIndex = index;
    }

    public void AddMember(GameEntity entity)
    {
		// A new member takes on the group's hold-position setting, and the first member added to a
		// leaderless group becomes its leader.
		entity.SetState(Entity.State.holdPosition, holdPosition);
		if (groupLeader == null) groupLeader = entity;

		// The Contains check stops the same entity from being listed twice, while SetGroup still
		// runs every time.
		if (!groupMembers.Contains(entity.formation)) groupMembers.Add(entity.formation);
		entity.formation.SetGroup(this);
    }

	/// <summary>
	/// Only members that still point at this group are detached, so a member that already joined
	/// another group keeps it; the list is emptied either way.
	/// </summary>
	public void RemoveAll()
	{
		groupLeader = null;
		foreach (var member in groupMembers)
		{
			if (member.group == this)
			{
				member.SetGroup(null);
			}
		}
		groupMembers.Clear();
	}

	public void SetFormation(Formation formation)
	{
		// The tutorial flag is set only for a real change, and before the early return below.
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && TutorialManager.instance.hasHeardAboutFormationChange && formation != groupFormation)
		{
			TutorialManager.instance.hasChangedFormation = true;
		}
		
		if (formation == groupFormation) return;
		// Tightness comes from the settings for the chosen formation, so picking the current
		// formation again never reloads it.
		SetFormation(formation, Singleton<SettingsManager>.instance.GetFormationTightness(formation));
	}
	public void SetFormation(Formation formation, float tightness)
	{
		// Same formation: only a different tightness triggers a rebuild, and the event and
		// notifications below are skipped.
		if (formation == groupFormation)
		{
			if (formationTightness != tightness)
			{
				formationTightness = tightness;
				Update();
			}
			return;
		}

		// Formation and tightness must both be stored before Update, because Update reads them to
		// place every member.
		groupFormation = formation;
		formationTightness = tightness;
		Update();
        if (OnChangeFormation != null)
        {
            OnChangeFormation.Invoke(formation);
        }

		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			// In multiplayer the owner's landing party, if found, gets its grid arranged to match
			// this group.
			var landingParty = MonoSingleton<LandingPartyHandler>.instance.GetParty(ownerPlayer);
			if (landingParty != null)
			{
				MonoSingleton<LandingPartyGrid>.instance.SetGridFormation(landingParty.members, this);
			}
		}

		if (ownerPlayer != null && ownerPlayer.local && FormationPanel.instance != null)
		{
			// Only the local player's own group updates the formation panel.
			FormationPanel.instance.SetFormation(groupFormation, false);
		}
	}

	public void SetLeader(GameEntity leader)
	{
		groupLeader = leader;
	}

	public void Update()
	{
		// To be safe, don't attempt Update on an empty group
		if((groupLeader == null) && (groupMembers.Count == 0))
		{
			return;
		}

		// Don't rebuild an uninitialized formation
		if(groupFormation == Formation.none)
		{
			return;
		}

		// Uses the leader's current room, or else asks the map for the room at the leader's
		// position.
		Room room = groupLeader.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(groupLeader.transform.position);

		// Filter out any released members and declare the size of the group
		List<FormationEntity> allMembers = groupMembers.FindAll(delegate(FormationEntity x) {	return (!x.entity.dead && !x.actuallyBrokenFormation); }) ;
		int formationIndex = (int)groupFormation-1;
		int numMembers = allMembers.Count;

		// This should never really happen, but there's almost certainly an 8-entity limit for visual presentation purposes.
		if((numMembers == 0) || (numMembers > MaxGroupSlots))
		{
			return;
		}

		// Scan all group members, and lead them into formation
		GameEntity prevEntity = null;
		// The table's second column is a fraction of this floor height.
		float groupLevel = room.floorBoundaries.height;
		int i = 0;
		// Now a row index: three live members give 2, which reads the "FormationEntities: 3"
		// block.
		numMembers -= 1; // Convert to index offset

		foreach(FormationEntity entity in allMembers)
		{
			// Example for Formation II with four members, tightness 0.25 and floor height 10: slot
			// 2 reads {1.00, 0.30}, giving distance 0.25 and offset 3. The first member gets a
			// null target, so it leads.
			entity.SetFormation(prevEntity, tightness * Offsets[formationIndex,numMembers,i,0], groupLevel * Offsets[formationIndex,numMembers,i,1]);
			// After the first pass prevEntity holds the first live member, so every later member
			// follows that one, not the member just before it.
			prevEntity = prevEntity ?? entity.entity;
			++i;
		}

		// Sanity check
		if(prevEntity != null)
		{
			// The first live member becomes the leader, so the leader moves on when the old one
			// dies or breaks away.
			SetLeader(prevEntity);
		}
	}

	public bool IsMovingLeft()
	{
		return isMovingLeft;
	}
	
	public void SetMovementDirection(Vector2 direction)
	{
		// Compares the given x with the leader's x, so the argument is read as a point in the
		// world, and it is left of the leader when its x is smaller.
		isMovingLeft = direction.x < groupLeader.transform.position.x;
	}

	private void MakeGroupFromEntities(List<GameEntity> entities)
	{
		// The first pass picks the entity with the largest x as leader; on a tie the earlier
		// entity stays leader.
		Vector3 rightMostPos = Vector3.zero;
		foreach (GameEntity entity in entities)
		{
			Vector3 entityPos = entity.transform.position;
			if (groupLeader == null || entityPos.x > rightMostPos.x)
			{
				groupLeader = entity;
				rightMostPos = entityPos;
			}
		}

		foreach (GameEntity entity in entities)
		{
			// The leader is already set, so AddMember only adds the member here.
			AddMember(entity);
			Vector3 entityPos = entity.transform.position;
			// Distance is the gap from the rightmost x, e.g. a leader at x 5 and a member at x 2
			// give 3, and the leader gets a null target and distance 0. Each entity keeps its
			// current floor offset.
			entity.formation.SetFormation(entity != groupLeader ? groupLeader : null, rightMostPos.x - entityPos.x, entity.floorOffset);
		}
	}

	/// <summary>
	/// Indexed as [formation - 1, live members - 1, slot, column]: column 0 is a distance step
	/// scaled by tightness and column 1 is a fraction of floor height. Slot 0 is the first live
	/// member, and slots past the member count are never read.
	/// </summary>
	private readonly float[,,,] Offsets = new float[,,,]
	{ 
		{ // Formation I
			{ // FormationEntities: 1 
				{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 2 
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 3
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},    
			{ // FormationEntities: 4
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 3.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 5
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 3.00f, 0.50f },{ 4.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 6
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 3.00f, 0.50f },{ 4.00f, 0.50f },{ 5.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 7
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 3.00f, 0.50f },{ 4.00f, 0.50f },{ 5.00f, 0.50f },{ 6.00f, 0.50f },{ 0.00f, 0.00f },
			},            
			{ // FormationEntities: 8
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 2.00f, 0.50f },{ 3.00f, 0.50f },{ 4.00f, 0.50f },{ 5.00f, 0.50f },{ 6.00f, 0.50f },{ 7.00f, 0.50f },		
			},
		},
		{ // Formation II
			{ // FormationEntities: 1 
				{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 2 
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 3
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},    
			{ // FormationEntities: 4
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 1.00f, 0.70f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 5
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 1.00f, 0.70f },{ 2.00f, 0.30f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 6
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 1.00f, 0.70f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 7
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 1.00f, 0.70f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 3.00f, 0.30f },{ 0.00f, 0.00f },
			},            
			{ // FormationEntities: 8
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 1.00f, 0.30f },{ 1.00f, 0.70f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 3.00f, 0.30f },{ 3.00f, 0.70f },
			},                  
		},
		{ // Formation III
			{ // FormationEntities: 1 
				{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 2 
				{ 0.00f, 0.30f },{ 0.00f, 0.70f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 3
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},    
			{ // FormationEntities: 4
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 1.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 5
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 1.00f, 0.25f },{ 1.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 6
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 1.00f, 0.25f },{ 1.00f, 0.50f },{ 1.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 7
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 1.00f, 0.25f },{ 1.00f, 0.50f },{ 1.00f, 0.75f },{ 2.00f, 0.50f },{ 0.00f, 0.00f },
			},            
			{ // FormationEntities: 8
				{ 0.00f, 0.25f },{ 0.00f, 0.50f },{ 0.00f, 0.75f },{ 1.00f, 0.25f },{ 1.00f, 0.50f },{ 1.00f, 0.75f },{ 2.00f, 0.25f },{ 2.00f, 0.75f },
			},                  
		},
		{ // Formation IV
			{ // FormationEntities: 1 
				{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 2 
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 3
				{ 0.00f, 0.5f },{ 1.00f, 0.33f },{ 1.00f, 0.67f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},    
			{ // FormationEntities: 4
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.67f },{ 2.00f, 0.25f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 5
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.67f },{ 2.00f, 0.25f },{ 2.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 6
				{ 0.00f, 0.50f },{ 1.00f, 0.40f },{ 1.00f, 0.60f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 3.00f, 0.20f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 7
				{ 0.00f, 0.50f },{ 1.00f, 0.40f },{ 1.00f, 0.60f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 3.00f, 0.20f },{ 3.00f, 0.80f },{ 0.00f, 0.00f },
			},            
			{ // FormationEntities: 8
				{ 0.00f, 0.50f },{ 1.00f, 0.40f },{ 1.00f, 0.60f },{ 2.00f, 0.30f },{ 2.00f, 0.70f },{ 3.00f, 0.20f },{ 3.00f, 0.80f },{ 4.00f, 0.125f }, 
			},                 
		},
		{ // Formation V
			{ // FormationEntities: 1 
				{ 0.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 2 
				{ 0.00f, 0.50f },{ 1.00f, 0.50f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 3
				{ 0.00f, 0.5f },{ 1.00f, 0.33f },{ 1.00f, 0.67f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},    
			{ // FormationEntities: 4
				{ 0.00f, 0.50f },{ 1.00f, 0.25f },{ 1.00f, 0.50f },{ 1.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 5
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.66f },{ 2.00f, 0.25f },{ 2.00f, 0.75f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 6
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.66f },{ 2.00f, 0.20f },{ 2.00f, 0.50f },{ 2.00f, 0.80f },{ 0.00f, 0.00f },{ 0.00f, 0.00f },
			},
			{ // FormationEntities: 7
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.66f },{ 2.00f, 0.20f },{ 2.00f, 0.50f },{ 2.00f, 0.80f },{ 3.00f, 0.50f },{ 0.00f, 0.00f },
			},            
			{ // FormationEntities: 8
				{ 0.00f, 0.50f },{ 1.00f, 0.33f },{ 1.00f, 0.66f },{ 2.00f, 0.25f },{ 2.00f, 0.50f },{ 2.00f, 0.75f },{ 3.00f, 0.15f },{ 3.00f, 0.85f },
			},                 
		},
	};
}
