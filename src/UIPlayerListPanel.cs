/*
 * Shows a toggleable panel that lists up to four networked players, one row each with name, team,
 * avatar and a popup menu offering Trade and Kick. On the singleton instance, Start subscribes to
 * the NetworkManager join and disconnect events, and both rebuild the rows through RefreshList.
 * OnDestroy removes those subscriptions only when this object made them. Update polls the invite
 * button's state every frame. The per-row click and kick handlers read fixed indices of the
 * players array that RefreshList fills, so rows and array entries stay aligned.
 */
using UnityEngine;
using Steamworks;

public class UIPlayerListPanel : MonoSingletonMultiScene<UIPlayerListPanel>
{
	public bool visible
	{
		get
		{
			return this.isVisible;
		}
	}

	private void Start()
	{
		this.myGameObject = base.gameObject;
		// Four slots, matching the four peer player slots that RefreshList walks; RefreshList also
		// clears players[i] for every avatar, so avatars must have no more than four entries.
		this.players = new NetPlayer[4];
		// Forces the invite button on and records that state; Update then recomputes it with force
		// off.
		this.UpdateInviteButton(true, true);
		// Only the singleton instance subscribes, and thisIsInstance records that so OnDestroy
		// unsubscribes only what was subscribed.
		if (base.isInstance)
		{
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin += this.OnPlayerJoin;
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect += this.OnPlayerDisconnect;
			this.thisIsInstance = true;
		}

		Transform anchorContainer = null;

		base.GetComponent<UIWidget>().UpdateAnchors(true);
		base.GetComponent<UIWidget>().SetAnchor(anchorContainer);
		// The panel starts hidden; Hide acts only while the object is active in the hierarchy.
		this.Hide();
	}

	protected override void OnDestroy()
	{
		if (this.PlayerListButton != null)
		{
			UnityEngine.Object.Destroy(this.PlayerListButton);
			this.PlayerListButton = null;
		}
		// NetworkManager may already be gone at teardown, so its instance is checked before
		// unsubscribing.
		if (MonoSingletonMultiScene<NetworkManager>.instance != null && this.thisIsInstance)
		{
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin -= this.OnPlayerJoin;
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= this.OnPlayerDisconnect;
		}
		base.OnDestroy();
	}

	private void Update()
	{
		// With force off, the button is written only when the computed state differs from the
		// cached one.
		this.UpdateInviteButton(false, false);
	}

	public void Toggle()
	{
		if (this.isVisible)
		{
			this.Hide();
		}
		else
		{
			this.Display();
		}
	}

	private void Display()
	{
		// Display does nothing when the panel is already active, so isVisible and the first
		// refresh happen once per opening.
		if (!this.myGameObject.activeInHierarchy)
		{
			NGUITools.SetActive(this.myGameObject, true);
			this.isVisible = true;
			// Join and disconnect events also run RefreshList, so this only covers opening the
			// panel before any such event has arrived.
			if (!this.initialRefreshDone)
			{
				this.RefreshList();
			}
		}
	}

	private void Hide()
	{
		if (this.myGameObject.activeInHierarchy)
		{
			NGUITools.SetActive(this.myGameObject, false);
			this.isVisible = false;
		}
	}

	public void OnPressInvite()
	{
		SteamFriends.ActivateGameOverlayInviteDialog(MonoSingletonMultiScene<NetworkManager>.instance.peer.lobby.steamID);
	}

	private void RefreshList()
	{
		// Clears every row first, so rows for players who have left do not linger.
		for (int i = 0; i < this.avatars.Length; ++i)
		{
			NGUITools.SetActive(this.avatars[i].gameObject, false);
			this.players[i] = null;
		}
		int j = 0;
		// Compacts the occupied peer slots into consecutive rows. For example, peer slots [A,
		// null, C, null] give row 0 = A and row 1 = C, with j ending at 2.
		for (int k = 0; k < 4; ++k)
		{
			NetPlayer netPlayer = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[k];
			if (netPlayer != null)
			{
				this.SetPlayer(j++, netPlayer);
			}
		}
		this.initialRefreshDone = true;
		// Grows the panel 50 units per player from a base of 125 for one player: j = 2 gives 175,
		// and j = 0 gives 75.
		this.widget.topAnchor.absolute = 125 + (j - 1) * 50;
	}

