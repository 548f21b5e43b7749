/*
 * The states a task object takes on the server. TaskCreator gives a new task Positive; TasksExporter
 * then sets the state read from the old workflow.
 */
namespace Welletec.Pilot.Converter.Tasks
{
    internal enum State
    {
        Positive,
        NEW,
        NEED_SEND,
        DELEGATED,
        ON_VALIDATION,
        COMPLETED,
        REMOVED
    }
}
