/*
 * Displays one status effect on a game entity. Every fourth frame, Update destroys the icon once
 * its effect is null or no longer in the entity's status effect list. OnDestroy clears either
 * SkillBar popup that is showing this icon. SetEffect or SetData fills the references, and a
 * right-button click removes a beneficial buff.
 */
using UnityEngine;

public class UIStatusEffectIcon : MonoBehaviour
{
	public void Update()
	{
		// Checking only when frameCount is a multiple of 4 cuts the list lookup to every fourth
		// frame.
		if (Time.frameCount % 4 == 0 && (this.parentEffect == null || !this.parentEffect.parentGameEntity.actualStatics.statusEffects.Contains(this.parentEffect)))
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public int type
	{
		get
		{
			return this.effectType;
		}
	}

	public GameEntity parent
	{
		get
		{
			return this.parentEntity;
		}
	}

	public GameEntity caster
	{
		get
		{
			return this.casterEntity;
		}
	}

	public StatusEffect effect
	{
		get
		{
			return this.parentEffect;
		}
	}

	public bool isNPCEffect
	{
		get
		{
			// With no effect set, this falls back to the first effect of effectType in the
			// parent's type-sorted list.
			StatusEffect statusEffect = this.parentEffect ?? this.parentEntity.actualStatics.typeSortedStatusEffects[this.effectType][0];
			return statusEffect != null && statusEffect.parentGameEntity.isNPC;
		}
	}

	private void OnDestroy()
	{
		if (SkillBar.instance.popup.currentIcon == this)
		{
			SkillBar.instance.popup.SetStatusEffectIcon(null);
		}
		if (SkillBar.instance.popupNPC.currentIcon == this)
		{
			SkillBar.instance.popupNPC.SetStatusEffectIcon(null);
		}
	}

	public void SetData(GameEntity parent, int type, GameEntity caster, StatusEffect effect)
	{
		this.parentEntity = parent;
		this.effectType = type;
		this.casterEntity = caster;
		this.parentEffect = effect;
	}

	public void SetDepth(int depth)
	{
		// Stacking order: the sprite at depth, the border one above, and both labels two above.
		this.sprite.depth = depth;
		this.timeLabel.depth = depth + 2;
		this.stackLabel.depth = depth + 2;
		this.borderSprite.depth = depth + 1;
	}

	public void SetEffect(StatusEffect effect)
	{
		this.parentEffect = effect;
		this.effectType = (int)effect.type;
		this.parentEntity = effect.parentGameEntity;
		this.casterEntity = effect.caster;
		if (this.isNPCEffect)
		{
			Vector2 labelPosition = this.timeLabel.transform.localPosition;
			// Icons for NPC effects move their time label to y = -17.
			labelPosition.y = -17f;
			this.timeLabel.transform.localPosition = labelPosition;
			if (this.sprite == null)
			{
				// Only logs when the sprite reference is missing; setup continues.
				Debug.Log(effect.effectName + ":n sprite on nulli; icon = " + effect.iconName);
			}
		}
	}

	private void OnHover(bool over)
	{
	}

	public void OnClick()
	{
		// Acts only when the right mouse button was released this frame.
		if (Input.GetMouseButtonUp(1))
		{
			this.parentEntity.actualStatics.RemoveBeneficialBuffEffectByRightClickingIcon(this.parentEffect);
		}
	}

	public UI2DSprite sprite;

	public UILabel timeLabel;

	public UI2DSprite borderSprite;

	public UILabel stackLabel;

	public TweenScale tweener;

	private int effectType;

	private GameEntity parentEntity;

	private GameEntity casterEntity;

	private StatusEffect parentEffect;
}
