/*
 * Tells handlers which axis and which end of its scale is changing, both fixed at construction;
 * handlers can set Handled to report that they have dealt with the change.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GaltaVan.UI.Plots
{
	public class SingleEndScaleChangeEventArgs
	{
		private bool m_handled;
		private AxisType m_axisType;
		private ScaleEnd m_scaleEnd;

		public SingleEndScaleChangeEventArgs( AxisType axisType, ScaleEnd scaleEnd )
		{
			m_axisType = axisType;
			m_scaleEnd = scaleEnd;
		}

		public bool Handled
		{
			get
			{
				return m_handled;
			}

			set
			{
				m_handled = value;
			}
		}

		public AxisType AxisType
		{
			get
			{
				return m_axisType;
			}
		}

		public ScaleEnd ScaleEnd
		{
			get
			{
				return m_scaleEnd;
			}
		}
	}
}
