/*
 * Places a name and description popup next to a status effect icon and shows the first effect in
 * the icon's stack. Passing null hides it. Otherwise the popup retargets its own anchors and the
 * name label's anchors depending on whether the icon belongs to an NPC. The targets cached in
 * Awake are used to restore the NPC layout.
 */
using UnityEngine;

public class StatusEffectIconPopup : MonoBehaviour {
	
	public UIWidget self;

	public UILabel nameLabel;
	public UILabel descriptionLabel;
	
	private NewUIStatusEffectIcon currentlyVisibleIcon;

	/// <summary>
	/// Cached in Awake before any retargeting, because the non-NPC layout overwrites these targets.
	/// </summary>
	private Transform initialBottomTarget;
	private Transform initialNameTopTarget;
	private Transform initialNameBottomTarget;

	void Awake() {
		initialBottomTarget = self.bottomAnchor.target;
		initialNameTopTarget = nameLabel.topAnchor.target;
		initialNameBottomTarget = nameLabel.bottomAnchor.target;
	}

	public NewUIStatusEffectIcon currentIcon {
		get {
			return currentlyVisibleIcon;
		}
	}

	// Use this for initialization
	void Start() {
		NGUITools.SetActive(gameObject, false);
	}
	
	// Update is called once per frame
	void Update() {
		
	}
	
	public void SetStatusEffectIcon(NewUIStatusEffectIcon icon) {
		if (icon == null) {
			if (gameObject.activeSelf) {
				NGUITools.SetActive(gameObject, false);
			}
			currentlyVisibleIcon = null;
			return;
		}

		// Expects the stack to hold at least one effect.
		StatusEffect statusEffect = icon.stack.effects[0];

		nameLabel.text = statusEffect.effectName.ToUpper();
		descriptionLabel.text = statusEffect.description;
		
		if (!gameObject.activeSelf) {
			NGUITools.SetActive(gameObject, true);
		}

		self.leftAnchor.target = icon.transform;
		self.rightAnchor.target = icon.transform;

		// For NPC icons, the popup's top sits on the icon and the original targets are restored.
		// For other icons, the bottom sits on the icon, the top follows the description, and the
		// name stacks on the description.
		if (icon.isNPCEffect) {
			self.topAnchor.target = icon.transform;
			self.bottomAnchor.target = initialBottomTarget;
			nameLabel.topAnchor.target = initialNameTopTarget;
			nameLabel.bottomAnchor.target = initialNameBottomTarget;
		} else {
			self.topAnchor.target = descriptionLabel.transform;
			self.bottomAnchor.target = icon.transform;
			nameLabel.topAnchor.target = null;
			nameLabel.bottomAnchor.target = descriptionLabel.transform;
		}

		// These anchors depend on one another, so the updates are run several times in a row to
		// let the positions settle.
		self.ResetAnchors();

		self.UpdateAnchors(true);
		nameLabel.UpdateAnchors(true);
		descriptionLabel.UpdateAnchors(true);

		self.UpdateAnchors(true);
		nameLabel.UpdateAnchors(true);
		descriptionLabel.UpdateAnchors(true);

		self.UpdateAnchors(true);
		nameLabel.UpdateAnchors(true);
		descriptionLabel.UpdateAnchors(true);

		self.UpdateAnchors(true);
		nameLabel.UpdateAnchors(true);
		descriptionLabel.UpdateAnchors(true);

		self.UpdateAnchors(true);
		nameLabel.UpdateAnchors(true);
		descriptionLabel.UpdateAnchors(true);

		currentlyVisibleIcon = icon;
	}
}
