namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The answer to ILaunchSessionCallbacks.AskQuestion.
    /// </summary>
    public enum LaunchMessageResult
    {
        Accepted,
        Answered,
        Cancelled,
    }
}
