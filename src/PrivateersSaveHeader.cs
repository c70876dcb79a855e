/// <summary>
/// Fills and stores a fixed sequence of save-header values. Write takes crew level, tech-tree total
/// level, difficulty, playthrough and the start-question flag from live game singletons. Read
/// fetches the same five in the same order into this object's fields, so both sequences must change
/// together.
/// </summary>
public class PrivateersSaveHeader : SaveFile<PrivateersSaveHeader>.Header {

	public int crewLevel;
	public int scienceLevel;
	public int playthrough;
	public Difficulty difficulty;
	public bool hasAnsweredStartQuestions;

	public PrivateersSaveHeader() {
	}

	public override void Write() {
		file.Write(CrewManager.instance.GetCrewLevel());				// + 0 (int32)
		file.Write(TechTree.local.totalLevel);							// + 4 (int32)
		file.Write((byte)MonoSingletonMultiScene<GameManager>.
			instance.actualDifficulty);									// + 8 (byte)
		file.Write(MonoSingletonMultiScene<GameManager>.instance.
			localPlaythrough);											// + 9 (byte)
		file.Write(MonoSingletonMultiScene<GameManager>.instance.
			answeredStartQuestions);									// + 10 (bool)
	}

	public override void Read() {
		file.Read(out crewLevel, 26);
		file.Read(out scienceLevel, 26);
		byte difficultyTemp;
		file.Read(out difficultyTemp, 28, defaultVal: (byte)Difficulty.normal);
		difficulty = (Difficulty) difficultyTemp;
		// Any stored value not below hard, such as one past the enum's current members, is reduced
		// to hard.
		difficulty = (int)difficulty < (int)Difficulty.hard ? difficulty : Difficulty.hard;		// If new difficultys are added such as nightmare, replace 'hard' with 'nightmare' for difficulty levels 'hard' or higher.

		byte playthroughTemp;
		// Playthrough is stored as a byte and widened to int here, with 1 passed as its default.
		file.Read(out playthroughTemp, 77, defaultVal: (byte) 1);
		playthrough = playthroughTemp;

		file.Read(out hasAnsweredStartQuestions, 79, defaultVal: true);
	}
}
