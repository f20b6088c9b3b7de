/*
 * Hosts the real-time page of the memory profiler: a plot with legends and statistics tabs, and a
 * grid listing types and resources. The constructor builds the designer layout, clones extra
 * legend, value-label and check-box controls for disposed and undisposed counts, and files the
 * legend/label pairs and filter check boxes into arrays indexed by series kind. Outside code
 * reaches the view through IRealTimeViewHost: the data source pushes rows into the grid, and the
 * controller hands out series objects by kind and raises FilterChanged, LegendChanged and
 * CommentsChanged. The controller also swaps the legend panel between a status text and a flow of
 * legend items. A nested grid behavior supplies sort orders, captions, data mode names and a
 * readable sentence describing the active filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;

namespace MemoryProfilerPresenters
{
    /// <summary>
    /// Real-time view showing the live graph, statistics and the types/resources list.
    /// </summary>
    public partial class RealTimeView : ProfilerViewBase, GaltaVan.UI.IUICommandListener,
        IRealTimeViewHost, IViewHost
    {
        /// <summary>
        /// Palette of nine fixed colors, kept in a static read-only array so every view instance
        /// shares it.
        /// </summary>
        private static readonly Color[] legendColors = new Color[]
        {
            Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink,
            Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen
        };

        /// <summary>
        /// Series definitions for the summary plot. The first six use the four-argument
        /// constructor, so their plot type is PlotType.Default; the last two name Types explicitly.
        /// The two boolean arguments are isEnabled and isIncluded, so the disposed and undisposed
        /// entries are included but start disabled.
        /// </summary>
        private static readonly PlotSeriesDefinition[] summarySeriesDefinitions = new PlotSeriesDefinition[]
        {
            new PlotSeriesDefinition("Instances", J.SeriesKind.TotalInstances, true, true),
            new PlotSeriesDefinition("Instances", J.SeriesKind.LiveInstances, true, true),
            new PlotSeriesDefinition("Bytes", J.SeriesKind.TotalBytes, true, false),
            new PlotSeriesDefinition("Bytes", J.SeriesKind.LiveBytes, true, false),
            new PlotSeriesDefinition("Allocs/sec", J.SeriesKind.AllocsPerSec, true, false),
            new PlotSeriesDefinition("Bytes/sec", J.SeriesKind.BytesPerSec, true, false),
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.DisposedInstances, false, true),
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.UndisposedInstances, false, true)
        };

        /// <summary>
        /// Full table of series definitions covering both type and resource plots. Type entries
        /// pass isEnabled and isIncluded explicitly. The six resource entries use the
        /// three-argument constructor, which sets both flags to true. The GC, reference and
        /// bytes-moved entries carry an empty series name.
        /// </summary>
        private static readonly PlotSeriesDefinition[] seriesDefinitions = new PlotSeriesDefinition[]
        {
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.TotalInstances, true, true),
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.LiveInstances, true, true),
            new PlotSeriesDefinition("Bytes", J.PlotType.Types, J.SeriesKind.TotalBytes, true, false),
            new PlotSeriesDefinition("Bytes", J.PlotType.Types, J.SeriesKind.LiveBytes, true, false),
            new PlotSeriesDefinition("Allocs/sec", J.PlotType.Types, J.SeriesKind.AllocsPerSec, true, false),
            new PlotSeriesDefinition("Bytes/sec", J.PlotType.Types, J.SeriesKind.BytesPerSec, true, false),
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.DisposedInstances, false, true),
            new PlotSeriesDefinition("Instances", J.PlotType.Types, J.SeriesKind.UndisposedInstances, false, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.Gen0Collections, true, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.Gen1Collections, true, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.Gen2Collections, true, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.RootReferences, true, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.NonNullRootReferences, true, true),
            new PlotSeriesDefinition("", J.PlotType.Types, J.SeriesKind.InstanceReferences, true, true),
            new PlotSeriesDefinition("Bytes", J.PlotType.Types, J.SeriesKind.BytesMoved, true, true),
            new PlotSeriesDefinition("Instances", J.PlotType.Resources, J.SeriesKind.TotalInstances),
            new PlotSeriesDefinition("Instances", J.PlotType.Resources, J.SeriesKind.LiveInstances),
            new PlotSeriesDefinition("Bytes", J.PlotType.Resources, J.SeriesKind.TotalBytes),
            new PlotSeriesDefinition("Bytes", J.PlotType.Resources, J.SeriesKind.LiveBytes),
            new PlotSeriesDefinition("Allocs/sec", J.PlotType.Resources, J.SeriesKind.AllocsPerSec),
            new PlotSeriesDefinition("Bytes/sec", J.PlotType.Resources, J.SeriesKind.BytesPerSec)
        };

        /// <summary>
        /// The eight series filter check boxes, in display order, including the two created in code
        /// for disposed and undisposed instances.
        /// </summary>
        private readonly CheckEdit[] seriesCheckEdits;

        /// <summary>
        /// Legend/value-label pairs for type series, indexed by the integer value of J.SeriesKind;
        /// GetSeries reads this array directly.
        /// </summary>
        private PlotSeriesItem[] typeSeries;
        /// <summary>
        /// Resource counterpart of typeSeries. Only slots 0, 2, 7 and 8 are filled, so GetSeries
        /// throws for any other resource series kind.
        /// </summary>
        private PlotSeriesItem[] resourceSeries;
        /// <summary>
        /// Filter check boxes wrapped as series, indexed the same way as typeSeries. Slot 6 is left
        /// empty, so GetFilterSeries throws for that kind.
        /// </summary>
        private PlotSeriesItem[] filterSeries;

        /// <summary>
        /// These four are built in the constructor by CreateLegendItem and CreateValueLabel. They
        /// share the bounds of the total-bytes and live-bytes controls and start hidden, so the
        /// visible pair at each spot depends on which series is made visible.
        /// </summary>
        private LegendItem disposedInstancesLegend;
        private Label disposedInstancesValueLabel;
        private LegendItem undisposedInstancesLegend;
        private Label undisposedInstancesValueLabel;
        private CheckEdit disposedInstancesCheckEdit;
        private CheckEdit undisposedInstancesCheckEdit;

        /// <summary>
        /// Sink handed out as IRealTimeViewHost.DataSource; it writes incoming rows into
        /// gridControl.
        /// </summary>
        private RealTimeDataSource dataSource;
        /// <summary>
        /// Controller handed out as IRealTimeViewHost.Controller. It owns the events that this
        /// view's check handlers forward.
        /// </summary>
        private RealTimeController controller;
        /// <summary>
        /// Font description rebuilt by UpdateFonts whenever the control has a parent.
        /// </summary>
        private GaltaVan.UI.FontDescr fontDescr;

        /// <summary>
        /// The steps run in a fixed order. Designer controls must exist before anything below
        /// references them. The clones must exist before the series arrays store them. The arrays
        /// must be filled before the controller can serve series. The placeholder texts are cleared
        /// last.
        /// </summary>
        public RealTimeView()
        {
            InitializeComponent();

            // GetFilterText and GetColumnCaption dereference owner, so the back reference is set
            // right after the grid is created and before it can ask for text.
            gridControl.owner = this;

            // Both helpers need the designer controls: the controller subscribes to commentsLegend
            // in its constructor, so it must be created after InitializeComponent.
            dataSource = new RealTimeDataSource(this);
            controller = new RealTimeController(this);

            // Value-axis numbers are formatted with the same display culture that UpdateStatistics
            // uses for the label texts.
            barGraphPlotControl.GetValueFormatter().SetFormatProvider(CultureSettings.DisplayCulture);

            // Registers this view as the command listener for the plot, so UpdateCommand and
            // ProcessCommand below handle zoom, browse, follow and the comment and graph toggles.
            GaltaVan.UI.UICommandManager.AddDocCommandListener(barGraphPlotControl, this);

            // The time axis shows elapsed time. The plot starts in follow mode, with an arrow
            // cursor that replaces the crosshair set in the designer.
            barGraphPlotControl.GetTimeAxis().SetLabelMode(I.TimeAxisLabelMode.Elapsed);
            barGraphPlotControl.SetRecordMode(I.RecordMode.Follow);
            barGraphPlotControl.SetCursorMode(I.CursorMode.Arrow);
            // Mouse actions reach barGraphPlotControl_MouseAction, which leaves follow mode when
            // the user presses in the data area.
            barGraphPlotControl.AddMouseActionHandler(new I.PlotMouseEventHandler(barGraphPlotControl_MouseAction));

            // Cloned from the total-bytes and live-bytes controls, so each new control occupies
            // the same spot as its template but starts hidden.
            disposedInstancesLegend = CreateLegendItem(totalBytesLegend, "Disposed instances*:");
            disposedInstancesValueLabel = CreateValueLabel(totalBytesValueLabel);
            undisposedInstancesLegend = CreateLegendItem(liveBytesLegend, "Undisposed instances*:");
            undisposedInstancesValueLabel = CreateValueLabel(liveBytesValueLabel);
            disposedInstancesCheckEdit = CreateCheckEdit(totalBytesCheckEdit, "Disposed instances*");
            undisposedInstancesCheckEdit = CreateCheckEdit(liveBytesCheckEdit, "Undisposed instances*");

            // Sixteen slots, addressed by (int)seriesKind in GetSeries. Each entry must therefore
            // sit at the integer value of the series kind it answers for. Slot 6 stays null, and
            // asking for it throws.
            typeSeries = new PlotSeriesItem[16];
            typeSeries[0] = new PlotSeriesItem(totalInstancesLegend, totalInstancesValueLabel);
            typeSeries[1] = new PlotSeriesItem(liveInstancesLegend, liveInstancesValueLabel);
            typeSeries[2] = new PlotSeriesItem(totalBytesLegend, totalBytesValueLabel);
            typeSeries[3] = new PlotSeriesItem(liveBytesLegend, liveBytesValueLabel);
            typeSeries[4] = new PlotSeriesItem(disposedInstancesLegend, disposedInstancesValueLabel);
            typeSeries[5] = new PlotSeriesItem(undisposedInstancesLegend, undisposedInstancesValueLabel);
            typeSeries[7] = new PlotSeriesItem(allocsPerSecLegend, allocsPerSecValueLabel);
            typeSeries[8] = new PlotSeriesItem(bytesPerSecLegend, bytesPerSecValueLabel);
            typeSeries[9] = new PlotSeriesItem(gen0CountLegend, gen0CountValueLabel);
            typeSeries[10] = new PlotSeriesItem(gen1CountLegend, gen1CountValueLabel);
            typeSeries[11] = new PlotSeriesItem(gen2CountLegend, gen2CountValueLabel);
            typeSeries[12] = new PlotSeriesItem(rootReferencesLegend, rootReferencesValueLabel);
            typeSeries[13] = new PlotSeriesItem(nonNullRootReferencesLegend, nonNullRootReferencesValueLabel);
            typeSeries[14] = new PlotSeriesItem(referencesLegend, referencesValueLabel);
            typeSeries[15] = new PlotSeriesItem(bytesMovedLegend, bytesMovedValueLabel);

            // Only total instances, total bytes, allocs/sec and bytes/sec exist for resources. The
            // other slots stay null and are rejected by GetSeries.
            resourceSeries = new PlotSeriesItem[9];
            resourceSeries[0] = new PlotSeriesItem(resourceTotalInstancesLegend, resourceTotalInstancesValueLabel);
            resourceSeries[2] = new PlotSeriesItem(resourceTotalBytesLegend, resourceTotalBytesValueLabel);
            resourceSeries[7] = new PlotSeriesItem(resourceAllocsPerSecLegend, resourceAllocsPerSecValueLabel);
            resourceSeries[8] = new PlotSeriesItem(resourceBytesPerSecLegend, resourceBytesPerSecValueLabel);

            // Check-box-only series. They have no value label, so setting IsVisible or IsEnabled
            // on them touches only the check box.
            filterSeries = new PlotSeriesItem[9];
            filterSeries[0] = new PlotSeriesItem(totalInstancesCheckEdit);
            filterSeries[1] = new PlotSeriesItem(liveInstancesCheckEdit);
            filterSeries[2] = new PlotSeriesItem(totalBytesCheckEdit);
            filterSeries[3] = new PlotSeriesItem(liveBytesCheckEdit);
            filterSeries[4] = new PlotSeriesItem(disposedInstancesCheckEdit);
            filterSeries[5] = new PlotSeriesItem(undisposedInstancesCheckEdit);
            filterSeries[7] = new PlotSeriesItem(allocsPerSecCheckEdit);
            filterSeries[8] = new PlotSeriesItem(bytesPerSecCheckEdit);

            // Unlike filterSeries, this array is packed in display order with no gaps, so its
            // positions do not match series kind values.
            seriesCheckEdits = new CheckEdit[]
                    { totalInstancesCheckEdit,
                     liveInstancesCheckEdit,
                     totalBytesCheckEdit,
                     liveBytesCheckEdit,
                     allocsPerSecCheckEdit,
                     bytesPerSecCheckEdit,
                     disposedInstancesCheckEdit,
                     undisposedInstancesCheckEdit
                    };

            // At this point the control has no parent yet, so UpdateFonts does nothing. Fonts are
            // applied later by OnParentChanged.
            UpdateFonts();

            // Auto scaling with the "#,0" format groups axis labels, so 12345678 shows as
            // 12,345,678.
            I.PlotSetup setup = new I.PlotSetup(barGraphPlotControl.GetValueAxis(), barGraphPlotControl, false);
            // Passing true to ApplySetup applies the auto-scaling setup to the value axis of the
            // plot configured above.
            setup.SetScaling(I.AxisScaling.Auto);
            setup.SetNumberFormat("#,0");
            barGraphPlotControl.ApplySetup(setup, true);

            // Replaces the designer's "123,123,123" placeholders with empty text until the first
            // snapshot arrives.
            InitAllStatsTexts();
            // Sets captions, status text and statistics tabs for the current resource mode before
            // the view is first shown.
            UpdateMode();
        }

        /// <summary>
        /// Explicit interface members, so the sink and controller are reachable only through
        /// IRealTimeViewHost.
        /// </summary>
        IRealTimeDataSink IRealTimeViewHost.DataSource
        {
            get { return dataSource; }
        }

        IRealTimeController IRealTimeViewHost.Controller
        {
            get { return controller; }
        }

        /// <summary>
        /// Makes a hidden legend item that copies the template's bounds, color and tab index and
        /// adds it to the template's parent. It reports checks through legendItem_CheckedChanged,
        /// so it raises LegendChanged like the designer legends. The template must already have a
        /// parent, or the Add call fails.
        /// </summary>
        private LegendItem CreateLegendItem(LegendItem template, string text)
        {
            LegendItem item = new LegendItem();
            item.Bounds = template.Bounds;
            item.Color = template.Color;
            item.Text = text;
            item.Visible = false;
            item.TabIndex = template.TabIndex;
            item.CheckedChanged += new EventHandler(legendItem_CheckedChanged);
            template.Parent.Controls.Add(item);
            return item;
        }

        /// <summary>
        /// Makes a hidden value label with the template's bounds, alignment and flat style and adds
        /// it to the same parent. It needs no event wiring, because labels are only written by the
        /// code that fills statistics.
        /// </summary>
        private Label CreateValueLabel(Label template)
        {
            Label label = new Label();
            label.Bounds = template.Bounds;
            label.Visible = false;
            label.TabIndex = template.TabIndex;
            label.TextAlign = template.TextAlign;
            label.FlatStyle = template.FlatStyle;
            template.Parent.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Makes a hidden check box over the template, copying its anchor so it moves with it on
        /// resize. It raises FilterChanged through checkEdit_CheckedChanged, like the designer
        /// check boxes.
        /// </summary>
        private CheckEdit CreateCheckEdit(CheckEdit template, string text)
        {
            CheckEdit checkEdit = new CheckEdit();
            checkEdit.Bounds = template.Bounds;
            checkEdit.Anchor = template.Anchor;
            checkEdit.Text = text;
            checkEdit.Visible = false;
            checkEdit.TabIndex = template.TabIndex;
            checkEdit.CheckedChanged += new EventHandler(checkEdit_CheckedChanged);
            template.Parent.Controls.Add(checkEdit);
            return checkEdit;
        }

        /// <summary>
        /// Pushes the control font to the plot titles and labels and derives a bold font for the
        /// status text. The parent check skips this while the control is not yet placed, since Font
        /// is then the default rather than the parent's font.
        /// </summary>
        private void UpdateFonts()
        {
            if (Parent != null)
            {
                barGraphPlotControl.SetTitleFont(Font);
                barGraphPlotControl.SetLabelFont(Font);
                fontDescr = new GaltaVan.UI.FontDescr(Font);
                labelStatusText.Appearance.Font = new Font(Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Adjusts texts and statistics pages depending on whether resources are included.
        /// </summary>
        private void UpdateMode()
        {
            // In resource mode both statistics tabs are shown and captions mention resources;
            // otherwise only the types tab remains. Clearing before AddRange keeps a repeated call
            // from adding a page twice and fixes the tab order.
            if (IsResources)
            {
                labelStatusText.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
                typesPage.Text = "Types/Resources";
                namespaceColumn.Caption = "Namespace/System";
                nameColumn.Caption = "Name/Resource";
                quickLabelsTabControl.TabPages.Clear();
                quickLabelsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { typesStatsPage, resourcesStatsPage });
                return;
            }

            labelStatusText.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
            typesPage.Text = "Types";
            namespaceColumn.Caption = "Namespace";
            nameColumn.Caption = "Name";
            quickLabelsTabControl.TabPages.Clear();
            quickLabelsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { typesStatsPage });
        }

        /// <summary>
        /// Re-applies fonts whenever the parent font changes or the control is moved to a new
        /// parent.
        /// </summary>
        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            UpdateFonts();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            UpdateFonts();
        }

        /// <summary>
        /// Re-evaluates resource mode when visibility or enabled state changes, so captions and
        /// tabs follow the current IsResources value.
        /// </summary>
        protected override void OnVisibleChangedHandler(EventArgs e)
        {
            base.OnVisibleChangedHandler(e);
            UpdateMode();
        }

        protected override void OnEnabledChangedHandler(EventArgs e)
        {
            base.OnEnabledChangedHandler(e);
            UpdateMode();
        }

        /// <summary>
        /// Empty on purpose for this view. Row updates arrive through
        /// RealTimeDataSource.RefreshData instead.
        /// </summary>
        public void OnDataRefreshed()
        {
        }

        /// <summary>
        /// Sets all summary text labels to empty string.
        /// </summary>
        private void InitAllStatsTexts()
        {
            // Every statistics label, including the code-created disposed and undisposed labels,
            // starts empty. UpdateStatistics later fills the resource labels.
            totalInstancesValueLabel.Text = "";
            totalBytesValueLabel.Text = "";
            allocsPerSecValueLabel.Text = "";
            bytesPerSecValueLabel.Text = "";
            liveInstancesValueLabel.Text = "";
            liveBytesValueLabel.Text = "";
            gen0CountValueLabel.Text = "";
            gen1CountValueLabel.Text = "";
            gen2CountValueLabel.Text = "";
            bytesMovedValueLabel.Text = "";
            rootReferencesValueLabel.Text = "";
            nonNullRootReferencesValueLabel.Text = "";
            referencesValueLabel.Text = "";
            disposedInstancesValueLabel.Text = "";
            undisposedInstancesValueLabel.Text = "";
            resourceTotalInstancesValueLabel.Text = "";
            resourceTotalBytesValueLabel.Text = "";
            resourceAllocsPerSecValueLabel.Text = "";
            resourceBytesPerSecValueLabel.Text = "";
        }

        /// <summary>
        /// Object is disposed.
        /// </summary>
        /// <param name="disposing">True if all the managed resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            // resourcesStatsPage is taken out of the tab control outside resource mode, and
            // labelStatusText is taken out of panelForLegends in summary mode. Either may be
            // detached from the control tree when the view is disposed, so disposing the parent
            // would not reach it. Both are disposed here explicitly.
            if (disposing)
            {
                if (components != null) components.Dispose();

                resourcesStatsPage.Dispose();
                labelStatusText.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Fills the resource statistics tab from a snapshot. A missing value (null) blanks its
        /// label instead of showing zero. Values use N0 in the display culture: with a US culture,
        /// 1234567 bytes shows as "1,234,567", and an allocation rate of 12.6 rounds to "13".
        /// </summary>
        public void UpdateStatistics(RealTimeSnapshot snapshot)
        {
            // Chooses between the all-resources totals and the filtered resource totals of the
            // snapshot. The same choice applies to all four values below.
            bool allResources = ResourceSettings.ShowAllResources();

            int? instances = allResources ? snapshot.AllResourceInstances : snapshot.ResourceInstances;
            if (instances.HasValue)
                resourceTotalInstancesValueLabel.Text = instances.Value.ToString("N0", CultureSettings.DisplayCulture);
            else
                resourceTotalInstancesValueLabel.Text = "";

            long? bytes = allResources ? snapshot.AllResourceBytes : snapshot.ResourceBytes;
            if (bytes.HasValue)
                resourceTotalBytesValueLabel.Text = bytes.Value.ToString("N0", CultureSettings.DisplayCulture);
            else
                resourceTotalBytesValueLabel.Text = "";

            double? allocsPerSec = allResources ? snapshot.AllResourceAllocsPerSec : snapshot.ResourceAllocsPerSec;
            if (allocsPerSec.HasValue)
                resourceAllocsPerSecValueLabel.Text = allocsPerSec.Value.ToString("N0", CultureSettings.DisplayCulture);
            else
                resourceAllocsPerSecValueLabel.Text = "";

            double? bytesPerSec = allResources ? snapshot.AllResourceBytesPerSec : snapshot.ResourceBytesPerSec;
            if (bytesPerSec.HasValue)
                resourceBytesPerSecValueLabel.Text = bytesPerSec.Value.ToString("N0", CultureSettings.DisplayCulture);
            else
                resourceBytesPerSecValueLabel.Text = "";
        }

        /// <summary>
        /// Legend check changes become LegendChanged on the controller, and check-box changes
        /// become FilterChanged. Listeners subscribe on the controller, not on the individual
        /// controls.
        /// </summary>
        private void legendItem_CheckedChanged(object sender, EventArgs e)
        {
            controller.RaiseLegendChanged();
        }

        private void checkEdit_CheckedChanged(object sender, EventArgs e)
        {
            controller.RaiseFilterChanged();
        }

        /// <summary>
        /// Reports the checked state of each command this view handles and enables it. The three
        /// record-mode commands mirror the plot's current record mode; the two toggles mirror
        /// RealTimeSettings. It returns false for any other command, so the command manager can
        /// offer it to other listeners.
        /// </summary>
        public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
        {
            if (command == I.ProfilerCommands.ZoomMode)
            {
                updater.Checked = barGraphPlotControl.GetRecordMode() == I.RecordMode.Zoom;
                updater.enable();
                return true;
            }
            else if (command == I.ProfilerCommands.BrowseMode)
            {
                updater.Checked = barGraphPlotControl.GetRecordMode() == I.RecordMode.Browse;
                updater.enable();
                return true;
            }
            else if (command == I.ProfilerCommands.FollowMode)
            {
                updater.Checked = barGraphPlotControl.GetRecordMode() == I.RecordMode.Follow;
                updater.enable();
                return true;
            }
            else if (command == RealTimeCommands.ShowComments)
            {
                updater.Checked = RealTimeSettings.Current.GetShowComments();
                updater.enable();
                return true;
            }
            else if (command == RealTimeCommands.IncludeInGraph)
            {
                updater.Checked = RealTimeSettings.Current.GetIncludeInGraph();
                updater.enable();
                return true;
            }

            // Returning false means this listener does not own the command.
            return false;
        }

        /// <summary>
        /// Carries out the same five commands. Follow mode first resets the plot view, so following
        /// restarts from the current data instead of a zoomed or browsed position. The two toggles
        /// flip the stored settings, which UpdateCommand then reports as checked or unchecked.
        /// </summary>
        public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
        {
            if (command == I.ProfilerCommands.ZoomMode)
            {
                barGraphPlotControl.SetRecordMode(I.RecordMode.Zoom);
                return true;
            }
            else if (command == I.ProfilerCommands.BrowseMode)
            {
                barGraphPlotControl.SetRecordMode(I.RecordMode.Browse);
                return true;
            }
            else if (command == I.ProfilerCommands.FollowMode)
            {
                barGraphPlotControl.ResetView();
                barGraphPlotControl.SetRecordMode(I.RecordMode.Follow);
                return true;
            }
            else if (command == RealTimeCommands.ShowComments)
            {
                RealTimeSettings.Current.SetShowComments(!RealTimeSettings.Current.GetShowComments());
                return true;
            }
            else if (command == RealTimeCommands.IncludeInGraph)
            {
                RealTimeSettings.Current.SetIncludeInGraph(!RealTimeSettings.Current.GetIncludeInGraph());
                return true;
            }

            return false;
        }

        private void barGraphPlotControl_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Pressing the mouse on the data area while following switches to browse mode, so the view
        /// stops scrolling while the user inspects it. Marking the event handled keeps the plot
        /// from acting on the same press. Presses in other areas or other modes pass through.
        /// </summary>
        private void barGraphPlotControl_MouseAction(object sender, I.PlotMouseEventArgs e)
        {
            if (e.Action == I.PlotMouseAction.Down
                && barGraphPlotControl.GetRecordMode() == I.RecordMode.Follow
                && e.Area == I.PlotHitArea.Data)
            {
                barGraphPlotControl.SetRecordMode(I.RecordMode.Browse);
                e.Handled = true;
            }
        }

        /// <summary>
        /// PostEditor commits the graph check box value to the row as soon as it toggles, rather
        /// than when the cell loses focus, so the Collect field updates immediately.
        /// </summary>
        private void repositoryItemCheckEdit1_EditValueChanged(object sender, EventArgs e)
        {
            gridView.PostEditor();
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        /// <summary>
        /// One entry of the series tables above: the axis or series name, target plot type, series
        /// kind, and whether the series starts enabled and included.
        /// </summary>
        private sealed class PlotSeriesDefinition
        {
            internal string seriesName;
            internal bool isEnabled;
            internal bool isIncluded;
            internal J.PlotType plotType;
            internal J.SeriesKind seriesKind;

            internal PlotSeriesDefinition(string seriesName, J.PlotType plotType, J.SeriesKind seriesKind, bool isEnabled, bool isIncluded)
            {
                this.seriesName = seriesName;
                this.isEnabled = isEnabled;
                this.isIncluded = isIncluded;
                this.plotType = plotType;
                this.seriesKind = seriesKind;
            }

            /// <summary>
            /// The shorter constructors fill defaults: plot type PlotType.Default when none is
            /// given, and true for both flags when they are omitted.
            /// </summary>
            internal PlotSeriesDefinition(string seriesName, J.PlotType plotType, J.SeriesKind seriesKind)
                : this(seriesName, plotType, seriesKind, true, true)
            {
            }

            internal PlotSeriesDefinition(string seriesName, J.SeriesKind seriesKind, bool isEnabled, bool isIncluded)
                : this(seriesName, J.PlotType.Default, seriesKind, isEnabled, isIncluded)
            {
            }

            internal PlotSeriesDefinition(string seriesName, J.SeriesKind seriesKind)
                : this(seriesName, J.PlotType.Default, seriesKind, true, true)
            {
            }

            /// <summary>
            /// True only for total instances, total bytes, allocs/sec and bytes/sec. Every other
            /// kind, including the live counts, disposed counts, GC counts and references, returns
            /// false.
            /// </summary>
            internal bool IsCounter
            {
                get
                {
                    switch (seriesKind)
                    {
                        case J.SeriesKind.TotalInstances:
                        case J.SeriesKind.TotalBytes:
                        case J.SeriesKind.AllocsPerSec:
                        case J.SeriesKind.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Adapter that lets the real-time engine push rows into the view's grid. Its only state is
        /// the owning view.
        /// </summary>
        private sealed class RealTimeDataSource : IRealTimeDataSink
        {
            private RealTimeView owner;

            internal RealTimeDataSource(RealTimeView owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Does nothing until a data set has been assigned. The update runs inside the grid's
            /// update suspension, so the grid is not redrawn for each changed index and refreshes
            /// once when the using block ends.
            /// </summary>
            public void RefreshData(IList items, ICollection<int> changedIndices)
            {
                IInstanceDataSet dataSet = DataSet;
                if (dataSet != null)
                {
                    using (owner.gridControl.SuspendUpdates(owner.gridView))
                    {
                        dataSet.Update(items, changedIndices);
                    }
                }
            }

            /// <summary>
            /// The data set is stored as the grid's DataSource rather than in a field. The getter
            /// casts it back, so the grid must hold an IInstanceDataSet or null.
            /// </summary>
            public IInstanceDataSet DataSet
            {
                get { return (IInstanceDataSet)owner.gridControl.DataSource; }
                set { owner.gridControl.DataSource = value; }
            }
        }

        /// <summary>
        /// Implements IRealTimeController over the view's controls. Series lookups read the owner's
        /// arrays. Legend, filter and comment events are relayed from the owner's handlers.
        /// </summary>
        private sealed class RealTimeController : IRealTimeController
        {
            private RealTimeView owner;
            /// <summary>
            /// Starts false, matching the designer layout where labelStatusText sits in
            /// panelForLegends.
            /// </summary>
            private bool isSummaryMode;

            internal RealTimeController(RealTimeView owner)
            {
                this.owner = owner;
                // commentsLegend has no designer handler, so its check state reaches listeners
                // only through this subscription and CommentsChanged.
                this.owner.commentsLegend.CheckedChanged += new EventHandler(commentsLegend_CheckedChanged);
            }

            private void commentsLegend_CheckedChanged(object sender, EventArgs e)
            {
                if (CommentsChanged != null)
                {
                    CommentsChanged(this, EventArgs.Empty);
                }
            }

            public I.PlotControl PlotControl
            {
                get { return owner.barGraphPlotControl; }
            }

            /// <summary>
            /// Picks the type or resource array, then indexes it by the integer value of the series
            /// kind. PlotType.Default or any other plot type throws. An index outside the array or
            /// on an empty slot also throws; for example, resources with the kind stored at slot 1
            /// fail because resourceSeries[1] is null.
            /// </summary>
            public IPlotSeries GetSeries(J.PlotType plotType, J.SeriesKind seriesKind)
            {
                PlotSeriesItem[] series;
                if (plotType == J.PlotType.Types)
                {
                    series = owner.typeSeries;
                }
                else if (plotType == J.PlotType.Resources)
                {
                    series = owner.resourceSeries;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("plotType");
                }

                int index = (int)seriesKind;
                ArgumentCheck.ThrowIfOutOfRange(index < 0 || index >= series.Length || series[index] == null, "plotType");
                return series[index];
            }

            /// <summary>
            /// Same lookup as GetSeries, but always against filterSeries, so check-box series are
            /// returned for kinds 0 to 5, 7 and 8.
            /// </summary>
            public IPlotSeries GetFilterSeries(J.SeriesKind seriesKind)
            {
                PlotSeriesItem[] series = owner.filterSeries;
                int index = (int)seriesKind;
                ArgumentCheck.ThrowIfOutOfRange(index < 0 || index >= series.Length || series[index] == null, "plotType");
                return series[index];
            }

            /// <summary>
            /// Switching to summary mode removes the status text and points clientLayout at
            /// panelForLegends, so legend items added by AddLegendItem are arranged by the flow
            /// layout. Switching back detaches the layout and restores the status text. Setting the
            /// current value again does nothing.
            /// </summary>
            public bool IsSummaryMode
            {
                get { return isSummaryMode; }
                set
                {
                    if (value != isSummaryMode)
                    {
                        isSummaryMode = value;
                        if (isSummaryMode)
                        {
                            owner.panelForLegends.Controls.Remove(owner.labelStatusText);
                            owner.clientLayout.Target = owner.panelForLegends;
                            return;
                        }

                        owner.clientLayout.Target = null;
                        owner.panelForLegends.Controls.Add(owner.labelStatusText);
                    }
                }
            }

            /// <summary>
            /// Builds a checked legend item in panelForLegends. UpdateSize runs after the item is
            /// parented, so it sizes against the panel's font. Its check changes raise
            /// FilterChanged rather than LegendChanged. The returned series has no value label.
            /// </summary>
            public IPlotSeries AddLegendItem(string text, Color color)
            {
                LegendItem item = new LegendItem();
                item.IsChecked = true;
                item.Text = text;
                item.Color = color;
                owner.panelForLegends.Controls.Add(item);
                item.UpdateSize();
                item.CheckedChanged += new EventHandler(owner.checkEdit_CheckedChanged);
                return new PlotSeriesItem(item);
            }

            /// <summary>
            /// The series must be one returned by AddLegendItem, or the cast fails. The handler is
            /// removed before the item is unchecked, so that unchecking does not raise
            /// FilterChanged. The item is then disposed and must not be used again.
            /// </summary>
            public void RemoveLegendItem(IPlotSeries series)
            {
                PlotSeriesItem item = (PlotSeriesItem)series;
                owner.panelForLegends.Controls.Remove(item.legendItem);
                item.legendItem.CheckedChanged -= new EventHandler(owner.checkEdit_CheckedChanged);
                item.legendItem.IsChecked = false;
                item.legendItem.Dispose();
            }

            public event EventHandler FilterChanged;

            public event EventHandler LegendChanged;

            /// <summary>
            /// Raise only when someone has subscribed; the sender is the controller, not the
            /// control that changed.
            /// </summary>
            internal void RaiseLegendChanged()
            {
                if (LegendChanged != null)
                {
                    LegendChanged(this, EventArgs.Empty);
                }
            }

            internal void RaiseFilterChanged()
            {
                if (FilterChanged != null)
                {
                    FilterChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Reads and writes the check state of commentsLegend directly. Setting it through this
            /// property also raises CommentsChanged through the subscription made in the
            /// constructor.
            /// </summary>
            public bool CommentsChecked
            {
                get { return owner.commentsLegend.IsChecked; }
                set { owner.commentsLegend.IsChecked = value; }
            }

            public event EventHandler CommentsChanged;
        }

        /// <summary>
        /// Uniform IPlotSeries wrapper over either a legend item with an optional value label, or a
        /// lone check box. When a legend item is present it always takes precedence over the check
        /// box.
        /// </summary>
        private sealed class PlotSeriesItem : IPlotSeries
        {
            /// <summary>
            /// Null for series built from a check box alone or by AddLegendItem. IsVisible and
            /// IsEnabled then skip the label.
            /// </summary>
            private Label valueLabel;
            internal LegendItem legendItem;
            internal CheckEdit checkEdit;

            internal PlotSeriesItem(LegendItem legendItem, Label valueLabel)
            {
                this.legendItem = legendItem;
                this.valueLabel = valueLabel;
            }

            internal PlotSeriesItem(LegendItem legendItem)
            {
                this.legendItem = legendItem;
            }

            internal PlotSeriesItem(CheckEdit checkEdit)
            {
                this.checkEdit = checkEdit;
            }

            /// <summary>
            /// Reads and writes whichever control the wrapper was built from: the legend item if
            /// present, otherwise the check box.
            /// </summary>
            public bool IsChecked
            {
                get
                {
                    if (legendItem == null)
                    {
                        return checkEdit.Checked;
                    }
                    return legendItem.IsChecked;
                }
                set
                {
                    if (legendItem != null)
                    {
                        legendItem.IsChecked = value;
                        return;
                    }
                    checkEdit.Checked = value;
                }
            }

            public bool IsVisible
            {
                get
                {
                    if (legendItem == null)
                    {
                        return checkEdit.Visible;
                    }
                    return legendItem.Visible;
                }
                // Visibility and enabled state also apply to the value label, so a hidden series
                // hides its number too. This is how a code-created legend is swapped in over its
                // template at the same spot.
                set
                {
                    if (legendItem != null)
                    {
                        legendItem.Visible = value;
                    }
                    else
                    {
                        checkEdit.Visible = value;
                    }
                    if (valueLabel != null)
                    {
                        valueLabel.Visible = value;
                    }
                }
            }

            public bool IsEnabled
            {
                get
                {
                    if (legendItem == null)
                    {
                        return checkEdit.Enabled;
                    }
                    return legendItem.Enabled;
                }
                set
                {
                    if (legendItem != null)
                    {
                        legendItem.Enabled = value;
                    }
                    else
                    {
                        checkEdit.Enabled = value;
                    }
                    if (valueLabel != null)
                    {
                        valueLabel.Enabled = value;
                    }
                }
            }

            /// <summary>
            /// Check-box series have no color: the getter returns Transparent, and the setter
            /// throws InvalidOperationException.
            /// </summary>
            public Color Color
            {
                get
                {
                    if (legendItem == null)
                    {
                        return Color.Transparent;
                    }
                    return legendItem.Color;
                }
                set
                {
                    if (legendItem != null)
                    {
                        legendItem.Color = value;
                        return;
                    }
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Grid behavior that supplies sort defaults, column captions and titles, data mode names
        /// and the filter description.
        /// </summary>
        private sealed class RealTimeGridBehavior : GridFilterBase
        {
            internal RealTimeView owner;

            /// <summary>
            /// Text columns sort ascending; all other fields, which here are counts and rates, sort
            /// descending, so larger values come first.
            /// </summary>
            protected override ColumnSortOrder GetSortOrder(string fieldName)
            {
                if (fieldName == "Namespace" || fieldName == "System" || fieldName == "Name")
                {
                    return ColumnSortOrder.Ascending;
                }
                return ColumnSortOrder.Descending;
            }

            /// <summary>
            /// Builds one sentence from the column filters, starting with the resource filter, then
            /// graph inclusion, namespace and name. A filter value starting with '%' or '*' means
            /// "contains"; otherwise it means "begins with". A value made only of that prefix adds
            /// nothing. For example, a resource filter of true plus a graph filter of true gives
            /// "Only show unmanaged resources included in graph".
            /// </summary>
            public override string GetFilterText(ViewFilter filter)
            {
                StringBuilder text = new StringBuilder();

                // Only boolean filter values are described; a filter with any other value type on
                // this column is ignored.
                ViewColumnFilterInfo filterInfo = filter[owner.resourceColumn];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    if ((bool)filterInfo.Filter.Value)
                    {
                        text.Append("Only show unmanaged resources");
                    }
                    else
                    {
                        text.Append("Only show managed types");
                    }
                }

                filterInfo = filter[owner.graphColumn];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    // The "Only show items" opening is added only when no earlier clause started
                    // the sentence.
                    if (text.Length == 0)
                    {
                        text.Append("Only show items");
                    }
                    if ((bool)filterInfo.Filter.Value)
                    {
                        text.Append(" included in graph");
                    }
                    else
                    {
                        text.Append(" not included in graph");
                    }
                }

                // Records whether a namespace clause was written, so the name clause below joins
                // with " and " instead of " where ".
                bool hasNamespaceFilter = false;
                filterInfo = filter[owner.namespaceColumn];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string namespaceText = (string)filterInfo.Filter.Value;
                    if (namespaceText.Length > 0)
                    {
                        bool contains = false;
                        // For example, "%Linq" becomes a contains test on "Linq", giving "Only
                        // show items where Namespace/System contains "Linq"" when no earlier
                        // filter is set.
                        if (namespaceText[0] == '%' || namespaceText[0] == '*')
                        {
                            namespaceText = namespaceText.Substring(1);
                            contains = true;
                        }
                        if (namespaceText.Length > 0)
                        {
                            hasNamespaceFilter = true;
                            if (text.Length == 0)
                            {
                                text.Append("Only show items");
                            }
                            if (contains)
                            {
                                text.Append(" where Namespace/System contains \"" + namespaceText + "\"");
                            }
                            else
                            {
                                text.Append(" where Namespace/System begins with \"" + namespaceText + "\"");
                            }
                        }
                    }
                }

                filterInfo = filter[owner.nameColumn];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string nameText = (string)filterInfo.Filter.Value;
                    if (nameText.Length > 0)
                    {
                        bool contains = false;
                        if (nameText[0] == '%' || nameText[0] == '*')
                        {
                            nameText = nameText.Substring(1);
                            contains = true;
                        }
                        if (nameText.Length > 0)
                        {
                            if (text.Length == 0)
                            {
                                text.Append("Only show items");
                            }
                            if (hasNamespaceFilter)
                            {
                                text.Append(" and ");
                            }
                            else
                            {
                                text.Append(" where ");
                            }
                            if (contains)
                            {
                                text.Append(" Name/Resource contains \"" + nameText + "\"");
                            }
                            else
                            {
                                text.Append(" Name/Resource begins with \"" + nameText + "\"");
                            }
                        }
                    }
                }

                // Returns an empty string when no supported filter is active.
                return text.ToString();
            }

            /// <summary>
            /// Fixed captions for the known fields. Any other field name goes to
            /// StringUtils.ToDisplayName, which receives the current resource mode.
            /// </summary>
            public override string GetColumnCaption(string fieldName)
            {
                switch (fieldName)
                {
                    case "IsResource":
                        return "Resource";
                    case "Collect":
                        return "Graph";
                    case "LiveInstancesCount":
                        return "Live instances (last GC)";
                    case "LiveBytesCount":
                        return "Live bytes (last GC)";
                    case "TotalInstancesCount":
                        return "Total instances";
                    case "TotalBytesCount":
                        return "Total bytes";
                    case "AllocsPerSec":
                        return "Allocs/sec";
                    case "BytesPerSec":
                        return "Bytes/sec";
                    default:
                        return StringUtils.ToDisplayName(fieldName, false, false, owner.IsResources);
                }
            }

            /// <summary>
            /// Only the graph column gets a longer title than its caption.
            /// </summary>
            public override string GetColumnTitle(string fieldName)
            {
                if (fieldName == "Collect")
                {
                    return "Include in graph";
                }
                return GetColumnCaption(fieldName);
            }

            /// <summary>
            /// Standard, resources and combined modes map to one of two names depending on whether
            /// instance tracking is enabled. The session's settings are used when present;
            /// otherwise the application's default settings are used. Dispose mode has its own
            /// name, and other modes fall back to the base class.
            /// </summary>
            public override string GetDataModeName(J.DataMode dataMode)
            {
                GaltaVan.Profiler.InstanceTracking instanceTracking;
                switch (dataMode)
                {
                    case J.DataMode.Standard:
                    case J.DataMode.Resources:
                    case J.DataMode.Combined:
                        if (owner.SessionSettings != null)
                        {
                            instanceTracking = owner.SessionSettings.InstanceTracking;
                        }
                        else
                        {
                            instanceTracking = ((GaltaVan.Profiler.ProfilerApplicationCore)owner.Host.Application).DefaultSettings.InstanceTracking;
                        }
                        if (instanceTracking == GaltaVan.Profiler.InstanceTracking.Enabled)
                        {
                            return "RealTimeStandard";
                        }
                        return "RealTimeStandard_NoTracking";
                    case J.DataMode.Dispose:
                        return "RealTimeDispose";
                    default:
                        return base.GetDataModeName(dataMode);
                }
            }

            public override void ResetCursor()
            {
                base.ResetCursor();
            }

            public override Cursor Cursor
            {
                get { return base.Cursor; }
                set { base.Cursor = value; }
            }
        }

        /// <summary>
        /// Grid view type created for gridView in InitializeComponent. Its only member defers to
        /// the base cursor reset.
        /// </summary>
        private sealed class RealTimeGridView : RealTimeGridViewBase
        {
            public override void ResetCursor()
            {
                base.ResetCursor();
            }
        }
    }
}
