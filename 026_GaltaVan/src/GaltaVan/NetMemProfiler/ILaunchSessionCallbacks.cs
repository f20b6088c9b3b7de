using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The user interface of a launch session: dialogs, message boxes or console output, and
    /// the starts that the host application performs.
    /// </summary>
    public interface ILaunchSessionCallbacks
    {
        IAsyncOpWaiter AsyncOpWaiter { get; }

        void Shutdown();

        /// <summary>Returns the chosen session file, or null when cancelled.</summary>
        string BrowseSessionFile();

        bool AskSaveSession(string message);

        /// <summary>Returns the snapshots to save, or null when cancelled.</summary>
        SnapShotSaveSelection[] SelectSnapshotsToSave(ActiveSession session, SnapshotHeader[] snapshots);

        /// <summary>Shows the message with the command line usage.</summary>
        void ShowArgumentError(string message);

        LaunchMessageResult AskQuestion(string message, string consoleMessage, LaunchMessageButtons buttons, LaunchMessageResult defaultResult);

        void ShowError(string message);

        void ShowInformation(string message);

        /// <summary>Starts the launched session; false when it failed to start.</summary>
        bool StartSession();

        void StartUI();

        /// <summary>Returns the chosen actions, or null when cancelled.</summary>
        LeakAssertionOptions ShowLeakAssertions(ProfiledProcess process, MemoryLeak[] leaks);
    }
}
