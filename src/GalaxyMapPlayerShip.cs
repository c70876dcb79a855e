/*
 * Draws the player's ship on the galaxy map, plus one coloured icon per connected client in
 * multiplayer. The icons are rebuilt on player join and disconnect events, which are subscribed in
 * Start and removed in OnDestroy. They are also rebuilt whenever Update sees the multiplayer flag
 * change. SetNearMarket switches the ship sprite and its button between the default and market
 * colours.
 */
using System.Collections.Generic;
using UnityEngine;

public class GalaxyMapPlayerShip : MonoSingleton<GalaxyMapPlayerShip>
{
	public List<UI2DSprite> clientShips;

	public UI2DSprite shipSprite;

	public UIButton shipButton;

	public Color defaultColour;

	public Color marketColour;

	/// <summary>
	/// Last seen multiplayer flag. It starts false, so a session that is already in multiplayer
	/// triggers a rebuild on the first Update.
	/// </summary>
	private bool inMultiplayer;

	private void Start()
	{
		MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin += this.OnPlayerJoin;
		MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect += this.OnPlayerDisconnect;
		this.UpdatePlayerShipIcons();
		if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.inspectedMarket != null)
		{
			this.SetNearMarket(true);
		}
	}

	private void Update()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance == null)
		{
			return;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer != this.inMultiplayer)
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				this.UpdatePlayerShipIcons();
			}
			else
			{
				this.UpdatePlayerShipIcons();
			}
			this.inMultiplayer = MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.peer == null)
		{
			return;
		}

	}

	private void OnPlayerJoin(NetPlayer player)
	{
		this.UpdatePlayerShipIcons();
	}

	private void OnPlayerDisconnect(NetPlayer player)
	{
		this.UpdatePlayerShipIcons();
	}

	private void UpdatePlayerShipIcons()
	{
		// Hides every icon, then walks the four peer player slots and fills icons in order for
		// each slot holding a client, so the used icons are packed from index 0. For example,
		// clients in slots 2 and 3 get icons 0 and 1. clientShips needs at least as many entries
		// as there are clients.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			for (int i = 0; i < this.clientShips.Count; i++)
			{
				NGUITools.SetActive(this.clientShips[i].gameObject, false);
			}
			int iconIndex = 0;
			for (int j = 0; j < 4; j++)
			{
				NetPlayer netPlayer = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[j];
				if (netPlayer != null && netPlayer.client)
				{
					this.SetPlayer(iconIndex++, netPlayer);
				}
			}
		}
		else
		{
			foreach (UI2DSprite item in this.clientShips)
			{
				NGUITools.SetActive(item.gameObject, false);
			}
		}
	}

	private void SetPlayer(int index, NetPlayer player)
	{
		NGUITools.SetActive(this.clientShips[index].gameObject, true);
		this.clientShips[index].color = player.teamColor;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The null check guards the unsubscribe in case NetworkManager is already gone when this
		// object is destroyed.
		if (MonoSingletonMultiScene<NetworkManager>.instance != null)
		{
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerJoin -= this.OnPlayerJoin;
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= this.OnPlayerDisconnect;
		}
	}

	public void SetNearMarket(bool nearMarket)
	{
		Color color = (!nearMarket) ? this.defaultColour : this.marketColour;
		this.shipSprite.color = color;
		this.shipButton.defaultColor = color;
	}
}
