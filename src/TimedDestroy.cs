/*
 * Counts frame time and, once timeUntilDestruction is reached, retires its GameObject by one of
 * three paths: waiting for an AreaDamageEffect's sound to fade, stopping particle emission and
 * waiting one more second, or at once. Retiring either deactivates the object and reparents it
 * under the PoolManager, or raises OnDestroy and destroys it. toBeDestroyed stops Update from
 * starting a path twice; ResetPooledObject clears it for reuse.
 */
using System.Collections;
using UnityEngine;

public class TimedDestroy : MonoBehaviour
{
	public delegate void OnDestroyCB();

	public float timeUntilDestruction = 1f;

	private float timeElapsed;

	private bool toBeDestroyed;

	public bool InactivateInstead;

	public bool disableEmitters;

	private AreaDamageEffect areaDmgEffect;

	public event OnDestroyCB OnDestroy;

	private void Start()
	{
		areaDmgEffect = GetComponent<AreaDamageEffect>();
	}

	private void Update()
	{
		if (!toBeDestroyed)
		{
			timeElapsed += Time.deltaTime;
			// The effect check comes first, so disableEmitters is ignored on objects that carry an
			// AreaDamageEffect.
			if (timeElapsed >= timeUntilDestruction)
			{
				if (areaDmgEffect != null)
				{
					StartCoroutine(DestroyObjectAfterAreaSoundFade());
				}
				else if (disableEmitters)
				{
					DisableEmitters();
				}
				else
				{
					ProcessDestroy();
				}
			}
		}
	}

	private void DisableEmitters()
	{
		toBeDestroyed = true;
		ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particleSystem in componentsInChildren)
		{
			particleSystem.emissionRate = 0f;
			particleSystem.enableEmission = false;
		}
		StartCoroutine(DestroyObjectSometimeInTheFuture());
	}

	private IEnumerator DestroyObjectSometimeInTheFuture()
	{
		yield return new WaitForSeconds(1f);
		ProcessDestroy();
	}

	private IEnumerator DestroyObjectAfterAreaSoundFade()
	{
		toBeDestroyed = true;
		while (areaDmgEffect.soundFading)
		{
			yield return null;
		}
		ProcessDestroy();
	}

	public void ProcessDestroy()
	{
		toBeDestroyed = true;
		// Pooled objects are only deactivated, and OnDestroy is not raised for them.
		if (InactivateInstead || base.gameObject.tag == "PooledObject")
		{
			base.gameObject.SetActive(value: false);
			if (base.gameObject.transform.parent != MonoSingleton<PoolManager>.instance.transform)
			{
				base.gameObject.transform.SetParent(MonoSingleton<PoolManager>.instance.transform);
			}
		}
		else
		{
			if (this.OnDestroy != null)
			{
				this.OnDestroy();
			}
			Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Restarts the timer for reuse and forces later retirements to deactivate instead of
	/// destroying.
	/// </summary>
	public void ResetPooledObject()
	{
		timeElapsed = 0f;
		InactivateInstead = true;
		toBeDestroyed = false;
	}
}
