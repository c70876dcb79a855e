/*
 * Keeps, for one parent entity, a table of other entities ordered by threat, and picks the
 * parent's target from that table. Entries are mirrored: adding an entity also registers this
 * table as a listener on that entity's own Threat, so the entity can later remove itself from
 * every table that holds it. Each change to a threat level re-sorts the list and calls
 * UpdateThreatEntity, which chooses a target, applies it to the parent, raises
 * OnThreatEntityChange and, on the host, sends a target-change sync. Time.time stamps decide
 * whether aggro is still held inside a 15-second window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Threat
{
	public delegate void OnThreatEntityChangeCB(Entity threatEntity);

	/// <summary>
	/// One row in a threat table: the entity, its accumulated threat, whether it has aggroed, and
	/// the time of its last aggro event.
	/// </summary>
	public class ThreatEntity
	{
		public Entity entity;

		internal float threatLevel;

		internal float lastAggroEvent;

		internal bool hasAggroed;

		internal ThreatEntity(Entity threatEntity)
		{
			entity = threatEntity;
			// Dead entities start at -1, so they sort below living entries that start at zero.
			threatLevel = threatEntity.dead ? -1f : 0f;
			hasAggroed = false;
			lastAggroEvent = Time.time;
		}

		/// <summary>
		/// Distance weight for melee sorting: 1 at 0.8 units or closer, falling linearly to 0.2 at
		/// 2.5 units and beyond. For example, distance 1.65 gives a falloff of 0.5 and a weight of
		/// 0.6.
		/// </summary>
		public float GetMeleeThreatMultiplier(ref Vector2 position)
		{
			Vector2 offset = (Vector2)entity.transform.position - position;
			float magnitude = offset.magnitude;
			float falloff = (magnitude - 0.8f) / 1.7f;
			return Mathf.Lerp(1f, 0.2f, Mathf.Clamp01(falloff));
		}
	}

	/// <summary>
	/// Seconds after which aggro lapses; both IsStillAggroing overloads compare against the same
	/// 15-second value, written as a literal.
	/// </summary>
	public const float AggroDropTimer = 15f;

	/// <summary>
	/// Share of threat that IncreaseThreat passes to nearby crew when the parent is not an NPC,
	/// written there as a literal.
	/// </summary>
	private const float AoeThreatPercentage = 0.2f;

	private const float AoeThreatRange = 0.8f;

	/// <summary>
	/// Static, so it applies to every Threat at once; when true, characters acquire targets from
	/// the threat list the same way NPCs do.
	/// </summary>
	public static bool automaticCharacterTargetAcquiring;

	private Entity parentEntity;

	/// <summary>
	/// Ordered with the highest threat first, or the highest distance-weighted threat in the melee
	/// mode; it holds the same ThreatEntity objects as threatMap, so the two must be changed
	/// together.
	/// </summary>
	private List<ThreatEntity> threatEntities;

	/// <summary>
	/// The other tables that list this parent entity; each is added here by the AddEntity call on
	/// that table.
	/// </summary>
	private List<Threat> threatListeners;

	private Dictionary<Entity, ThreatEntity> threatMap;

	/// <summary>
	/// Whether the current target came from the parent's override target and not from the threat
	/// list.
	/// </summary>
	private bool targetIsOverride;

	private Entity mostThreateningEntity;

	private Predicate<Entity> condition;

	private float previousThreatChange;

	private float previousThreatChangeCausedByUs;

	private bool useThreatScalingWithMelee;

	private bool allowedToDropAggro = true;

	public List<ThreatEntity> threatEntityList => threatEntities;

	public Entity threateningEntity => mostThreateningEntity;

	/// <summary>
	/// Returns the first entry even if it is dead; GetMostThreateningEntity skips dead entries.
	/// </summary>
	public Entity topThreat => (threatEntities.Count <= 0) ? null : threatEntities[0].entity;

	public bool isAllowedToDropAggro => allowedToDropAggro;

	public event OnThreatEntityChangeCB OnThreatEntityChange;

	public Threat(Entity entity)
	{
		parentEntity = entity;
		threatEntities = new List<ThreatEntity>();
		threatListeners = new List<Threat>();
		threatMap = new Dictionary<Entity, ThreatEntity>();
		mostThreateningEntity = null;
	}

	public void Cleanup()
	{
		// Works on a copy because each RemoveEntity call on another table calls RemoveListener
		// back on this one, which would change the list during enumeration.
		Threat[] listeners = new Threat[threatListeners.Count];
		threatListeners.CopyTo(listeners);
		foreach (Threat threat in listeners)
		{
			threat.RemoveEntity(parentEntity);
		}
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			threatEntity.entity.threat.RemoveListener(this);
		}
		threatListeners.Clear();
		threatEntities.Clear();
		threatMap.Clear();
	}

	public void AddEntity(Entity entity)
	{
		// Null, dead or disabled entities are ignored, and an entity already in the table keeps
		// its current threat.
		if (!(entity == null) && !entity.dead && !entity.disabled)
		{
			ThreatEntity threatEntity = GetThreatEntity(entity);
			if (threatEntity == null)
			{
				threatEntity = new ThreatEntity(entity);
				threatEntity.threatLevel = GetInitialThreatForEntity(entity);
				// When the parent is dead, Sort returns at once, so the new entry is placed in the
				// map but not in the list.
				Sort(threatEntity);
				threatMap.Add(entity, threatEntity);
				// Lets the added entity reach this table later through Cleanup, NeutralizeSelf or
				// MultiplyGeneratedThreat.
				entity.threat.AddListener(this);
				previousThreatChangeCausedByUs = Time.time;
			}
		}
	}

	/// <summary>
	/// Only melee parents get a head start. For example, a level 3 entity with no dangerCost at
	/// distance 2.6 gets 30 × (3.9 / 6.5) = 18; at 6.5 units or beyond it gets 0. The entity must
	/// be a GameEntity for the cast to succeed.
	/// </summary>
	private float GetInitialThreatForEntity(Entity entity)
	{
		GameEntity gameEntity = (GameEntity)entity;
		if (gameEntity.actualStatics == null)
		{
			return 0f;
		}
		if (parentEntity.mainWeaponIsMelee)
		{
			if (gameEntity.actualStatics.baseStats.dangerCost != 0f)
			{
				return gameEntity.actualStatics.baseStats.level * 10f * gameEntity.actualStatics.baseStats.dangerCost;
			}
			return gameEntity.actualStatics.baseStats.level * 10f * Mathf.Clamp01((6.5f - Vector2.Distance((Vector2)parentEntity.transform.position, (Vector2)entity.transform.position)) / 6.5f);
		}
		return 0f;
	}

	public void RefreshEntity(Entity entity)
	{
		if (GetThreatEntity(entity) != null)
		{
			float time = Time.time;
			// Renews the aggro timestamp without changing the threat level.
			GetThreatEntity(entity).lastAggroEvent = time;
			previousThreatChangeCausedByUs = time;
		}
	}

	public void RemoveEntity(Entity entity)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			threatEntities.Remove(threatEntity);
			threatMap.Remove(entity);
			// Re-selects the target so that it can move off the removed entity.
			UpdateThreatEntity();
			entity.threat.RemoveListener(this);
		}
	}

	public bool IsThreatening(Entity entity)
	{
		return threatMap.ContainsKey(entity);
	}

	private void AddListener(Threat threat)
	{
		if (!threatListeners.Contains(threat))
		{
			threatListeners.Add(threat);
		}
	}

	private void RemoveListener(Threat threat)
	{
		if (threatListeners.Contains(threat))
		{
			threatListeners.Remove(threat);
		}
	}

	public void IncreaseThreat(Entity entity, float amount = 1f)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			// A parent that is not an NPC keeps 80% and gives 20% to living crew within 0.8 units.
			// For example, 10 threat adds 8 here and 2 to each such crew member's table.
			if (!parentEntity.isNPC)
			{
				float impactedEntitiesAmount = 0.2f * amount;
				amount *= 0.8f;
				GenerateGlobalThreatToPlayerCharacters(entity, impactedEntitiesAmount);
			}
			threatEntity.threatLevel += amount;
			threatEntity.hasAggroed = true;
			Sort(threatEntity);
			threatEntity.entity.OnGenerateThreat(parentEntity, amount);
			float time = Time.time;
			// Stamps both sides so that IsStillAggroing stays true for both tables.
			previousThreatChange = time;
			entity.threat.previousThreatChange = time;
			entity.threat.previousThreatChangeCausedByUs = time;
			threatEntity.lastAggroEvent = time;
		}
	}

	/// <summary>
	/// Leaves hasAggroed and every timestamp unchanged, so the aggro window is not extended.
	/// </summary>
	public void IncreaseThreatWithoutAggroing(Entity entity, float amount = 1f)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			threatEntity.threatLevel += amount;
			Sort(threatEntity);
			threatEntity.entity.OnGenerateThreat(parentEntity, amount);
		}
	}

	public void DecreaseThreat(Entity entity, float amount = 1f)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			threatEntity.threatLevel -= amount;
			Sort(threatEntity);
		}
	}

	/// <summary>
	/// The default of -1 ranks the entity below entries with zero threat, the same way a dead
	/// entity starts.
	/// </summary>
	public void SetThreat(Entity entity, float amount = -1f)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			threatEntity.threatLevel = amount;
			Sort(threatEntity);
		}
	}

	public void GenerateGlobalThreat(float amount = 1f)
	{
		List<Entity> entitiesWithinAggroRange = parentEntity.GetEntitiesWithinAggroRange();
		if (entitiesWithinAggroRange.Count != 0)
		{
			// Splits the threat evenly; for example, 6 across 3 entities adds 2 each. Each nearby
			// entity only gains threat against the parent if the parent is already in its table.
			float amountPerEntity = amount / (float)entitiesWithinAggroRange.Count;
			foreach (Entity entity in entitiesWithinAggroRange)
			{
				entity.threat.IncreaseThreatWithoutAggroing(parentEntity, amountPerEntity);
			}
		}
	}

	private void GenerateGlobalThreatToPlayerCharacters(Entity entity, float amount)
	{
		Vector3 position = parentEntity.transform.position;
		MonoSingleton<LandingPartyHandler>.instance.crew.ForEach(delegate(Character c)
		{
			if (!c.dead && !c.disabled && Vector2.Distance((Vector2)position, (Vector2)c.transform.position) < 0.8f)
			{
				c.threat.IncreaseThreatWithoutAggroing(entity, amount);
			}
		});
	}

	/// <summary>
	/// With onlyResetThreat, the parent stays in other tables with its threat set to 0. Without it,
	/// Cleanup removes the parent from those tables and empties this one.
	/// </summary>
	public void NeutralizeSelf(bool onlyResetThreat, bool removeFromListeners = false)
	{
		if (onlyResetThreat)
		{
			foreach (Threat threatListener in threatListeners)
			{
				threatListener.SetThreat(parentEntity, 0f);
			}
		}
		else
		{
			if (removeFromListeners)
			{
				Threat[] listeners = new Threat[threatListeners.Count];
				threatListeners.CopyTo(listeners);
				foreach (Threat threat in listeners)
				{
					threat.RemoveEntity(parentEntity);
				}
			}
			Cleanup();
		}
		if (mostThreateningEntity != null)
		{
			mostThreateningEntity = null;
		}
		if (!onlyResetThreat)
		{
			threatEntities.Clear();
			threatListeners.Clear();
		}
	}

	/// <summary>
	/// Scales the parent's threat in every table that holds it; for example, a multiplier of 0.5
	/// halves it. It works on a copy of the listeners, like Cleanup.
	/// </summary>
	public void MultiplyGeneratedThreat(float multiplier)
	{
		Threat[] listeners = new Threat[threatListeners.Count];
		threatListeners.CopyTo(listeners);
		foreach (Threat threat in listeners)
		{
			threat.SetThreat(parentEntity, multiplier * threat.GetThreat(parentEntity));
			if (threat.mostThreateningEntity == parentEntity)
			{
				threat.UpdateThreatEntity();
			}
		}
	}

	private ThreatEntity GetThreatEntity(Entity entity)
	{
		if (entity == null)
		{
			return null;
		}
		if (!threatMap.ContainsKey(entity))
		{
			return null;
		}
		return threatMap[entity];
	}

	/// <summary>
	/// Returns 0 for an unknown entity, the same value a new entry starts with; use IsThreatening
	/// to tell them apart. A null entity makes ContainsKey throw.
	/// </summary>
	public float GetThreat(Entity entity)
	{
		if (!threatMap.ContainsKey(entity))
		{
			return 0f;
		}
		return threatMap[entity].threatLevel;
	}

	public void AggroUs(Entity entity)
	{
		if (entity == null)
		{
			return;
		}
		if (threatMap.ContainsKey(entity))
		{
			threatMap[entity].hasAggroed = true;
			float time = Time.time;
			threatMap[entity].lastAggroEvent = time;
			threatMap[entity].hasAggroed = true;
			previousThreatChangeCausedByUs = time;
			previousThreatChange = time;
		}
	}

	public bool HasAggroedUs(Entity entity)
	{
		if (!threatMap.ContainsKey(entity))
		{
			return false;
		}
		return threatMap[entity].hasAggroed;
	}

	/// <summary>
	/// Skipped when the parent is dead. The default path removes the entry and reinserts it before
	/// the first entry with strictly lower threat, so ties go after existing entries: inserting 5
	/// into [10, 5, 5] appends it at the end.
	/// </summary>
	private void Sort(ThreatEntity entity)
	{
		if (parentEntity.dead)
		{
			return;
		}
		if (!parentEntity.mainWeaponIsMelee || !useThreatScalingWithMelee)
		{
			if (threatEntities.Contains(entity))
			{
				threatEntities.Remove(entity);
			}
			int insertIndex = 0;
			foreach (ThreatEntity threatEntity in threatEntities)
			{
				if (entity.threatLevel > threatEntity.threatLevel)
				{
					threatEntities.Insert(insertIndex, entity);
					UpdateThreatEntity();
					return;
				}
				insertIndex++;
			}
			threatEntities.Add(entity);
			UpdateThreatEntity();
		}
		else
		{
			// Melee path: sorts the whole list by threat times distance weight, with nearer
			// entries first on ties. For example, threat 10 at 0.5 units (score 10) outranks
			// threat 30 at 3 units (score 6).
			Vector2 position = parentEntity.transform.position;
			if (!threatEntities.Contains(entity))
			{
				threatEntities.Add(entity);
			}
			threatEntities.Sort((ThreatEntity e1, ThreatEntity e2) => {
				float distanceWeight1 = e1.GetMeleeThreatMultiplier(ref position);
				float distanceWeight2 = e2.GetMeleeThreatMultiplier(ref position);
				float weightedThreat1 = distanceWeight1 * e1.threatLevel;
				float weightedThreat2 = distanceWeight2 * e2.threatLevel;
				if (weightedThreat1 < weightedThreat2)
				{
					return 1;
				}
				if (weightedThreat1 > weightedThreat2)
				{
					return -1;
				}
				if (distanceWeight1 < distanceWeight2)
				{
					return 1;
				}
				if (distanceWeight1 > distanceWeight2)
				{
					return -1;
				}
				return 0;
			});
			UpdateThreatEntity();
		}
	}

	/// <summary>
	/// Keeps the current target when no override exists and that target is alive, threatening and
	/// goingToDieSoon. Otherwise, when a condition is set and the parent is an NPC or automatic
	/// acquiring is on, it takes the first entry that matches the condition and can be attacked. It
	/// prefers a threatening entry that is not melee when the parent prefers ranged targets, and
	/// not airborne for more than 0.5 s when the parent is melee; failing that, it falls back to
	/// the first match.
	/// </summary>
	public void UpdateThreatEntity()
	{
		Entity overrideTargetEntity = parentEntity.GetOverrideTargetEntity();
		bool isOverride = true;
		if (overrideTargetEntity == null && threateningEntity != null && !threateningEntity.dead && !threateningEntity.incapacitated && !threateningEntity.disabled && threateningEntity.threatening && ((GameEntity)threateningEntity).actualStatics != null && ((GameEntity)threateningEntity).actualStatics.goingToDieSoon)
		{
			return;
		}
		if (overrideTargetEntity == null && condition != null && (parentEntity.isNPC || automaticCharacterTargetAcquiring))
		{
			GameEntity fallbackTarget = null;
			isOverride = false;
			int i = 0;
			int count = threatEntities.Count;
			for (; i < count; i++)
			{
				ThreatEntity threatEntity = threatEntities[i];
				GameEntity candidate = (GameEntity)threatEntity.entity;
				if (candidate != null && condition(candidate) && candidate.canbeAttacked)
				{
					if (candidate.threatening && (!((GameEntity)parentEntity).preferRangedTargets || !candidate.mainWeaponIsMelee) && (!parentEntity.mainWeaponIsMelee || !candidate.inAir || !(candidate.timeInAir > 0.5f)))
					{
						overrideTargetEntity = candidate;
						break;
					}
					if (fallbackTarget == null)
					{
						fallbackTarget = candidate;
					}
				}
			}
			overrideTargetEntity = overrideTargetEntity ?? fallbackTarget;
		}
		bool targetChanged = parentEntity.target != overrideTargetEntity;
		// Nothing changes when the target and its override state are both the same.
		if (!targetChanged && targetIsOverride == isOverride)
		{
			return;
		}
		float time = Time.time;
		if (overrideTargetEntity != null && targetChanged)
		{
			ThreatEntity targetThreat = GetThreatEntity(overrideTargetEntity);
			if (targetThreat != null)
			{
				// Renews a newly chosen target's timestamp so that IsStillAggroing(entity) does
				// not drop it at once.
				targetThreat.lastAggroEvent = time;
			}
		}
		mostThreateningEntity = overrideTargetEntity;
		targetIsOverride = isOverride;
		// Characters without automatic acquiring only apply override targets; a threat-chosen
		// target is recorded but not applied.
		if (parentEntity is Character && !automaticCharacterTargetAcquiring)
		{
			if (targetIsOverride)
			{
				parentEntity.SetTargetEntity(mostThreateningEntity, targetIsOverride);
			}
		}
		else
		{
			parentEntity.SetTargetEntity(mostThreateningEntity, targetIsOverride);
		}
		previousThreatChangeCausedByUs = time;
		if (this.OnThreatEntityChange != null && targetChanged)
		{
			this.OnThreatEntityChange(overrideTargetEntity);
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && targetChanged)
		{
			HostSend.EntitySync.TargetChange((GameEntity)parentEntity);
		}
	}

	/// <summary>
	/// Keeps the threat level; the zero timestamp makes IsStillAggroing(entity) false once
	/// Time.time reaches 15.
	/// </summary>
	public void DropAggroOn(Entity entity)
	{
		ThreatEntity threatEntity = GetThreatEntity(entity);
		if (threatEntity != null)
		{
			threatEntity.hasAggroed = false;
			threatEntity.lastAggroEvent = 0f;
		}
	}

	public void DropAggroOnAllTargets()
	{
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			threatEntity.hasAggroed = false;
			threatEntity.lastAggroEvent = 0f;
		}
	}

	public Predicate<Entity> GetCondition()
	{
		return condition;
	}

	public void SetCondition(Predicate<Entity> cond)
	{
		condition = cond;
	}

	/// <summary>
	/// Requires a condition to have been set; invoking a null delegate throws.
	/// </summary>
	public bool MatchesAggroCondition(Entity entity)
	{
		return condition(entity);
	}

	public List<Entity> GetAllEntitiesOrderedByThreat()
	{
		List<Entity> entities = new List<Entity>();
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (!threatEntity.entity.dead)
			{
				entities.Add(threatEntity.entity);
			}
		}
		return entities;
	}

	public List<Entity> GetEntities(Predicate<Entity> match)
	{
		List<Entity> matches = new List<Entity>();
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (match(threatEntity.entity))
			{
				matches.Add(threatEntity.entity);
			}
		}
		return matches;
	}

	/// <summary>
	/// Returns the first living entry in list order, or null with a threat of 0 when there is none.
	/// </summary>
	public Entity GetMostThreateningEntity(out float threat)
	{
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (!threatEntity.entity.dead)
			{
				threat = threatEntity.threatLevel;
				return threatEntity.entity;
			}
		}
		threat = 0f;
		return null;
	}

	public float GetHighestThreatValue()
	{
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (!threatEntity.entity.dead)
			{
				return threatEntity.threatLevel;
			}
		}
		return 0f;
	}

	public Entity GetMostThreateningEntityMatching(Predicate<Entity> match, out float threat)
	{
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (match(threatEntity.entity))
			{
				threat = threatEntity.threatLevel;
				return threatEntity.entity;
			}
		}
		threat = 0f;
		return null;
	}

	/// <summary>
	/// Matches are collected first because RemoveEntity changes the list.
	/// </summary>
	public void RemoveAllEntitiesMatching(Predicate<Entity> match)
	{
		List<Entity> matches = new List<Entity>();
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (match(threatEntity.entity))
			{
				matches.Add(threatEntity.entity);
			}
		}
		foreach (Entity entity in matches)
		{
			RemoveEntity(entity);
		}
	}

	public bool HasThreateningTargetsLeft()
	{
		foreach (ThreatEntity threatEntity in threatEntities)
		{
			if (!threatEntity.entity.dead && !threatEntity.entity.disabled)
			{
				return true;
			}
		}
		return false;
	}

	public int GetThreats()
	{
		return threatEntities.Count;
	}

	/// <summary>
	/// Ignores individual entries: true for 15 s after any threat change on this table, and always
	/// true while dropping aggro is disallowed.
	/// </summary>
	public bool IsStillAggroing()
	{
		if (!allowedToDropAggro)
		{
			return true;
		}
		return Time.time - previousThreatChange < 15f;
	}

	/// <summary>
	/// Both clocks must be inside the window. For example, an entity last aggroed at 100 with our
	/// last change at 110 gives true at t=114 but false at t=116.
	/// </summary>
	public bool IsStillAggroing(Entity entity)
	{
		if (!threatMap.ContainsKey(entity))
		{
			return false;
		}
		if (!allowedToDropAggro)
		{
			return true;
		}
		float time = Time.time;
		return time - threatMap[entity].lastAggroEvent < 15f && time - previousThreatChangeCausedByUs < 15f;
	}

	public void SetUseThreatScalingWithMelee(bool threatScaling)
	{
		useThreatScalingWithMelee = threatScaling;
	}

	public void SetAllowedToDropAggro(bool allowed)
	{
		allowedToDropAggro = allowed;
	}
}
