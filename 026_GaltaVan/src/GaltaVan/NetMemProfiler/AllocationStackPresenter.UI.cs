/*
 * Carries a found analysis issue with its links as event data, and adapts a call stack list box
 * and one filter control to the allocation stack view. The filter control has two roles: its text
 * is the stack depth, and its item list and selection are the analysis categories. The control
 * must be either a ComboBoxEdit or a standard ComboBox, because the category members cast to one
 * of the two. Text edits on the control are filtered to digits and re-raised as
 * StackDepthTextChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using GaltaVan;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler
{
    #region   -- UI part --



    /// <summary>
    /// Event data for an allocation issue: the issue found, the link in focus, and every link of
    /// the issue.
    /// </summary>
    public class AllocationIssuesArgs : EventArgs
    {
        private FoundAnalysisIssue foundAnalysisIssue;
        private IssueLink issueLink;
        
        private ReadOnlyCollection<IssueLink> issueLinks;

        public AllocationIssuesArgs( FoundAnalysisIssue foundIssue, 
            IssueLink issueLink, 
            ReadOnlyCollection<IssueLink> issueLinks )
        {
            this.foundAnalysisIssue = foundIssue;
            this.issueLink = issueLink;
            this.issueLinks = issueLinks;
            // A null link list becomes an empty read-only collection, so IssueLinks is never null
            // and handlers can enumerate it without a check.
            if ( this.issueLinks == null )
                this.issueLinks = new ReadOnlyCollection<IssueLink>( new IssueLink[ 0 ] );
        }

        public FoundAnalysisIssue FoundAnalysisIssue
        {
            get
            {
                return foundAnalysisIssue;
            }
        }

        public IssueLink IssueLink
        {
            get
            {
                return issueLink;
            }
        }

        public ReadOnlyCollection<IssueLink> IssueLinks
        {
            get
            {
                return issueLinks;
            }
        }

    }



    /// <summary>
    /// Adds the call stack list box and the depth/category filter control to the controls handled
    /// by the base class.
    /// </summary>
    public class CallStackList : CallStackListBase, IAllocationStackView, IDialogEventListener, ITreeListEventListener, IDelayedUpdateControl
	{
		private ReadOnlyCollection<AnalysisCategory> m_analysisCategories;

		private CallStackListBox callStackListBox;

		private Control filterControl;

		public event EventHandler StackDepthTextChanged;

		public CallStackList( CallStackListBox callStackListBox,
			ControlNavigator filterControlNavigator,
            Control instanceDetailsControl,
			Control filterControl,
            Control searchRangeControl,
            MemoryProfilingPresenterBase presenter )
            : base( filterControlNavigator, instanceDetailsControl, searchRangeControl, presenter )
		{
			ArgumentChecker.CheckNotNull( callStackListBox, "callStackListBox" );
			ArgumentChecker.CheckNotNull( filterControl, "stackDepthCombo" );

			this.callStackListBox = callStackListBox;

			this.filterControl = filterControl;
			// Both handlers stay attached for the life of this object; nothing here detaches them.
			this.filterControl.TextChanged += FilterControl_TextChanged;
			this.filterControl.KeyPress += new KeyPressEventHandler( OnStackDepthComboKeyPress );
		}

		/// <summary>
		/// Drops any typed character that is neither a digit nor a control character. Backspace and
		/// similar keys still work, but typing "1a2" leaves only "12".
		/// </summary>
		private void OnStackDepthComboKeyPress( object sender, KeyPressEventArgs e )
		{
			if ( !Char.IsDigit( e.KeyChar ) && !Char.IsControl( e.KeyChar ) )
				e.Handled = true;
		}

		/// <summary>
		/// Re-raises the control's TextChanged as StackDepthTextChanged, with this list as the
		/// sender rather than the control.
		/// </summary>
		private void FilterControl_TextChanged( object sender, EventArgs e )
		{
			if ( StackDepthTextChanged != null )
				StackDepthTextChanged( this, EventArgs.Empty );
		}

		public ReadOnlyCollection<AnalysisCategory> AnalysisCategories
		{
			get
			{
				return m_analysisCategories;
			}
			set
			{
				// The items are rebuilt only when a different collection reference is assigned.
				// Setting the same instance again keeps the current items and selection.
				if ( m_analysisCategories != value )
				{
					m_analysisCategories = value;
					// Any control that is not a ComboBoxEdit is cast to ComboBox, so another
					// control type throws InvalidCastException here.
					if ( filterControl is ComboBoxEdit )
					{
						ComboBoxEdit combo = ( ComboBoxEdit )filterControl;
						combo.Properties.Items.Clear();
						// A null collection leaves the combo empty rather than failing.
						if ( m_analysisCategories != null )
							combo.Properties.Items.AddRange(	CollectionUtils.CreateArray<AnalysisCategory>( m_analysisCategories ) );
					}
					else
					{
						ComboBox combo = ( ComboBox )filterControl;
						combo.Items.Clear();
						if ( m_analysisCategories != null )
							combo.Items.AddRange( CollectionUtils.CreateArray<AnalysisCategory>( m_analysisCategories ) );
					}
				}
			}
		}

		/// <summary>
		/// The selected combo item read as a category. This is null when nothing is selected or the
		/// selected item is not an AnalysisCategory.
		/// </summary>
		public AnalysisCategory AnalysisCategory
		{
			get
			{
                if ( filterControl is ComboBoxEdit )
				{
					ComboBoxEdit combo = ( ComboBoxEdit )filterControl;
					return combo.SelectedItem as AnalysisCategory;
				}
				else
				{
					ComboBox combo = ( ComboBox )filterControl;
					return combo.SelectedItem as AnalysisCategory;
				}
			}
			set
			{
                if ( filterControl is ComboBoxEdit )
				{
					ComboBoxEdit combo = ( ComboBoxEdit )filterControl;
					combo.SelectedItem = value;
				}
				else
				{
					ComboBox combo = ( ComboBox )filterControl;
					combo.SelectedItem = value;
				}
			}
		}

		/// <summary>
		/// The raw text of the same filter control, so setting it raises TextChanged and in turn
		/// StackDepthTextChanged.
		/// </summary>
		public string StackDepthText
		{
			get
			{
				return filterControl.Text;
			}
			set
			{
				filterControl.Text = value;
			}
		}
        
        public AllocationListBase AllocationListBase
        {
            get
            {
                return callStackListBox;
            }
        }
    }
    #endregion
}
