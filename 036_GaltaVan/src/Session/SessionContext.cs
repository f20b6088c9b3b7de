namespace Session
{
	public class SessionContext : SessionBase
	{
		internal SessionContext(SessionInstance _graph) : base(_graph)
		{
			// Both snapshot payloads are cast to SnapshotData, so a graph holding any other data
			// type makes construction throw InvalidCastException.
			primarySnapshot	= (SnapshotData) _graph.GetPrimarySnapshot().GetData();
			this.comparisonSnapshot = (SnapshotData) _graph.GetComparisonSnapshot().GetData();
			sessionInfo	= _graph.GetSessionInfo();
			options = _graph.Options;
			settings = (SettingsBundle) _graph.Settings.Clone();
		}

		public override SessionHandle CreateSession(SessionArgs _graph)
		{
			// The new instance receives this context alongside the given arguments.
			SessionInstance graph = new SessionInstance(_graph, this);
			return graph;
		}
	}
}
