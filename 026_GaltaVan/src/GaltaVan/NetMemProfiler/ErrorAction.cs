namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// What ProfilerAsyncTask does when the operation it waited for failed.
    /// </summary>
    public enum ErrorAction
    {
        /// <summary>Keeps the error in ProfilerAsyncTask.Error for the caller to report.</summary>
        Report,
        /// <summary>Shows the error through the task's waiter.</summary>
        ShowMessage,
        /// <summary>Rethrows the error.</summary>
        Throw,
    }
}
