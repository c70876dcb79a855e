/*
 * Scrolls the credits panel from startOffset toward endOffset over ScrollTime seconds, ten times
 * faster while a key is held, then moves on to New Game Plus. In single player, New Game Plus
 * starts as soon as scrolling ends. In multiplayer a client reports that it has finished and the
 * host records itself. The host's Update then waits until every player in its player list has been
 * recorded before starting New Game Plus and clearing the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndCreditsScroller : MonoSingleton<EndCreditsScroller>
{
	public UIPanel panel;

	public UIScrollView scrollView;

	public float ScrollTime = 5f;

	private bool creditsScrolling = true;

	public float startOffset;

	public float endOffset;

	private float remainingScrollTime;

	public UILabel multiplayerLabel;

	public TweenAlpha multiplayerLabelAlphaTween;

	private bool multiplayerCredits = false;

	private List<NetPlayer> finishedPlayers;

	private void Start()
	{
		AudioHandler.instance.PlayMusic(MusicPiece.cantineSong1, 0f);
		base.StartCoroutine(this.WaitForFadeOut());
		this.SetPosition(this.startOffset);
		this.remainingScrollTime = this.ScrollTime;
		this.multiplayerCredits = (MonoSingletonMultiScene<NetworkManager>.instance != null && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer);
		this.finishedPlayers = new List<NetPlayer>();
	}

	private IEnumerator WaitForFadeOut()
	{
		// Waits briefly, then until the music fade has ended, before calling SmallMethod.
		yield return new WaitForSeconds(0.1f);
		while (AudioHandler.instance.MusicFading)
		{
			yield return null;
		}
		AudioHandler.instance.SmallMethod();
		yield break;
	}

	private void SetPosition(float y)
	{
		Vector3 localPosition = this.panel.transform.localPosition;
		localPosition.y = y;
		this.panel.transform.localPosition = localPosition;
		// Shifting the clip offset by the opposite amount keeps the visible clip region in place
		// on screen while the content moves.
		this.panel.clipOffset = new Vector2(this.panel.clipOffset.x, -y);
	}

	private void UpdatePosition()
	{
		if (this.remainingScrollTime > 0f)
		{
			float speedMultiplier = 1f;
			if (Singleton<InputManager>.instance != null && Singleton<InputManager>.instance.IsAnyKeyPressed())
			{
				speedMultiplier = 10f;
			}
			if (Input.GetKey(KeyCode.Space) && !Singleton<InputManager>.instance.IsAnyInputBoxActive())
			{
				speedMultiplier = 10f;
			}
			// Example with ScrollTime 5, startOffset 0 and endOffset 1000: after 2 s, 3 s remain,
			// the fraction is 0.6, and y = 1000 * 0.4 = 400. With a key held, the same 2 s would
			// use up 20 s of scroll time and finish the scroll.
			this.remainingScrollTime -= Time.deltaTime * speedMultiplier;
			float remainingFraction = this.remainingScrollTime / this.ScrollTime;
			float scrollDistance = Mathf.Abs(this.endOffset - this.startOffset);
			float y = this.startOffset + scrollDistance * (1f - remainingFraction);
			this.SetPosition(y);
			// The overshoot is clamped and the panel snapped to endOffset, so the last frame lands
			// exactly on the end.
			if (this.remainingScrollTime < 0f)
			{
				this.remainingScrollTime = 0f;
				this.SetPosition(this.endOffset);
				this.OnCreditsScrolled();
			}
		}
	}

	private void OnCreditsScrolled()
	{
		this.creditsScrolling = false;
		if (!this.multiplayerCredits)
		{
			MonoSingletonMultiScene<GameManager>.instance.StartNewGamePlus();
		}
		else
		{
			this.multiplayerLabelAlphaTween.enabled = true;
			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
			{
				this.OnPlayerFinishedCredits(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
			}
			else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				ClientSend.GameState.FinishedCredits();
			}
		}
	}

	private void Update()
	{
		this.UpdatePosition();
		// Host only, once its own scroll has ended: checks each player in the host's list against
		// the finished record.
		if (!this.creditsScrolling && this.multiplayerCredits && MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			bool allFinished = true;
			using (List<NetPlayer>.Enumerator playerEnumerator = MonoSingletonMultiScene<NetworkManager>.instance.host.playerList.GetEnumerator())
			{
				while (playerEnumerator.MoveNext())
				{
					if (!this.finishedPlayers.Contains(playerEnumerator.Current))
					{
						allFinished = false;
						break;
					}
				}
			}
			if (allFinished)
			{
				MonoSingletonMultiScene<GameManager>.instance.StartNewGamePlus();
				this.finishedPlayers.Clear();
			}
		}
	}

	/// <summary>
	/// Ignores repeat reports, so each player counts once.
	/// </summary>
	public void OnPlayerFinishedCredits(NetPlayer player)
	{
		if (!this.finishedPlayers.Contains(player))
		{
			this.finishedPlayers.Add(player);
		}
	}

	public void OnHostStartLoadingNewGamePlus()
	{
		this.multiplayerLabel.text = Language.GetTranslationByOriginal("Wormhole travel in progress...");
	}
}
