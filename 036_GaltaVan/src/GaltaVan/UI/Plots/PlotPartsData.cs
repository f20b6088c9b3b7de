namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The clipboard and drag payload of plot parts: one info a part, in the same order, from
	/// which a paste target can create the parts again.
	/// </summary>
	public class PlotPartsData
	{
		private PlotPartInfo[] plotPartInfos;

		internal PlotPartsData(PlotPart[] plotParts)
		{
			plotPartInfos = new PlotPartInfo[plotParts.Length];
			for (int i = 0; i < plotPartInfos.Length; i++)
				plotPartInfos[i] = plotParts[i].getPlotPartInfo();
		}

		public PlotPartInfo[] GetPlotPartInfos()
		{
			return plotPartInfos;
		}
	}
}
