/// <summary>
/// How multiplayer dialogue choices are settled: the host decides, a vote, or a vote that ignores
/// the slow; numModes is 3.
/// </summary>
public enum MultiplayerDialogueMode
{
	hostDecides,
	vote,
	voteIgnoreSlow,
	numModes
}
