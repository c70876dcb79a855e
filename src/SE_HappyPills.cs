/*
 * Builds a 60-second stat-modifying effect whose base receives two 20-point bonuses, one per
 * caster tech, each 0 when that tech is not achieved. The constructor assembles a description that
 * lists only the bonuses actually granted. HealParent is the proc entry point: it heals a living
 * parent and counts the heal. On non-clients it flags removal once MaxHeals heals have happened.
 */
using UnityEngine;

public class SE_HappyPills : StatModifyEffect {

	const int MaxHeals = 3;

	int numberOfTimesHealed;

	/// <summary>
	/// The value and target arrays line up by position: the first value pairs with
	/// intelligenceStatusEffect, the second with stamina. With only prefrontCortStim achieved, the
	/// values are {20, 0}.
	/// </summary>
	public SE_HappyPills(GameEntity parent, GameEntity caster) : base(parent, caster, 
		60, new float[] { caster.techs.prefrontCortStim.achieved ? 20 : 0
			, caster.techs.moodLiftAnal.achieved ? 20 : 0}, new StatusModifyEffect[] {
			parent.actualStatics.intelligenceStatusEffect, parent.actualStatics.staminaStatusEffect}) {
		
		timeSinceStartup = 0;
		effectType = StatusEffectType.happyPills;

		effectGlobalStacking = false;

		stackAmount = 1;

		statusEffectIconName = "SEIcon_HappyPills";

		statusEffectGroup = new StatusEffectGroupContainer(false, false
			, false, true, true, true, false, true, true, false, false, false
			, false, false, false, true);

		statusEffectName = Language.GetTranslationByOriginal("Happy Pills");


		string timesHealed = blue + MaxHeals.ToString() + white;
		string statIncrease = green + "20" + white;

		string intTxt = string.Format(Language.GetTranslationByOriginal("Also increases intelligence by {0}."), statIncrease);
		string staTxt = string.Format(Language.GetTranslationByOriginal("Also increases stamina by {0}."), statIncrease);
		string bothTxt = string.Format(Language.GetTranslationByOriginal("Also increases intelligence by {0} and stamina by {1}."), statIncrease, statIncrease);


		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Heals the crew member up to {0} times when injured."), timesHealed);

		// There are four cases: neither tech adds nothing, only prefrontCortStim appends intTxt,
		// only moodLiftAnal appends staTxt, and both append bothTxt.
		if(caster.techs.prefrontCortStim.achieved || caster.techs.moodLiftAnal.achieved) {
			if(caster.techs.prefrontCortStim.achieved && !caster.techs.moodLiftAnal.achieved) {
				statusEffectDescription = statusEffectDescription + "\n\n" + intTxt;
			}
			else if(!caster.techs.prefrontCortStim.achieved && caster.techs.moodLiftAnal.achieved) {
				statusEffectDescription = statusEffectDescription + "\n\n" + staTxt;
			}
			else {
				statusEffectDescription = statusEffectDescription + "\n\n" + bothTxt;
			}
		}

		EntityEffect.Create(parent, MonoSingleton<EffectContainer>.instance.happyPillsPrefab);
	}

	public override void Process() {
		
		if(toBeRemoved) {
			return;
		}

		base.Process();

		// The comparison uses >=, so removal is flagged on the frame elapsed time reaches 60.
		if(timeSinceStartup >= duration) {
			toBeRemoved = true;
		}
	}

	public void HealParent() {

		if(!parentEntity.dead) {
			numberOfTimesHealed++;

			// Only non-clients apply the heal, while clients still count it and play the proc
			// effect. The amount is caster intelligence × 25 plus the healing bonus; intelligence
			// 4 with a bonus of 10 heals 110.
			if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {

				parentEntity.OnHeal(casterEntity, (casterEntity.actualStatics.ActualIntelligence() * 25 + casterEntity.actualStatics.TotalHealingBonus())
					, true, false, false);
			}

			EntityEffect.Create(parentEntity, MonoSingleton<EffectContainer>.instance.happyPillProcEffectPrefab);
		}

		// A dead parent is not counted, but this check still runs, and clients never flag removal
		// here.
		if(numberOfTimesHealed >= MaxHeals && !MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			toBeRemoved = true;
			return;
		}


	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
		return new SE_HappyPills(parent, caster);
	}
}
