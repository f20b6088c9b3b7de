/*
 * Ties a view's activation to one page of either a WinForms or a DevExpress tab control. Each
 * constructor fills only one pair of fields, and the other members branch on whether
 * m_xtraTabControl is null. Every change of the selected page, and the end of construction, calls
 * CheckVisibleChanged.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraTab;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Controls
{
	internal class TabControlViewActivator : ViewActivator
	{
		TabControl m_tabControl;
		TabPage m_page;

		XtraTabControl m_xtraTabControl;
		XtraTabPage m_xtraPage;

		internal TabControlViewActivator( TabControl tabControl, TabPage page, IViewActivator parentActivator )
			: base( parentActivator )
		{
			m_tabControl = tabControl;
			m_page = page;
			m_tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;

			CheckVisibleChanged();
		}

		internal TabControlViewActivator( XtraTabControl tabControl, XtraTabPage page, IViewActivator parentActivator )
			: base( parentActivator )
		{
			m_xtraTabControl = tabControl;
			m_xtraPage = page;
			m_xtraTabControl.SelectedPageChanged += xtraTabControl_SelectedPageChanged;

			CheckVisibleChanged();
		}

		void tabControl_SelectedIndexChanged( object sender, EventArgs e )
		{
			CheckVisibleChanged();
		}

		void xtraTabControl_SelectedPageChanged( object sender, TabPageChangedEventArgs e )
		{
			CheckVisibleChanged();
		}

		public override void Activate()
		{
			// The base activation runs before this activator's own page is selected.
			base.Activate();
			if( m_xtraTabControl!=null )
			{
				m_xtraTabControl.SelectedTabPage = m_xtraPage;
			}
			else
			{
				m_tabControl.SelectedTab = m_page;
			}
		}
		public override bool IsActive
		{
			get
			{
				// The view counts as active only when the base reports active and this activator's
				// page is the selected one.
				if( base.IsActive )
				{
					if( m_xtraTabControl != null )
					{
						return m_xtraTabControl.SelectedTabPage == m_xtraPage;
					}
					else
					{
						return m_tabControl.SelectedTab == m_page;
					}
				}

				return false;
			}
		}
	}
}