	private void SetPlayer(int index, NetPlayer player)
	{
		this.players[index] = player;
		NGUITools.SetActive(this.avatars[index].gameObject, true);
		// isHost marks the host's row. That is the local player when hosting, or the client's known
		// host player.
		bool isHost = false;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && player.local)
		{
			isHost = true;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && player == MonoSingletonMultiScene<NetworkManager>.instance.client.hostPlayer)
		{
			isHost = true;
		}
		this.nameLabels[index].text = player.name + ((!isHost) ? string.Empty : (" (" + Language.GetTranslationByOriginal("Host") + ")"));
		this.teamLabels[index].text = player.teamName;
		this.nameLabels[index].color = player.teamColor;
		this.teamLabels[index].color = player.teamColor;
		this.avatars[index].mainTexture = player.avatar;
		// Trade is enabled only for remote players, and only in the metaGame scene.
		this.popupActivators[index].SetMenuItemEnabled("Trade", !player.local && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame);
		// Kick is hidden for your own row and for everyone when this machine is not the host.
		this.popupActivators[index].SetMenuItemHidden("Kick", player.local || !MonoSingletonMultiScene<NetworkManager>.instance.isHost);
	}

	public void UpdatePlayerList()
	{
		// Hides the panel in combat mode outside multiplayer. The rows themselves are not rebuilt
		// here, only their menu items.
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && !MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			this.Hide();
		}
		// players stays null until Start has run.
		if (this.players == null)
		{
			return;
		}
		for (int i = 0; i < 4; ++i)
		{
			NetPlayer netPlayer = this.players[i];
			if (netPlayer != null)
			{
				this.popupActivators[i].SetMenuItemEnabled("Trade", !netPlayer.local && MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame);
				this.popupActivators[i].SetMenuItemHidden("Kick", netPlayer.local || !MonoSingletonMultiScene<NetworkManager>.instance.isHost);
			}
		}
	}

	private void UpdateInviteButton(bool force, bool active)
	{
		// Either manager may not exist yet, for example early in scene loading, so nothing is
		// changed then.
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<NetworkManager>.instance == null)
		{
			return;
		}
		bool enable = true;
		if (force)
		{
			enable = active;
		}
		else
		{
			NetPeer peer = MonoSingletonMultiScene<NetworkManager>.instance.peer;
			// Invites are allowed only with a live peer, fewer than four players, and in the
			// metaGame scene.
			if (peer == null || peer.playerCount == 4 || MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
			{
				enable = false;
			}
		}
		// A forced call always writes the button; otherwise it is written only on a state change,
		// so the per-frame Update stays cheap.
		if (enable != this.inviteButtonActive || force)
		{
			this.inviteButton.isEnabled = enable;
			this.inviteButtonActive = enable;
		}
	}

	public void OnClickPlayer1()
	{
		this.OnRequestTradeWithPlayer(this.players[0]);
	}

	public void OnClickPlayer2()
	{
		this.OnRequestTradeWithPlayer(this.players[1]);
	}

	public void OnClickPlayer3()
	{
		this.OnRequestTradeWithPlayer(this.players[2]);
	}

	public void OnClickPlayer4()
	{
		this.OnRequestTradeWithPlayer(this.players[3]);
	}

	public void OnKickPlayer1()
	{
		this.OnKickPlayer(this.players[0]);
	}

	public void OnKickPlayer2()
	{
		this.OnKickPlayer(this.players[1]);
	}

	public void OnKickPlayer3()
	{
		this.OnKickPlayer(this.players[2]);
	}

	public void OnKickPlayer4()
	{
		this.OnKickPlayer(this.players[3]);
	}

	private void OnRequestTradeWithPlayer(NetPlayer player)
	{
		// Each guard makes the request a silent no-op: a trade window already open, the wrong
		// scene, not in multiplayer, an empty row or yourself.
		if (MonoSingleton<TradeWindow>.instance.visible)
		{
			return;
		}
		if (MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
		{
			return;
		}
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			return;
		}
		if (player == null || player.local)
		{
			return;
		}
		// Posts a local notice with no sender, prefixed with an NGUI red colour tag.
		MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, "[ff0000]" + string.Format(Language.GetTranslationByOriginal("Sent a trading request to {0}"), player.name));
		// The host handles the request directly with its own local player as requester, while a
		// client sends it over the network.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			Singleton<TradeManager>.instance.HandleTradeRequest(MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer, player);
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.GameState.RequestTrade(player);
		}
	}

	private void OnKickPlayer(NetPlayer player)
	{
		// Only the host can kick, and never its own player or an empty row.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			return;
		}
		if (player == null || player.local)
		{
			return;
		}
		MonoSingletonMultiScene<NetworkManager>.instance.host.KickPlayer(player);
	}

	private void OnPlayerJoin(NetPlayer player)
	{
		this.RefreshList();
	}

	private void OnPlayerDisconnect(NetPlayer player)
	{
		// Rebuilding is skipped while the network is shutting down.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isShuttingDown)
		{
			this.RefreshList();
		}
	}

	/// <summary>
	/// nameLabels, teamLabels, avatars and popupActivators are parallel arrays indexed by row
	/// number.
	/// </summary>
	public UILabel[] nameLabels;

	public UILabel[] teamLabels;

	public UITexture[] avatars;

	public ActivatePopupMenu[] popupActivators;

	public UIButton inviteButton;

	/// <summary>
	/// The widget whose top anchor RefreshList resizes to fit the number of rows.
	/// </summary>
	public UIWidget widget;

	/// <summary>
	/// Destroyed together with this panel in OnDestroy.
	/// </summary>
	public GameObject PlayerListButton;

	private GameObject myGameObject;

	private NetPlayer[] players;

	private bool isVisible;

	private bool initialRefreshDone;

	private bool inviteButtonActive;

	private bool thisIsInstance;
}
