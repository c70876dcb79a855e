/*
 * Shows one lobby in the join list. SetLobby fills the labels, sprites and lock icon and activates
 * the slot, and SetEmpty clears the handle and hides it. Every frame the highlight graphics follow
 * the button's toggled state, and a click passes the slot to the join panel only for a joinable
 * lobby.
 */
using Extensions;
using UnityEngine;

public class UILobbySlot : MonoBehaviour
{
	public UILabel nameLabel;

	public UILabel playerCountLabel;

	public UILabel crewAndTechLevelLabel;

	public UILabel friendListLabel;

	public UISprite backgroundSprite;

	public UIToggleableButton button;

	public UI2DSprite toggleHighlightGraphic;

	public UI2DSprite toggleHighlightGraphic2;

	public UI2DSprite lockedIcon;

	private Lobby lobbyHandle;

	public Lobby lobby
	{
		get
		{
			return this.lobbyHandle;
		}
	}

	public bool isEmpty
	{
		get
		{
			return this.lobbyHandle == null;
		}
	}

	public void SetLobby(Lobby newLobby)
	{
		this.lobbyHandle = newLobby;
		this.nameLabel.enabled = true;
		this.lockedIcon.enabled = this.lobbyHandle.hasPassword;
		this.button.toggled = false;
		this.button.normalSprite = "Active Save Slot";
		this.button.hoverSprite = "Active Save Slot hover";
		this.button.enabledToggleableSprite = "Active Save Slot hover";
		this.button.disabledToggleableSprite = "Active Save Slot";
		this.UpdateToggleHighlight();
		string nameText = this.lobbyHandle.hostName + " (" + this.lobbyHandle.crewName + ")";
		// The plain name is fitted first, and a false return is taken as truncation. The same
		// visible length plus the 8 characters of the colour tag is then cut from the tagged text:
		// host "Host" with crew "Red" gives "Host (Red)", 10 characters, so 18 characters of "Host
		// [888888](Red)" are kept, which is the whole string.
		bool truncated = !this.nameLabel.SetText(nameText, 255);
		nameText = this.lobbyHandle.hostName + " [888888](" + this.lobbyHandle.crewName + ")";
		nameText = nameText.Substring(0, this.nameLabel.text.Length + 8);
		if (truncated)
		{
			nameText += "...";
		}
		this.nameLabel.text = nameText;
		if (this.lobbyHandle.joinable)
		{
			this.playerCountLabel.text = this.lobbyHandle.players + "/" + this.lobbyHandle.maxPlayers;
			string levelText = Language.GetTranslationByOriginal("Power level") + ": " + this.lobbyHandle.crewLevel + " (" + GameManager.GetDifficultyName(this.lobbyHandle.difficulty) + ")";
			// Playthrough 2 adds NG+ and 3 adds NG++; 4 or more adds NG+ with the count minus one,
			// so 4 gives NG+3.
			if (this.lobbyHandle.playthrough > 1)
			{
				if (this.lobbyHandle.playthrough == 2)
				{
					levelText += " NG+";
				}
				else if (this.lobbyHandle.playthrough == 3)
				{
					levelText += " NG++";
				}
				else
				{
					levelText = levelText + " NG+" + (this.lobbyHandle.playthrough - 1);
				}
			}
			this.crewAndTechLevelLabel.text = levelText;
		}
		else
		{
			this.playerCountLabel.text = string.Empty;
			this.crewAndTechLevelLabel.text = Language.GetTranslationByOriginal("Game not joinable (Invalid version)");
		}
		// Unjoinable lobbies are shown in red with no player count, and OnClick ignores them.
		Color color = (!this.lobbyHandle.joinable) ? Color.red : Color.white;
		this.nameLabel.color = color;
		this.crewAndTechLevelLabel.color = color;
		this.playerCountLabel.color = color;
		if (!base.gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(base.gameObject, true);
		}
		this.friendListLabel.enabled = this.lobby.friendLobby;
		if (this.lobby.friendLobby)
		{
			string friendsText = string.Format("{0}: ", Language.GetTranslationByOriginal("Friends"));
			bool needsSeparator = false;
			foreach (string friendName in this.lobby.friends)
			{
				if (needsSeparator)
				{
					friendsText += ", ";
				}
				needsSeparator = true;
				friendsText += friendName;
			}
			// If the friends text doesn't fit, its last three characters are replaced with an
			// ellipsis; Mathf.Max keeps the cut at zero for text shorter than three.
			if (!this.friendListLabel.SetText(friendsText, 280))
			{
				this.friendListLabel.text = this.friendListLabel.text.Substring(0, Mathf.Max(0, this.friendListLabel.text.Length - 3)) + "...";
			}
		}
	}

	public void SetEmpty()
	{
		this.lobbyHandle = null;
		if (base.gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(base.gameObject, false);
		}
	}

	private void UpdateToggleHighlight()
	{
		// The null checks let a slot work with either highlight graphic missing.
		if (this.button.toggled)
		{
			if (this.toggleHighlightGraphic != null)
			{
				this.toggleHighlightGraphic.enabled = true;
			}
			if (this.toggleHighlightGraphic2 != null)
			{
				this.toggleHighlightGraphic2.enabled = true;
			}
		}
		else
		{
			if (this.toggleHighlightGraphic != null)
			{
				this.toggleHighlightGraphic.enabled = false;
			}
			if (this.toggleHighlightGraphic2 != null)
			{
				this.toggleHighlightGraphic2.enabled = false;
			}
		}
	}

	public void Update()
	{
		this.UpdateToggleHighlight();
	}

	private void OnClick()
	{
		if (this.lobbyHandle != null && this.lobbyHandle.joinable)
		{
			MonoSingleton<JoinGamePanelHandler>.instance.OnSelectLobbySlot(this);
		}
	}
}
