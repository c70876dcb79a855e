/*
 * Holds the choices made before a game starts: a crew name, a loaded save file or a new-game
 * marker, and answers to a fixed set of start questions. StartGameQuestion pairs a question index
 * with its text, answer texts and a stored answer that is -1 until set. StartGameDialogData builds
 * five questions once in Awake from translated text, exposes them read-only, and records answers
 * by question index through SetAnswerToQuestion. SetSaveFile and SetAsNewGame both write the
 * new-game marker, so whichever runs later decides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartGameQuestion
{
    /// <summary>
    /// uniqueIndex is what SetAnswerToQuestion matches against, not a position in any list.
    /// </summary>
    public StartGameQuestion (int uniqueIndex, string actualQuestion, string[] actualAnswers)
    {
        pIndex = uniqueIndex;
        question = actualQuestion;
        answers = actualAnswers;
    }

    public string theQuestion
    {
        get
        {
            return question;
        }
    }

    /// <summary>
    /// Returns the stored array itself, so callers share it with this question.
    /// </summary>
    public string[] theAnswers
    {
        get
        {
            return answers;
        }
    }

    public int answer
    {
        get
        {
            return pAnswer;
        }
    }

    public int index
    {
        get
        {
            return pIndex;
        }
    }

    public void SetAnswer(int answ)
    {
        pAnswer = answ;
    }

    private string question;
    private string[] answers;
    private int pIndex;
    /// <summary>
    /// Starts at -1 and keeps that value until SetAnswer stores another.
    /// </summary>
    private int pAnswer = -1;
}

public class StartGameDialogData : MonoSingletonMultiScene<StartGameDialogData>
{
    //private variables
    private string pCrewName;
    /// <summary>
    /// Starts true, so without a save file or SetAsNewGame(false) the game counts as new.
    /// </summary>
    private bool thisIsANewGame = true;
    private SaveFile<PrivateersSaveHeader> loadedSaveFile;
    /// <summary>
    /// Null until Awake runs AddMainMenuQuestions; reading questions before then throws.
    /// </summary>
    private List<StartGameQuestion> questionList;

    public string crewName
    {
        get
        {
            return pCrewName;
        }
    }

    public SaveFile<PrivateersSaveHeader> saveFile
    {
        get
        {
            return loadedSaveFile;
        }
    }

    public bool newGame
    {
        get
        {
            return thisIsANewGame;
        }
    }

    /// <summary>
    /// Builds a new read-only wrapper on each read; the list cannot be changed through it, but the
    /// question objects in it are the same ones, so their answers can still be set.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<StartGameQuestion> questions
    {
        get
        {
            return questionList.AsReadOnly();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Texts are translated once here, so a later language change does not alter these
        // questions.
        AddMainMenuQuestions();
    }

    private void AddMainMenuQuestions()
    {
        questionList = new List<StartGameQuestion>();
        // Each answer is the translated choice, a line break, a bracketed colour tag and the
        // translated effect in parentheses; every question index passed here equals its position
        // in the list.
        questionList.Add(new StartGameQuestion (0, Language.GetTranslationByOriginal("How did you become a commander of a Company ship?"), new string [] { 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Through numerous exploration missions and never leaving a man behind."), Language.GetTranslationByOriginal("Normal Difficulty: You are able to clone dead crew members, recommended for new players")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Being the sole survivor on a suicide mission the rank was awarded for extraordinary heroism."), Language.GetTranslationByOriginal("Hardcore Difficulty: Cannot revive dead crew, new game required if your crew dies")) }));
        questionList.Add(new StartGameQuestion (1, Language.GetTranslationByOriginal("Who was your father?"), new string[] { 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("He was a famous space pirate called Reynold Currage."), Language.GetTranslationByOriginal("10 extra [lvl 1-5] weapons")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Horke the Flatulent a famous space hippie who collects shiny rocks."), Language.GetTranslationByOriginal("+35 fuel")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("He was a space hoarder called Leucippus Democrittus."), Language.GetTranslationByOriginal("+250 matter")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("He was a famous alien researcher called Adonis Randomer."),Language.GetTranslationByOriginal("1500 research points, worth 4 technologies at the start")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("He was... not present in my life."),Language.GetTranslationByOriginal("10 hyper wound gel, 10 unimag turbos, 5 pan-temporal skipgets and a training dummy")) }));
        questionList.Add(new StartGameQuestion (2, Language.GetTranslationByOriginal("Who is the Company's CEO?"), new string[] { 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Tikk A. Masala, a wealthy businessman and well known foodie who gives generous bonuses to researchers."), Language.GetTranslationByOriginal("+6% research points / second")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("John Jacob Jingle H. Schmitd, an extravagant man who ONLY dresses in purple. Whenever he goes out, the people always shout something at him."), Language.GetTranslationByOriginal("+5% global hit chance")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Roger Gunn, a mercenary captain who really knows how to sail the subspace."), Language.GetTranslationByOriginal("25% decreased chance of ship invasion events")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Shady Snarky, a famous black market broker. They say he's the shadiest of them all."), Language.GetTranslationByOriginal("Three times more likely to find rare loot on black market")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Dancing energy being Yg'fadanza, known for her crazy after-FTL-travel parties."), Language.GetTranslationByOriginal("4 training codexes, worth 8 training points for a crew member")) }));
        questionList.Add(new StartGameQuestion (3, Language.GetTranslationByOriginal("What did your first toy space ship look like?"), new string[] { 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("A hammer."), Language.GetTranslationByOriginal("4 ship turrets and 4 ship traps")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("A toy bus with cardboard wings glued on it."), Language.GetTranslationByOriginal("Extra squad member")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Apollo 13 service module."), Language.GetTranslationByOriginal("Extra research inventory space")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("A lunchbox."), Language.GetTranslationByOriginal("Extra item inventory space")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Your mom's house."), Language.GetTranslationByOriginal("Larger ship with two extra rooms")) }));
        // Like the first question this one offers two answers, while the three between offer five
        // each.
        questionList.Add(new StartGameQuestion (4, Language.GetTranslationByOriginal("Do you want a tutorial on how things are handled?"), new string[] { 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("Yes please!"), Language.GetTranslationByOriginal("Start tutorial - you can't save the game during the tutorial")) , 
			string.Format("{0}\n[3eff00]({1})", Language.GetTranslationByOriginal("No thanks!"), Language.GetTranslationByOriginal("Start game")) }));
     }

    public void SetCrewName (string name)
    {
        pCrewName = name;
    }

    public void SetSaveFile (SaveFile<PrivateersSaveHeader> file)
    {
        loadedSaveFile = file;
        // Loading a save always marks the game as not new.
        thisIsANewGame = false;
    }

    public void SetAsNewGame (bool isNew)
    {
        // Changes only the marker; the stored save file stays set even if the game is marked new.
        thisIsANewGame = isNew;
    }

    public void SetAnswerToQuestion (int questionIndex, int answer)
    {
        // Scans every question, so all questions with a matching index get the answer, and an
        // unknown index changes nothing.
        foreach(StartGameQuestion q in questionList)
        {
            if (q.index == questionIndex)
            {
                q.SetAnswer(answer);
            }
        }
    }

}
