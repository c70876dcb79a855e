/*
 * Shows percentage progress for a counted batch of items. Callers set the total with SetMaxItems
 * and call AddItem once per finished item. Outside combat mode, Update writes a "Scanning..."
 * percentage and resets both counters once the count is reached. instance is whichever
 * LoadingScreen last ran Awake.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	public UILabel label;
	public UIPlayTween tweener;
	public UIPlayTween  BGtweener;
	public UILabel scanLabel;
	public TeleportFailureHandler teleFail;

	static LoadingScreen myInstance;
	int maxItems = -1;
	int currentItem = 0;
	bool tweensStarted = false;

	void Awake()
	{
		myInstance = this;
	}

	public static LoadingScreen instance { get { return myInstance; } }

	public void SetMaxItems(int max)
	{
		currentItem = 0;
		maxItems = max;
	}

	public void AddItem()
	{
		currentItem++;
	}

	void Start ()
	{
	}
	
	void Update ()
	{
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
		{
		}
		else
		{
			HandleScanProgress();
		}
		
	}

	void HandleLoadMapForCombat()
	{
		if (maxItems > 0)
		{
			if (!label.enabled)
				label.enabled = true;

			// Example: 3 of 4 items gives 75; format N0 rounds to a whole number.
			label.text = Language.GetTranslationByOriginal("Loading...") + " " + (((float) currentItem / (float) maxItems) * 100f).ToString("N0") + "%";
		}

		// Plays both tweens only once, when the item count is reached.
		if (currentItem >= maxItems && !tweensStarted)
		{
			tweener.Play(true);
			BGtweener.Play(true);
			tweensStarted = true;
		}
	}

	void HandleScanProgress()
	{
		if (maxItems > 0 && scanLabel != null)
		{
			if (!scanLabel.enabled)
				scanLabel.enabled = true;
			
			scanLabel.text = Language.GetTranslationByOriginal("Scanning...") + " " + (((float) currentItem / (float) maxItems) * 100f).ToString("N0") + "%";
		}
		
		// The counters are reset once the count is reached. With the starting values, 0 >= -1
		// resets maxItems to 0, so no scan text is written until SetMaxItems is called.
		if (currentItem >= maxItems)
		{
			currentItem = 0;
			maxItems = 0;
		}
	}

	public void DestroyThis()
	{
		NGUITools.Destroy(gameObject);
		NGUITools.Destroy(BGtweener.gameObject);
	}
}
