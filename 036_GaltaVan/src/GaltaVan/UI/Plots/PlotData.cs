namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// One row of plot data, one entry a data type of the array it is read from. Every entry is
	/// filled, so no entry of entries is null.
	/// </summary>
	public sealed class PlotData
	{
		public PlotDataEntry[] entries;

		public PlotData(int count)
		{
			entries = new PlotDataEntry[count];
			for (int i = 0; i < count; i++)
			{
				entries[i] = new PlotDataEntry();
			}
		}
	}
}
