using UnityEngine;

/**Indicates the current state of a path.
 * Expected to be read-only.
 */
public enum PathCompleteState
{
    /// <summary>
    /// NotCalculated is 0, the default for a new path.
    /// </summary>
    NotCalculated,
    Error,
    Complete,
    Partial
}
