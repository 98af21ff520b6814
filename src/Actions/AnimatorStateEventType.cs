/*
 * Names three animator state callback points; OnStateEnter is the zero default.
 */
namespace Clock.Actions
{
    public enum AnimatorStateEventType
    {
        OnStateEnter,
        OnStateUpdate,
        OnStateExit
    }
}
