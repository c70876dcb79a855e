using UnityEngine;

/// <summary>
/// This simple script makes it possible to change the active language used by the Localization class.
/// And remembers it so that the choice is retained.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// Cache a reference.
	/// </summary>

	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
		Refresh();
	}

	/// <summary>
	/// Subscribe to the change notification.
	/// </summary>

	void Start ()
	{
        // Picking an item sets the Localization language to the chosen value.
        EventDelegate.Add(mList.onChange, delegate { Localization.language = UIPopupList.current.value; });
	}

	/// <summary>
	/// Refresh the list's contents in case something changed.
	/// </summary>

	public void Refresh ()
	{
		// Does nothing before Awake has cached the list or when no languages are known.
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.Clear();
			// The list is rebuilt from the known languages, then shows the current language as
			// selected.
			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i) mList.items.Add(Localization.knownLanguages[i]);
			mList.value = Localization.language;
		}
	}
}
