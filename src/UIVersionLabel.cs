/*
 * Shows the build number and date, visible only while the networkStats setting is on. Update polls
 * that setting and writes the label only when it changes.
 */
using UnityEngine;

public class UIVersionLabel : MonoBehaviour
{
	private void Start()
	{
		this.label.text = string.Format("Build: {0} ({1})", PixelPrivateers.Build, PixelPrivateers.BuildDate);
	}

	private void Update()
	{
		bool networkStats = Singleton<SettingsManager>.instance.networkStats;
		if (networkStats != this.isVisible)
		{
			this.isVisible = networkStats;
			this.label.enabled = networkStats;
		}
	}

	public UILabel label;

	private bool isVisible;
}
