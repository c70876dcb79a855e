/*
 * Shows a speech window that types out a message one character at a time, with a speech sound per
 * step and the speaker shown through the avatar camera. DisplayMessage stores the text and speaker
 * and calls Show. Update then reveals characters on unscaled time and watches the confirm input.
 * The first confirm press completes the text and the next hides the window after a two-frame
 * delay. closeWindowCallback runs on every Hide.
 */
using System;
using UnityEngine;

public class DialogBox : MonoBehaviour
{
	public static DialogBox instance;

	public float charDisplayInterval = 0.05f;

	public GameObject window;

	public UILabel characterNameLabel;

	public UILabel textLabel;


	public GameObject avatarBox;

	private string message;

	private string speakerName;

	private int currentChar = 0;

	private bool ready = false;

	private float lastCharDisplayTime = 0f;

	private GameEntity speakerEntity;

	private TalkingObject speakerObject;

	public GameObject continueIndicator;

	/// <summary>
	/// A value above zero counts the Update calls left before the window is deactivated. Show sets
	/// it to -1, which cancels a pending delayed hide.
	/// </summary>
	private int hideAfterFrames = 0;

	public Action closeWindowCallback;

	public bool visible
	{
		get
		{
			return this.window.gameObject.activeInHierarchy;
		}
	}

	private void Awake()
	{
		DialogBox.instance = this;
	}

	public void Hide(bool immediate = true)
	{
		if (this.closeWindowCallback != null)
		{
			this.closeWindowCallback();
		}
		this.continueIndicator.SetActive(false);
		if (immediate)
		{
			this.window.gameObject.SetActive(false);
		}
		else
		{
			this.hideAfterFrames = 2;
		}
		// The avatar camera turns off at once, even when the window itself closes later.
		MonoSingleton<AvatarCameraManager>.instance.avatarCamera.enabled = false;
	}

	public void Show()
	{
		this.window.gameObject.SetActive(true);
		MonoSingleton<AvatarCameraManager>.instance.avatarCamera.enabled = true;
		if (this.speakerEntity != null)
		{
			MonoSingleton<AvatarCameraManager>.instance.SetParentObject(this.speakerEntity);
		}
		else
		{
			// Uses the object's cameraPosition when set, and otherwise the object itself.
			MonoSingleton<AvatarCameraManager>.instance.SetParentObject((!(this.speakerObject.cameraPosition != null)) ? this.speakerObject.gameObject : this.speakerObject.cameraPosition.gameObject);
		}
		this.hideAfterFrames = -1;
	}

	public void DisplayMessage(string message, string speakerName, GameEntity entity)
	{
		this.currentChar = 0;
		this.message = message;
		this.speakerName = speakerName;
		this.characterNameLabel.text = speakerName;
		this.textLabel.text = string.Empty;
		this.ready = false;
		this.speakerEntity = entity;
		this.speakerObject = null;
		this.Show();
	}

	public void DisplayMessage(string message, string speakerName, TalkingObject talkingObject)
	{
		this.currentChar = 0;
		this.message = message;
		this.speakerName = speakerName;
		this.characterNameLabel.text = speakerName;
		this.textLabel.text = string.Empty;
		this.ready = false;
		this.speakerEntity = null;
		this.speakerObject = talkingObject;
		this.Show();
	}

	private void Start()
	{
		this.Hide(true);
	}

	private void Update()
	{
		// Confirm input is ignored while a delayed hide is counting down.
		if (this.visible && this.hideAfterFrames <= 0 && Singleton<InputManager>.instance.GetButtonDown(InputAction.confirmDialog))
		{
			this.OnWindowButtonPressed();
		}
		if (this.hideAfterFrames > 0)
		{
			this.hideAfterFrames--;
			if (this.hideAfterFrames == 0)
			{
				this.window.gameObject.SetActive(false);
			}
		}
		// This is forced every frame, so the inspector value of charDisplayInterval has no effect.
		this.charDisplayInterval = 0.03f;
		// Unscaled time keeps the typing going while the game's time scale is zero.
		if (!this.ready && this.window.activeInHierarchy && Time.unscaledTime > this.lastCharDisplayTime + this.charDisplayInterval)
		{
			this.lastCharDisplayTime = Time.unscaledTime;
			this.ProcessNextChar();
		}
	}

	/// <summary>
	/// Matches an 8-character block with brackets at both ends, the shape of NGUI colour markup.
	/// The Length check keeps index startIndex + 7 in range.
	/// </summary>
	private bool StartsColorBlock(string message, int startIndex)
	{
		return message.Length - startIndex > 7 && message[startIndex] == '[' && message[startIndex + 7] == ']';
	}

	private bool StartsEndBlock(string message, int startIndex)
	{
		return message.Length - startIndex > 2 && message[startIndex] == '[' && message[startIndex + 2] == ']';
	}

	private string ExtractEndBlock(string message, int startIndex)
	{
		return message.Substring(startIndex, 3);
	}

	private string ExtractColorBlock(string message, int startIndex)
	{
		return message.Substring(startIndex, 8);
	}

	/// <summary>
	/// currentChar counts the characters shown. When a markup block starts just after the next
	/// character, the step jumps past the whole block, so a tag is never shown half-typed; for
	/// "A[aabbcc]B" the first step shows "A[aabbcc]". Once currentChar reaches the last index, the
	/// whole message is shown and ready is set; an empty message gets there on the first step.
	/// </summary>
	private void ProcessNextChar()
	{
		if (this.currentChar < this.message.Length - 1)
		{
			if (this.message[this.currentChar + 1] == '[')
			{
				if (this.StartsColorBlock(this.message, this.currentChar + 1))
				{
					this.currentChar += 8;
				}
				else if (this.StartsEndBlock(this.message, this.currentChar + 1))
				{
					this.currentChar += 3;
				}
			}
			this.currentChar++;
			this.textLabel.text = this.message.Substring(0, this.currentChar);
			// No speech sound plays for a step that ends on a space.
			if (!this.textLabel.text.EndsWith(" "))
			{
				if (this.speakerEntity != null)
				{
					AudioHandler.instance.AttachSoundToGameObject(AudioHandler.instance.gameObject, CombatSound.speech, this.speakerEntity.speechPitch, -1f);
				}
				if (this.speakerObject != null)
				{
					AudioHandler.instance.AttachSoundToGameObject(AudioHandler.instance.gameObject, CombatSound.speech, this.speakerObject.speechPitch, -1f);
				}
			}
		}
		else
		{
			this.textLabel.text = this.message;
			this.ready = true;
			this.continueIndicator.SetActive(true);
		}
	}

	public void OnWindowButtonPressed()
	{
		// Ignored while conversation options are shown.
		if (MonoSingleton<ConversationManager>.instance.HasConversationOptions)
		{
			return;
		}
		if (!this.ready)
		{
			this.ready = true;
			this.textLabel.text = this.message;
			this.continueIndicator.SetActive(true);
		}
		else
		{
			AudioHandler.instance.PlayUISound(MetagameSound.click11);
			this.Hide(false);
		}
	}
}
