/*
 * Shows the start-game questions from StartGameDialogData as stacked boxes, one for the question
 * and one per answer. On enable it polls frame by frame until the question data is available, then
 * builds the first question. Answer buttons call GoToNextQuestion, which records the answer,
 * destroys every box listed in instantiatedBoxes and picks the next question. In main-menu mode
 * that goes from question 0 to question 4; in game it steps from 1 up to 3. When no question
 * follows, the main menu marks a new game and loads a scene, while in game start bonuses are
 * applied and the panel fades out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestionPanelHandler : MonoSingleton<QuestionPanelHandler>
{
	public GameObject nameCrewPanel;

	public GameObject dialogBoxPrefab;

	public StartGameDialogData dialogData;

	public UIPanel questionPanel;

	public UIWidget backButton;

	public UIPlayTween alphaTween;

	public TweenAlpha distressAlpha;

	public GameObject uiBlocker;

	private StartGameQuestion currentQuestion;

	private int currentQuestionIndex;

	private float padding = 10f;

	/// <summary>
	/// Every box created for the current question, so RemoveQuestions can destroy them all.
	/// </summary>
	private List<GameObject> instantiatedBoxes;

	public bool isMainMenu;

	private void OnEnable()
	{
		this.instantiatedBoxes = new List<GameObject>();
		this.currentQuestionIndex = 0;
		base.StartCoroutine(this.InitializeQuestions());
	}

	private IEnumerator InitializeQuestions()
	{
		if (!this.isMainMenu)
		{
			NGUITools.SetActive(this.uiBlocker, true);
			this.alphaTween.Play(true);
			this.backButton.gameObject.SetActive(false);
		}
		// Main menu begins at question 0, in game at question 1.
		this.currentQuestionIndex = ((!this.isMainMenu) ? 1 : 0);
		do
		{
			if (MonoSingletonMultiScene<StartGameDialogData>.instance != null && MonoSingletonMultiScene<StartGameDialogData>.instance.questions != null && MonoSingletonMultiScene<StartGameDialogData>.instance.questions.Count > 0)
			{
				// If the data never appears, the loop keeps waiting every frame.
				this.currentQuestion = MonoSingletonMultiScene<StartGameDialogData>.instance.questions[this.currentQuestionIndex];
			}
			yield return null;
		}
		while (this.currentQuestion == null);
		this.CreateQuestion();
		yield break;
	}

	private void CreateQuestion()
	{
		// The question box sits at -100, and the first answer starts 80 lower at -180. Each answer
		// then moves y down by its box height plus padding. For example, a 40-unit box moves the
		// next answer to -230.
		float y = -100f;
		GameObject box;
		this.AddQuestionElement(out box, this.currentQuestion.theQuestion, true, y);
		box.transform.localPosition = new Vector3(0f, y, 0f);
		// The question box reuses the answer prefab, so its button is disabled to keep it from
		// being chosen.
		box.GetComponentInChildren<UIButton>().enabled = false;
		this.instantiatedBoxes.Add(box);
		y -= 80f;
		int answerId = 0;
		foreach (string answer in this.currentQuestion.theAnswers)
		{
			float height = 0f;
			height = this.AddQuestionElement(out box, answer, false, y);
			y -= height;
			// Answer ids follow theAnswers order from 0, and that value is passed to SetAnswer.
			box.GetComponentInChildren<QuestionButtonController>().SetQuestionID(answerId++);
			this.instantiatedBoxes.Add(box);
		}
		// Places the back button 25 units below the last answer, with its own sprite height.
		this.backButton.topAnchor.Set(1f, y - 25f);
		this.backButton.bottomAnchor.Set(1f, y - 25f - this.backButton.GetComponent<UI2DSprite>().height);
	}

	private float AddQuestionElement(out GameObject elementObject, string text, bool question, float y)
	{
		// The label is anchored 470 units either side of the panel centre, with its top at y cut
		// to an integer. The bottom is unanchored so ResizeHeight grows the label downward.
		// Anchors and layout are forced now so the returned box height is current in the same
		// frame.
		elementObject = NGUITools.AddChild(base.gameObject, this.dialogBoxPrefab);
		UILabel label = elementObject.GetComponent<UILabel>();
		label.alignment = NGUIText.Alignment.Center;
		label.overflowMethod = UILabel.Overflow.ResizeHeight;
		label.text = text;
		if (!question)
		{
			// Answers use size 16 and the question uses 32.
			label.fontSize = 0x10;
			label.gradientTop = new Color(0f, 0.6627451f, 1f);
			label.gradientBottom = new Color(0.69803923f, 0.69803923f, 0.69803923f);
			label.effectColor = new Color(0f, 0f, 0.1f);
		}
		else
		{
			label.fontSize = 0x20;
		}
		Transform panelTransform = this.questionPanel.transform;
		label.leftAnchor.target = panelTransform;
		label.rightAnchor.target = panelTransform;
		label.topAnchor.target = panelTransform;
		label.bottomAnchor.target = null;
		label.leftAnchor.Set(0.5f, -470f);
		label.rightAnchor.Set(0.5f, 470f);
		label.topAnchor.Set(1f, (float)((int)y));
		label.UpdateAnchors();
		label.MarkAsChanged();
		label.LateUpdate();
		UI2DSprite boxSprite = elementObject.GetComponentInChildren<UI2DSprite>();
		if (boxSprite == null)
		{
			Debug.LogError("OLIN NULL");
		}
		boxSprite.leftAnchor.target = panelTransform;
		boxSprite.rightAnchor.target = panelTransform;
		// Stretches the box sprite across the full panel width.
		boxSprite.leftAnchor.Set(0f, 0f);
		boxSprite.rightAnchor.Set(1f, 0f);
		boxSprite.UpdateAnchors();
		boxSprite.MarkAsChanged();
		boxSprite.LateUpdate();
		return boxSprite.localSize.y + this.padding;
	}

	public void GoToNextQuestion(int answer)
	{
		this.currentQuestion.SetAnswer(answer);
		this.RemoveQuestions();
		this.currentQuestion = null;
		if (this.currentQuestionIndex < MonoSingletonMultiScene<StartGameDialogData>.instance.questions.Count - 1)
		{
			if (!this.isMainMenu)
			{
				// In game, no question follows index 3, so the flow falls through to finishing.
				if (this.currentQuestionIndex != 3)
				{
					this.currentQuestion = MonoSingletonMultiScene<StartGameDialogData>.instance.questions[++this.currentQuestionIndex];
					// In game the back button was hidden for the first question and is shown from
					// the second on.
					NGUITools.SetActive(this.backButton.gameObject, true);
				}
			}
			else if (this.currentQuestionIndex == 0)
			{
				// From question 0 the main menu jumps straight to question 4. At any other index
				// currentQuestion stays null and the questions end.
				this.currentQuestionIndex = 4;
				this.currentQuestion = MonoSingletonMultiScene<StartGameDialogData>.instance.questions[this.currentQuestionIndex];
			}
			if (this.currentQuestion != null)
			{
				this.CreateQuestion();
				return;
			}
		}
		if (this.isMainMenu)
		{
			MonoSingletonMultiScene<StartGameDialogData>.instance.SetAsNewGame(true);
			LoadingScreenHandler.instance.StartLoading("testmetagame", false);
		}
		else
		{
			MonoSingletonMultiScene<GameManager>.instance.ApplyStartQuestionBonuses();
			this.alphaTween.Play(false);
			// Run on GameManager because this object is deactivated below, and a coroutine stops
			// when its object goes inactive.
			MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(this.DeactivateBlockerLater());
		}
		NGUITools.SetActive(base.gameObject, false);
	}

	private void RemoveQuestions()
	{
		foreach (GameObject box in this.instantiatedBoxes)
		{
			NGUITools.Destroy(box.gameObject);
		}
		this.instantiatedBoxes.Clear();
	}

	/// <summary>
	/// In the main menu this returns to the crew-name panel. In game it restarts from question 1
	/// through OnEnable, which also makes a new box list.
	/// </summary>
	public void OnClickBack()
	{
		if (AudioHandler.instance != null)
		{
			AudioHandler.instance.MainMenuPlayClickSound();
		}
		this.RemoveQuestions();
		if (this.isMainMenu)
		{
			NGUITools.SetActive(this.nameCrewPanel, true);
			NGUITools.SetActive(base.gameObject, false);
		}
		else
		{
			this.OnEnable();
		}
	}

	private IEnumerator DeactivateBlockerLater()
	{
		// WaitForSeconds uses scaled time, and the wait lasts distressAlpha's duration.
		yield return new WaitForSeconds(this.distressAlpha.duration);
		NGUITools.SetActive(this.uiBlocker, false);
		yield break;
	}
}
