/*
 * Declares the events raised by OnDataChanged and OnUpdated.
 */
using System;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		#region Events
		public event EventHandler DataChanged;

		public event EventHandler Updated;
		#endregion
	}
}
