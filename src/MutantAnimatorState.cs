/// <summary>
/// Special action and special state numbers of the mutant enemies' animators, as
/// EntityAnimationController.TriggerSpecialAction and SetSpecialState take them.
/// </summary>
public static class MutantAnimatorState
{
    public const int special_attack = 1;
    public const int special_attack1 = 1;
    public const int special_attack2 = 2;
    public const int special_attack_exit = 2;
    public const int heal = 1;
    public const int heal_stop = 2;
}
