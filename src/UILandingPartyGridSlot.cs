/*
 * Holds one position in the landing party grid and links to the cell placed in it. A new position
 * is applied to the transform on the next Update and also relabels the slot with its one-based id,
 * so id 0 shows "1".
 */
using UnityEngine;

public class UILandingPartyGridSlot : MonoBehaviour
{
	private bool positionUpdated;

	private UILandingPartyGridButton myButton;

	private Vector3 myPosition;

	private int myID = -1;

	private int myParentID = -1;

	public UILabel PositionLabel;

	public UILandingPartyGridButton button
	{
		get
		{
			return this.myButton;
		}
		set
		{
			this.myButton = value;
		}
	}

	public Vector3 position
	{
		get
		{
			return this.myPosition;
		}
		set
		{
			this.myPosition = value;
			this.positionUpdated = true;
			this.PositionLabel.text = (this.myID + 1).ToString();
		}
	}

	public int id
	{
		get
		{
			return this.myID;
		}
		set
		{
			this.myID = value;
		}
	}

	public int parentID
	{
		get
		{
			return this.myParentID;
		}
		set
		{
			this.myParentID = value;
		}
	}

	public bool localPlayer
	{
		get
		{
			// Only slots whose parent id is 0 count as the local player's; the default -1 does
			// not.
			return this.myParentID == 0;
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (this.positionUpdated)
		{
			base.transform.localPosition = this.myPosition;
			this.positionUpdated = false;
		}
	}
}
