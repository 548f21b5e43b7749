/*
 * Receives the export's progress: how many operations the current step has, how many are done and
 * what the step is called. MainViewModel turns it into the progress bar's percentage.
 */
namespace Welletec.Pilot.Converter
{
    public interface IProgressUpdateListener
    {
        void ProgressUpdated(int allOperations, int progress, string info);
    }
}
