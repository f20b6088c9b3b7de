/*
 * Contract exposing a session adapter and a snapshot host, with session load and save methods.
 */
namespace ProfilerUi
{
    internal interface IMemorySource : IPresenterAware
    {
        IRealTimeDataAdapter Session { get; }

        IPlotHost Snapshot { get; }

        void LoadSession(sD session);

        void SaveSession(sx session);
    }
}
