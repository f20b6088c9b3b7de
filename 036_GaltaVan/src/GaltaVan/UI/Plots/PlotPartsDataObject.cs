/*
 * Wraps an array of PlotPart in a PlotPartsData object and stores it in a Windows Forms
 * DataObject; the three overrides only forward to the base class, so reading the data works
 * exactly as in DataObject.
 */
using GaltaVan.UI.Plots;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
	public class PlotPartsDataObject : DataObject
	{
		public PlotPartsDataObject(PlotPart[] plotParts)
		{
			base.SetData(new PlotPartsData(plotParts));
		}

		public override object GetData(string format)
		{
			return base.GetData(format);
		}

		public override bool GetDataPresent(string format)
		{
			return base.GetDataPresent(format);
		}

		public override string[] GetFormats()
		{
			return base.GetFormats();
		}
	}
}
