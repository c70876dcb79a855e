/*
 * A clickable room control: Use sends an OnUseRoomControl message to a receiver object, then calls
 * the static OnUse hook and the OnRoomControlUsed event, plays a sound and can disable itself.
 * Until SetRoom gives it a room, canBeUsed is false and Use does nothing. Start prepares an
 * optional hover highlight for ToggleHover, and the hover members rank it against other hoverable
 * objects.
 */
using UnityEngine;
using Extensions;


/// <summary>
/// Carries the using entity to OnUseRoomControl receivers; the entity is null for map-view clicks.
/// </summary>
public class RoomControlEventArgs
{
	private Entity userEntity;


	public RoomControlEventArgs(Entity entity)
	{
		userEntity = entity;
	}


	public Entity entity
	{
		get { return userEntity; }
	}
}


public class RoomControl : MonoBehaviour, IHoverable
{
	#region Properties
	/// <summary>
	/// x and z come from the collider bounds center, y from the transform.
	/// </summary>
	public Vector3 position
	{
		get
		{
			Vector3 pos = myCollider.bounds.center;
			pos.y = transform.position.y;

			return pos;
		}
	}

	public float height
	{
		get
		{
			return myCollider.bounds.size.y;
		}
	}

	public Room room
	{
		get { return myRoom; }
	}

	public byte id
	{
		get { return myID; }
	}

	public bool canBeUsed
	{
		// A null callback counts as allowed; a room and not being disabled are always required.
		get { return !isDisabled && myRoom != null && ((CanBeUsed == null) || CanBeUsed()); }
	}

	public bool canBeUsedByLocalPlayer
	{
		get { return !isDisabled && myRoom != null && ((CanBeUsedByLocal == null) || CanBeUsedByLocal()); }
	}

	public bool disabled
	{
		get { return isDisabled; }
		set { isDisabled = value; }
	}

	public bool hovered
	{
		get { return isHovered; }
	}
	#endregion


	public delegate void OnUseCB(RoomControl control, Entity user);

	public float activationRadius = 0.2f;

	public Collider myCollider;
	public GameObject interactObject;

	private Room myRoom;
	private byte myID;
	
	public System.Func<bool> CanBeUsed;
	public System.Func<bool> CanBeUsedByLocal;

	public static OnUseCB OnUse;
	public Transform clickEffectPosition;

	public CombatSound triggerSound = CombatSound.none;

	private bool isDisabled;
	private bool isHovered;
	private bool isDoorButton;
	public bool hoverOnTopOfEntities = false;

	public bool broadcastEvenIfDisabled;

	public GameObject notifyObject;

	public bool disableAfterUse;

	private SpriteRenderer hoverRenderer;
	
	
	
	public event OnUseCB OnRoomControlUsed;

	void Start()
	{
		// Without a collider nothing else is set up, so no hover highlight exists and isDoorButton
		// stays false.
		myCollider = GetComponent<Collider>();
		if (myCollider == null)
		{
			// Oh well..
			return;
		}
		myCollider.isTrigger = true;
		activationRadius = Mathf.Max(activationRadius, 0.2f);

		if (interactObject != null)
		{
			// The interact object stays active with its animator, tweener and sprites off; sprites
			// move to Foreground at full alpha, and the last one found becomes the hover
			// highlight.
			interactObject.SetActive(true);
			

			Animator animator = interactObject.GetComponentInChildren<Animator>();
			if (animator != null)
			{
				animator.enabled = false;
			}

			UITweener tweener = interactObject.GetComponentInChildren<UITweener>();
			if (tweener != null)
			{
				tweener.enabled = false;
			}

            var sprites = interactObject.GetComponentsInChidrenEvenInactiveOnes<SpriteRenderer>();
			
			foreach (var spr in sprites)
			{
				spr.sortingLayerName = "Foreground";

				var col = spr.color;
				col.a = 1;
				spr.color = col;

				spr.enabled = false;
			}

			if (sprites.Count > 0)
			{
				hoverRenderer = sprites[sprites.Count - 1];
			}
		}

		isDoorButton = (GetComponent<DoorControl>() != null) || (GetComponent<ElevatorButton>() != null) || (GetComponent<ElevatorControl>() != null);
	}

	public void ToggleHover(bool value)
	{
		isHovered = value;
		if (hoverRenderer != null)
		{
			hoverRenderer.enabled = value;
		}
	}

	public void OnMouseEnter()
	{
	}

	public void OnMouseExit()
	{
	}


	public void Use(Entity entity)
	{
		if (canBeUsed)
		{
			RoomControlEventArgs args = new RoomControlEventArgs(entity);

			GameObject notifyObj = notifyObject != null ? notifyObject : gameObject;

			// Calls InvokeIfExists on each MonoBehaviour of the receiver instead of one
			// SendMessage.
			if (broadcastEvenIfDisabled)
			{
				Component[] components = notifyObj.GetComponents(typeof(MonoBehaviour));
                foreach (var c in components)
				{
					var behaviour = (MonoBehaviour)c;
					behaviour.InvokeIfExists("OnUseRoomControl", args);
				}
			}
			else
			{
				notifyObj.SendMessage("OnUseRoomControl", args, SendMessageOptions.DontRequireReceiver);
			}

			if (OnUse != null)
			{
				OnUse(this, entity);
			}

			if (OnRoomControlUsed != null)
			{
				OnRoomControlUsed(this, entity);
			}

			if (triggerSound != CombatSound.none)
			{
				AudioHandler.instance.PlaySoundFromPosition(transform.position, triggerSound);
			}

            if (disableAfterUse)
			{
				// Later Use calls then do nothing, and CombatUI is told the cursor left this
				// object.
				disabled = true;
				MonoSingleton<CombatUI>.instance.OnCursorLeave(gameObject);
			}
		}
	}

	private void OnMouseDown()
	{
		// Only a left click while hovered in map view mode counts, with a null user.
		if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
		{
			if (isHovered && Input.GetMouseButtonDown(0))
			{
				Use(null);
			}
		}
	}


	public virtual HoveredObjectType hoverObjectType { get { return HoveredObjectType.roomControl; } }


	public Collider hoverCollider
	{
		get
		{
			// Picks the trigger BoxCollider with the largest size magnitude, e.g. sizes (1,1,0)
			// and (2,0.5,0) give about 1.41 and 2.06, so the second; otherwise the first box, or
			// null.
			var boxes = GetComponents<BoxCollider>();
			BoxCollider returnCollider = null;
			foreach (var b in boxes)
			{
				if (b.isTrigger)
				{
					if (returnCollider == null || (returnCollider != null && b.size.magnitude > returnCollider.size.magnitude))
					{
						returnCollider = b;
					}
				}
			}

			if (returnCollider != null)
			{
				return returnCollider;
			}

			if (boxes.Length > 0)
			{
				return boxes[0];
			}
			return null;
		}
	}


	public int hoverPriority
	{
		get
		{
			// hoverOnTopOfEntities wins over the door check: 4, then 3 for door or elevator
			// controls, else 0.
			if (hoverOnTopOfEntities)
			{
				return 4;
			}
			if (isDoorButton)
			{
				return 3;
			}
			return 0;
		}
	}


	public void SetRoom(Room room, byte id)
	{
		myRoom = room;
		myID = id;
	}
}
