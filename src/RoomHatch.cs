/*
 * A spawn hatch in a room. Initialize checks it and binds it to its room; ToggleHatch opens or
 * closes it with animator, tweener and sound, and is the only place isOpen changes. Entities added
 * with AddOccupant are hidden or tinted while inside and revealed on opening. Clients act only on
 * host-synced calls, and the host sends each state change.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class RoomHatch : MonoBehaviour 
{
	/// <summary>
	/// any (-1) is a query wildcard, numTypes counts the real types, and invalid shares its value.
	/// </summary>
	public enum Type
	{
		any = -1,
        normal,
		toilet,
		wallTurret,
		loot,
		tower,
        prison,

		numTypes,
		invalid = numTypes
	}

	public Type hatchType;
	public Animator openingAnimator;
	public TweenPosition openingTweener;

    public float fadeInTime = 1.0f;

	public Transform enemySpawnPoint;
    public GameObject[] validElitePrefabs;

	public string eventName;

	public CombatSound openingSound = CombatSound.none;

	public bool hideOccupants = true;
	public bool tintOccupants = true;

	public Color entityTint = Color.black;

	public GameObject[] randomProps;


	private Room hatchRoom;
	private bool isOpen;
	private byte hatchID;

	private bool isCollidableHatch;

	private List<GameEntity> occupants;


	private DestroyableObject destroyable;


	public Room room
	{
		get
		{
			return hatchRoom;
		}
	}

	public bool open
	{
		get
		{
			return isOpen;
		}
	}

	public byte id
	{
		get
		{
			return hatchID;
		}
	}

	public bool collidableHatch
	{
		get 
		{
			return isCollidableHatch;
		}
	}

	public bool destroyed
	{
		get
		{
			return destroyable != null && destroyable.destroyed;
		}
	}


	private void Awake()
	{
		destroyable = GetComponent<DestroyableObject>();
	}

	public bool Initialize(Room parentRoom)
	{
		hatchRoom = parentRoom;

		// Only normal through prison pass; the occupants list is created only on success, so
		// occupant methods need a successful Initialize.
		if (hatchType <= Type.any || hatchType >= Type.numTypes)
		{
			Debug.LogError("Hatch " + name + " in room " + room.name + " is invalid!");
			return false;
		}

		if (enemySpawnPoint == null)
		{
			Debug.LogError("Hatch " + name + " in room " + room.name + " does not define a spawn point for enemies!");
			return false;
		}

		if (openingTweener != null)
		{
			openingTweener.enabled = false;
			// The tweener stays off between plays; its finish callback switches it off again.
			openingTweener.onFinished.Add(new EventDelegate(OnOpeningTweenerPlaybackEnd));
		}

		isCollidableHatch = GetComponent<RoomCollidableElement>() != null;

		occupants = new List<GameEntity>();

		return true;
	}


	public void SetID(byte id)
	{
		hatchID = id;
	}


	/// <summary>
	/// Plays the opening effects without checking or changing isOpen and without syncing, so a
	/// later ToggleHatch(true) still runs the full opening.
	/// </summary>
	public void ForceOpenHatch()
	{
		if (openingAnimator != null)
		{
			openingAnimator.SetTrigger("open");
		}

		if (openingTweener != null)
		{
			openingTweener.enabled = true;
			openingTweener.PlayForward();
			openingTweener.ResetToBeginning();
		}

		if (openingSound != CombatSound.none)
		{
			AudioHandler.instance.PlaySoundFromGO(enemySpawnPoint.gameObject, openingSound);
		}
	}

	public void ToggleHatch(bool open, bool isSynced = false)
	{
		// On a client, only calls with isSynced true change anything.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced)
		{
			return;
		}


		if (open && !isOpen)
		{
			if (openingSound != CombatSound.none)
			{
				AudioHandler.instance.PlaySoundFromGO(enemySpawnPoint.gameObject, openingSound);
			}

			if (openingAnimator != null)
			{
				openingAnimator.SetTrigger("open");
			}

			if (openingTweener != null)
			{
				openingTweener.enabled = true;
				openingTweener.PlayForward();
				openingTweener.ResetToBeginning();

				// The hatchOpen one-shot plays only for tweener hatches, on top of openingSound.
				FMOD_StudioSystem.instance.PlayOneShot(CombatSoundContainer.instance.soundAssets[(int) CombatSound.hatchOpen], transform.position);
			}

			// Occupants become visible; with tintOccupants their base tint goes to white and
			// entityTint is applied over fadeInTime, skipped when it is 0. They stay in the list.
			if (hideOccupants)
			{
				foreach (var o in occupants)
				{
					if (o.tintEntity != null)
					{
						o.tintEntity.SetAlpha(1.0f);

						if (tintOccupants)
						{
							o.SetBaseTint(Color.white);

							if (fadeInTime != 0)
							{
								o.tintEntity.ApplyTintOverTime(entityTint, fadeInTime, true, 1.0f, false, false);
							}
						}
					}
				}
			}
			
		}
		else if (!open && isOpen)
		{
			if (openingAnimator != null)
			{
				openingAnimator.SetTrigger("close");
			}

			if (openingTweener != null)
			{
				openingTweener.enabled = true;
				openingTweener.PlayReverse();
				openingTweener.ResetToBeginning();

				FMOD_StudioSystem.instance.PlayOneShot(CombatSoundContainer.instance.soundAssets[(int) CombatSound.hatchClose], transform.position);
			}
		}

		// Only a real change is sent; ToggleHatch(true) on an open hatch sends nothing.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && open != isOpen)
		{
			HostSend.WorldSync.ToggleHatch(this, open);
		}

		isOpen = open;
	}


	/// <summary>
	/// Reached through RoomControl's message when a control on this object is used; it flips the
	/// state.
	/// </summary>
	public void OnUseRoomControl(RoomControlEventArgs args)
	{
		ToggleHatch(!isOpen);
	}

	public void AddOccupant(GameEntity entity)
	{
		// Duplicates are ignored, so alpha and tint are set once per entry.
		if (occupants.Contains(entity))
		{
			return;
		}
		occupants.Add(entity);
		entity.occupiedHatch = this;

		if (hideOccupants && entity.tintEntity != null)
		{
			entity.tintEntity.SetAlpha(0.0f);
		}

		if (tintOccupants)
		{
			entity.SetBaseTint(entityTint);
		}
	}
	
	public void RemoveOccupant(GameEntity entity)
	{
		if (!occupants.Contains(entity))
		{
			return;
		}
		occupants.Remove(entity);
		// Alpha and tint are left as they are.
		entity.occupiedHatch = null;
	}

	public bool IsOccupied()
	{
		return occupants.Count > 0;
	}


	void OnOpeningTweenerPlaybackEnd()
	{
		openingTweener.enabled = false;
	}


	public void SpawnRandomProp()
	{
		// An empty array spawns nothing; otherwise one random prefab appears at the spawn point.
		if (randomProps.Length == 0)
		{
			return;
		}
		var pr = randomProps.GetRandom();
		Instantiate(pr, enemySpawnPoint.position, Quaternion.identity);
	}
}
