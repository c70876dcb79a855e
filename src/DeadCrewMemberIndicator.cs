/*
 * Every frame, enables the indicator graphic exactly when CrewManager reports dead crew members,
 * and disables it when no CrewManager exists. It writes enabled only when the value differs.
 */
using UnityEngine;

public class DeadCrewMemberIndicator : MonoBehaviour
{
	public UIWidget indicatorGraphic;

	private void Start()
	{
		this.UpdateIndicator();
	}

	private void Update()
	{
		this.UpdateIndicator();
	}
	
	private void UpdateIndicator()
	{
		if (Singleton<CrewManager>.instance != null && this.indicatorGraphic != null)
		{
			if (Singleton<CrewManager>.instance.CrewHasDeadMembers && !this.indicatorGraphic.enabled)
			{
				this.indicatorGraphic.enabled = true;
			}
			else if (!Singleton<CrewManager>.instance.CrewHasDeadMembers && this.indicatorGraphic.enabled)
			{
				this.indicatorGraphic.enabled = false;
			}
		}
		else if (this.indicatorGraphic.enabled)
		{
			this.indicatorGraphic.enabled = false;
		}
	}
}
