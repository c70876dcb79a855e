/// <summary>
/// None is 0, so a default-valued setting logs nothing.
/// </summary>
public enum PathLog
{
    /** Does not log anything */
    None,
    /** Logs basic information such as how many nodes were searched */
    Normal,
    /** \copydoc Normal \n Logs additional data such as the whole path */
    Heavy,
    /** \copydoc Normal \n Logs additional data which only saves the data in the game itself
      * adding the data to the console is very slow so saving to memory
      * is preferable, but it can only save a certain amount of characters
      * per path and will remove old logs. Works in the editor as well.
      */
    InGame,
    /** Logs very little */
    OnlyErrors
}
