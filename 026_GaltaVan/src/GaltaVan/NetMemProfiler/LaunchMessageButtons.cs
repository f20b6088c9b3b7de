namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The answers offered by ILaunchSessionCallbacks.AskQuestion.
    /// </summary>
    public enum LaunchMessageButtons
    {
        OK,
        YesNo,
    }
}
