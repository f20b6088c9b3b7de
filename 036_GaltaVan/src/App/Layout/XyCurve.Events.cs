/*
 * Raises DataChanged and Updated and forwards each notice to the attached sources: on a change the
 * sources hear first and the event fires last, while on an update the event fires first.
 */
using System;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		protected virtual void OnDataChanged()
		{
			if (m_DataSetAxis != null)
				m_DataSetAxis.NotifyChanged();

			if (m_XYDataSet != null)
				m_XYDataSet.NotifyChanged();

			if (this.DataChanged != null)
				DataChanged(this, EventArgs.Empty);
		}

		protected virtual void OnUpdated()
		{
			if (this.Updated != null)
				Updated(this, EventArgs.Empty);

			if (m_XYDataSet != null)
				m_XYDataSet.NotifyUpdated();

			if (m_DataSetAxis != null)
				m_DataSetAxis.NotifyUpdated();
		}

		public void OnIndexHover(int aIndex)
		{
		}

		public void OnIndexSelect(int aIndex)
		{
		}
	}
}
