/// <summary>
/// Answers to start-game questions; each group restarts at 0, so difficulty_normal and
/// father_currage both equal 0 and a value alone does not identify its question.
/// </summary>
public enum QuestionAnswer
{
	difficulty_normal = 0, difficulty_hard,
	father_currage = 0, father_flatulent, father_democrittus, father_randomer, father_not_present,
	ceo_masala = 0, ceo_schmidt, ceo_gunn, ceo_shady, ceo_ygfadanza,
	toy_hammer = 0, toy_bus, toy_apollo, toy_lunchbox, toy_moms_house,
	tutorial_yes = 0, tutorial_no
}
