/*
 * Gives the parent a 10-second buff that multiplies total max health and minimum and maximum
 * damage by 1.25, and shows it with a scale tween. Activate plays the entity's TweenScale forward,
 * which on a newly added component grows x and y from 1 to 1.15 over 0.25 seconds. Destroy plays
 * that TweenScale in reverse. The buff is removed early if the caster dies.
 */
using UnityEngine;

public class SE_SergeantsOrders : StatMultiplyEffect {
	public SE_SergeantsOrders (GameEntity parent, GameEntity caster) : base (parent,caster, 10.0f, new float[]{1.25f,1.25f,1.25f}, new StatusModifyEffect[]{parent.actualStatics.totalMaxHealthMultiplier, parent.actualStatics.minDmgMultiplier, parent.actualStatics.maxDmgMultiplier}) {
		this.effectType = StatusEffectType.sergeantsOrders;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_SergeantsOrders";
		this.statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,false,true,true,false,false,false,false,false,false,true);
		this.statusEffectName = Language.GetTranslationByOriginal("Sergeant's Orders");
		this.statusEffectDescription = Language.GetTranslationByOriginal("The enemy is following Sergeant's orders. Increases health and damage.");      
		AddStatusEffectGroupsToDescription();
	}

	public override void Activate() {
		base.Activate();
		var ts = this.parentEntity.GetComponent<TweenScale>();
		// The tween values are set only when this code adds the component. A TweenScale already on
		// the entity keeps its own from, to and duration.
		if (ts == null) {
			ts = this.parentEntity.gameObject.AddComponent<TweenScale>();
			ts.from = new Vector3(1.0f,1.0f,1.0f);
			ts.to = new Vector3(1.15f,1.15f,1.0f);
			ts.duration = 0.25f;
		}
		ts.enabled = true;
		// ResetToBeginning restarts the tween from the start before playing, even if an earlier
		// run is partway through.
		ts.ResetToBeginning();
		ts.PlayForward();
	}

	public override void Destroy() {
		base.Destroy();
		var ts = this.parentEntity.GetComponent<TweenScale>();
		// When the entity has no TweenScale at this point, the shrink is skipped.
		if (ts!=null) {
			ts.enabled = true;
			ts.ResetToBeginning();
			ts.PlayReverse();
		}

	}

	public override void Process() {
		if (this.toBeRemoved){
			return;
		}

		base.Process();
		// This follows the same end rule as Captain's Orders: the duration has passed, or the
		// caster has died.
		if (this.timeSinceStartup > this.duration || casterEntity.dead) {
			this.toBeRemoved = true;
		}	
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
		return new SE_SergeantsOrders(parent,caster);
	}
}
