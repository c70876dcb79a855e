/// <summary>
/// Start-game questions, one for each answer group in QuestionAnswer, valued 0 to 4.
/// </summary>
public enum StartGameQuestionType
{
    difficulty,
    father, ceo, toy,
    tutorial
}
