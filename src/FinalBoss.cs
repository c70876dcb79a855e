/// <summary>
/// A boss that draws random abilities from a weighted list, rebuilt from randomAbilitySequence at
/// Start and on every stage change. Entropy stages 2, 3 and 4 each add one spawn ability with
/// weight 150 and set the animator's health integer. GetRandomAbility makes up to 20 draws to find
/// a usable one.
/// </summary>
public class FinalBoss : Boss {
	private WeightedList<BossAbilityHandler> finalBossRandomAbilities;
	
	protected override void Start () {
		base.Start ();
		GenerateRandomAbilityList ();
		// Weight sums are recalculated after every rebuild, before any draw.
		finalBossRandomAbilities.CalculateWeightSums ();
	}
	
	private void GenerateRandomAbilityList () {
		finalBossRandomAbilities = new WeightedList<BossAbilityHandler> ();
		
		if (randomAbilitySequence.Length > 0) {
			for (int i = 0; i < randomAbilitySequence.Length; i ++) {
				BossAbilityHandler bah = GetAbility (randomAbilitySequence [i].ability);
				if (bah != null)
					finalBossRandomAbilities.Add (bah, randomAbilitySequence [i].weight);
			}
		}
	}
	
	protected override void OnStageChange (BossStage stage) {
		base.OnStageChange (stage);
		GenerateRandomAbilityList ();
		
		// Stays 0 for stage names other than the three entropy stages, so the health integer is
		// reset to 0.
		int animIndex = 0;
		
		BossAbilityHandler bah = null;
		// Set up animation index and handler for spawning blocker
		if (stage.name == "entropy_stage2") {
			bah = GetAbility (BossAbility.spawnFearObject);
			animIndex = 74;
		}else if (stage.name == "entropy_stage3") {
			bah = GetAbility (BossAbility.spawnHealBlockObject);
			animIndex = 49;
		}else if (stage.name == "entropy_stage4") {
			bah = GetAbility (BossAbility.spawnTeleBarrageObject);
			animIndex = 24;
		}
		if (bah != null)
			finalBossRandomAbilities.Add (bah, 150);
		
		finalBossRandomAbilities.CalculateWeightSums ();
		
		// Set the animator health var to the determined
		// animation
		if (entityAnimator != null)
			entityAnimator.entityAnimator.SetInteger ("health", animIndex);
		
		// Wait patiently for the ability to get busted
		// through while we sort things out
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		aiHandler.AddTask (new EntityAITask_Idle (aiHandler, 3f), 0, false);
	}
	
	public override BossAbilityHandler GetRandomAbility () {
		BossAbilityHandler abil = null;
		
		int i = 20;
		do {
			abil = finalBossRandomAbilities.GetRandom ();
			// A draw is rejected if the ability cannot be used now, or if alwaysNewRandomAbility
			// is set and it repeats the last one. After 20 rejected draws, null is returned and
			// previousRandomAbility is left unchanged.
			if ((alwaysNewRandomAbility && abil == previousRandomAbility) || !abil.CanBeUsed (this))
				abil = null;
			if (abil != null)
				break;
		} while (--i > 0);
		
		if (abil != null)
			previousRandomAbility = abil;
		
		return abil;
	}
}
