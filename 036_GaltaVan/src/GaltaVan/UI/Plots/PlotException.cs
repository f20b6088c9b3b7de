using System;

namespace GaltaVan.UI.Plots {
	/// <summary>Exception related to general plot errors.</summary>
	public class PlotException : System.ApplicationException {
		/// <summary>Default constructor.</summary>
		public PlotException() : base() {}
		/// <summary>Constructor with an associated error message msg.</summary>
		public PlotException(string msg) : base(msg) {}
	}
}
