using GaltaVan.UI.Plots;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
	public class PlotPartsDataObject : DataObject
	{
		public PlotPartsDataObject(PlotPart[] plotParts)
		{
			// Stores the parts under the type name of PlotPartsData, which is the format a paste
			// target must ask for.
			base.SetData(new PlotPartsData(plotParts));
		}

		/// <summary>
		/// Only forwards to the base class.
		/// </summary>
		public override object GetData(string format)
		{
			object result = base.GetData(format);
			return result;
		}

		public override bool GetDataPresent(string format)
		{
			bool result = base.GetDataPresent(format);
			return result;
		}

		public override string[] GetFormats()
		{
			string[] result = base.GetFormats();
			return result;
		}
	}
}
