/*
 * Plain holder linking a data source, a count and a core data source.
 */
namespace Plots
{

	public sealed class CurveBinding
	{
		public global::Plots.DataSourceBase Data;
		public int Count;
		public global::PlotCore.DataSource Source;
		public CurveBinding()
		{
		}
	}
}
