/** Current state of a path.
 * \see Path::state Path::CompleteState
 */
public enum PathState
{
    /** Path has been created but is not yet registered to be calculated. This is the initial state. */
    Created,
    /** Path is registered in the processing queue and is waiting to be calculated */
    PathQueue,
    /** Path is being calculated */
    Processing,
    /** Path has been calculated and is waiting to return to the script */
    ReturnQueue,
    /** Path has been returned and everything is complete.
      * At this state no more modifications to #Path.vectorPath<br/>
      * #Path.path, #Path.processed, #Path.error, #Path.errorLog, #Path.completeState, #Path.state should be changed or
      * used from other codes unless you have a good grasp of multithreading. <br/>
      * The only exception is that the Claim function (see #Claim) is supposed to be used by outside functions.<br/>
      * If you are going to be sending info to Unity main thread from here (which is the most common case) you should
      * probably use the #tags variable for it as it will be thread safe and not used by anything else. If not for that you will have to make
      * sure that nothing else is changing the variables at the same time (threading) or make then all thread safe.<br/>
      */
    Returned
}
