/*
 * Collects per-entity damage done, damage taken and healing, and shows them as ranked bars in a
 * movable window. On the host it also sends batched changes to other players. Callers report
 * events through OnDamage, OnDamageTaken, OnHealing and OnCombatStateChange. These find or create
 * a DamageMeterData entry by entity ID and add to its lifetime, since-combat-start and
 * since-last-update counters. Each add flags the entry and, through the static instance, the
 * meter; Update then calls HostSend.EntitySync.DamageMeterUpdate at most once per second, and
 * WriteChangesToPacket drains the since-last-update values. Window layout and visibility live in
 * static fields, so a later meter instance restores them in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DamageMeter : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. DamageMeterData.FlagAsChanged reaches the meter through it, so flagging
	/// changes needs a meter that has already run Awake.
	/// </summary>
	public static DamageMeter instance = null;


	private const float UpdateInterval = 1f;


	public bool testing = false;


	public GameObject window;


	public UILabel windowHeaderLabel;


	public GameObject confirmDialog;


	/// <summary>
	/// Unity does not serialize this list. Bar i shows the entry ranked i in Update.
	/// </summary>
	[NonSerialized]
	public List<DamageMeterBar> dudeBars = new List<DamageMeterBar>();


	/// <summary>
	/// Static, so the window's position and size outlive this component. Update copies them while
	/// the window is visible, and Start applies them to the next instance.
	/// </summary>
	public static float windowPosX;


	public static float windowPosY;


	public static int windowWidth;


	public static int windowHeight;


	/// <summary>
	/// Mirrors the window's active state every frame. Its default of false makes a fresh meter
	/// start hidden until some instance has been shown and its state recorded.
	/// </summary>
	public static bool visible;


	/// <summary>
	/// Advances only while hasChangesToSend is true, and is reset to zero after each send.
	/// </summary>
	private float timeSinceLastUpdate;


	/// <summary>
	/// Set by FlagDataAsChanged whenever any entry changes. Cleared by the send in Update and by
	/// WriteChangesToPacket.
	/// </summary>
	private bool hasChangesToSend = false;


	/// <summary>
	/// Records that screenshot mode, not the player, hid the window, so leaving that mode reshows
	/// only a window it hid itself.
	/// </summary>
	private bool hiddenByScreenshotMode = false;


	/// <summary>
	/// Sorted in place every frame while the window is active, so its order follows the current
	/// display mode rather than insertion order.
	/// </summary>
	public List<DamageMeter.DamageMeterData> damageMeterDataList = new List<DamageMeter.DamageMeterData>();


	public DamageMeter.DisplayModes displayMode = DamageMeter.DisplayModes.DamageDone;

	public bool IsVisible
	{
		get
		{
			return this.window.activeInHierarchy;
		}
	}

	public void Awake()
	{
		instance = this;
	}
	
	public void Start()
	{
		// If all four values are still zero, no layout was recorded yet, and the window keeps its
		// scene layout.
		if (DamageMeter.windowPosX != 0f || DamageMeter.windowPosY != 0f || DamageMeter.windowWidth != 0 || DamageMeter.windowHeight != 0)
		{
			this.window.transform.localPosition = new Vector2(DamageMeter.windowPosX, DamageMeter.windowPosY);
			this.window.GetComponent<UISprite>().width = DamageMeter.windowWidth;
			this.window.GetComponent<UISprite>().height = DamageMeter.windowHeight;
		}
		if (!DamageMeter.visible)
		{
			this.Hide();
		}
		MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += this.OnScreenshotModeToggle;
	}

	private void OnScreenshotModeToggle(bool enabled)
	{
		if (enabled)
		{
			if (DamageMeter.visible)
			{
				this.hiddenByScreenshotMode = true;
				this.Hide();
			}
		}
		else if (this.hiddenByScreenshotMode)
		{
			this.hiddenByScreenshotMode = false;
			this.Show();
		}
	}

	public void Show()
	{
		if (!this.window.activeInHierarchy)
		{
			this.window.SetActive(true);
		}
	}

	public void Hide()
	{
		if (this.window.activeInHierarchy)
		{
			this.window.SetActive(false);
		}
	}

	public void Update()
	{
		// Recorded before any early return, so visibility and layout are saved even on frames when
		// the window is hidden.
		DamageMeter.visible = this.IsVisible;
		if (this.IsVisible)
		{
			DamageMeter.windowPosX = this.window.transform.localPosition.x;
			DamageMeter.windowPosY = this.window.transform.localPosition.y;
			DamageMeter.windowWidth = this.window.GetComponent<UISprite>().width;
			DamageMeter.windowHeight = this.window.GetComponent<UISprite>().height;
		}
		// Host only. The timer counts only while changes are pending, so a change flagged after an
		// idle period goes out once about one second of frames has passed since the flag.
		if (MonoSingletonMultiScene<NetworkManager>.instance != null && MonoSingletonMultiScene<NetworkManager>.instance.isHost && this.hasChangesToSend)
		{
			this.timeSinceLastUpdate += Time.deltaTime;
			if (this.timeSinceLastUpdate >= 1f)
			{
				this.timeSinceLastUpdate = 0f;
				this.hasChangesToSend = false;
				HostSend.EntitySync.DamageMeterUpdate();
			}
		}
		// Combat timers advance before the window check, so rates stay correct for entries that
		// fought while the meter was hidden.
		float deltaTime = Time.deltaTime;
		this.damageMeterDataList.ForEach(delegate(DamageMeter.DamageMeterData d)
		{
			if (d.isInCombat)
			{
				d.timeInCombat += deltaTime;
			}
		});
		if (!this.window.activeInHierarchy)
		{
			return;
		}
		// These totals cover every entry and are the denominators for each row's percentage share.
		float totalDamageDone = 0f;
		List<DamageMeter.DamageMeterData>.Enumerator dataEnumerator;
		for (dataEnumerator = this.damageMeterDataList.GetEnumerator(); dataEnumerator.MoveNext(); )
		{
			totalDamageDone += dataEnumerator.Current.damageDone;
		}
		float totalHealingDone = 0f;
		for (dataEnumerator = this.damageMeterDataList.GetEnumerator(); dataEnumerator.MoveNext(); )
		{
			totalHealingDone += dataEnumerator.Current.healingDone;
		}
		float totalDamageTaken = 0f;
		for (dataEnumerator = this.damageMeterDataList.GetEnumerator(); dataEnumerator.MoveNext(); )
		{
			totalDamageTaken += dataEnumerator.Current.damageTaken;
		}
		if (this.displayMode == DamageMeter.DisplayModes.DamageDone)
		{
			this.windowHeaderLabel.text = "Damage done";
		}
		else if (this.displayMode == DamageMeter.DisplayModes.DamageTaken)
		{
			this.windowHeaderLabel.text = "Damage taken";
		}
		else
		{
			this.windowHeaderLabel.text = "Healing done";
		}
		// Sorts descending by the current mode's metric. Ties break by descending entity ID, so
		// rows with equal values keep the same order between frames.
		this.damageMeterDataList.Sort(delegate(DamageMeter.DamageMeterData x, DamageMeter.DamageMeterData y)
		{
			int result;
			switch (this.displayMode)
			{
			case DamageMeter.DisplayModes.Healing:
			{
				int healingOrder = y.healingDone.CompareTo(x.healingDone);
				result = ((healingOrder != 0) ? healingOrder : y.entityID.CompareTo(x.entityID));
				break;
			}
			case DamageMeter.DisplayModes.DamageTaken:
			{
				int damageTakenOrder = y.damageTaken.CompareTo(x.damageTaken);
				result = ((damageTakenOrder != 0) ? damageTakenOrder : y.entityID.CompareTo(x.entityID));
				break;
			}
			default:
			{
				int damageDoneOrder = y.damageDone.CompareTo(x.damageDone);
				result = (damageDoneOrder != 0) ? damageDoneOrder : y.entityID.CompareTo(x.entityID);
				break;
			}
			}
			return result;
		});
		// Bar i shows the entry ranked i. Surplus bars are hidden, and entries beyond the number
		// of bars are not shown.
		int barIndex = 0;
		using (List<DamageMeterBar>.Enumerator barEnumerator = this.dudeBars.GetEnumerator())
		{
			while (barEnumerator.MoveNext())
			{
				DamageMeterBar bar = barEnumerator.Current;
				if (barIndex < this.damageMeterDataList.Count)
				{
					DamageMeter.DamageMeterData data = this.damageMeterDataList[barIndex];
					// Falls back to the numeric entity ID when no name was supplied at creation.
					// The rank prefix starts at 1.
					bar.nameLabel.text = string.Format("{0}. {1}", barIndex + 1, (data.entityName != null) ? data.entityName : data.entityID.ToString());
					float damageDonePerSecond = 0f;
					float damageDoneShare = 0f;
					float healingPerSecond = 0f;
					float healingShare = 0f;
					float damageTakenPerSecond = 0f;
					float damageTakenShare = 0f;
					// Per-second rates use the since-combat-start sums; for example, 450 damage
					// over 15 s in combat shows as 30.0. A zero timer leaves the rate at zero
					// instead of dividing by zero.
					if (data.timeInCombat != 0f)
					{
						damageDonePerSecond = data.damageDoneSinceStartOfCombat / data.timeInCombat;
						healingPerSecond = data.healingDoneSinceStartOfCombat / data.timeInCombat;
						damageTakenPerSecond = data.damageTakenSinceStartOfCombat / data.timeInCombat;
					}
					// Shares compare lifetime values against the lifetime total and are clamped to
					// 0–1. For example, 300 of 1200 damage gives 0.25, shown as 25.0% and used as
					// the bar fill.
					if (totalDamageDone != 0f)
					{
						damageDoneShare = Mathf.Clamp01(data.damageDone / totalDamageDone);
					}
					if (totalHealingDone != 0f)
					{
						healingShare = Mathf.Clamp01(data.healingDone / totalHealingDone);
					}
					if (totalDamageTaken != 0f)
					{
						damageTakenShare = Mathf.Clamp01(data.damageTaken / totalDamageTaken);
					}
					bar.bar.color = this.damageMeterDataList[barIndex].dudeColor;
					if (this.displayMode == DamageMeter.DisplayModes.DamageDone)
					{
						bar.infoLabel.text = string.Format("{0:0} ({1:0.0}, {2:0.0}%)", data.damageDone, damageDonePerSecond, damageDoneShare * 100f);
						bar.bar.fillAmount = damageDoneShare;
						// A row with nothing in the current metric is hidden, but it still uses up
						// its rank number.
						if (data.damageDone > 0f)
						{
							bar.gameObject.SetActive(true);
						}
						else
						{
							bar.gameObject.SetActive(false);
						}
					}
					else if (this.displayMode == DamageMeter.DisplayModes.Healing)
					{
						bar.infoLabel.text = string.Format("{0:0} ({1:0.0}, {2:0.0}%)", data.healingDone, healingPerSecond, healingShare * 100f);
						bar.bar.fillAmount = healingShare;
						if (data.healingDone > 0f)
						{
							bar.gameObject.SetActive(true);
						}
						else
						{
							bar.gameObject.SetActive(false);
						}
					}
					else if (this.displayMode == DamageMeter.DisplayModes.DamageTaken)
					{
						bar.infoLabel.text = string.Format("{0:0} ({1:0.0}, {2:0.0}%)", data.damageTaken, damageTakenPerSecond, damageTakenShare * 100f);
						bar.bar.fillAmount = damageTakenShare;
						if (data.damageTaken > 0f)
						{
							bar.gameObject.SetActive(true);
						}
						else
						{
							bar.gameObject.SetActive(false);
						}
					}
				}
				else if (bar.gameObject.activeInHierarchy)
				{
					bar.gameObject.SetActive(false);
				}
				barIndex++;
			}
		}
		// Testing keys 1 to 4 and Q, W, E and R add random healing of 30 to 225 in Healing mode,
		// and otherwise random damage of 50 to 150. All of them use entity ID 1, so they feed one
		// entry named by whichever key created it.
		if (!this.testing)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Squall");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Squall");
			}
		}
		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Rinoa");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Rinoa");
			}
		}
		if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Your Mom");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Your Mom");
			}
		}
		if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Mr. Robot");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Mr. Robot");
			}
		}
		if (Input.GetKeyDown(KeyCode.Q))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Saitama");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Saitama");
			}
		}
		if (Input.GetKeyDown(KeyCode.W))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "John Williams");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "John Williams");
			}
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Akimbo");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Akimbo");
			}
		}
		if (Input.GetKeyDown(KeyCode.R))
		{
			if (this.displayMode == DamageMeter.DisplayModes.Healing)
			{
				this.OnHealing(UnityEngine.Random.Range(30f, 225f), 1, "Action Half-Life");
			}
			else
			{
				this.OnDamage(UnityEngine.Random.Range(50f, 150f), 1, "Action Half-Life");
			}
		}
	}

	/// <summary>
	/// Searches linearly by entity ID. When no entry exists and createIfNotFound is true, it
	/// appends a new one; it returns null only when the entry is missing and creation is off.
	/// entityName takes effect only on creation, so later names for an existing ID are ignored.
	/// </summary>
	public DamageMeter.DamageMeterData GetDataForEntity(ushort entityID, bool createIfNotFound = true, string entityName = null)
	{
		DamageMeter.DamageMeterData damageMeterData = this.damageMeterDataList.Find((DamageMeter.DamageMeterData x) => x.entityID == entityID);
		if (damageMeterData == null && createIfNotFound)
		{
			damageMeterData = new DamageMeter.DamageMeterData();
			damageMeterData.entityID = entityID;
			damageMeterData.entityName = entityName;
			// In multiplayer the colour comes from the owning player's team colour, or the local
			// player's when the crew member has no owner. Otherwise the random colour from the
			// constructor stays.
			if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				Character character = SyncManager.instance.FindSyncObject(entityID) as Character;
				if (character != null)
				{
					NetPlayer netPlayer = (character.crewMember.owner == null) ? MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer : character.crewMember.owner;
					damageMeterData.dudeColor = netPlayer.teamColor;
				}
			}
			this.damageMeterDataList.Add(damageMeterData);
		}
		return damageMeterData;
	}

	/// <summary>
	/// Each reporter creates the entry on first use, so an unknown ID is tracked from its first
	/// event.
	/// </summary>
	public void OnDamage(float damageDone, ushort entityID, string entityName = null)
	{
		DamageMeter.DamageMeterData dataForEntity = this.GetDataForEntity(entityID, true, entityName);
		dataForEntity.OnDamageDone(damageDone);
	}

	public void OnDamageTaken(float damageTaken, ushort entityID, string entityName = null)
	{
		DamageMeter.DamageMeterData dataForEntity = this.GetDataForEntity(entityID, true, entityName);
		dataForEntity.OnDamageTaken(damageTaken);
	}

	public void OnHealing(float healingDone, ushort entityID, string entityName)
	{
		DamageMeter.DamageMeterData dataForEntity = this.GetDataForEntity(entityID, true, entityName);
		dataForEntity.OnHealing(healingDone);
	}

	public void OnCombatStateChange(bool enteringCombat, ushort entityID, string entityName = null)
	{
		DamageMeter.DamageMeterData dataForEntity = this.GetDataForEntity(entityID, true, entityName);
		dataForEntity.OnCombatStateChange(enteringCombat);
	}

	public void OnClearDataButtonPressed()
	{
		this.confirmDialog.SetActive(true);
	}

	public void OnCancelClearData()
	{
		this.confirmDialog.SetActive(false);
	}

	/// <summary>
	/// Zeroes every entry's totals, combat sums and timer but keeps the entries themselves, so
	/// their names and colours remain.
	/// </summary>
	public void OnConfirmClearData()
	{
		foreach (DamageMeter.DamageMeterData damageMeterData in this.damageMeterDataList)
		{
			damageMeterData.ClearData();
		}
		this.confirmDialog.SetActive(false);
	}

	/// <summary>
	/// Cycles DamageDone, Healing, DamageTaken and back. The header and sort order follow on the
	/// next Update.
	/// </summary>
	public void OnModeChangeButtonPressed()
	{
		if (this.displayMode == DamageMeter.DisplayModes.DamageDone)
		{
			this.displayMode = DamageMeter.DisplayModes.Healing;
		}
		else if (this.displayMode == DamageMeter.DisplayModes.Healing)
		{
			this.displayMode = DamageMeter.DisplayModes.DamageTaken;
		}
		else
		{
			this.displayMode = DamageMeter.DisplayModes.DamageDone;
		}
	}

	public void FlagDataAsChanged()
	{
		this.hasChangesToSend = true;
	}

	/// <summary>
	/// Host only. Writes a ushort count of changed entries, then for each entry its sync object and
	/// three pairs of a bool flag plus, when the flag is true, a float, in the order damage done,
	/// damage taken, healing. For example, an entry with 120 damage done and 40 healing writes the
	/// object, true, 120, false, true, 40. The reader must take the fields in this exact order.
	/// </summary>
	public void WriteChangesToPacket(NetPacket p)
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			return;
		}
		List<DamageMeter.DamageMeterData> changedData = this.damageMeterDataList.FindAll((DamageMeter.DamageMeterData x) => x.hasChanged);
		p.Write((ushort)changedData.Count);
		foreach (DamageMeter.DamageMeterData damageMeterData in changedData)
		{
			p.Write(SyncManager.instance.FindSyncObject(damageMeterData.entityID));
			bool hasDamageDone = damageMeterData.damageDoneSinceLastUpdate != 0f;
			p.Write(hasDamageDone);
			if (hasDamageDone)
			{
				p.Write(damageMeterData.damageDoneSinceLastUpdate);
			}
			bool hasDamageTaken = damageMeterData.damageTakenSinceLastUpdate != 0f;
			p.Write(hasDamageTaken);
			if (hasDamageTaken)
			{
				p.Write(damageMeterData.damageTakenSinceLastUpdate);
			}
			bool hasHealing = damageMeterData.healingDoneSinceLastUpdate != 0f;
			p.Write(hasHealing);
			if (hasHealing)
			{
				p.Write(damageMeterData.healingDoneSinceLastUpdate);
			}
			// Clears the deltas just written, so the next packet carries only newer amounts.
			damageMeterData.ResetChanges();
		}
		this.hasChangesToSend = false;
	}

	public enum DisplayModes
	{
		DamageDone,
		Healing,
		DamageTaken
	}

	/// <summary>
	/// Per-entity counters in three scopes: lifetime totals for shares, since-combat-start sums for
	/// rates, and since-last-update deltas for network sync.
	/// </summary>
	public class DamageMeterData
	{
		public DamageMeterData()
		{
			// Each entry gets a random colour. GetDataForEntity overrides it with a team colour in
			// multiplayer when the entity resolves to a Character.
			this.dudeColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
		}

		public void OnDamageDone(float damageDone)
		{
			this.damageDone += damageDone;
			this.damageDoneSinceStartOfCombat += damageDone;
			this.damageDoneSinceLastUpdate += damageDone;
			this.FlagAsChanged();
		}

		public void OnDamageTaken(float damageTaken)
		{
			this.damageTaken += damageTaken;
			this.damageTakenSinceStartOfCombat += damageTaken;
			this.damageTakenSinceLastUpdate += damageTaken;
			this.FlagAsChanged();
		}

		public void OnHealing(float healingDone)
		{
			this.healingDone += healingDone;
			this.healingDoneSinceLastUpdate += healingDone;
			// Unlike damage, healing reaches the combat sum only while in combat, so healing
			// outside combat does not raise the per-second rate.
			if (this.isInCombat)
			{
				this.healingDoneSinceStartOfCombat += healingDone;
			}
			this.FlagAsChanged();
		}

		/// <summary>
		/// Entering combat restarts the timer and all three combat sums.
		/// </summary>
		public void OnCombatStateChange(bool enteringCombat)
		{
			// Leaving combat keeps the timer and sums, and Update stops advancing the timer, so
			// the shown rates hold their last values.
			this.isInCombat = enteringCombat;
			if (enteringCombat)
			{
				this.timeInCombat = 0f;
				this.damageDoneSinceStartOfCombat = 0f;
				this.healingDoneSinceStartOfCombat = 0f;
				this.damageTakenSinceStartOfCombat = 0f;
			}
		}

		public void UpdateBar()
		{
			string text = this.entityID.ToString();
		}

		/// <summary>
		/// Marks this entry for WriteChangesToPacket and arms the meter's send timer.
		/// </summary>
		private void FlagAsChanged()
		{
			this.hasChanged = true;
			DamageMeter.instance.FlagDataAsChanged();
		}

		/// <summary>
		/// Called after the entry has been written to a packet. Lifetime and combat values are left
		/// untouched.
		/// </summary>
		public void ResetChanges()
		{
			this.damageDoneSinceLastUpdate = 0f;
			this.healingDoneSinceLastUpdate = 0f;
			this.damageTakenSinceLastUpdate = 0f;
			this.hasChanged = false;
		}

		/// <summary>
		/// Resets the displayed values only. Pending since-last-update deltas and the changed flag
		/// are kept.
		/// </summary>
		public void ClearData()
		{
			this.timeInCombat = 0f;
			this.damageDone = (this.damageDoneSinceStartOfCombat = 0f);
			this.healingDone = (this.healingDoneSinceStartOfCombat = 0f);
			this.damageTaken = (this.damageTakenSinceStartOfCombat = 0f);
		}

		public string entityName;

		public ushort entityID;

		public bool isInCombat;

		public float timeInCombat;
		
		public float damageDone;

		public float damageDoneSinceStartOfCombat;

		public float healingDone;

		public float healingDoneSinceStartOfCombat;

		public float damageTaken;

		public float damageTakenSinceStartOfCombat;
		
		public Color dudeColor;

		public float damageDoneSinceLastUpdate;

		public float healingDoneSinceLastUpdate;

		public float damageTakenSinceLastUpdate;

		public bool hasChanged;
	}
}
