/*
 * Stores this answer button's index, -1 until set, and passes it to the question panel when
 * chosen.
 */
using UnityEngine;

public class QuestionButtonController : MonoBehaviour
{
	private int questionID = -1;

	public void SetQuestionID(int ID)
	{
		this.questionID = ID;
	}

	public void OnChooseAnswer()
	{
		MonoSingleton<QuestionPanelHandler>.instance.GoToNextQuestion(this.questionID);
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
