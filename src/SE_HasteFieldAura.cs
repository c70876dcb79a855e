/*
 * Runs an aura on its parent. On each non-client Process it gives an SE_HasteFieldAuraChild to
 * every friendly, living entity in the same room within range. An existing child is replaced only
 * when it is weaker. ConstructChild is handed to the AuraEffect base and reads the haste value
 * from the parent effect. With the vertIndNeuroFiel tech, aggro NPCs in range can also be stunned,
 * at most once per 3 real seconds. Range and haste are serialized in that order for Deserialize.
 */
using UnityEngine;

public class SE_HasteFieldAura : AuraEffect<SE_HasteFieldAuraChild> {

	/// <summary>
	/// Holds the realtimeSinceStartup of the last stun. It starts at construction, so no stun can
	/// happen in the first 3 seconds.
	/// </summary>
	float lastStunProc;

	float hasteAmount = 1;

	public SE_HasteFieldAura(GameEntity parent, GameEntity caster,
		float auraRange, float hasteFactor) : base(parent, caster, auraRange, 
		ConstructChild) {

		effectType = StatusEffectType.hasteAura;
		stackAmount = 1;

		effectGlobalStacking = false;

		statusEffectIconName = "SEIcon_HasteAura";

		range = auraRange;

		hasteAmount = hasteFactor;

		lastStunProc = Time.realtimeSinceStartup;

		// A hasteFactor of 0.25 displays as 25.0.
		string hasteTxt = green + (hasteAmount * 100).ToString("N1") + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Increases fire rate by {0}."), hasteTxt);

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			,false, false, false, true, false, true, true, false, false, false
			, true, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Haste Field");

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.firerateBuffPrefab;
	}

	public float haste {
		get { return hasteAmount; }
	}

	/// <summary>
	/// Static so it can be passed to the base constructor; the cast expects parentEffect to be an
	/// SE_HasteFieldAura.
	/// </summary>
	static SE_HasteFieldAuraChild ConstructChild(
		GameEntity parent, GameEntity caster, float auraRange
		, StatusEffect parentEffect) {
		return new SE_HasteFieldAuraChild(parent, caster, auraRange
			, (parentEffect as SE_HasteFieldAura).haste);
	}

	/// <summary>
	/// Excludes dead, incapacitated and black-hole entities, and keeps only those the parent treats
	/// as friendly.
	/// </summary>
	protected override bool AuraEffectCondition(Entity e) {
		GameEntity currentEntity = e as GameEntity;
		return !currentEntity.dead && !currentEntity.incapacitated && !currentEntity.IsType(GameEntityType.BlackHole) 
			&& parentEntity.IsFriendly(e);
	}

	public override void Process() {

		// Called in place of base.Process; this method has no toBeRemoved or duration check.
		ProcessStatusEffectClassRoot();

		// Without a room there is no entity list to scan.
		if(parentEntity.currentRoom == null) {
			return;
		}

		// Clients stop here, so children and stuns are added only on the non-client side.
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		foreach(Entity e in parentEntity.currentRoom.entities) {

			if(e != parentEntity) {
				if(AuraEffectCondition(e)) {
					if(Vector2.Distance(
						new Vector2(parentEntity.transform.position.x, parentEntity.transform.position.y)
						, new Vector2(e.transform.position.x, e.transform.position.y)) < range) {

						GameEntity gE = e as GameEntity;
						StatusEffect newEffect;

						// Only the first hasteAuraChild in the type-sorted list is compared. An
						// existing 0.2 against this aura's 0.3 is replaced; an equal or stronger
						// child is left alone.
						if (gE.actualStatics.HasDebuffOfType(StatusEffectType.hasteAuraChild)) {
							if((gE.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild][0] as SE_HasteFieldAuraChild).haste < hasteAmount) {
								gE.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.hasteAuraChild][0].toBeRemoved = true;

								newEffect = ConstructChild(gE, parentEntity, range, this as SE_HasteFieldAura);
								gE.actualStatics.AddNewStatusEffect(newEffect, false);
							}
						}
						else {
							newEffect = ConstructChild(gE, parentEntity, range, this as SE_HasteFieldAura);
							gE.actualStatics.AddNewStatusEffect(newEffect, false);
						}
					}
				}
			}
		}

		if(parentEntity.techs.vertIndNeuroFiel.achieved) {
			foreach(Entity e in parentEntity.currentRoom.entities) {

				if(e.isNPC && e.ai.state == EntityAI.State.aggro && !e.dead) {

					GameEntity gE = e as GameEntity;

					if(!gE.actualStatics.HasDebuffOfType(StatusEffectType.stunned)) {
						if(Vector2.Distance(
							new Vector2(parentEntity.transform.position.x, parentEntity.transform.position.y)
							, new Vector2(e.transform.position.x, e.transform.position.y)) < range) {

							// A stun fires only when this frame's deltaTime exceeds a random value
							// between 0 and 7. At 0.02 s per frame, that is roughly a 0.3% chance
							// per eligible NPC per frame.
							float rng = Random.Range(0f, 7f);

							if(Time.realtimeSinceStartup > 3f + lastStunProc && Time.deltaTime > rng) {

								GameEntity gE2 = e as GameEntity;

								gE2.actualStatics.AddNewStatusEffect(new SE_Stunned(gE2, parentEntity), false);
								// The cooldown timestamp is shared by all NPCs, so one stun blocks
								// every other for 3 seconds.
								lastStunProc = Time.realtimeSinceStartup;
							}
						}
					}
				}
			}
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);

		p.Write(range);
		p.Write(hasteAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {

		float r = p.ReadFloat();
		float h = p.ReadFloat();

		return new SE_HasteFieldAura(parent, caster, r, h);
	}
}
