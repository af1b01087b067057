/*
 * Callbacks an instruction uses to report percentage progress, an error or completion, and to
 * check whether the user aborted.
 */
namespace InstInterface
{
    public interface IProductInstallInstructionProcessor
    {
        string ChosenPath { get; set; }

        bool IsAbortedByUser { get; }

        void ReportProgress(string operationName, int progressState, bool writeToLog = true);

        void InstallProcessError(string title, string message);

        void InstallProcessDone(bool isSuccess);
    }
}
