/*
 * Turns the health-over-time effect into a leech. Process does not call base.Process and runs its
 * own tick instead. Every 1 / ticksPerSecond seconds it damages each living NPC within 0.5 units
 * of the caster by tickAmount. It then heals the parent by the health those NPCs actually lost.
 * Damage and healing run only on non-clients; the green tint plays everywhere. tickAmount and
 * duration are serialized for Deserialize.
 */
using UnityEngine;

public class SE_StressRedirection : SE_HealthOverTime {

	public SE_StressRedirection(GameEntity parent, GameEntity caster, float tick
		, float effectDuration) : base(parent, caster, tick, effectDuration, 1, DamageType.physical) {

		stackAmount = 1;

		effectGlobalStacking = false;

		statusEffectIconName = "SEIcon_StressRedirection";

		effectType = StatusEffectType.stressRedirection;

		statusEffectGroup = new StatusEffectGroupContainer(false, false, false
			, true, false, false, false, true, false, false, false, false, true
			, true, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Stress Redirection");

		string evilTxt = green + tick.ToString() + white;

		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Leeches {0} health from enemies inside 0.5 unit radius. Effect lasts for {1}s."), evilTxt,effectDuration.ToString());

		indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalBuffPrefab;

		effectCastPrefab = MonoSingleton<EffectContainer>.instance.tacStressRedirectPrefab;

	}

	public override void Process() {

		if(!toBeRemoved) {

			// Both timers advance here because base.Process is skipped.
			timeSinceStartup += Time.deltaTime;

			bkb += Time.deltaTime;

			// Resetting to 0 instead of subtracting the interval discards any overshoot past it.
			if(bkb > 1 / ticksPerSecond) {

				bkb = 0;

				// Distance is measured from the caster's position, not the parent's.
				foreach(Entity e in caster.currentRoom.entities) {

					#region Entity to damage condition
					if(!e.dead && e.isNPC) {
						#endregion

						if(Vector2.Distance(
						new Vector2(caster.transform.position.x, caster.transform.position.y)
						, new Vector2(e.transform.position.x, e.transform.position.y)) < 0.5f) {

							// Health is sampled before damage, so the heal equals what OnDamage
							// actually removed; 100 before and 94 after heals 6.
							float eHP = (e as GameEntity).actualStatics.health;

							if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
								e.OnDamage(parentEntity, null, tickAmount, damageType, false, true);
								parentEntity.OnHeal(parentEntity, eHP - (e as GameEntity).actualStatics.health
									, false, false, true);
							}

							parentEntity.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
						}
					}
				}
			}

			if(timeSinceStartup > duration) {
				toBeRemoved = true;
				return;
			}
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);

		p.Write(tickAmount);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {

		float t = p.ReadFloat();
		float d = p.ReadFloat();

		return new SE_StressRedirection(parent, caster, t, d);
	}
}
