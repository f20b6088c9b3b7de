/*
 * Drives a set of optional progress controls from three flags: visible, pending and has-progress.
 * Each setter stores its flag and calls UpdateVisibility only when the flag changes, which then
 * recomputes which of the bars, the marquee, the pending link and the label are shown. Any control
 * may be null and is then skipped. A click on the pending link is raised again as
 * CalculateNowClick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Controls
{
	internal class StdProgressView : IProgressView
	{
		ProgressBarControl m_progressControl;
		MarqueeProgressBarControl m_marqueeControl;
		LabelControl m_progressLabel;
		LinkLabel m_pendingCalculationLink;
		ProgressBar m_winProgressBar;

		bool m_progressPending;
		bool m_visible;
		/// <summary>
		/// True when the last value given to ProgressPosition was non-null.
		/// </summary>
		bool m_hasProgress;

		public StdProgressView( ProgressBarControl progressControl )
			: this( progressControl, null, null )
		{
		}

		/// <summary>
		/// No pending link or marquee is set here, so UpdateVisibility always takes its no-link
		/// branch and only the WinForms bar and the label are managed.
		/// </summary>
		public StdProgressView( ProgressBar winProgressBar, LabelControl progressLabel )
		{
			m_winProgressBar = winProgressBar;
			m_progressLabel = progressLabel;

			UpdateVisibility();
		}

		public StdProgressView( ProgressBarControl progressControl, LabelControl progressLabel )
			: this( progressControl, null, progressLabel, null )
		{
		}

		public StdProgressView( ProgressBarControl progressControl, LinkLabel pendingCalculationLink )
			: this( progressControl, null, null, pendingCalculationLink )
		{
		}

		public StdProgressView( ProgressBarControl progressControl, LabelControl progressLabel, LinkLabel pendingCalculationLink )
			: this( progressControl, null, progressLabel, pendingCalculationLink )
		{
		}
		public StdProgressView( ProgressBarControl progressControl, MarqueeProgressBarControl marqueeControl, LabelControl progressLabel, LinkLabel pendingCalculationLink )
		{
			m_progressControl = progressControl;
			m_marqueeControl = marqueeControl;
			m_progressLabel = progressLabel;
			m_pendingCalculationLink = pendingCalculationLink;
			if( m_pendingCalculationLink != null )
			{
				m_pendingCalculationLink.LinkClicked += pendingCalculationLink_LinkClicked;
			}

			// All three flags start false, so this first pass hides every control that was given.
			UpdateVisibility();
		}

		#region IProgressView Members

		public event EventHandler CalculateNowClick;
		public event EventHandler CancelClick;

		private void pendingCalculationLink_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// The check skips raising the event when nothing has subscribed.
			if( CalculateNowClick != null )
			{
				CalculateNowClick( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// With a pending link, a pending calculation hides every bar and shows only the link.
		/// Otherwise a known position shows the positioned bar or the WinForms bar, and an unknown
		/// one shows the marquee.
		/// </summary>
		private void UpdateVisibility()
		{
			if( m_pendingCalculationLink != null )
			{
				if( m_progressControl != null )
				{
					m_progressControl.Visible = 
						( m_visible && !m_progressPending && m_hasProgress );
				}

				if( m_marqueeControl != null )
				{
					m_marqueeControl.Visible = 
						( m_visible && !m_progressPending && !m_hasProgress );
				}
				if( m_winProgressBar != null )
				{
					m_winProgressBar.Visible = ( m_visible && !m_progressPending && m_hasProgress );
				}
				// Example: visible and pending gives a shown link and label with every bar hidden;
				// visible but not pending hides the link and picks a bar by m_hasProgress.
				m_pendingCalculationLink.Visible = ( m_visible && m_progressPending );
			}
			else
			{
				if( m_progressControl != null )
				{
					m_progressControl.Visible = ( m_visible && m_hasProgress );
				}
				if( m_marqueeControl != null )
				{
					m_marqueeControl.Visible = 
						( m_visible && !m_hasProgress );
				}
				if( m_winProgressBar != null )
				{
					m_winProgressBar.Visible = ( m_visible && m_hasProgress );
				}
			}

			// The label follows only the visible flag, so it stays shown while a calculation is
			// pending.
			if( m_progressLabel != null )
			{
				m_progressLabel.Visible = m_visible;
			}
		}

		public virtual bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				// Assigning the current value does nothing, so repeated sets cause no visibility
				// refresh.
				if( m_visible != value )
				{
					m_visible = value;
					UpdateVisibility();
				}
			}
		}

		public string ProgressLabelText
		{
			get
			{
				if( m_progressLabel == null )
					return "";
				else
					return m_progressLabel.Text;
			}
			set
			{
				if( m_progressLabel != null )
					m_progressLabel.Text = value;
			}
		}

		public int? ProgressPosition
		{
			get
			{
				// Only the DevExpress bar is read, so with just a WinForms bar this returns null
				// even after a position was set.
				return ( m_hasProgress && m_progressControl != null ) ? m_progressControl.Position : default( int? );
			}
			// Null means the position is unknown. The bars still get a position of 0, but only the
			// marquee is shown.
			set
			{
				bool hasProgress = value.HasValue;

				// Both bars take the value before the flag check. Example: setting 40 after null
				// puts 40 on the bars, sets m_hasProgress, and the refresh swaps the marquee for
				// the positioned bar.
				if( m_progressControl != null )
                    m_progressControl.Position = value.GetValueOrDefault();

				if( m_winProgressBar != null )
					m_winProgressBar.Value = value.GetValueOrDefault();

				if( hasProgress != m_hasProgress )
				{
					m_hasProgress = hasProgress;
					UpdateVisibility();
				}
			}
		}

		public bool ProgressPending
		{
			get
			{
				return m_progressPending;
			}
			set
			{
				if( m_progressPending != value )
				{
					m_progressPending = value;
					UpdateVisibility();
				}
			}
		}

		public bool AllowCancel
		{
			get
			{
				// Cancelling is never offered; the setter ignores its value.
				return false;
			}
			set
			{
			}
		}

		#endregion
	}
}
