/*
 * Drops a portal and then a fist onto the target. Activate starts FistCoroutine, which spawns a
 * portal 1.5 units above the floor under the target. After one second it spawns a fist there and
 * tweens it toward the target, while Process keeps moving the tween's end point to follow the
 * target. When the tween finishes, OnTargetFisted plays the fist's death animation, and on the
 * server it creates a blue explosion. One second later the coroutine flags removal, and Destroy
 * deletes any spawned objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SE_GlitchFist : StatusEffect
{
	private GameObject portalObject;
	private GameObject fistObject;
	private TweenPosition fistTweener;
	private bool targetFisted;

	public SE_GlitchFist(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		effectType = StatusEffectType.glitchFist;
		effectGlobalStacking = false;
		stackAmount = 1;
		statusEffectIconName = "SEIcon_GlitchFistTarget";
		statusEffectDescription = Language.GetTranslationByOriginal("Character is being targeted by a Glitch Fist.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Glitch Fist");
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		base.Process();

		if (fistTweener != null)
		{
			// The end point is updated every frame, so the fist follows a target that moves during
			// the tween.
			fistTweener.to = parentEntity.transform.position;
		}
	}
	public override void Activate()
	{
		base.Activate();
		// The coroutine runs on the GameManager instance, so it keeps running after Destroy and
		// stops only through its own null checks.
		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(FistCoroutine());
	}

	public override void Destroy()
	{
		base.Destroy();
		if (portalObject != null)
		{
			Object.Destroy(portalObject);
			portalObject = null;
		}
		if (fistObject != null)
		{
			Object.Destroy(fistObject);
			fistObject = null;
		}
		// Clearing the tweener stops Process from writing to a tween that has been destroyed.
		fistTweener = null;
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_GlitchFist(parent, caster);
	}

	IEnumerator FistCoroutine()
	{
		Vector3 fistPos;

		fistPos = parentEntity.transform.position;
		// The fist spawns 1.5 units above the floor under the target, taking platforms into
		// account.
		fistPos.y = parentEntity.currentRoom.FloorHeight(fistPos.x, fistPos.y, parentEntity.onPlatform) + 1.5f;
		portalObject = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.entropyPortalPrefab, fistPos, Quaternion.identity);
		yield return new WaitForSeconds(1f);
		// If Destroy ran during the one-second wait, the portal reference is null and the
		// coroutine ends before a fist is spawned.
		if (portalObject == null)
		{
			yield break;
		}
		fistObject = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.entropyFistPrefab, fistPos, Quaternion.identity);
		portalObject.GetComponent<Animator>().SetTrigger("death");
		fistTweener = fistObject.GetComponent<TweenPosition>();
		fistTweener.from = fistPos;
		fistTweener.to = parentEntity.transform.position;
		fistTweener.AddOnFinished(OnTargetFisted);
		// Wait for the tween callback, or for Destroy to remove the fist, then hold one more second
		// so the impact animation can play before removal.
		while (!targetFisted && fistObject != null)
		{
			yield return null;
		}
		// This also runs when Destroy removed the fist early, so removal is still flagged one
		// second later.
		yield return new WaitForSeconds(1f);
		toBeRemoved = true;
		yield break;
	}

	void OnTargetFisted()
	{
		float aoeDamage;

		targetFisted = true;
		fistObject.GetComponent<Animator>().SetTrigger("death");
		
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Explosion damage scales with caster level; for example, level 4 gives 125 × 4 = 500.
			aoeDamage = 125 * casterEntity.stats.level;
			MonoSingleton<ExplosionHandler>.instance.CreateExplosion(casterEntity, fistObject.transform.position, ExplosionDamageSpot.feet, ExplosionType.explosionBlue, aoeDamage, 0.55f);
		}
	}
}
