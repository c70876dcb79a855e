using UnityEngine;

/// <summary>
/// Icon for one stack of status effects, kept by StatusEffectIconManager: the effect's sprite, the
/// longest time left and the stack size, with a green border for positive stacks and a red one
/// for the others.
/// </summary>
public class NewUIStatusEffectIcon : MonoBehaviour
{
	public UI2DSprite sprite;

	public UILabel timeLabel;

	public UI2DSprite borderSprite;

	public UILabel stackLabel;

	private StatusEffectStack effectStack;

	public StatusEffectStack stack
	{
		get
		{
			return this.effectStack;
		}
	}

	public bool isNPCEffect
	{
		get
		{
			return this.effectStack != null && this.effectStack.effects[0].parentGameEntity.isNPC;
		}
	}

	public void SetDepth(int depth)
	{
		this.sprite.depth = depth;
		// Sprite sits at depth, the border one above, and both labels two above so text draws over
		// them.
		this.timeLabel.depth = depth + 2;
		this.stackLabel.depth = depth + 2;
		this.borderSprite.depth = depth + 1;
	}

	public void SetEffect(StatusEffectStack stack)
	{
		this.effectStack = stack;
		this.sprite.sprite2D = stack.icon;
		this.borderSprite.color = stack.isPositive ? new Color(0f, 0.65f, 0f) : new Color(0.5f, 0f, 0f);
		// Durations of zero or less, or 1800 seconds and over, show no countdown text.
		this.timeLabel.text = stack.duration > 0f && stack.duration < 1800f ? Utils.FormatDuration(stack.remaining) : string.Empty;
		this.stackLabel.text = stack.stackSize > 1 ? stack.stackSize.ToString() : string.Empty;
	}

	public void OnClick()
	{
		// Only a right-button release asks the entity's statics to remove the effect.
		if (Input.GetMouseButtonUp(1) && this.effectStack != null)
		{
			StatusEffect effect = this.effectStack.effects[0];
			effect.parentGameEntity.actualStatics.RemoveBeneficialBuffEffectByRightClickingIcon(effect);
		}
	}
}
