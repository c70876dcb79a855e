/// <summary>
/// Quest giver kinds; numQuestGivers equals 2 and counts them.
/// </summary>
public enum QuestGiverType
{
    theCompany,
    primordialAgent,
    numQuestGivers
}
