/*
 * Implements the snapshot selector view over existing combo boxes, an expand button, a filter
 * panel and a binding source. The presenter pushes item lists into the combos and shares its
 * SnapshotSelection through the binding source. Showing, hiding, expanding or collapsing the
 * filter panel resizes both the panel and its parent. Heights come from values recorded at
 * construction, and Resize rescales them.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler
{
    public class SnapshotSelectorView : ISnapshotSelectorView
    {
        private ComboBoxEdit snapshotCombo;
        private ComboBoxEdit comparisonSnapshotCombo;
        private ComboBoxEdit runtimeCombo;
        private ComboBoxEdit appDomainCombo;
        private LabelControl filterLabel;
        private SimpleButton expandFilterButton;
        private PanelControl filterPanel;
        private BindingSource bindingSource;
        private bool filterAvailable;
        private bool filterExpanded;
        private int filterPanelHeight;
        private int parentBaseHeight;
        /// <summary>
        /// Height the filter panel shrinks to when collapsed.
        /// </summary>
        private int collapsedFilterHeight = 3;

        public event EventHandler FilterExpandedChanged;

        public SnapshotSelectorView( ComboBoxEdit snapshotCombo,
            ComboBoxEdit comparisonSnapshotCombo,
            SimpleButton expandFilterButton,
            PanelControl filterPanel,
            ComboBoxEdit runtimeCombo,
            ComboBoxEdit appDomainCombo,
            LabelControl filterLabel,
            BindingSource bindingSource )
        {
            this.snapshotCombo = snapshotCombo;
            this.comparisonSnapshotCombo = comparisonSnapshotCombo;
            this.runtimeCombo = runtimeCombo;
            this.appDomainCombo = appDomainCombo;
            this.filterLabel = filterLabel;
            this.expandFilterButton = expandFilterButton;
            this.filterPanel = filterPanel;
            // The view starts as available and expanded, matching the layout the controls have
            // when it is built. The presenter then collapses it.
            this.filterExpanded = true;
            this.filterAvailable = true;
            this.bindingSource = bindingSource;

            this.expandFilterButton.Click += OnExpandFilterButtonClick;

            // The panel's current height is taken as its expanded height. The parent's height
            // minus that is its height without the panel. For example, a 60-pixel panel in a
            // 100-pixel parent gives a base of 40. The panel must already have a parent at this
            // point.
            filterPanelHeight = this.filterPanel.Height;
            parentBaseHeight = this.filterPanel.Parent.Height - filterPanelHeight;
        }

        private void OnExpandFilterButtonClick( object sender, EventArgs e )
        {
            FilterExpanded = !filterExpanded;
        }

        /// <summary>
        /// The getter wraps the combo's current items. The setter clears and refills them inside
        /// BeginUpdate/EndUpdate, with EndUpdate in finally so the combo is never left locked if
        /// AddRange throws.
        /// </summary>
        public ReadOnlyCollection<SnapshotItem> Snapshots
        {
            get
            {
                return CollectionUtils.CreateReadOnlyCollection<SnapshotItem>( snapshotCombo.Properties.Items );
            }
            set
            {
                snapshotCombo.Properties.Items.BeginUpdate();
                try
                {
                    snapshotCombo.Properties.Items.Clear();
                    snapshotCombo.Properties.Items.AddRange( value );
                }
                finally
                {
                    snapshotCombo.Properties.Items.EndUpdate();
                }
            }
        }

        public ReadOnlyCollection<SnapshotItem> ComparisonSnapshots
        {
            get
            {
                return CollectionUtils.CreateReadOnlyCollection<SnapshotItem>( comparisonSnapshotCombo.Properties.Items );
            }
            set
            {
                comparisonSnapshotCombo.Properties.Items.BeginUpdate();
                try
                {
                    comparisonSnapshotCombo.Properties.Items.Clear();
                    comparisonSnapshotCombo.Properties.Items.AddRange( value );
                }
                finally
                {
                    comparisonSnapshotCombo.Properties.Items.EndUpdate();
                }
            }
        }

        public ReadOnlyCollection<RuntimeItem> Runtimes
        {
            get
            {
                return CollectionUtils.CreateReadOnlyCollection<RuntimeItem>( runtimeCombo.Properties.Items );
            }
            set
            {
                runtimeCombo.Properties.Items.BeginUpdate();
                try
                {
                    runtimeCombo.Properties.Items.Clear();
                    runtimeCombo.Properties.Items.AddRange( value );
                }
                finally
                {
                    runtimeCombo.Properties.Items.EndUpdate();
                }
            }
        }

        public ReadOnlyCollection<AppDomainItem> AppDomains
        {
            get
            {
                return CollectionUtils.CreateReadOnlyCollection<AppDomainItem>( appDomainCombo.Properties.Items );
            }
            set
            {
                appDomainCombo.Properties.Items.BeginUpdate();
                try
                {
                    appDomainCombo.Properties.Items.Clear();
                    appDomainCombo.Properties.Items.AddRange( value );
                }
                finally
                {
                    appDomainCombo.Properties.Items.EndUpdate();
                }
            }
        }

        public SnapshotSelection Selection
        {
            get
            {
                return bindingSource.DataSource as SnapshotSelection;
            }
            // Assigning the SnapshotSelection type instead of null keeps the binding source's
            // property list, so bound controls keep their bindings with no instance behind them.
            // The getter then returns null.
            set
            {
                if ( value != null )
                    bindingSource.DataSource = value;
                else
                    bindingSource.DataSource = typeof( SnapshotSelection );
            }
        }

        public bool FilterAvailable
        {
            get
            {
                return expandFilterButton.Visible;
            }
            // Shows or hides the button and panel together, then resizes. A repeat of the current
            // value does nothing.
            set
            {
                if ( filterAvailable != value )
                {
                    filterAvailable = value;
                    expandFilterButton.Visible = value;
                    filterPanel.Visible = value;
                    UpdateExpandButtonImage();
                    UpdateFilterPanelHeight();
                }
            }
        }

        public bool FilterExpanded
        {
            get
            {
                return filterExpanded;
            }
            // The new state is laid out before FilterExpandedChanged is raised, so handlers see
            // the final layout.
            set
            {
                if ( filterExpanded != value )
                {
                    filterExpanded = value;
                    UpdateExpandButtonImage();
                    UpdateFilterPanelHeight();
                    if ( FilterExpandedChanged != null )
                        FilterExpandedChanged( this, EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// With the recorded 60-pixel panel and 40-pixel base, expanding sets the parent to 100.
        /// Collapsing sets the panel to 3 and the parent to 43. When the filter is unavailable, the
        /// parent drops to 40 and the hidden panel's height is left as it is.
        /// </summary>
        private void UpdateFilterPanelHeight()
        {
            if ( filterAvailable )
            {
                if ( filterExpanded )
                {
                    filterPanel.Height = filterPanelHeight;
                    filterPanel.Parent.Height = parentBaseHeight + filterPanelHeight;
                }
                else
                {
                    filterPanel.Height = collapsedFilterHeight;
                    filterPanel.Parent.Height = parentBaseHeight + collapsedFilterHeight;
                }
            }
            else
            {
                Control parent = filterPanel.Parent;
                if ( parent != null )
                    parent.Height = parentBaseHeight;
            }
        }

        /// <summary>
        /// A disabled button shows no image. Otherwise the image shows the action a click would
        /// take.
        /// </summary>
        private void UpdateExpandButtonImage()
        {
            if ( expandFilterButton.Enabled )
                expandFilterButton.Image = filterExpanded ? UIResources.CollapseImage : UIResources.ExpandImage;
            else
                expandFilterButton.Image = null;
        }

        /// <summary>
        /// Scales only the stored heights, rounding to the nearest pixel; the controls change size
        /// on the next layout update. With a factor of 1.25, 60 becomes 75 and 3 becomes 4. Widths
        /// are ignored, because no width is stored.
        /// </summary>
        public void Resize( SizeF factor, BoundsSpecified specified )
        {
            if ( ( specified & BoundsSpecified.Height ) != 0 )
            {
                filterPanelHeight = (int)( filterPanelHeight * factor.Height + 0.5f );
                collapsedFilterHeight = (int)( collapsedFilterHeight * factor.Height + 0.5f );
                parentBaseHeight = (int)( parentBaseHeight * factor.Height + 0.5f );
            }
        }
    }
}
