/*
 * A room event element with a door that slides on a position tween. Start gives the door's
 * material a cut rectangle covering this element's boundaries and sizes from the room atlas. It
 * then points the tween at the door so its local y moves between 0 and 0.36, keeping x and z.
 * OpenDoor plays the tween forward and CloseDoor plays it backward, and the open flag records
 * which of them ran last.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomEventToilet : RoomEventElement
{
	#region Editor Properties
	public GameObject enemySpawnPoint;
	public GameObject doorGO;
	#endregion

	#region Properties
	private bool open;
	public bool doorOpen { get { return open; } }
	public UIPlayTween tweenPlayer;
	public TweenPosition posTweener;

	private List<Entity> occupyingEntitylist;
	public List<Entity> occupyingEntities { get { return occupyingEntitylist; } }
	#endregion

	public void OpenDoor()
	{
		tweenPlayer.Play(true);
		open = true;
	}

	public void CloseDoor()
	{
		tweenPlayer.Play(false);
		open = false;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		occupyingEntitylist = new List<Entity>();
		
	}

	protected override void Start()
	{
		base.Start();
		
		SpriteDimensions doorSize = new SpriteDimensions(doorGO.GetComponent<SpriteRenderer>().sprite);
		doorGO.GetComponent<SpriteRenderer>().material.SetVector("_CutRect", 
			new Vector4(transform.position.x, transform.position.y, transform.position.x + boundaries.width, transform.position.y + boundaries.height));
		doorGO.GetComponent<SpriteRenderer>().material.SetVector("_Size", new Vector4(doorSize.width, doorSize.height,
		                                                                                                  Room.atlasTextureSizeInWorldUnits.x, Room.atlasTextureSizeInWorldUnits.y));

		posTweener.from = new Vector3(doorGO.transform.localPosition.x, 0, doorGO.transform.localPosition.z);
		posTweener.to = new Vector3(doorGO.transform.localPosition.x, 0.36f, doorGO.transform.localPosition.z);
		tweenPlayer.tweenTarget = doorGO;
	}

	protected override void Update()
	{
		base.Update();

	}

	/// <summary>
	/// Toggles on each use, choosing the direction from the flag rather than from the tween's
	/// actual position.
	/// </summary>
	private void OnUseRoomControl(RoomControlEventArgs args)
	{
		if (open)
			CloseDoor();
		else
			OpenDoor();
	}
}
