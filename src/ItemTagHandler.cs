/*
 * Shows on-screen name tags for loot items and keeps them from overlapping. AddNewItemTag creates
 * a tag object far off screen. A coroutine then waits for its ItemTag component, sets it up and
 * queues it. Each Update moves at most one queued tag into itemTags, finishes first-time setup of
 * new tags, and starts UpdateTagPositions, which moves the new tag up until it overlaps no other
 * tag and then adds it to processedTags. Only processed tags take part in the per-frame visibility
 * pass, which follows the settings mode and the view-loot input. updateRunning works as a lock:
 * while it is set, no queued tag is taken and no second positioning run starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

/// <summary>
/// Handles specifics concerning item tags 
/// including movement and line drawing
/// </summary>
public class ItemTagHandler : MonoBehaviour
{
	/// <summary>
	/// Parent under which AddNewItemTag adds each new tag object as a child.
	/// </summary>
	public GameObject itemTagRootObject;
	/// <summary>
	/// Set in Awake, so the most recently awoken handler is the one returned by instance.
	/// </summary>
	static ItemTagHandler myInstance;
	/// <summary>
	/// Per event, maps item IDs to pickup counts; entries are created or reset by
	/// StartCountingPickupsForEvent and raised by TryIncrementItemCounterForEvents.
	/// </summary>
	Dictionary<RandomEvent, Dictionary<string,int>> numItemsPickedUpInEvent;
	//Holds a list of all active tags
	List<ItemTag> itemTags;
	//Holds a list of all processed tags
	List<ItemTag> processedTags;
	//Bindings
	Dictionary<LootItem, ItemTag> lootToTagDict;
	//Holds a queue for tags waiting to be processed
	List<ItemTag> itemTagsQueue;
	Vector3 centerOfRects;
	//Holds a list of all tags visible on screen
	List<ItemTag> visibleItems;
	//Label prefab
	public GameObject itemNameTagPrefab;
	public GameObject itemNameTagSpecialPrefab;
	//LineRenderer prefab
	public GameObject lineRendererPrefab;
	/// <summary>
	/// One renderer created in Start; every tag receives it in SetupItemTag, and holdToShow
	/// disables it while the button is released.
	/// </summary>
	private LineRenderer lineRenderer;
	//Is update needed by fadeIn or outs (true) or if not needed (false)
	private bool needForUpdate = false;
	Vector3 rPos;
	/// <summary>
	/// Set just before UpdateTagPositions starts and cleared when it ends or aborts.
	/// </summary>
	private bool updateRunning = false;
	/// <summary>
	/// Cleared at the start of each positioning run; gets the new tag if its first overlap check
	/// hits another tag.
	/// </summary>
	List<ItemTag> overlappingRects;
	/// <summary>
	/// The tag UpdateTagPositions is placing; the coroutine aborts once this becomes null or is
	/// marked toBeDestroyed.
	/// </summary>
	ItemTag currentTagToBeAdded;
	private GameObject centerObj;
	/// <summary>
	/// Controls visibility in holdToShow and pushToToggle modes; starts true.
	/// </summary>
	private bool activeTags = true;
	public Color defaultColor;
	public Color highlightColor;
	public Color creditsColor;
	public Color researchColor;
	public Color fuelColor;
	public Color matterColor;
	public Color questItemColor;
	public Color consumableColor;
	/// <summary>
	/// Incremented once for each tag taken from the queue.
	/// </summary>
	private int removed = 0;

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static ItemTagHandler instance
	{
		get { return myInstance; }
	}
	
	/// <summary>
	/// Colliders may move only while no positioning run is in progress.
	/// </summary>
	public bool movingCollidersAllowed
	{
		get { return !updateRunning; }
	}
	
	void Awake()
	{
		myInstance = this;
		itemTags = new List<ItemTag>();
		itemTagsQueue = new List<ItemTag>();
		visibleItems = new List<ItemTag>();
		overlappingRects = new List<ItemTag>();
		processedTags = new List<ItemTag>();
		lootToTagDict = new Dictionary<LootItem, ItemTag>();
		numItemsPickedUpInEvent = new Dictionary<RandomEvent, Dictionary<string, int>>();
	}
	
	void Start()
	{
		GameObject go = (GameObject)Instantiate(lineRendererPrefab, Vector3.zero, Quaternion.identity);
		lineRenderer = go.GetComponent<LineRenderer>();
	}
	
	void Update()
	{	
		// Setup pass for tags added since the last frame. A tag whose sprite, button or label is
		// still missing is skipped and retried next frame with hasStarted left false.
		foreach(ItemTag itemTag in itemTags)
		{
			if(itemTag.toBeDestroyed)
				continue;

			if(!itemTag.hasStarted)
			{
				//Set goinstance active
				NGUITools.SetActive(itemTag.goInstance, true);
				
				if(itemTag.sprite == null)
					itemTag.sprite = itemTag.goInstance.GetComponentInChildren<UISprite>();
			
				if(itemTag.button == null)
					itemTag.button = itemTag.goInstance.GetComponentInChildren<UIButton>();
				
				if(itemTag.label == null)
					itemTag.label = itemTag.goInstance.GetComponent<UILabel>();
				
				if(itemTag.sprite == null || itemTag.label == null || itemTag.button == null)
				{
					continue;
				}
				
				itemTag.label.text = itemTag.parentItem.item.unidentifiedName;
				itemTag.bounds = NGUIMath.CalculateRelativeWidgetBounds(itemTag.tagCamera.transform);
				itemTag.sprite.ResizeCollider();
				itemTag.hasStarted = true;
				
				float tagWidth = itemTag.sprite.localSize.x;
				float tagHeight = itemTag.sprite.localSize.y;
				
				// The tag is shifted back by half its size and half the screen, scaled by DPI. For
				// example, width 100 on a 1920-wide screen gives an offset of -50-960 = -1010
				// before scaling. The object is then re-centred on the rect at z -8.
				float startX = itemTag.goInstance.transform.localPosition.x + NGUIMath.AdjustByDPI(-tagWidth/2.0f-Screen.width/2.0f);
				float startY = itemTag.goInstance.transform.localPosition.y + NGUIMath.AdjustByDPI(-tagHeight/2.0f-Screen.height/2.0f);
				float width = tagWidth;
				float height = tagHeight;
				itemTag.rect = new Rect(startX, startY, width, height);
				itemTag.goInstance.transform.localPosition = new Vector3(startX + width/2, startY + height/2, -8.0f);
				// The collision rect is the display rect padded by 0.05 on every side, and the
				// overlap tests use it.
				itemTag.collisionRect = new Rect(startX-0.05f, startY-0.05f, width+0.1f, height+0.1f);
				
				itemTag.processing = true;
				
				// Credits get a default-colored background and a credits-colored label. Their
				// border has the credits RGB at alpha 0.
				if(itemTag.parentItem.item.type == InventoryItem.Type.misc && ((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.credits)
				{
					Color c = defaultColor;
					itemTag.sprite.color = c;
					itemTag.button.defaultColor = c;
					itemTag.label.color = creditsColor;
					itemTag.parentItem.nirppu.startColor = creditsColor;
					itemTag.button.hover = highlightColor;
					if(itemTag.border != null)
						itemTag.border.color = new Color(creditsColor.r, creditsColor.g, creditsColor.b, 0.0f);
				}
				else
				{
					// Quality table entries are divided by 255, so they are stored on a 0–255
					// scale. The label uses the full color, the border the same color at alpha 0.
					Color eCol = ItemQualityColors.Colors[(int)itemTag.parentItem.item.actualQuality]/255;
					eCol.a = 1.0f;
					itemTag.label.color = eCol;
					itemTag.parentItem.nirppu.startColor = eCol;
					eCol.a *= 0.0f;
					if(itemTag.border != null)
						itemTag.border.color = eCol;
					
					// The background is the quality color at 20% brightness and alpha 0.66; for
					// example, a red channel of 255 becomes 1.0, then 0.2.
					Color qCol = ItemQualityColors.Colors[(int)itemTag.parentItem.item.actualQuality]/255;
					qCol.a = 1.0f*0.66f;
					qCol.r *= 0.2f; qCol.g *= 0.2f; qCol.b *= 0.2f;
					itemTag.sprite.color = qCol;
					itemTag.button.defaultColor = qCol;

					// Special items are cast to InventoryMiscItem and colored by misc type at half
					// brightness. If none of the five types match, qCol stays the darkened quality
					// color and is halved again (0.2 becomes 0.1).
					if(itemTag.parentItem.item.IsSpecialItem)
					{
						if(((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.questItem)
							qCol = questItemColor;
						if(((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.fuelPacket)
							qCol = fuelColor;
						if(((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.matterPacket)
							qCol = matterColor;
						if(((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.alienItem)
							qCol = researchColor;
						if(((InventoryMiscItem)itemTag.parentItem.item).stats.miscType == MiscItemType.consumable)
							qCol = consumableColor;
						qCol.a = 1.0f*0.66f;
						qCol.r *= 0.5f; qCol.g *= 0.5f; qCol.b *= 0.5f;
						itemTag.sprite.color = qCol;
						itemTag.button.defaultColor = qCol;
					}
					itemTag.button.hover = highlightColor;
				}
			}
		}
		
		//Process the add tag queue
		ProcessItemTagQueue();
		
		//Update the tag locations in case we have added tags
		if(needForUpdate && !updateRunning)
		{
				updateRunning = true;
				// Started by name so RemoveTag(LootItem) can stop it by that name.
				StartCoroutine("UpdateTagPositions");
		}	

		// In holdToShow, tags are active only while the button is held; on release the shared line
		// is hidden too.
		if(Singleton<SettingsManager>.instance.itemTagMode == ItemTagMode.holdToShow)
		{
			if(Singleton<InputManager>.instance.GetButtonPressed(InputAction.viewLoot))
				activeTags = true;
			else
			{
				activeTags = false;
				lineRenderer.enabled = false;
			}
		}
		else if(Singleton<SettingsManager>.instance.itemTagMode == ItemTagMode.pushToToggle)
		{
			// In pushToToggle, each press frame flips activeTags.
			if(Singleton<InputManager>.instance.GetButtonDown(InputAction.viewLoot))
				activeTags = !activeTags;
		}
		
		// Runs every frame after the mode handling, so it sees this frame's activeTags.
		UpdateVisibleItemsList();

		//Set visibility
		if(!activeTags && Singleton<SettingsManager>.instance.itemTagMode != ItemTagMode.pushToShowFor10s)
		{
			// While inactive, outside pushToShowFor10s, every active tag object is hidden, except
			// tags still in firstTimeActivation.
			foreach(ItemTag t in itemTags)
			{
				if(t.toBeDestroyed)
					continue;

				if(t.goInstance.activeSelf && !t.firstTimeActivation)
					NGUITools.SetActive(t.goInstance, false);
			}
		}
	}
	
	/// <summary>
	/// Used only in case we lose DontDestroyOnLoad connection to our ItemTag
	/// </summary>
	/// <returns>The add item tag component sometime in the future.</returns>
	/// <param name="item">Item.</param>
	/// <param name="loot">Loot.</param>
	IEnumerator ForceAddItemTagComponentSometimeInTheFuture(GameObject item, LootItem loot)
	{
		ItemTag tag = null;

		//Warning: garbage is generated!
		yield return new WaitForEndOfFrame();

		// Polls once per frame until the ItemTag component is found among the new object's
		// children. It stops early if the loot has been destroyed.
		do
		{
		if(loot.destroyed)
				yield break;
		
			tag = item.GetComponentInChildren<ItemTag>();
			if(tag != null)
			{
				//Instantiate the label and work on it
				bool itemIsSpecial = loot.item.IsSpecialItem;
				tag.SetupItemTag(loot, itemIsSpecial ? itemNameTagSpecialPrefab : itemNameTagPrefab, item, lineRenderer);
				
				// If setup left no parent item, the tag is never queued or mapped.
				if(tag.parentItem == null)
				{
					Debug.LogError("tag.parentItem == null (ForceAdd)!");
					yield break;
				}
				
				// The tag is queued first and only joins itemTags in ProcessItemTagQueue; the map
				// entry then blocks later duplicates for this loot. The object stays inactive
				// until Update's setup pass activates it.
				itemTagsQueue.Add(tag);
				lootToTagDict.Add(loot, tag);
				loot.SetItemTag(tag);

				//Set parent GO inactive
				NGUITools.SetActive(item, false);
			}
			
			yield return null;
		} while(tag == null);
	}
	
	/// <summary>
	/// Processes the tag queue and spawns a new tag if applicable
	/// </summary>
	public void ProcessItemTagQueue()
	{
		//Check if there are items in the queue
		if(itemTagsQueue.Count > 0 && !updateRunning)
		{
			// Takes the oldest queued tag, one per call. It waits while a positioning run is
			// active, so each new tag is placed against tags that have already settled.
			itemTags.Add(itemTagsQueue[0]);
			currentTagToBeAdded = itemTagsQueue[0];
			needForUpdate = true;
			removed++;
			itemTagsQueue.RemoveAt(0);
		}
	}

	/// <summary>
	/// Adds a new item tag
	/// </summary>
	/// <param name="item">Item tag parent</param>
	public void AddNewItemTag(LootItem item)
	{
		if(item == null)
		{
			Debug.LogError("LootItem == null (AddNewItemTag)!");
			return;
		}

		// Rejects loot that already has a mapped tag.
		if(lootToTagDict.ContainsKey(item))
		{
			Debug.LogError("Trying to create duplicate item tag to " + item.name + "!");
			return;
		}

		//Instantiate the item tag
		bool isSpecial = item.item.IsSpecialItem;
		GameObject newItemNameTag = NGUITools.AddChild(itemTagRootObject, isSpecial ? itemNameTagSpecialPrefab : itemNameTagPrefab);
		// The new object is placed about 100 screen widths left and 100 screen heights down until
		// setup positions it.
		newItemNameTag.transform.localPosition = new Vector3(NGUIMath.AdjustByDPI(-Screen.width*100.0f), NGUIMath.AdjustByDPI(-Screen.height*100.0f), -100.0f);
		NGUITools.SetActive(newItemNameTag, true);

		StartCoroutine(ForceAddItemTagComponentSometimeInTheFuture(newItemNameTag, item));
	}

	/// <summary>
	/// Remove the tag.
	/// </summary>
	/// <param name="tag">Tag.</param>
	public void RemoveTag(ItemTag tag)
	{
		//Remove all references
		itemTags.Remove(tag);
		// Unlinks the tag and marks it toBeDestroyed, which the Update loops skip. This overload
		// does not touch the queue or destroy the tag's GameObject.
		processedTags.Remove(tag);
		lootToTagDict.Remove(tag.parentItem);
		if(visibleItems.Contains(tag))
			visibleItems.Remove(tag);
		if(currentTagToBeAdded == tag)
			currentTagToBeAdded = null;
		tag.toBeDestroyed = true;
		
		//Stop all coroutines in ItemTag.cs
		tag.StopAllCoroutines();
	}

	/// <summary>
	/// Full teardown for a loot item: removes its tag from every list, stops its coroutines, hides
	/// its line, destroys the tag object and drops the mapping. Loot without a tag only gets the
	/// Remove call, which does nothing.
	/// </summary>
	public void RemoveTag(LootItem loot)
	{
		if(lootToTagDict.ContainsKey(loot))
		{
			//Remove all references
			itemTags.Remove(lootToTagDict[loot]);
			if(loot == currentTagToBeAdded)
			{
				Debug.Log("loot == currentTagToBeAdded");
				StopCoroutine("UpdateTagPositions");
				// Stops every coroutine on this handler, including any pending ForceAdd
				// coroutines. It then releases the positioning lock.
				StopAllCoroutines();
				currentTagToBeAdded = null;
				updateRunning = false;
				needForUpdate = false;
			}
			processedTags.Remove(lootToTagDict[loot]);
			itemTagsQueue.Remove(lootToTagDict[loot]);
			if(visibleItems.Contains(lootToTagDict[loot]))
				visibleItems.Remove(lootToTagDict[loot]);
			lootToTagDict[loot].toBeDestroyed = true;
			
			//Stop all coroutines in ItemTag.cs
			lootToTagDict[loot].StopAllCoroutines();
			
			//Hide the line
			lootToTagDict[loot].line.enabled = false;
			
			//Remove the instance
			Destroy(lootToTagDict[loot].goInstance);
			lootToTagDict.Remove(loot);
		} else
		{
			lootToTagDict.Remove(loot);
		}
	}

	/// <summary>
	/// Hides one tag directly without removing it from processedTags; later visibility passes can
	/// show it again.
	/// </summary>
	public void HideTag(ItemTag i)
	{
		i.isVisible = false;
		visibleItems.Remove(i);
		NGUITools.SetActive(i.goInstance, false);
	}
	
	/// <summary>
	/// visibleItems is rebuilt from processedTags, but is cleared first only when activeTags is
	/// true.
	/// </summary>
	void UpdateVisibleItemsList()
	{	
		//Clear list
		if(activeTags)
			visibleItems.Clear();

		foreach(ItemTag t in processedTags)
		{
			if(t == null)
			{
				Debug.LogError("itemTag in processedTags == null (UpdateVisibleItemsList)!");
				continue;
			}

			if(t.parentItem == null)
			{
				Debug.LogError("Loot: " + t.name + ": tag.parentItem == null (UpdateVisibleItemsList)!");
				continue;
			}
			
			// In pushToShowFor10s, on-screen started tags get ShowFor10s(true) while the button is
			// held. Tags in firstTimeActivation get ShowFor10s(false).
			if(Singleton<SettingsManager>.instance.itemTagMode == ItemTagMode.pushToShowFor10s && t.hasStarted && Camera.main.PointSeenByCamera(t.parentItem.transform.position))
			{
				if(Singleton<InputManager>.instance.GetButtonPressed(InputAction.viewLoot))
				{
					t.ShowFor10s(true);
					visibleItems.Add(t);
				}
				else if(t.firstTimeActivation)
				{
					t.ShowFor10s(false);
					visibleItems.Add(t);
				}
			}
			else if(t.hasStarted && Camera.main.PointSeenByCamera(t.parentItem.transform.position))
			{
				if(!activeTags && t.firstTimeActivation)
				{
					t.ShowFor10s(false);
					visibleItems.Add(t);
				}

				if(activeTags)
				{
					t.isVisible = true;
					visibleItems.Add(t);

					if(!t.goInstance.activeSelf)
					{
						NGUITools.SetActive(t.goInstance, true);
						t.UpdatePosition();
					}
				}
				
			}
			else
			{
				// Tags whose item is off screen are hidden, unless the tag's own coroutine is
				// active.
				if(!t.coroutineActive)
				{
					t.isVisible = false;
					if(t.goInstance.activeSelf)
						NGUITools.SetActive(t.goInstance, false);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Slowly updates the tag positions
	/// </summary>
	/// <returns>The tag positions.</returns>
	IEnumerator UpdateTagPositions()
	{
		overlappingRects.Clear();
		ItemTag tag = currentTagToBeAdded;
		
		// Waits until Update's setup pass has started the tag. It aborts and releases the lock if
		// the tag is removed meanwhile.
		while(!tag.hasStarted)
		{
			if(currentTagToBeAdded == null || currentTagToBeAdded.toBeDestroyed)
			{
				needForUpdate = false;
				updateRunning = false;
				yield break;
			}
			
			yield return null;
		}
		
		// A first check refreshes each other tag's position and stops at the first overlap,
		// marking the new tag toBeRemoved.
		foreach(ItemTag tag2 in itemTags)
		{
			if(tag != tag2)
			{
				tag2.UpdatePosition();
				
				//Check if collider is overlapping
				if(Extensions.Extensions.OverlapsWithRect(tag.collisionRect, tag2.collisionRect))
				{
					//Add to overlapping list
					overlappingRects.Add(tag);
					tag.toBeRemoved = true;
					break;
				}
			}
		}
		
		//Set up labels for tags that are being overlapped
		int numOverlaps = 0;
		ItemTag t = currentTagToBeAdded;
		// Each frame, the tag is placed 15 units per attempt above its item's screen point (third
		// attempt: 45 up) and its overlaps are counted. This repeats until none remain, so it runs
		// at least once.
		do
		{
			yield return new WaitForEndOfFrame();
			
			if(currentTagToBeAdded == null || currentTagToBeAdded.toBeDestroyed)
			{
				needForUpdate = false;
				updateRunning = false;
				yield break;
			}
				
			numOverlaps++;
			Vector3 point = Camera.main.WorldToScreenPoint(t.parentItem.transform.position);
			t.originalScreenPosition = point;
			Vector3 overlapPosition = t.originalScreenPosition + new Vector3(0, 15.0f*numOverlaps,0);
			if(numOverlaps == 1)
			{
				// startPosition keeps the unshifted screen point from the first attempt.
				t.startPosition = t.originalScreenPosition;
			}
			t.SetPosition(overlapPosition.x, overlapPosition.y);
			t.numberOfOverlaps = 0;
			foreach(ItemTag tag2 in itemTags)
			{
				//Skip t
				if(t != tag2)
				{
					tag2.UpdatePosition();
					
					//Check if the other rect overlaps
					if(Extensions.Extensions.OverlapsWithRect(t.collisionRect, tag2.collisionRect))
					{
						t.numberOfOverlaps++;
					}
				}
			}
			
			// The tag object stays inactive while its position is being searched.
			NGUITools.SetActive(tag.goInstance, false);
			
			yield return null;
		}while(t.numberOfOverlaps > 0);
		
		// Placement is done: the tag joins processedTags, which makes it eligible for visibility,
		// and the lock is released.
		t.toBeRemoved = false;
		t.processing = false;
		
		if(t != null && !t.toBeDestroyed)
			processedTags.Add(t);
		needForUpdate = false;
		updateRunning = false;
		t.endPosition = t.nextPosition;
	}
	
	/// <summary>
	/// Starts tracking an item ID for an event, or resets an existing count to zero.
	/// </summary>
	public void StartCountingPickupsForEvent(RandomEvent e, string itemID)
	{
		if(!numItemsPickedUpInEvent.ContainsKey(e))
		{
			numItemsPickedUpInEvent.Add(e, new Dictionary<string, int>());
			numItemsPickedUpInEvent[e].Add(itemID, 0);
		} else if(numItemsPickedUpInEvent[e].ContainsKey(itemID))
		{
			numItemsPickedUpInEvent[e][itemID] = 0;
		} else
		{
			numItemsPickedUpInEvent[e].Add(itemID, 0);
		}
	}
	
	/// <summary>
	/// Raises the count in every event that tracks this item ID.
	/// </summary>
	public void TryIncrementItemCounterForEvents(string itemID)
	{
		foreach(Dictionary<string, int> d in numItemsPickedUpInEvent.Values)
		{
			if(d.ContainsKey(itemID))
			{
				d[itemID]++;
			}
		}
	}
	
	/// <summary>
	/// Returns 0 when the event or the item ID is not tracked.
	/// </summary>
	public int GetItemPickupCountForEvent(RandomEvent e, string itemID)
	{
		if(numItemsPickedUpInEvent.ContainsKey(e))
			if(numItemsPickedUpInEvent[e].ContainsKey(itemID))
				return numItemsPickedUpInEvent[e][itemID];
		return 0;
		
	}

	/// <summary>
	/// Lists each collection that currently holds the tag, one per line; returns an empty string if
	/// the tag is in none.
	/// </summary>
	public string GetDebugString(ItemTag tag)
	{
		string s = string.Empty;
		if(itemTags.Contains(tag))
			s += "On list itemTags" + Environment.NewLine;

		if(processedTags.Contains(tag))
			s +=  "On list processedTags" + Environment.NewLine;

		if(itemTagsQueue.Contains(tag))
			s +=  "On list itemTagsQueue" + Environment.NewLine;

		if(visibleItems.Contains(tag))
			s +=  "On list visibleItems" + Environment.NewLine;

		if(lootToTagDict.ContainsValue(tag))
			s +=  "On dictionary lootToTagDict" + Environment.NewLine;

		if(currentTagToBeAdded == tag)
			s +=  "Is currentTagToBeAdded" + Environment.NewLine;

		return s;
	}
	
}
