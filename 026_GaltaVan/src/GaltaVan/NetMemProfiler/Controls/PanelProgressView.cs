/*
 * Extends the standard progress view so that showing or hiding it also shows or hides the control
 * that holds the progress parts.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Controls
{
	internal class PanelProgressView : StdProgressView
	{
		Control m_container;

		public PanelProgressView( ProgressViewControl container )
			: base( container.m_progressBar, container.m_progressLabel )
		{
			m_container = container;
		}

		public PanelProgressView( Control container, ProgressBarControl progressControl )
			: base( progressControl )
		{
			m_container = container;
		}

		public PanelProgressView( Control container, ProgressBarControl progressControl, LabelControl progressLabel, LinkLabel pendingCalculationLink )
			: base( progressControl, progressLabel, pendingCalculationLink )
		{
			m_container = container;
		}

		public override bool Visible
		{
			set
			{
				if( m_container != null )
				{
					// The container is set on every assignment, even an unchanged one, while the
					// base setter below refreshes the child controls only when the value changes.
					m_container.Visible = value;
				}

				base.Visible = value;
			}
		}
	}
}
