/*
 * Builds a real-time profiler panel with two tabs: a graph page holding a plot, a legend area,
 * series check boxes and per-type and per-resource statistic labels, and a grid page listing types
 * or resources. The constructor groups the designer controls into three SeriesItem arrays, each
 * indexed by the integer value of SeriesKind. ChartHost, exposed as IRealTimeHost.PlotHost, hands
 * those items out, manages legend entries and raises CheckChanged, SeriesChanged and
 * SettingsChanged when labels or check boxes change. RealTimeDataSource, exposed as
 * IRealTimeHost.GridDataSource, pushes rows into the grid. IRealTimeHost.QN stores the context
 * that OnLoad, UpdateCommand and ProcessCommand later read through UY.
 */
namespace App.Inspector
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DevExpress.Data;
	using DevExpress.XtraGrid.Views.Base;
	using GaltaVan.Profiler;
	
	using Framework;
	
	/// <summary>
	/// One UserControl-style panel that is both the real-time view and its own host, so its nested
	/// helpers reach straight into its private controls through an owner reference.
	/// </summary>
	public class RealTimeMonitorPanel : ProfilerViewBase, GaltaVan.UI.IUICommandListener, IRealTimeHost, IRealTimeView
	{
		/// <summary>
		/// The eight series check boxes, including the two created in the constructor. Their order
		/// here is not the order used by checkSeries.
		/// </summary>
		private readonly DevExpress.XtraEditors.CheckEdit[] checkEdits;
		/// <summary>
		/// Slot i holds the item for the SeriesKind whose integer value is i. The slot after the
		/// undisposed-instances entry is null, so GetGraphSeries passes a failing condition to
		/// ArgumentGuard.Hs for that kind.
		/// </summary>
		private RealTimeMonitorPanel.SeriesItem[] typeSeries;
		/// <summary>
		/// Only slots 0, 2, 7 and 8 hold items (total instances, total bytes, allocs/sec,
		/// bytes/sec). The nulls keep those slots aligned with the same SeriesKind values used by
		/// typeSeries.
		/// </summary>
		private RealTimeMonitorPanel.SeriesItem[] resourceSeries;
		/// <summary>
		/// Same indexing as typeSeries, but it wraps the check boxes above the plot instead of the
		/// colored labels. It has nine slots, so any kind with a value of 9 or more falls outside
		/// it.
		/// </summary>
		private RealTimeMonitorPanel.SeriesItem[] checkSeries;
		
		private DevExpress.XtraGrid.Columns.GridColumn undisposedInstancesColumn;
		private System.Windows.Forms.GroupBox separatorGroupBox;
		private System.Windows.Forms.Panel legendPanel;
		private GaltaVan.UI.Layouts.FlowLayout legendLayout;
		private DevExpress.XtraEditors.CheckEdit bytesPerSecCheckEdit;
		private DevExpress.XtraEditors.CheckEdit totalBytesCheckEdit;
		private DevExpress.XtraEditors.CheckEdit allocsPerSecCheckEdit;
		private DevExpress.XtraEditors.CheckEdit totalInstancesCheckEdit;
		private DevExpress.XtraEditors.CheckEdit liveInstancesCheckEdit;
		private DevExpress.XtraEditors.CheckEdit liveBytesCheckEdit;
		private System.Windows.Forms.Label bytesMovedValueLabel;
		private System.Windows.Forms.Label gen2ValueLabel;
		private System.Windows.Forms.Label gen1ValueLabel;
		private System.Windows.Forms.Label gen0ValueLabel;
		private System.Windows.Forms.Label bytesPerSecValueLabel;
		private System.Windows.Forms.Label allocsPerSecValueLabel;
		private System.Windows.Forms.Label liveBytesValueLabel;
		private System.Windows.Forms.Label totalBytesValueLabel;
		private System.Windows.Forms.Label liveInstancesValueLabel;
		private System.Windows.Forms.Label totalInstancesValueLabel;
		private System.Windows.Forms.Label rootReferencesValueLabel;
		private System.Windows.Forms.Label nonNullRootReferencesValueLabel;
		private System.Windows.Forms.Label instanceReferencesValueLabel;
		private ColorLabel instanceReferencesLabel;
		private ColorLabel nonNullRootReferencesLabel;
		private ColorLabel rootReferencesLabel;
		private ColorLabel bytesMovedLabel;
		private ColorLabel gen2Label;
		private ColorLabel gen1Label;
		private ColorLabel gen0Label;
		private ColorLabel bytesPerSecLabel;
		private ColorLabel allocsPerSecLabel;
		private ColorLabel liveBytesLabel;
		private ColorLabel totalBytesLabel;
		private ColorLabel liveInstancesLabel;
		private ColorLabel totalInstancesLabel;
		private DevExpress.XtraEditors.LabelControl selectionHintLabel;
		private System.Windows.Forms.Panel plotPanel;
		private q.PlotControl plotControl;
		private System.Windows.Forms.Label separatorLabel;
		private System.Windows.Forms.Label footnoteLabel;
		private System.ComponentModel.IContainer components;
		private ColorLabel disposedInstancesLabel;
		private System.Windows.Forms.Label disposedInstancesValueLabel;
		private ColorLabel undisposedInstancesLabel;
		private System.Windows.Forms.Label undisposedInstancesValueLabel;
		private DevExpress.XtraEditors.CheckEdit disposedInstancesCheckEdit;
		private DevExpress.XtraEditors.CheckEdit undisposedInstancesCheckEdit;
		private ColorLabel commentsLabel;
		private System.Windows.Forms.Panel graphPanel;
		private System.Windows.Forms.Panel gridPanel;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit graphCheckEdit;
		private RealTimeMonitorPanel.ClassGridControl classGrid;
		private ClassGridViewBase classGridView;
		private DevExpress.XtraGrid.Columns.GridColumn resourceColumn;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit resourceCheckEdit;
		private DevExpress.XtraGrid.Columns.GridColumn graphColumn;
		private DevExpress.XtraGrid.Columns.GridColumn namespaceColumn;
		private DevExpress.XtraGrid.Columns.GridColumn nameColumn;
		private DevExpress.XtraGrid.Columns.GridColumn totalInstancesColumn;
		private DevExpress.XtraGrid.Columns.GridColumn liveInstancesColumn;
		private DevExpress.XtraGrid.Columns.GridColumn totalBytesColumn;
		private DevExpress.XtraGrid.Columns.GridColumn liveBytesColumn;
		private DevExpress.XtraGrid.Columns.GridColumn allocsPerSecColumn;
		private DevExpress.XtraGrid.Columns.GridColumn bytesPerSecColumn;
		private DevExpress.XtraGrid.Columns.GridColumn disposedInstancesColumn;
		private DevExpress.XtraTab.XtraTabPage typeStatsPage;
		private DevExpress.XtraTab.XtraTabPage resourceStatsPage;
		private DevExpress.XtraTab.XtraTabControl mainTabControl;
		private DevExpress.XtraTab.XtraTabPage graphPage;
		private DevExpress.XtraTab.XtraTabControl statsTabControl;
		private DevExpress.XtraTab.XtraTabPage classesPage;
		private ColorLabel resourceTotalBytesLabel;
		private ColorLabel resourceAllocsPerSecLabel;
		private ColorLabel resourceBytesPerSecLabel;
		private ColorLabel resourceTotalInstancesLabel;
		private System.Windows.Forms.Label resourceAllocsPerSecValueLabel;
		private System.Windows.Forms.Label resourceTotalBytesValueLabel;
		private System.Windows.Forms.Label resourceTotalInstancesValueLabel;
		private System.Windows.Forms.Label resourceBytesPerSecValueLabel;
		private DevExpress.Utils.ImageCollection smallCommandImages;
		private DevExpress.Utils.ImageCollection smallTabImages;
		private DevExpress.Utils.ImageCollection largeCommandImages;
		private DevExpress.Utils.ImageCollection largeTabImages;
		private GaltaVan.UI.FontDescr plotFont;
		
		/// <summary>
		/// A fixed palette of nine colors, held in a static array shared by every panel instance.
		/// </summary>
		private static readonly Color[] SeriesColors = new Color[] {
				Color.Green,
				Color.Yellow,
				Color.Magenta,
				Color.Cyan,
				Color.Pink,
				Color.Gray,
				Color.DarkGray,
				Color.Turquoise,
				Color.YellowGreen};
		
		/// <summary>
		/// Series descriptions for the overall plot. The disposed and undisposed entries are tagged
		/// PlotKind.Type and are hidden from the legend but still drawn, while the remaining six
		/// are shown in both places.
		/// </summary>
		private static readonly SeriesInfo[] OverallSeriesInfos = new SeriesInfo[] {
				new SeriesInfo("Instances", SeriesKind.TotalInstances, true, true),
				new SeriesInfo("Instances", SeriesKind.LiveInstances, true, true),
				new SeriesInfo("Bytes", SeriesKind.TotalBytes, true, false),
				new SeriesInfo("Bytes", SeriesKind.LiveBytes, true, false),
				new SeriesInfo("Allocs/sec", SeriesKind.AllocsPerSec, true, false),
				new SeriesInfo("Bytes/sec", SeriesKind.BytesPerSec, true, false),
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.DisposedInstances, false, true),
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.UndisposedInstances, false, true)};
		
		/// <summary>
		/// Series descriptions for a single selected type or resource. Entries with an empty title
		/// are the GC-count and reference series. The resource entries use the short constructor,
		/// so they are shown in both legend and graph.
		/// </summary>
		private static readonly SeriesInfo[] DetailSeriesInfos = new SeriesInfo[] {
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.TotalInstances, true, true),
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.LiveInstances, true, true),
				new SeriesInfo("Bytes", PlotKind.Type, SeriesKind.TotalBytes, true, false),
				new SeriesInfo("Bytes", PlotKind.Type, SeriesKind.LiveBytes, true, false),
				new SeriesInfo("Allocs/sec", PlotKind.Type, SeriesKind.AllocsPerSec, true, false),
				new SeriesInfo("Bytes/sec", PlotKind.Type, SeriesKind.BytesPerSec, true, false),
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.DisposedInstances, false, true),
				new SeriesInfo("Instances", PlotKind.Type, SeriesKind.UndisposedInstances, false, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.Gen0Collects, true, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.Gen1Collects, true, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.Gen2Collects, true, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.RootReferences, true, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.NonNullRootReferences, true, true),
				new SeriesInfo("", PlotKind.Type, SeriesKind.InstanceReferences, true, true),
				new SeriesInfo("Bytes", PlotKind.Type, SeriesKind.BytesMoved, true, true),
				new SeriesInfo("Instances", PlotKind.Resource, SeriesKind.TotalInstances),
				new SeriesInfo("Instances", PlotKind.Resource, SeriesKind.LiveInstances),
				new SeriesInfo("Bytes", PlotKind.Resource, SeriesKind.TotalBytes),
				new SeriesInfo("Bytes", PlotKind.Resource, SeriesKind.LiveBytes),
				new SeriesInfo("Allocs/sec", PlotKind.Resource, SeriesKind.AllocsPerSec),
				new SeriesInfo("Bytes/sec", PlotKind.Resource, SeriesKind.BytesPerSec)};
		
		/// <summary>
		/// A plain record describing one plottable series: its axis title, the plot group it
		/// belongs to, the metric kind, and whether it appears in the legend and in the graph.
		/// </summary>
		private sealed class SeriesInfo
		{
			internal string Title;
			internal bool ShowInLegend;
			internal bool ShowInGraph;
			internal PlotKind PlotGroup;
			internal SeriesKind Kind;
			
			internal SeriesInfo(string title, PlotKind plotGroup, SeriesKind kind, bool showInLegend, bool showInGraph)
			{
				Title = title;
				ShowInLegend = showInLegend;
				ShowInGraph = showInGraph;
				PlotGroup = plotGroup;
				Kind = kind;
			}
			
			internal SeriesInfo(string title, PlotKind plotGroup, SeriesKind kind) : this(title, plotGroup, kind, true, true)
			{
			}
			
			/// <summary>
			/// Overload for overall-plot series, which fills in PlotKind.Overall as the group.
			/// </summary>
			internal SeriesInfo(string title, SeriesKind kind, bool showInLegend, bool showInGraph) : this(title, PlotKind.Overall, kind, showInLegend, showInGraph)
			{
			}
			
			internal SeriesInfo(string title, SeriesKind kind) : this(title, PlotKind.Overall, kind, true, true)
			{
			}
			
			/// <summary>
			/// True only for TotalInstances, TotalBytes, AllocsPerSec and BytesPerSec. Every other
			/// kind, including LiveBytes and BytesMoved, returns false.
			/// </summary>
			internal bool UsesByteScale
			{
				get
				{
					switch (Kind)
					{
						case SeriesKind.TotalInstances:
						case SeriesKind.TotalBytes:
						case SeriesKind.AllocsPerSec:
						case SeriesKind.BytesPerSec:
							return true;
						
						default:
							return false;
					}
				}
			}
		}
		
		/// <summary>
		/// Adapter that lets the real-time engine feed rows into the panel's grid without touching
		/// the grid control directly.
		/// </summary>
		private sealed class RealTimeDataSource : IGridDataSource
		{
			private RealTimeMonitorPanel owner;
			
			internal RealTimeDataSource(RealTimeMonitorPanel panel)
			{
				owner = panel;
			}
			
			/// <summary>
			/// Does nothing until Data is set. Otherwise data.UU runs inside the scope returned by
			/// classGrid.MC for the grid view. The using block disposes that scope even if UU
			/// throws.
			/// </summary>
			public void RefreshData(System.Collections.IList items, System.Collections.Generic.ICollection<int> changedRows)
			{
				IRealTimeData data = Data;
				if (data != null)
				{
					using (owner.classGrid.MC(owner.classGridView))
					{
						data.UU(items, changedRows);
					}
				}
			}
			
			/// <summary>
			/// Backed directly by the grid's DataSource, so there is no separate copy to keep in
			/// sync. The getter's cast fails if something other than an IRealTimeData, and other
			/// than null, was assigned to the grid.
			/// </summary>
			public IRealTimeData Data
			{
				get
				{
					return (IRealTimeData)owner.classGrid.DataSource;
				}
				set
				{
					owner.classGrid.DataSource = value;
				}
			}
		}
		
		/// <summary>
		/// Gives plotting code access to the panel's plot control, its series items and its legend
		/// area. It also turns control events into the IPlotHost events.
		/// </summary>
		private sealed class ChartHost : IPlotHost
		{
			private RealTimeMonitorPanel owner;
			
			private bool legendInPanel;
			
			internal ChartHost(RealTimeMonitorPanel panel)
			{
				owner = panel;
				// Any change signalled by the comments label is forwarded as SettingsChanged. This
				// is why the panel must finish InitializeComponent before creating ChartHost.
				owner.commentsLabel.n += new System.EventHandler(OnCommentsChanged);
			}
			
			private void OnCommentsChanged(object sender, System.EventArgs e)
			{
				if (SettingsChanged != null)
				{
					SettingsChanged(this, System.EventArgs.Empty);
				}
			}
			
			public q.PlotControl Plot
			{
				get
				{
					return owner.plotControl;
				}
			}
			
			/// <summary>
			/// Picks the type or resource array, then uses the SeriesKind integer as the slot
			/// index. Example: for a resource plot, a kind whose value is 1 lands on a null slot.
			/// ArgumentGuard.Hs receives true for that slot, just as it does for a negative or
			/// too-large index.
			/// </summary>
			public ISeriesItem GetGraphSeries(PlotKind plotKind, SeriesKind seriesKind)
			{
				RealTimeMonitorPanel.SeriesItem[] items;
				if (plotKind == PlotKind.Type)
				{
					items = owner.typeSeries;
				}
				else if (plotKind == PlotKind.Resource)
				{
					items = owner.resourceSeries;
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("plotType");
				}
				
				int index = (int)seriesKind;
				ArgumentGuard.Hs(index < 0 || index >= items.Length || items[index] == null, "plotType");
				
				return items[index];
			}
			
			/// <summary>
			/// Same lookup as GetGraphSeries but against the check-box array, and with no plot-kind
			/// choice.
			/// </summary>
			public ISeriesItem GetCheckSeries(SeriesKind seriesKind)
			{
				RealTimeMonitorPanel.SeriesItem[] items = owner.checkSeries;
				int index = (int)seriesKind;
				ArgumentGuard.Hs(index < 0 || index >= items.Length || items[index] == null, "plotType");
				return items[index];
			}
			
			/// <summary>
			/// Only acts when the value actually changes. Setting it to true removes the selection
			/// hint and lets legendLayout arrange legendPanel. Setting it to false detaches the
			/// layout and puts the hint back, so the hint and a laid-out legend never share the
			/// panel.
			/// </summary>
			public bool LegendInPanel
			{
				get
				{
					return legendInPanel;
				}
				set
				{
					if (value != legendInPanel)
					{
						legendInPanel = value;
						if (legendInPanel)
						{
							owner.legendPanel.Controls.Remove(owner.selectionHintLabel);
							owner.legendLayout.Target = owner.legendPanel;
						}
						else
						{
							owner.legendLayout.Target = null;
							owner.legendPanel.Controls.Add(owner.selectionHintLabel);
						}
					}
				}
			}
			
			/// <summary>
			/// Creates a checked ColorLabel with the given text and color, adds it to legendPanel
			/// and calls wl on it. Its n event goes to the panel's check handler, so toggling it
			/// raises CheckChanged. The returned SeriesItem has no value label.
			/// </summary>
			public ISeriesItem CreateLegendItem(string text, System.Drawing.Color color)
			{
				ColorLabel label = new ColorLabel();
				label.H = true;
				label.Text = text;
				label.R = color;
				owner.legendPanel.Controls.Add(label);
				label.wl();
				label.n += new System.EventHandler(owner.OnSeriesCheckChanged);
				return new SeriesItem(label);
			}
			
			/// <summary>
			/// Expects an item made by CreateLegendItem; the cast fails for any other ISeriesItem.
			/// The handler is detached before H is set to false, so that change cannot reach
			/// OnSeriesCheckChanged. The label is then disposed.
			/// </summary>
			public void RemoveLegendItem(ISeriesItem item)
			{
				SeriesItem series = (SeriesItem) item;
				owner.legendPanel.Controls.Remove(series.ColorSeries);
				series.ColorSeries.n -= new System.EventHandler(owner.OnSeriesCheckChanged);
				series.ColorSeries.H = false;
				series.ColorSeries.Dispose();
			}
			
			public event System.EventHandler CheckChanged;
			
			public event System.EventHandler SeriesChanged;
			
			internal void RaiseSeriesChanged()
			{
				if (SeriesChanged != null)
				{
					SeriesChanged(this, System.EventArgs.Empty);
				}
			}
			
			internal void RaiseCheckChanged()
			{
				if (CheckChanged != null)
				{
					CheckChanged(this, System.EventArgs.Empty);
				}
			}
			
			/// <summary>
			/// Reads and writes the comments label's H flag. Changes made through the label's n
			/// event come back as SettingsChanged.
			/// </summary>
			public bool CommentsChecked
			{
				get
				{
					return owner.commentsLabel.H;
				}
				set
				{
					owner.commentsLabel.H = value;
				}
			}
			
			public event System.EventHandler SettingsChanged;
		}
		
		/// <summary>
		/// Wraps one series control: either a ColorLabel with an optional value label, or a
		/// CheckEdit. A null ColorSeries selects the CheckEdit branch in every property, so exactly
		/// one of the two should be set.
		/// </summary>
		private sealed class SeriesItem : ISeriesItem
		{
			private System.Windows.Forms.Label valueLabel;
			
			internal ColorLabel ColorSeries;
			internal DevExpress.XtraEditors.CheckEdit CheckBox;
			
			internal SeriesItem(ColorLabel label, System.Windows.Forms.Label value)
			{
				ColorSeries = label;
				valueLabel = value;
			}
			
			internal SeriesItem(ColorLabel label)
			{
				ColorSeries = label;
			}
			
			internal SeriesItem(DevExpress.XtraEditors.CheckEdit checkBox)
			{
				CheckBox = checkBox;
			}
			
			public bool Checked
			{
				get
				{
					if (ColorSeries == null)
					{
						return CheckBox.Checked;
					}
					else
					{
						return ColorSeries.H;
					}
				}
				set
				{
					if (ColorSeries != null)
					{
						ColorSeries.H = value;
					}
					else
					{
						CheckBox.Checked = value;
					}
				}
			}
			
			/// <summary>
			/// Visibility is also copied to the paired value label when there is one. This is how
			/// the disposed/undisposed labels, which sit on top of the byte labels, are swapped in.
			/// </summary>
			public bool Visible
			{
				get
				{
					if (ColorSeries == null)
					{
						return CheckBox.Visible;
					}
					else
					{
						return ColorSeries.Visible;
					}
				}
				set
				{
					if (ColorSeries != null)
					{
						ColorSeries.Visible = value;
					}
					else
					{
						CheckBox.Visible = value;
					}
					
					if (valueLabel != null)
					{
						valueLabel.Visible = value;
					}
				}
			}
			
			public bool Enabled
			{
				get
				{
					if (ColorSeries == null)
					{
						return CheckBox.Enabled;
					}
					else
					{
						return ColorSeries.Enabled;
					}
				}
				set
				{
					if (ColorSeries != null)
					{
						ColorSeries.Enabled = value;
					}
					else
					{
						CheckBox.Enabled = value;
					}
					
					if (valueLabel != null)
					{
						valueLabel.Enabled = value;
					}
				}
			}
			
			/// <summary>
			/// Check-box items have no color of their own. They report Transparent, and setting
			/// their color throws InvalidOperationException.
			/// </summary>
			public System.Drawing.Color Color
			{
				get
				{
					if (ColorSeries == null)
					{
						return System.Drawing.Color.Transparent;
					}
					else
					{
						return ColorSeries.R;
					}
				}
				set
				{
					if (ColorSeries != null)
					{
						ColorSeries.R = value;
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}
		}
		
		/// <summary>
		/// Grid control for the types/resources page. Owner must be set right after construction,
		/// because the filter, caption and view-name overrides read the panel's columns and state
		/// through it.
		/// </summary>
		private sealed class ClassGridControl : ClassGridControlBase
		{
			internal RealTimeMonitorPanel Owner;
			
			/// <summary>
			/// The text columns Namespace, System and Name sort ascending. Every other column, and
			/// a null field name, sorts descending, so numeric columns list the largest values
			/// first.
			/// </summary>
			protected override DevExpress.Data.ColumnSortOrder GetColumnSortOrder(string fieldName)
			{
				string name;
				if ((name = fieldName) != null)
				{
					if (name == "Namespace" || name == "System" || name == "Name")
					{
						return ColumnSortOrder.Ascending;
					}
				}
				
				return ColumnSortOrder.Descending;
			}
			
			/// <summary>
			/// Builds a readable sentence from the active column filters in a fixed order:
			/// resource, graph, namespace, name. A leading % or * means "contains"; otherwise it
			/// means "begins with". A filter that is empty after removing that character adds
			/// nothing. Example: resource true, namespace "*Coll" and name "List" give: Only show
			/// unmanaged resources where Namespace/System contains "Coll" and Name/Resource begins
			/// with "List".
			/// </summary>
			public override string GetFilterText(DevExpress.XtraGrid.Views.Base.ViewFilter filter)
			{
				System.Text.StringBuilder text = new System.Text.StringBuilder();
				DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo info = filter[Owner.resourceColumn];
				if (info != null && info.Filter.Value is bool)
				{
					if ((bool)info.Filter.Value)
					{
						text.Append("Only show unmanaged resources");
					}
					else
					{
						text.Append("Only show managed types");
					}
				}
				
				info = filter[Owner.graphColumn];
				if (info != null && info.Filter.Value is bool)
				{
					// "Only show items" is only needed when the resource filter did not already
					// start the sentence.
					if (text.Length == 0)
					{
						text.Append("Only show items");
					}
					
					if ((bool)info.Filter.Value)
					{
						text.Append(" included in graph");
					}
					else
					{
						text.Append(" not included in graph");
					}
				}
				
				// Tracks whether the namespace clause was written, so the name clause can join it
				// with " and " instead of opening with " where ".
				bool hasNamespaceFilter = false;
				info = filter[Owner.namespaceColumn];
				if (info != null && info.Filter.Value is string)
				{
					string namespaceFilter = (string)info.Filter.Value;
					if (namespaceFilter.Length > 0)
					{
						bool contains = false;
						if (namespaceFilter[0] == '%' || namespaceFilter[0] == '*')
						{
							namespaceFilter = namespaceFilter.Substring(1);
							contains = true;
						}
						
						if (namespaceFilter.Length > 0)
						{
							hasNamespaceFilter = true;
							if (text.Length == 0)
							{
								text.Append("Only show items");
							}
							
							if (contains)
							{
								text.Append(" where Namespace/System contains \"" + namespaceFilter + "\"");
							}
							else
							{
								text.Append(" where Namespace/System begins with \"" + namespaceFilter + "\"");
							}
						}
					}
				}
				
				info = filter[Owner.nameColumn];
				if (info != null && info.Filter.Value is string)
				{
					string nameFilter = (string)info.Filter.Value;
					if (nameFilter.Length > 0)
					{
						bool contains = false;
						if (nameFilter[0] == '%' || nameFilter[0] == '*')
						{
							nameFilter = nameFilter.Substring(1);
							contains = true;
						}
						
						if (nameFilter.Length > 0)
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
								text.Append("Name/Resource contains \"" + nameFilter + "\"");
							}
							else
							{
								text.Append("Name/Resource begins with \"" + nameFilter + "\"");
							}
						}
					}
				}
				
				return text.ToString();
			}
			
			/// <summary>
			/// Fixed captions for the known fields. Any other field name is passed to
			/// NumberFormatter.Y together with the panel's e flag.
			/// </summary>
			public override string GetColumnCaption(string fieldName)
			{
				string name = fieldName;
				switch (name)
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
						return NumberFormatter.Y(fieldName, false, false, Owner.e);
				}
			}
			
			/// <summary>
			/// The graph column gets a longer check-box caption. All other fields reuse the column
			/// caption.
			/// </summary>
			public override string GetCheckCaption(string fieldName)
			{
				string original = fieldName;
				string name = original;
				if (original != null)
				{
					if (name == "Collect")
					{
						return "Include in graph";
					}
				}
				
				return GetColumnCaption(fieldName);
			}
			
			/// <summary>
			/// For the table, tree-list and graph items, the name depends on whether instance
			/// tracking is ObjectId. The tracking setting comes from Owner.Y when it is not null,
			/// otherwise from the default settings reached through Owner.F.t. The timeline item has
			/// a fixed name, and any other item uses the base name.
			/// </summary>
			public override string GetViewItemName(InstanceItem item)
			{
				InstanceItem current = item;
				switch (current)
				{
					case InstanceItem.Table:
					case InstanceItem.TreeList:
					case InstanceItem.Graph:
						InstanceTracking tracking;
						if (Owner.Y != null)
						{
							tracking = Owner.Y.InstanceTracking;
						}
						else
						{
							tracking = Owner.F.t.DefaultSettings.InstanceTracking;
						}
						
						if (tracking == InstanceTracking.ObjectId)
						{
							return "RealTimeStandard";
						}
						else
						{
							return "RealTimeStandard_NoTracking";
						}
					
					case InstanceItem.Timeline:
						return "RealTimeDispose";
					
					default:
						return base.GetViewItemName(item);
				}
			}
			
			public override void ResetCursor()
			{
				base.ResetCursor();
			}
			
			public override System.Windows.Forms.Cursor Cursor
			{
				get
				{
					return base.Cursor;
				}
				set
				{
					base.Cursor = value;
				}
			}
		}
		
		private sealed class ClassGridView : ClassGridViewBase
		{
			public override void ResetCursor()
			{
				base.ResetCursor();
			}
		}
		
		/// <summary>
		/// Order matters here. The designer controls must exist before Owner is set, before
		/// ChartHost subscribes to commentsLabel, and before the extra labels are cloned from their
		/// templates. The series arrays must be built after those clones exist.
		/// </summary>
		public RealTimeMonitorPanel()
		{
			this.InitializeComponent();
			
			classGrid.Owner = this;
			
			dataSource = new RealTimeDataSource(this);
			chartHost = new ChartHost(this);
			
			// Registers the panel as a command listener on the plot control so UpdateCommand and
			// ProcessCommand receive the plot's commands. Then it configures the plot with a time
			// X axis, real-time view mode and line display.
			plotControl.mP().gJ(Cultures.o);
			GaltaVan.UI.UICommandManager.AddDocCommandListener((Control)plotControl, this);
			
			plotControl.ne().K(q.PlotXAxisType.Time);
			plotControl.mT(q.PlotViewMode.RealTime);
			plotControl.oq(q.PlotDisplayMode.ShowLines);
			
			plotControl.Wo(new q.PlotCommandDelegate(this.OnPlotCommand));
			
			// The disposed and undisposed controls take the exact bounds and tab order of the
			// total-bytes and live-bytes controls and start hidden. Each pair shares one spot, and
			// SeriesItem.Visible decides which of the two shows.
			disposedInstancesLabel = CreateColorLabel(totalBytesLabel, "Disposed instances*:");
			disposedInstancesValueLabel = CreateValueLabel(totalBytesValueLabel);
			undisposedInstancesLabel = CreateColorLabel(liveBytesLabel, "Undisposed instances*:");
			undisposedInstancesValueLabel = CreateValueLabel(liveBytesValueLabel);
			disposedInstancesCheckEdit = CreateCheckEdit(totalBytesCheckEdit, "Disposed instances*");
			undisposedInstancesCheckEdit = CreateCheckEdit(liveBytesCheckEdit, "Undisposed instances*");
			
			this.typeSeries = new SeriesItem[] {
					new SeriesItem(this.totalInstancesLabel, this.totalInstancesValueLabel),
					new SeriesItem(this.liveInstancesLabel, this.liveInstancesValueLabel),
					new SeriesItem(this.totalBytesLabel, this.totalBytesValueLabel),
					new SeriesItem(this.liveBytesLabel, this.liveBytesValueLabel),
					new SeriesItem(this.disposedInstancesLabel, this.disposedInstancesValueLabel),
					new SeriesItem(this.undisposedInstancesLabel, this.undisposedInstancesValueLabel),
					null,
					new SeriesItem(this.allocsPerSecLabel, this.allocsPerSecValueLabel),
					new SeriesItem(this.bytesPerSecLabel, this.bytesPerSecValueLabel),
					new SeriesItem(this.gen0Label, this.gen0ValueLabel),
					new SeriesItem(this.gen1Label, this.gen1ValueLabel),
					new SeriesItem(this.gen2Label, this.gen2ValueLabel),
					new SeriesItem(this.rootReferencesLabel, this.rootReferencesValueLabel),
					new SeriesItem(this.nonNullRootReferencesLabel, this.nonNullRootReferencesValueLabel),
					new SeriesItem(this.instanceReferencesLabel, this.instanceReferencesValueLabel),
					new SeriesItem(this.bytesMovedLabel, this.bytesMovedValueLabel)};
			this.resourceSeries = new SeriesItem[] {
					new SeriesItem(this.resourceTotalInstancesLabel, this.resourceTotalInstancesValueLabel),
					null,
					new SeriesItem(this.resourceTotalBytesLabel, this.resourceTotalBytesValueLabel),
					null,
					null,
					null,
					null,
					new SeriesItem(this.resourceAllocsPerSecLabel, this.resourceAllocsPerSecValueLabel),
					new SeriesItem(this.resourceBytesPerSecLabel, this.resourceBytesPerSecValueLabel)};
			this.checkSeries = new SeriesItem[] {
					new SeriesItem(this.totalInstancesCheckEdit),
					new SeriesItem(this.liveInstancesCheckEdit),
					new SeriesItem(this.totalBytesCheckEdit),
					new SeriesItem(this.liveBytesCheckEdit),
					new SeriesItem(this.disposedInstancesCheckEdit),
					new SeriesItem(this.undisposedInstancesCheckEdit),
					null,
					new SeriesItem(this.allocsPerSecCheckEdit),
					new SeriesItem(this.bytesPerSecCheckEdit)};
			this.checkEdits = new DevExpress.XtraEditors.CheckEdit[] {
					this.totalInstancesCheckEdit,
					this.liveInstancesCheckEdit,
					this.totalBytesCheckEdit,
					this.liveBytesCheckEdit,
					this.allocsPerSecCheckEdit,
					this.bytesPerSecCheckEdit,
					disposedInstancesCheckEdit,
					undisposedInstancesCheckEdit};
			
			// While the panel still has no parent, UpdateFonts does nothing. OnParentChanged runs
			// it again once the panel is placed.
			UpdateFonts();
			
			q.PlotFormatter formatter;
			formatter = new q.PlotFormatter(plotControl.mK(), plotControl, false);
			formatter.A(q.PlotScaleMode.Auto);
			formatter.J("#,0");
			plotControl.om(formatter, true);
			
			// Clears the "123,123,123" placeholder text that the designer puts in every value
			// label. UpdateResourceMode then sets the captions and statistics tabs for the current
			// mode.
			ClearValues();
			UpdateResourceMode();
		}
		
		/// <summary>
		/// The context must be an InstanceWrapper, because the cast fails otherwise. The stored UY
		/// is read later by OnLoad, UpdateCommand and ProcessCommand, so this needs to run before
		/// the panel loads. Once the context is in place, the grid is attached to its view.
		/// </summary>
		void IRealTimeHost.QN(IRealTimeContext context)
		{
			base.QN(((InstanceWrapper)context).f);
			this.UY = context;
			
			classGrid.Mt(classGridView, base.G, null, LayoutMode.Left);
		}
		
		IGridDataSource IRealTimeHost.GridDataSource { get { return dataSource; } }
		IPlotHost IRealTimeHost.PlotHost { get { return chartHost; } }
		private readonly RealTimeDataSource dataSource;
		private readonly ChartHost chartHost;
		
		/// <summary>
		/// Builds the plot's command bar: three view-mode commands, a separator and two real-time
		/// toggles. The large or small image set is chosen from the profile settings.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
		    base.OnLoad(e);
		
			GaltaVan.UI.CommandData[] commands =
				new GaltaVan.UI.CommandData[] {
					GaltaVan.UI.UICommandManager.getCommandData(q.ProfilerCommands.v),
					GaltaVan.UI.UICommandManager.getCommandData(q.ProfilerCommands.n),
					GaltaVan.UI.UICommandManager.getCommandData(q.ProfilerCommands.Y),
					GaltaVan.UI.UICommandManager.getCommandData(GaltaVan.UI.UICommand.SEPARATOR),
					GaltaVan.UI.UICommandManager.getCommandData(RealTimeCommands.F),
					GaltaVan.UI.UICommandManager.getCommandData(RealTimeCommands.d)
					};
			
			DevExpress.Utils.ImageCollection images = smallCommandImages;
			
			ProfileSettings settings = ((InstanceWrapper)UY).f.t;
			
			bool useLargeIcons = settings.LW().UseLargeIcons;
			
			// Large icons also swap the statistics tabs to the large image list, so command and
			// tab icon sizes match.
			if (useLargeIcons)
			{
				images = largeCommandImages;
				statsTabControl.Images = this.largeTabImages;
			}
			
			// Images 0 to 4 map to commands 0, 1, 2, 4 and 5. Index 3 is the separator and gets no
			// image, so adding a command means renumbering these lines.
			commands[0].SmallImage = images.Images[0];
			commands[1].SmallImage = images.Images[1];

			commands[2].SmallImage = images.Images[2];

			commands[4].SmallImage = images.Images[3];
			commands[5].SmallImage = images.Images[4];
									
			GaltaVan.UI.UICommandManager.GetCommandUIBuilder(this).AddControlBar(
				this.plotPanel,
				new GaltaVan.UI.StaticCommandSet(commands),
				null);
		}
		
		/// <summary>
		/// Copies bounds, color and tab index from the template and adds the new label to the same
		/// parent, hidden. Its n event is wired like the designer labels, so it raises
		/// SeriesChanged.
		/// </summary>
		private ColorLabel CreateColorLabel(ColorLabel template, string text)
		{
			ColorLabel label = new ColorLabel();
			label.Bounds = template.Bounds;
			label.R = template.R;
			label.Text = text;
			label.Visible = false;
			label.TabIndex = template.TabIndex;
			label.n += new System.EventHandler(this.OnSeriesLabelChanged);
			template.Parent.Controls.Add(label);
			return label;
		}
		
		private System.Windows.Forms.Label CreateValueLabel(System.Windows.Forms.Label template)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Bounds = template.Bounds;
			label.Visible = false;
			label.TabIndex = template.TabIndex;
			label.TextAlign = template.TextAlign;
			label.FlatStyle = template.FlatStyle;
			template.Parent.Controls.Add(label);
			return label;
		}
		
		/// <summary>
		/// Like CreateColorLabel, but for a check box. It also copies the anchor so it moves with
		/// its template when the panel resizes, and its CheckedChanged raises CheckChanged.
		/// </summary>
		private DevExpress.XtraEditors.CheckEdit CreateCheckEdit(DevExpress.XtraEditors.CheckEdit template, string text)
		{
			DevExpress.XtraEditors.CheckEdit checkEdit = new DevExpress.XtraEditors.CheckEdit();
			checkEdit.Bounds = template.Bounds;
			checkEdit.Anchor = template.Anchor;
			checkEdit.Text = text;
			checkEdit.Visible = false;
			checkEdit.TabIndex = template.TabIndex;
			checkEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			template.Parent.Controls.Add(checkEdit);
			return checkEdit;
		}
		
		/// <summary>
		/// Pushes the panel's font into the plot and the hint label, with the hint label in bold.
		/// Nothing changes while Parent is null.
		/// </summary>
		private void UpdateFonts()
		{
			if (this.Parent != null)
			{
				plotControl.Hz(this.Font);
				plotControl.HK(this.Font);

				plotFont = new GaltaVan.UI.FontDescr(this.Font);
				this.selectionHintLabel.Appearance.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
			}
		}
		
		/// <summary>
		/// When e is true, the captions mention resources and both statistics tabs are shown.
		/// Otherwise only the type tab remains. Clearing before AddRange keeps the type tab first
		/// and avoids adding a page twice.
		/// </summary>
		private void UpdateResourceMode()
		{
			if (e)
			{
				selectionHintLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
				classesPage.Text = "Types/Resources";
				namespaceColumn.Caption = "Namespace/System";
				nameColumn.Caption = "Name/Resource";
				statsTabControl.TabPages.Clear();
				statsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {typeStatsPage, resourceStatsPage});
			} else {
				selectionHintLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
				classesPage.Text = "Types";
				namespaceColumn.Caption = "Namespace";
				nameColumn.Caption = "Name";
				statsTabControl.TabPages.Clear();
				statsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {typeStatsPage});
			}
		}
		
		
		protected override void OnParentFontChanged(System.EventArgs e)
		{
			base.OnParentFontChanged(e);
			this.UpdateFonts();
		}
		
		protected override void OnParentChanged(System.EventArgs e)
		{
		    base.OnParentChanged(e);

		    this.UpdateFonts();
		}
		
		protected override void OnRealTimeModeChanged(System.EventArgs e)
		{
			base.OnRealTimeModeChanged(e);
			this.UpdateResourceMode();
		}
		
		protected override void OnRealTimeModeReset(System.EventArgs e)
		{
			base.OnRealTimeModeReset(e);
			this.UpdateResourceMode();
		}
		
		public void RefreshView()
		{
		}
		
		/// <summary>
		/// Blanks every value label on both statistics pages, including the two created in the
		/// constructor.
		/// </summary>
		private void ClearValues()
		{
			this.totalInstancesValueLabel.Text = "";
			this.totalBytesValueLabel.Text = "";
			this.allocsPerSecValueLabel.Text = "";
			this.bytesPerSecValueLabel.Text = "";
			this.liveInstancesValueLabel.Text = "";
			this.liveBytesValueLabel.Text = "";
			this.gen0ValueLabel.Text = "";
			this.gen1ValueLabel.Text = "";
			this.gen2ValueLabel.Text = "";
			this.bytesMovedValueLabel.Text = "";
			this.rootReferencesValueLabel.Text = "";
			this.nonNullRootReferencesValueLabel.Text = "";
			this.instanceReferencesValueLabel.Text = "";
			this.disposedInstancesValueLabel.Text = "";
			this.undisposedInstancesValueLabel.Text = "";
			this.resourceTotalInstancesValueLabel.Text = "";
			this.resourceTotalBytesValueLabel.Text = "";
			this.resourceAllocsPerSecValueLabel.Text = "";
			this.resourceBytesPerSecValueLabel.Text = "";
		}
		
		/// <summary>
		/// Fills only the four resource labels. base.G.MZ() picks which of two sets of snapshot
		/// fields to read. A missing value leaves its label empty. Present values are formatted
		/// "N0" with Cultures.o, so 1234567.6 shows as 1,234,568 wherever that culture groups
		/// digits with commas.
		/// </summary>
		public void ShowSnapshot(RealTimeSnapshot snapshot)
		{
			RealTimeSnapshot current = snapshot;
			bool useAlternate = base.G.MZ();
			int? totalInstances = (useAlternate ? current.c : current.T);
			
			if (totalInstances.HasValue)
			{
				this.resourceTotalInstancesValueLabel.Text = totalInstances.Value.ToString("N0", Cultures.o);
			}
			else
			{
				this.resourceTotalInstancesValueLabel.Text = "";
			}
			
			long? totalBytes = (useAlternate ? current.k : current.n);
			if (totalBytes.HasValue)
			{
				this.resourceTotalBytesValueLabel.Text = (totalBytes).Value.ToString("N0", Cultures.o);
			}
			else
			{
				this.resourceTotalBytesValueLabel.Text = "";
			}
			
			double? allocsPerSec = (useAlternate ? current.h : current.F);

			if (allocsPerSec.HasValue)
			{
				this.resourceAllocsPerSecValueLabel.Text = allocsPerSec.Value.ToString("N0", Cultures.o);
			}
			else
			{
				this.resourceAllocsPerSecValueLabel.Text = "";
			}
			
			double? bytesPerSec = (useAlternate ? current.D : current.K);

			if (bytesPerSec.HasValue)
			{
				this.resourceBytesPerSecValueLabel.Text = bytesPerSec.Value.ToString("N0", Cultures.o);
			}
			else
			{
				this.resourceBytesPerSecValueLabel.Text = "";
			}
		}
		
		/// <summary>
		/// Wired to each series label's n event; every label change becomes a SeriesChanged on the
		/// chart host.
		/// </summary>
		private void OnSeriesLabelChanged(object sender, System.EventArgs e)
		{
			chartHost.RaiseSeriesChanged();
		}
		
		/// <summary>
		/// Shared by all series check boxes and legend labels; each change becomes one CheckChanged
		/// on the chart host.
		/// </summary>
		private void OnSeriesCheckChanged(object sender, System.EventArgs e)
		{
			chartHost.RaiseCheckChanged();
		}
		
		/// <summary>
		/// resourceStatsPage and selectionHintLabel are disposed explicitly. UpdateResourceMode and
		/// LegendInPanel can detach them from the control tree, and then disposing the panel's
		/// children would not reach them.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				this.resourceStatsPage.Dispose();
				this.selectionHintLabel.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer-generated layout. Every value label starts with placeholder digits that
		/// ClearValues wipes. resourceStatsPage and selectionHintLabel start attached, but later
		/// code may remove them. The plot's Click and the graph check editor's EditValueChanged are
		/// wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeMonitorPanel));
			this.mainTabControl = new DevExpress.XtraTab.XtraTabControl();
			this.graphPage = new DevExpress.XtraTab.XtraTabPage();
			this.graphPanel = new System.Windows.Forms.Panel();
			this.statsTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.smallTabImages = new DevExpress.Utils.ImageCollection(this.components);
			this.typeStatsPage = new DevExpress.XtraTab.XtraTabPage();
			this.totalInstancesValueLabel = new System.Windows.Forms.Label();
			this.instanceReferencesLabel = new ColorLabel();
			this.instanceReferencesValueLabel = new System.Windows.Forms.Label();
			this.nonNullRootReferencesLabel = new ColorLabel();
			this.nonNullRootReferencesValueLabel = new System.Windows.Forms.Label();
			this.rootReferencesLabel = new ColorLabel();
			this.rootReferencesValueLabel = new System.Windows.Forms.Label();
			this.bytesMovedLabel = new ColorLabel();
			this.bytesMovedValueLabel = new System.Windows.Forms.Label();
			this.gen2Label = new ColorLabel();
			this.gen2ValueLabel = new System.Windows.Forms.Label();
			this.gen1Label = new ColorLabel();
			this.gen1ValueLabel = new System.Windows.Forms.Label();
			this.gen0Label = new ColorLabel();
			this.gen0ValueLabel = new System.Windows.Forms.Label();
			this.bytesPerSecLabel = new ColorLabel();
			this.bytesPerSecValueLabel = new System.Windows.Forms.Label();
			this.allocsPerSecLabel = new ColorLabel();
			this.allocsPerSecValueLabel = new System.Windows.Forms.Label();
			this.liveBytesLabel = new ColorLabel();
			this.liveBytesValueLabel = new System.Windows.Forms.Label();
			this.totalBytesLabel = new ColorLabel();
			this.liveInstancesValueLabel = new System.Windows.Forms.Label();
			this.totalBytesValueLabel = new System.Windows.Forms.Label();
			this.totalInstancesLabel = new ColorLabel();
			this.liveInstancesLabel = new ColorLabel();
			this.resourceStatsPage = new DevExpress.XtraTab.XtraTabPage();
			this.resourceTotalBytesLabel = new ColorLabel();
			this.resourceAllocsPerSecLabel = new ColorLabel();
			this.resourceBytesPerSecLabel = new ColorLabel();
			this.resourceTotalInstancesLabel = new ColorLabel();
			this.resourceAllocsPerSecValueLabel = new System.Windows.Forms.Label();
			this.resourceTotalBytesValueLabel = new System.Windows.Forms.Label();
			this.resourceTotalInstancesValueLabel = new System.Windows.Forms.Label();
			this.resourceBytesPerSecValueLabel = new System.Windows.Forms.Label();
			this.plotPanel = new System.Windows.Forms.Panel();
			this.plotControl = new q.PlotControl();
			this.legendPanel = new System.Windows.Forms.Panel();
			this.selectionHintLabel = new DevExpress.XtraEditors.LabelControl();
			this.liveBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.liveInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.bytesPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.totalBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.allocsPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.totalInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.separatorGroupBox = new System.Windows.Forms.GroupBox();
			this.separatorLabel = new System.Windows.Forms.Label();
			this.commentsLabel = new ColorLabel();
			this.footnoteLabel = new System.Windows.Forms.Label();
			this.classesPage = new DevExpress.XtraTab.XtraTabPage();
			this.gridPanel = new System.Windows.Forms.Panel();
			this.classGrid = new RealTimeMonitorPanel.ClassGridControl();
			this.classGridView = new RealTimeMonitorPanel.ClassGridView();
			this.resourceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.resourceCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.graphColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.graphCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.namespaceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.nameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.totalInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.liveInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.totalBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.liveBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.allocsPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.bytesPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.disposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.undisposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.legendLayout = new GaltaVan.UI.Layouts.FlowLayout();
			this.smallCommandImages = new DevExpress.Utils.ImageCollection(this.components);
			this.largeCommandImages = new DevExpress.Utils.ImageCollection(this.components);
			this.largeTabImages = new DevExpress.Utils.ImageCollection(this.components);
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
			this.mainTabControl.SuspendLayout();
			this.graphPage.SuspendLayout();
			this.graphPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statsTabControl)).BeginInit();
			this.statsTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.smallTabImages)).BeginInit();
			this.typeStatsPage.SuspendLayout();
			this.resourceStatsPage.SuspendLayout();
			this.plotPanel.SuspendLayout();
			this.legendPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).BeginInit();
			this.classesPage.SuspendLayout();
			this.gridPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.classGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.classGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.resourceCheckEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.graphCheckEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.smallCommandImages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.largeCommandImages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.largeTabImages)).BeginInit();
			this.SuspendLayout();
			// 
			// mainTabControl
			// 
			this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTabControl.Location = new System.Drawing.Point(0, 0);
			this.mainTabControl.Name = "fE";
			this.mainTabControl.SelectedTabPage = this.graphPage;
			this.mainTabControl.Size = new System.Drawing.Size(874, 388);
			this.mainTabControl.TabIndex = 0;
			this.mainTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
				this.graphPage,
				this.classesPage});
			// 
			// graphPage
			// 
			this.graphPage.Controls.Add(this.graphPanel);
			this.graphPage.Name = "fz";
			this.graphPage.Size = new System.Drawing.Size(866, 360);
			this.graphPage.Text = "Graph and statistics";
			// 
			// graphPanel
			// 
			this.graphPanel.Controls.Add(this.statsTabControl);
			this.graphPanel.Controls.Add(this.plotPanel);
			this.graphPanel.Controls.Add(this.legendPanel);
			this.graphPanel.Controls.Add(this.liveBytesCheckEdit);
			this.graphPanel.Controls.Add(this.liveInstancesCheckEdit);
			this.graphPanel.Controls.Add(this.bytesPerSecCheckEdit);
			this.graphPanel.Controls.Add(this.totalBytesCheckEdit);
			this.graphPanel.Controls.Add(this.allocsPerSecCheckEdit);
			this.graphPanel.Controls.Add(this.totalInstancesCheckEdit);
			this.graphPanel.Controls.Add(this.separatorGroupBox);
			this.graphPanel.Controls.Add(this.separatorLabel);
			this.graphPanel.Controls.Add(this.commentsLabel);
			this.graphPanel.Controls.Add(this.footnoteLabel);
			this.graphPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphPanel.Location = new System.Drawing.Point(0, 0);
			this.graphPanel.Name = "fr";
			this.graphPanel.Size = new System.Drawing.Size(866, 360);
			this.graphPanel.TabIndex = 40;
			// 
			// statsTabControl
			// 
			this.statsTabControl.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.statsTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.statsTabControl.Appearance.Options.UseBackColor = true;
			this.statsTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
			this.statsTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
			this.statsTabControl.Images = this.smallTabImages;
			this.statsTabControl.Location = new System.Drawing.Point(578, 6);
			this.statsTabControl.Name = "Um";
			this.statsTabControl.SelectedTabPage = this.typeStatsPage;
			this.statsTabControl.Size = new System.Drawing.Size(286, 310);
			this.statsTabControl.TabIndex = 41;
			this.statsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
				this.typeStatsPage,
				this.resourceStatsPage});
            // 
            // smallTabImages
            // 
            this.smallTabImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Uv.ImageStream")));
            this.smallTabImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
			// 
			// typeStatsPage
			// 
			this.typeStatsPage.Controls.Add(this.totalInstancesValueLabel);
			this.typeStatsPage.Controls.Add(this.instanceReferencesLabel);
			this.typeStatsPage.Controls.Add(this.instanceReferencesValueLabel);
			this.typeStatsPage.Controls.Add(this.nonNullRootReferencesLabel);
			this.typeStatsPage.Controls.Add(this.nonNullRootReferencesValueLabel);
			this.typeStatsPage.Controls.Add(this.rootReferencesLabel);
			this.typeStatsPage.Controls.Add(this.rootReferencesValueLabel);
			this.typeStatsPage.Controls.Add(this.bytesMovedLabel);
			this.typeStatsPage.Controls.Add(this.bytesMovedValueLabel);
			this.typeStatsPage.Controls.Add(this.gen2Label);
			this.typeStatsPage.Controls.Add(this.gen2ValueLabel);
			this.typeStatsPage.Controls.Add(this.gen1Label);
			this.typeStatsPage.Controls.Add(this.gen1ValueLabel);
			this.typeStatsPage.Controls.Add(this.gen0Label);
			this.typeStatsPage.Controls.Add(this.gen0ValueLabel);
			this.typeStatsPage.Controls.Add(this.bytesPerSecLabel);
			this.typeStatsPage.Controls.Add(this.bytesPerSecValueLabel);
			this.typeStatsPage.Controls.Add(this.allocsPerSecLabel);
			this.typeStatsPage.Controls.Add(this.allocsPerSecValueLabel);
			this.typeStatsPage.Controls.Add(this.liveBytesLabel);
			this.typeStatsPage.Controls.Add(this.liveBytesValueLabel);
			this.typeStatsPage.Controls.Add(this.totalBytesLabel);
			this.typeStatsPage.Controls.Add(this.liveInstancesValueLabel);
			this.typeStatsPage.Controls.Add(this.totalBytesValueLabel);
			this.typeStatsPage.Controls.Add(this.totalInstancesLabel);
			this.typeStatsPage.Controls.Add(this.liveInstancesLabel);
			this.typeStatsPage.ImageIndex = 0;
			this.typeStatsPage.Name = "fp";
			this.typeStatsPage.Size = new System.Drawing.Size(251, 302);
			// 
			// totalInstancesValueLabel
			// 
			this.totalInstancesValueLabel.Location = new System.Drawing.Point(160, 8);
			this.totalInstancesValueLabel.Name = "HH";
			this.totalInstancesValueLabel.Size = new System.Drawing.Size(82, 16);
			this.totalInstancesValueLabel.TabIndex = 1;
			this.totalInstancesValueLabel.Text = "123,123,123";
			this.totalInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// instanceReferencesLabel
			// 
			this.instanceReferencesLabel.H = false;
			this.instanceReferencesLabel.S = new System.Drawing.Color[] {
				Color.YellowGreen};
			this.instanceReferencesLabel.Location = new System.Drawing.Point(8, 218);
			this.instanceReferencesLabel.Name = "Hr";
			this.instanceReferencesLabel.Size = new System.Drawing.Size(148, 18);
			this.instanceReferencesLabel.TabIndex = 22;
			this.instanceReferencesLabel.Text = "Instance references*:";
			this.instanceReferencesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// instanceReferencesValueLabel
			// 
			this.instanceReferencesValueLabel.Location = new System.Drawing.Point(161, 220);
			this.instanceReferencesValueLabel.Name = "HJ";
			this.instanceReferencesValueLabel.Size = new System.Drawing.Size(81, 16);
			this.instanceReferencesValueLabel.TabIndex = 23;
			this.instanceReferencesValueLabel.Text = "123,123,123";
			this.instanceReferencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nonNullRootReferencesLabel
			// 
			this.nonNullRootReferencesLabel.H = false;
			this.nonNullRootReferencesLabel.S = new System.Drawing.Color[] {
				Color.OliveDrab};
			this.nonNullRootReferencesLabel.Location = new System.Drawing.Point(8, 200);
			this.nonNullRootReferencesLabel.Name = "HS";
			this.nonNullRootReferencesLabel.Size = new System.Drawing.Size(170, 18);
			this.nonNullRootReferencesLabel.TabIndex = 20;
			this.nonNullRootReferencesLabel.Text = "Non-null root references*:";
			this.nonNullRootReferencesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// nonNullRootReferencesValueLabel
			// 
			this.nonNullRootReferencesValueLabel.Location = new System.Drawing.Point(171, 202);
			this.nonNullRootReferencesValueLabel.Name = "HU";
			this.nonNullRootReferencesValueLabel.Size = new System.Drawing.Size(71, 16);
			this.nonNullRootReferencesValueLabel.TabIndex = 21;
			this.nonNullRootReferencesValueLabel.Text = "123,123,123";
			this.nonNullRootReferencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rootReferencesLabel
			// 
			this.rootReferencesLabel.H = false;
			this.rootReferencesLabel.S = new System.Drawing.Color[] {
				Color.Olive};
			this.rootReferencesLabel.Location = new System.Drawing.Point(8, 182);
			this.rootReferencesLabel.Name = "HG";
			this.rootReferencesLabel.Size = new System.Drawing.Size(130, 18);
			this.rootReferencesLabel.TabIndex = 18;
			this.rootReferencesLabel.Text = "Root references*:";
			this.rootReferencesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// rootReferencesValueLabel
			// 
			this.rootReferencesValueLabel.Location = new System.Drawing.Point(174, 184);
			this.rootReferencesValueLabel.Name = "Hf";
			this.rootReferencesValueLabel.Size = new System.Drawing.Size(68, 16);
			this.rootReferencesValueLabel.TabIndex = 19;
			this.rootReferencesValueLabel.Text = "123,123,123";
			this.rootReferencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// bytesMovedLabel
			// 
			this.bytesMovedLabel.H = false;
			this.bytesMovedLabel.S = new System.Drawing.Color[] {
				Color.PaleVioletRed};
			this.bytesMovedLabel.Location = new System.Drawing.Point(8, 240);
			this.bytesMovedLabel.Name = "HK";
			this.bytesMovedLabel.Size = new System.Drawing.Size(120, 18);
			this.bytesMovedLabel.TabIndex = 24;
			this.bytesMovedLabel.Text = "Bytes moved*:";
			this.bytesMovedLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// bytesMovedValueLabel
			// 
			this.bytesMovedValueLabel.Location = new System.Drawing.Point(134, 242);
			this.bytesMovedValueLabel.Name = "B";
			this.bytesMovedValueLabel.Size = new System.Drawing.Size(108, 16);
			this.bytesMovedValueLabel.TabIndex = 25;
			this.bytesMovedValueLabel.Text = "123,123,123";
			this.bytesMovedValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// gen2Label
			// 
			this.gen2Label.H = false;
			this.gen2Label.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 192, 255)};
			this.gen2Label.Location = new System.Drawing.Point(8, 160);
			this.gen2Label.Name = "HI";
			this.gen2Label.Size = new System.Drawing.Size(114, 18);
			this.gen2Label.TabIndex = 16;
			this.gen2Label.Text = "Gen #2 GCs*:";
			this.gen2Label.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// gen2ValueLabel
			// 
			this.gen2ValueLabel.Location = new System.Drawing.Point(174, 162);
			this.gen2ValueLabel.Name = "t";
			this.gen2ValueLabel.Size = new System.Drawing.Size(68, 16);
			this.gen2ValueLabel.TabIndex = 17;
			this.gen2ValueLabel.Text = "123,123,123";
			this.gen2ValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// gen1Label
			// 
			this.gen1Label.H = false;
			this.gen1Label.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 128, 255)};
			this.gen1Label.Location = new System.Drawing.Point(8, 142);
			this.gen1Label.Name = "HA";
			this.gen1Label.Size = new System.Drawing.Size(114, 18);
			this.gen1Label.TabIndex = 14;
			this.gen1Label.Text = "Gen #1 GCs*:";
			this.gen1Label.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// gen1ValueLabel
			// 
			this.gen1ValueLabel.Location = new System.Drawing.Point(174, 144);
			this.gen1ValueLabel.Name = "d";
			this.gen1ValueLabel.Size = new System.Drawing.Size(68, 16);
			this.gen1ValueLabel.TabIndex = 15;
			this.gen1ValueLabel.Text = "123,123,123";
			this.gen1ValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// gen0Label
			// 
			this.gen0Label.H = false;
			this.gen0Label.S = new System.Drawing.Color[] {
				Color.Fuchsia};
			this.gen0Label.Location = new System.Drawing.Point(8, 124);
			this.gen0Label.Name = "Hv";
			this.gen0Label.Size = new System.Drawing.Size(114, 18);
			this.gen0Label.TabIndex = 12;
			this.gen0Label.Text = "Gen #0 GCs*:";
			this.gen0Label.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// gen0ValueLabel
			// 
			this.gen0ValueLabel.Location = new System.Drawing.Point(174, 126);
			this.gen0ValueLabel.Name = "o";
			this.gen0ValueLabel.Size = new System.Drawing.Size(68, 16);
			this.gen0ValueLabel.TabIndex = 13;
			this.gen0ValueLabel.Text = "123,123,123";
			this.gen0ValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// bytesPerSecLabel
			// 
			this.bytesPerSecLabel.H = false;
			this.bytesPerSecLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(128, 255, 128)};
			this.bytesPerSecLabel.Location = new System.Drawing.Point(8, 102);
			this.bytesPerSecLabel.Name = "HQ";
			this.bytesPerSecLabel.Size = new System.Drawing.Size(96, 18);
			this.bytesPerSecLabel.TabIndex = 10;
			this.bytesPerSecLabel.Text = "Bytes/sec:";
			this.bytesPerSecLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// bytesPerSecValueLabel
			// 
			this.bytesPerSecValueLabel.Location = new System.Drawing.Point(174, 104);
			this.bytesPerSecValueLabel.Name = "p";
			this.bytesPerSecValueLabel.Size = new System.Drawing.Size(68, 16);
			this.bytesPerSecValueLabel.TabIndex = 11;
			this.bytesPerSecValueLabel.Text = "123,123,123";
			this.bytesPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// allocsPerSecLabel
			// 
			this.allocsPerSecLabel.H = false;
			this.allocsPerSecLabel.S = new System.Drawing.Color[] {
				Color.Lime};
			this.allocsPerSecLabel.Location = new System.Drawing.Point(8, 84);
			this.allocsPerSecLabel.Name = "HW";
			this.allocsPerSecLabel.Size = new System.Drawing.Size(98, 18);
			this.allocsPerSecLabel.TabIndex = 8;
			this.allocsPerSecLabel.Text = "Allocs/sec:";
			this.allocsPerSecLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// allocsPerSecValueLabel
			// 
			this.allocsPerSecValueLabel.Location = new System.Drawing.Point(174, 86);
			this.allocsPerSecValueLabel.Name = "x";
			this.allocsPerSecValueLabel.Size = new System.Drawing.Size(68, 16);
			this.allocsPerSecValueLabel.TabIndex = 9;
			this.allocsPerSecValueLabel.Text = "123,123,123";
			this.allocsPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// liveBytesLabel
			// 
			this.liveBytesLabel.H = false;
			this.liveBytesLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 192, 192)};
			this.liveBytesLabel.Location = new System.Drawing.Point(8, 60);
			this.liveBytesLabel.Name = "HY";
			this.liveBytesLabel.Size = new System.Drawing.Size(158, 18);
			this.liveBytesLabel.TabIndex = 6;
			this.liveBytesLabel.Text = "Live bytes*:";
			this.liveBytesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// liveBytesValueLabel
			// 
			this.liveBytesValueLabel.Location = new System.Drawing.Point(133, 62);
			this.liveBytesValueLabel.Name = "E";
			this.liveBytesValueLabel.Size = new System.Drawing.Size(109, 16);
			this.liveBytesValueLabel.TabIndex = 7;
			this.liveBytesValueLabel.Text = "123,123,123";
			this.liveBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesLabel
			// 
			this.totalBytesLabel.H = false;
			this.totalBytesLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 128, 128)};
			this.totalBytesLabel.Location = new System.Drawing.Point(8, 42);
			this.totalBytesLabel.Name = "HN";
			this.totalBytesLabel.Size = new System.Drawing.Size(148, 18);
			this.totalBytesLabel.TabIndex = 4;
			this.totalBytesLabel.Text = "Total bytes:";
			this.totalBytesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// liveInstancesValueLabel
			// 
			this.liveInstancesValueLabel.Location = new System.Drawing.Point(154, 26);
			this.liveInstancesValueLabel.Name = "Hm";
			this.liveInstancesValueLabel.Size = new System.Drawing.Size(88, 16);
			this.liveInstancesValueLabel.TabIndex = 3;
			this.liveInstancesValueLabel.Text = "123,123,123";
			this.liveInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesValueLabel
			// 
			this.totalBytesValueLabel.Location = new System.Drawing.Point(133, 44);
			this.totalBytesValueLabel.Name = "z";
			this.totalBytesValueLabel.Size = new System.Drawing.Size(109, 16);
			this.totalBytesValueLabel.TabIndex = 5;
			this.totalBytesValueLabel.Text = "123,123,123";
			this.totalBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalInstancesLabel
			// 
			this.totalInstancesLabel.H = false;
			this.totalInstancesLabel.S = new System.Drawing.Color[] {
				Color.Red};
			this.totalInstancesLabel.Location = new System.Drawing.Point(8, 6);
			this.totalInstancesLabel.Name = "Hc";
			this.totalInstancesLabel.Size = new System.Drawing.Size(122, 18);
			this.totalInstancesLabel.TabIndex = 0;
			this.totalInstancesLabel.Text = "Total instances:";
			this.totalInstancesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// liveInstancesLabel
			// 
			this.liveInstancesLabel.H = false;
			this.liveInstancesLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 96, 96)};
			this.liveInstancesLabel.Location = new System.Drawing.Point(8, 24);
			this.liveInstancesLabel.Name = "Hl";
			this.liveInstancesLabel.Size = new System.Drawing.Size(126, 18);
			this.liveInstancesLabel.TabIndex = 2;
			this.liveInstancesLabel.Text = "Live instances*:";
			this.liveInstancesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// resourceStatsPage
			// 
			this.resourceStatsPage.Controls.Add(this.resourceTotalBytesLabel);
			this.resourceStatsPage.Controls.Add(this.resourceAllocsPerSecLabel);
			this.resourceStatsPage.Controls.Add(this.resourceBytesPerSecLabel);
			this.resourceStatsPage.Controls.Add(this.resourceTotalInstancesLabel);
			this.resourceStatsPage.Controls.Add(this.resourceAllocsPerSecValueLabel);
			this.resourceStatsPage.Controls.Add(this.resourceTotalBytesValueLabel);
			this.resourceStatsPage.Controls.Add(this.resourceTotalInstancesValueLabel);
			this.resourceStatsPage.Controls.Add(this.resourceBytesPerSecValueLabel);
			this.resourceStatsPage.ImageIndex = 1;
			this.resourceStatsPage.Name = "fx";
			this.resourceStatsPage.Size = new System.Drawing.Size(251, 302);
			// 
			// resourceTotalBytesLabel
			// 
			this.resourceTotalBytesLabel.H = false;
			this.resourceTotalBytesLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(255, 128, 128)};
			this.resourceTotalBytesLabel.Location = new System.Drawing.Point(8, 42);
			this.resourceTotalBytesLabel.Name = "Uf";
			this.resourceTotalBytesLabel.Size = new System.Drawing.Size(148, 18);
			this.resourceTotalBytesLabel.TabIndex = 13;
			this.resourceTotalBytesLabel.Text = "Total bytes:";
			this.resourceTotalBytesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// resourceAllocsPerSecLabel
			// 
			this.resourceAllocsPerSecLabel.H = false;
			this.resourceAllocsPerSecLabel.S = new System.Drawing.Color[] {
				Color.Lime};
			this.resourceAllocsPerSecLabel.Location = new System.Drawing.Point(8, 84);
			this.resourceAllocsPerSecLabel.Name = "UU";
			this.resourceAllocsPerSecLabel.Size = new System.Drawing.Size(98, 18);
			this.resourceAllocsPerSecLabel.TabIndex = 15;
			this.resourceAllocsPerSecLabel.Text = "Allocs/sec:";
			this.resourceAllocsPerSecLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// resourceBytesPerSecLabel
			// 
			this.resourceBytesPerSecLabel.H = false;
			this.resourceBytesPerSecLabel.S = new System.Drawing.Color[] {
				Color.FromArgb(128, 255, 128)};
			this.resourceBytesPerSecLabel.Location = new System.Drawing.Point(8, 102);
			this.resourceBytesPerSecLabel.Name = "UJ";
			this.resourceBytesPerSecLabel.Size = new System.Drawing.Size(96, 18);
			this.resourceBytesPerSecLabel.TabIndex = 16;
			this.resourceBytesPerSecLabel.Text = "Bytes/sec:";
			this.resourceBytesPerSecLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// resourceTotalInstancesLabel
			// 
			this.resourceTotalInstancesLabel.H = false;
			this.resourceTotalInstancesLabel.S = new System.Drawing.Color[] {
				Color.Red};
			this.resourceTotalInstancesLabel.Location = new System.Drawing.Point(8, 6);
			this.resourceTotalInstancesLabel.Name = "Ur";
			this.resourceTotalInstancesLabel.Size = new System.Drawing.Size(122, 18);
			this.resourceTotalInstancesLabel.TabIndex = 11;
			this.resourceTotalInstancesLabel.Text = "Total instances:";
			this.resourceTotalInstancesLabel.n += new System.EventHandler(this.OnSeriesLabelChanged);
			// 
			// resourceAllocsPerSecValueLabel
			// 
			this.resourceAllocsPerSecValueLabel.Location = new System.Drawing.Point(140, 86);
			this.resourceAllocsPerSecValueLabel.Name = "US";
			this.resourceAllocsPerSecValueLabel.Size = new System.Drawing.Size(102, 16);
			this.resourceAllocsPerSecValueLabel.TabIndex = 21;
			this.resourceAllocsPerSecValueLabel.Text = "123,123,123";
			this.resourceAllocsPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// resourceTotalBytesValueLabel
			// 
			this.resourceTotalBytesValueLabel.Location = new System.Drawing.Point(122, 44);
			this.resourceTotalBytesValueLabel.Name = "UG";
			this.resourceTotalBytesValueLabel.Size = new System.Drawing.Size(120, 16);
			this.resourceTotalBytesValueLabel.TabIndex = 19;
			this.resourceTotalBytesValueLabel.Text = "123,123,123";
			this.resourceTotalBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// resourceTotalInstancesValueLabel
			// 
			this.resourceTotalInstancesValueLabel.Location = new System.Drawing.Point(142, 8);
			this.resourceTotalInstancesValueLabel.Name = "UK";
			this.resourceTotalInstancesValueLabel.Size = new System.Drawing.Size(100, 16);
			this.resourceTotalInstancesValueLabel.TabIndex = 17;
			this.resourceTotalInstancesValueLabel.Text = "123,123,123";
			this.resourceTotalInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// resourceBytesPerSecValueLabel
			// 
			this.resourceBytesPerSecValueLabel.Location = new System.Drawing.Point(138, 104);
			this.resourceBytesPerSecValueLabel.Name = "UI";
			this.resourceBytesPerSecValueLabel.Size = new System.Drawing.Size(104, 16);
			this.resourceBytesPerSecValueLabel.TabIndex = 22;
			this.resourceBytesPerSecValueLabel.Text = "123,123,123";
			this.resourceBytesPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// plotPanel
			// 
			this.plotPanel.Anchor = (System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.plotPanel.Controls.Add(this.plotControl);
			this.plotPanel.Location = new System.Drawing.Point(6, 72);
			this.plotPanel.Name = "Ht";
			this.plotPanel.Size = new System.Drawing.Size(562, 282);
			this.plotPanel.TabIndex = 39;
			// 
			// plotControl
			// 
			this.plotControl.BackColor = System.Drawing.Color.Black;
			this.plotControl.ao(System.Drawing.Color.White);
			this.plotControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plotControl.WP(60d);
			this.plotControl.oW(true);
			this.plotControl.Location = new System.Drawing.Point(0, 0);
			this.plotControl.HH(System.Drawing.Color.DarkSlateBlue);
			this.plotControl.aC(System.Drawing.Color.White);
			this.plotControl.mG(System.Drawing.Color.Green);
			this.plotControl.av(System.Drawing.Color.White);
			this.plotControl.Name = "plotControl1";
			this.plotControl.oI(q.PlotStyle.ShowGrid);
			this.plotControl.Size = new System.Drawing.Size(562, 282);
			this.plotControl.Wy(0d);
			this.plotControl.TabIndex = 0;
			this.plotControl.Hj(System.Drawing.Color.White);
			this.plotControl.oq(q.PlotDisplayMode.ShowBoth);
			this.plotControl.oK(System.Drawing.Color.White);
			this.plotControl.Click += new System.EventHandler(this.OnPlotClick);
			// 
			// legendPanel
			// 
			this.legendPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
			this.legendPanel.Controls.Add(this.selectionHintLabel);
			this.legendPanel.Location = new System.Drawing.Point(6, 8);
			this.legendPanel.Name = "A";
			this.legendPanel.Size = new System.Drawing.Size(298, 58);
			this.legendPanel.TabIndex = 0;
			// 
			// selectionHintLabel
			// 
			this.selectionHintLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.selectionHintLabel.Appearance.Options.UseFont = true;
			this.selectionHintLabel.Appearance.Options.UseTextOptions = true;
			this.selectionHintLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.selectionHintLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.selectionHintLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.selectionHintLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.selectionHintLabel.Location = new System.Drawing.Point(0, 0);
			this.selectionHintLabel.Name = "HB";
			this.selectionHintLabel.Size = new System.Drawing.Size(280, 56);
			this.selectionHintLabel.TabIndex = 0;
			this.selectionHintLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show real" +
				"time data for a specific type or resource.";
			// 
			// liveBytesCheckEdit
			// 
			this.liveBytesCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.liveBytesCheckEdit.Location = new System.Drawing.Point(434, 28);
			this.liveBytesCheckEdit.Name = "c";
			this.liveBytesCheckEdit.Properties.Caption = "Live bytes*";
			this.liveBytesCheckEdit.Size = new System.Drawing.Size(128, 18);
			this.liveBytesCheckEdit.TabIndex = 5;
			this.liveBytesCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// liveInstancesCheckEdit
			// 
			this.liveInstancesCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.liveInstancesCheckEdit.Location = new System.Drawing.Point(434, 10);
			this.liveInstancesCheckEdit.Name = "l";
			this.liveInstancesCheckEdit.Properties.Caption = "Live instances*";
			this.liveInstancesCheckEdit.Size = new System.Drawing.Size(100, 18);
			this.liveInstancesCheckEdit.TabIndex = 3;
			this.liveInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// bytesPerSecCheckEdit
			// 
			this.bytesPerSecCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.bytesPerSecCheckEdit.Location = new System.Drawing.Point(434, 46);
			this.bytesPerSecCheckEdit.Name = "Q";
			this.bytesPerSecCheckEdit.Properties.Caption = "Bytes/sec";
			this.bytesPerSecCheckEdit.Size = new System.Drawing.Size(90, 18);
			this.bytesPerSecCheckEdit.TabIndex = 7;
			this.bytesPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// totalBytesCheckEdit
			// 
			this.totalBytesCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.totalBytesCheckEdit.Location = new System.Drawing.Point(314, 28);
			this.totalBytesCheckEdit.Name = "W";
			this.totalBytesCheckEdit.Properties.Caption = "Total bytes";
			this.totalBytesCheckEdit.Size = new System.Drawing.Size(118, 18);
			this.totalBytesCheckEdit.TabIndex = 4;
			this.totalBytesCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// allocsPerSecCheckEdit
			// 
			this.allocsPerSecCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.allocsPerSecCheckEdit.Location = new System.Drawing.Point(314, 46);
			this.allocsPerSecCheckEdit.Name = "Y";
			this.allocsPerSecCheckEdit.Properties.Caption = "Allocs/sec";
			this.allocsPerSecCheckEdit.Size = new System.Drawing.Size(84, 18);
			this.allocsPerSecCheckEdit.TabIndex = 6;
			this.allocsPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// totalInstancesCheckEdit
			// 
			this.totalInstancesCheckEdit.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.totalInstancesCheckEdit.Location = new System.Drawing.Point(314, 10);
			this.totalInstancesCheckEdit.Name = "N";
			this.totalInstancesCheckEdit.Properties.Caption = "Total instances";
			this.totalInstancesCheckEdit.Size = new System.Drawing.Size(102, 18);
			this.totalInstancesCheckEdit.TabIndex = 2;
			this.totalInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnSeriesCheckChanged);
			// 
			// separatorGroupBox
			// 
			this.separatorGroupBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.separatorGroupBox.Location = new System.Drawing.Point(308, -6);
			this.separatorGroupBox.Name = "K";
			this.separatorGroupBox.Size = new System.Drawing.Size(2, 76);
			this.separatorGroupBox.TabIndex = 1;
			this.separatorGroupBox.TabStop = false;
			this.separatorGroupBox.Text = "groupBox15";
			// 
			// separatorLabel
			// 
			this.separatorLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
			this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.separatorLabel.Location = new System.Drawing.Point(0, 68);
			this.separatorLabel.Name = "Ho";
			this.separatorLabel.Size = new System.Drawing.Size(568, 2);
			this.separatorLabel.TabIndex = 8;
			// 
			// commentsLabel
			// 
			this.commentsLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.commentsLabel.H = true;
			this.commentsLabel.S = new System.Drawing.Color[] {
				Color.Cyan};
			this.commentsLabel.Location = new System.Drawing.Point(614, 318);
			this.commentsLabel.Name = "fJ";
			this.commentsLabel.Size = new System.Drawing.Size(176, 18);
			this.commentsLabel.TabIndex = 27;
			this.commentsLabel.Text = "Comments";
			// 
			// footnoteLabel
			// 
			this.footnoteLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.footnoteLabel.Location = new System.Drawing.Point(602, 336);
			this.footnoteLabel.Name = "Hp";
			this.footnoteLabel.Size = new System.Drawing.Size(192, 20);
			this.footnoteLabel.TabIndex = 26;
			this.footnoteLabel.Text = "*= Only updated at garbage collects";
			this.footnoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// classesPage
			// 
			this.classesPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
			this.classesPage.Appearance.PageClient.Options.UseBackColor = true;
			this.classesPage.Controls.Add(this.gridPanel);
			this.classesPage.Name = "UH";
			this.classesPage.Size = new System.Drawing.Size(866, 360);
			this.classesPage.Text = "Classes";
			// 
			// gridPanel
			// 
			this.gridPanel.BackColor = System.Drawing.SystemColors.Control;
			this.gridPanel.Controls.Add(this.classGrid);
			this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridPanel.Location = new System.Drawing.Point(0, 0);
			this.gridPanel.Name = "fS";
			this.gridPanel.Size = new System.Drawing.Size(866, 360);
			this.gridPanel.TabIndex = 3;
			// 
			// classGrid
			// 
			this.classGrid.m = false;
			this.classGrid.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.classGrid.Location = new System.Drawing.Point(4, 4);
			this.classGrid.MainView = this.classGridView;
			this.classGrid.Name = "fK";
			this.classGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
				this.graphCheckEdit,
				this.resourceCheckEdit});
			this.classGrid.Size = new System.Drawing.Size(858, 354);
			this.classGrid.TabIndex = 3;
			this.classGrid.ViewCollection.AddRange(new BaseView[] {
				this.classGridView});

		this.classGrid.h = null;
			// 
			// classGridView
			// 
			this.classGridView.ColumnPanelRowHeight = 40;
			this.classGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
				this.resourceColumn,
				this.graphColumn,
				this.namespaceColumn,
				this.nameColumn,
				this.totalInstancesColumn,
				this.liveInstancesColumn,
				this.totalBytesColumn,
				this.liveBytesColumn,
				this.allocsPerSecColumn,
				this.bytesPerSecColumn,
				this.disposedInstancesColumn,
				this.undisposedInstancesColumn});
			this.classGridView.GridControl = this.classGrid;
			this.classGridView.Name = "realTimeGridView";
			this.classGridView.OptionsBehavior.AllowIncrementalSearch = true;
			this.classGridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
			this.classGridView.OptionsCustomization.AllowGroup = false;
			this.classGridView.OptionsFilter.AllowMRUFilterList = false;
			this.classGridView.OptionsMenu.EnableFooterMenu = false;
			this.classGridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.classGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.classGridView.OptionsView.ShowAutoFilterRow = true;
			this.classGridView.OptionsView.ShowGroupPanel = false;
			this.classGridView.OptionsView.ShowIndicator = false;

			// 
			// resourceColumn
			// 
			this.resourceColumn.Caption = "Resource";
			this.resourceColumn.ColumnEdit = this.resourceCheckEdit;
			this.resourceColumn.FieldName = "IsResource";
			this.resourceColumn.MinWidth = 26;
			this.resourceColumn.Name = "gcResource";
			this.resourceColumn.OptionsColumn.AllowEdit = false;
			this.resourceColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.resourceColumn.OptionsColumn.AllowSize = false;
			this.resourceColumn.OptionsColumn.FixedWidth = true;
			this.resourceColumn.OptionsColumn.ReadOnly = true;
			this.resourceColumn.OptionsColumn.ShowCaption = false;
			this.resourceColumn.OptionsFilter.AllowFilter = false;
			this.resourceColumn.Visible = true;
			this.resourceColumn.VisibleIndex = 0;
			this.resourceColumn.Width = 26;
			// 
			// resourceCheckEdit
			// 
			this.resourceCheckEdit.AutoHeight = false;
			this.resourceCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			this.resourceCheckEdit.Name = "repositoryItemCheckEdit2";
			this.resourceCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("fv.PictureChecked")));
			this.resourceCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("fv.PictureGrayed")));
			this.resourceCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("fv.PictureUnchecked")));
			// 
			// graphColumn
			// 
			this.graphColumn.Caption = "Graph";
			this.graphColumn.ColumnEdit = this.graphCheckEdit;
			this.graphColumn.FieldName = "Collect";
			this.graphColumn.Name = "gcGraph";
			this.graphColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.graphColumn.OptionsColumn.AllowSize = false;
			this.graphColumn.OptionsColumn.FixedWidth = true;
			this.graphColumn.OptionsFilter.AllowFilter = false;
			this.graphColumn.Visible = true;
			this.graphColumn.VisibleIndex = 1;
			this.graphColumn.Width = 38;
			// 
			// graphCheckEdit
			// 
			this.graphCheckEdit.AutoHeight = false;
			this.graphCheckEdit.Name = "repositoryItemCheckEdit1";
			this.graphCheckEdit.EditValueChanged += new System.EventHandler(this.OnGraphCheckChanged);
			// 
			// namespaceColumn
			// 
			this.namespaceColumn.Caption = "Namespace/System";
			this.namespaceColumn.FieldName = "Namespace";
			this.namespaceColumn.Name = "gcNamespace";
			this.namespaceColumn.OptionsColumn.AllowEdit = false;
			this.namespaceColumn.OptionsColumn.ReadOnly = true;
			this.namespaceColumn.Visible = true;
			this.namespaceColumn.VisibleIndex = 2;
			this.namespaceColumn.Width = 128;
			// 
			// nameColumn
			// 
			this.nameColumn.Caption = "Name";
			this.nameColumn.FieldName = "Name";
			this.nameColumn.Name = "gcName";
			this.nameColumn.OptionsColumn.AllowEdit = false;
			this.nameColumn.OptionsColumn.ReadOnly = true;
			this.nameColumn.Visible = true;
			this.nameColumn.VisibleIndex = 3;
			this.nameColumn.Width = 99;
			// 
			// totalInstancesColumn
			// 
			this.totalInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.totalInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.totalInstancesColumn.Caption = "Total instances";
			this.totalInstancesColumn.DisplayFormat.FormatString = "N0";
			this.totalInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.totalInstancesColumn.FieldName = "TotalInstancesCount";
			this.totalInstancesColumn.Name = "gcTotalInstances";
			this.totalInstancesColumn.OptionsColumn.AllowEdit = false;
			this.totalInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.totalInstancesColumn.OptionsColumn.ReadOnly = true;
			this.totalInstancesColumn.OptionsFilter.AllowAutoFilter = false;
			this.totalInstancesColumn.OptionsFilter.AllowFilter = false;
			this.totalInstancesColumn.Visible = true;
			this.totalInstancesColumn.VisibleIndex = 4;
			this.totalInstancesColumn.Width = 69;
			// 
			// liveInstancesColumn
			// 
			this.liveInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.liveInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.liveInstancesColumn.Caption = "Live instances (last GC)";
			this.liveInstancesColumn.DisplayFormat.FormatString = "N0";
			this.liveInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.liveInstancesColumn.FieldName = "LiveInstancesCount";
			this.liveInstancesColumn.Name = "gcLiveInstances";
			this.liveInstancesColumn.OptionsColumn.AllowEdit = false;
			this.liveInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.liveInstancesColumn.OptionsColumn.ReadOnly = true;
			this.liveInstancesColumn.OptionsFilter.AllowAutoFilter = false;
			this.liveInstancesColumn.OptionsFilter.AllowFilter = false;
			this.liveInstancesColumn.Visible = true;
			this.liveInstancesColumn.VisibleIndex = 5;
			this.liveInstancesColumn.Width = 69;
			// 
			// totalBytesColumn
			// 
			this.totalBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.totalBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.totalBytesColumn.Caption = "Total bytes";
			this.totalBytesColumn.DisplayFormat.FormatString = "N0";
			this.totalBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.totalBytesColumn.FieldName = "TotalBytesCount";
			this.totalBytesColumn.Name = "gcTotalBytes";
			this.totalBytesColumn.OptionsColumn.AllowEdit = false;
			this.totalBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.totalBytesColumn.OptionsColumn.ReadOnly = true;
			this.totalBytesColumn.OptionsFilter.AllowAutoFilter = false;
			this.totalBytesColumn.OptionsFilter.AllowFilter = false;
			this.totalBytesColumn.Visible = true;
			this.totalBytesColumn.VisibleIndex = 6;
			this.totalBytesColumn.Width = 69;
			// 
			// liveBytesColumn
			// 
			this.liveBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.liveBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.liveBytesColumn.Caption = "Live bytes (last GC)";
			this.liveBytesColumn.DisplayFormat.FormatString = "N0";
			this.liveBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.liveBytesColumn.FieldName = "LiveBytesCount";
			this.liveBytesColumn.Name = "gcLiveBytes";
			this.liveBytesColumn.OptionsColumn.AllowEdit = false;
			this.liveBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.liveBytesColumn.OptionsColumn.ReadOnly = true;
			this.liveBytesColumn.OptionsFilter.AllowAutoFilter = false;
			this.liveBytesColumn.OptionsFilter.AllowFilter = false;
			this.liveBytesColumn.Visible = true;
			this.liveBytesColumn.VisibleIndex = 7;
			this.liveBytesColumn.Width = 69;
			// 
			// allocsPerSecColumn
			// 
			this.allocsPerSecColumn.Caption = "Allocs/sec";
			this.allocsPerSecColumn.DisplayFormat.FormatString = "N1";
			this.allocsPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.allocsPerSecColumn.FieldName = "AllocsPerSec";
			this.allocsPerSecColumn.Name = "gcAllocsPerSec";
			this.allocsPerSecColumn.OptionsColumn.AllowEdit = false;
			this.allocsPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.allocsPerSecColumn.OptionsColumn.ReadOnly = true;
			this.allocsPerSecColumn.OptionsFilter.AllowAutoFilter = false;
			this.allocsPerSecColumn.OptionsFilter.AllowFilter = false;
			this.allocsPerSecColumn.Visible = true;
			this.allocsPerSecColumn.VisibleIndex = 8;
			this.allocsPerSecColumn.Width = 69;
			// 
			// bytesPerSecColumn
			// 
			this.bytesPerSecColumn.Caption = "Bytes/sec";
			this.bytesPerSecColumn.DisplayFormat.FormatString = "N0";
			this.bytesPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.bytesPerSecColumn.FieldName = "BytesPerSec";
			this.bytesPerSecColumn.Name = "gcBytesPerSec";
			this.bytesPerSecColumn.OptionsColumn.AllowEdit = false;
			this.bytesPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.bytesPerSecColumn.OptionsColumn.ReadOnly = true;
			this.bytesPerSecColumn.OptionsFilter.AllowAutoFilter = false;
			this.bytesPerSecColumn.OptionsFilter.AllowFilter = false;
			this.bytesPerSecColumn.Visible = true;
			this.bytesPerSecColumn.VisibleIndex = 9;
			this.bytesPerSecColumn.Width = 73;
			// 
			// disposedInstancesColumn
			// 
			this.disposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.disposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.disposedInstancesColumn.Caption = "Disposed instances";
			this.disposedInstancesColumn.DisplayFormat.FormatString = "N0";
			this.disposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.disposedInstancesColumn.FieldName = "DisposedInstancesCount";
			this.disposedInstancesColumn.Name = "gcDisposedInstances";
			this.disposedInstancesColumn.OptionsColumn.AllowEdit = false;
			this.disposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.disposedInstancesColumn.OptionsColumn.ReadOnly = true;
			this.disposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
			this.disposedInstancesColumn.OptionsFilter.AllowFilter = false;
			this.disposedInstancesColumn.Visible = true;
			this.disposedInstancesColumn.VisibleIndex = 10;
			// 
			// undisposedInstancesColumn
			// 
			this.undisposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
			this.undisposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.undisposedInstancesColumn.Caption = "Undisposed instances";
			this.undisposedInstancesColumn.DisplayFormat.FormatString = "N0";
			this.undisposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.undisposedInstancesColumn.FieldName = "UndisposedInstancesCount";
			this.undisposedInstancesColumn.Name = "gcUndisposedInstances";
			this.undisposedInstancesColumn.OptionsColumn.AllowEdit = false;
			this.undisposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
			this.undisposedInstancesColumn.OptionsColumn.ReadOnly = true;
			this.undisposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
			this.undisposedInstancesColumn.OptionsFilter.AllowFilter = false;
			this.undisposedInstancesColumn.Visible = true;
			this.undisposedInstancesColumn.VisibleIndex = 11;
			this.undisposedInstancesColumn.Width = 86;
			// 
			// legendLayout
			// 
			this.legendLayout.BottomMargin = 0;
			this.legendLayout.FlowDirection = GaltaVan.UI.FlowDirection.TopDown;
			this.legendLayout.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
			this.legendLayout.HorizontalGap = 4;
			this.legendLayout.HorizontalMargin = 0;
			this.legendLayout.Target = null;
			this.legendLayout.TopMargin = 0;
			this.legendLayout.TrimChildren = false;
			this.legendLayout.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
			this.legendLayout.VerticalGap = 4;
			// 
			// smallCommandImages
			// 
            this.smallCommandImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("UA.ImageStream")));
            this.smallCommandImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
			// 
			// largeCommandImages
			// 
			this.largeCommandImages.ImageSize = new System.Drawing.Size(24, 24);
			this.largeCommandImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("UQ.ImageStream")));
			this.largeCommandImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
			// 
			// largeTabImages
			// 
			this.largeTabImages.ImageSize = new System.Drawing.Size(24, 24);
			this.largeTabImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("UW.ImageStream")));
			this.largeTabImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
			// 
			// RealTimeMonitorPanel
			// 
			this.Controls.Add(this.mainTabControl);
			this.Name = "ntR";
			this.Size = new System.Drawing.Size(874, 388);
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
			this.mainTabControl.ResumeLayout(false);
			this.graphPage.ResumeLayout(false);
			this.graphPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statsTabControl)).EndInit();
			this.statsTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.smallTabImages)).EndInit();
			this.typeStatsPage.ResumeLayout(false);
			this.resourceStatsPage.ResumeLayout(false);
			this.plotPanel.ResumeLayout(false);
			this.legendPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).EndInit();
			this.classesPage.ResumeLayout(false);
			this.gridPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.classGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.classGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.resourceCheckEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.graphCheckEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.smallCommandImages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.largeCommandImages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.largeTabImages)).EndInit();
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Reports the checked state of each handled command and enables it. It returns true only
		/// for the five commands handled here, so any other command is left to other listeners. The
		/// three view commands are compared against the plot's current mode, and the two toggles
		/// are read from UY.f.
		/// </summary>
		public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
		{
			if (command == q.ProfilerCommands.Y)
			{
				updater.Checked = plotControl.md() == q.PlotViewMode.Zoom;
				updater.enable();
				return true;
			}
			
			if (command == q.ProfilerCommands.n)
			{
				updater.Checked = (plotControl.md() == q.PlotViewMode.Pan);
				updater.enable();
				return true;
			}
			
			if (command == q.ProfilerCommands.v)
			{
				updater.Checked = plotControl.md() == q.PlotViewMode.RealTime;
				updater.enable();
				return true;
			}
			
			if (command == RealTimeCommands.F)
			{
				updater.Checked = UY.f.Kt();
				updater.enable();
				return true;
			}
			
			if (command == RealTimeCommands.d)
			{
				updater.Checked = UY.f.SZ();
				updater.enable();
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The view commands pass a new PlotViewMode to the plot. The real-time command also calls
		/// my first. The two toggles write back the negation of the value UpdateCommand shows, so
		/// each click flips the checked state.
		/// </summary>
		public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
		{
			if (command == q.ProfilerCommands.Y)
			{
				plotControl.mT(q.PlotViewMode.Zoom);
				return true;
			}
			
			if (command == q.ProfilerCommands.n)
			{
				plotControl.mT(q.PlotViewMode.Pan);
				return true;
			}
			
			if (command == q.ProfilerCommands.v)
			{
				plotControl.my();
				plotControl.mT(q.PlotViewMode.RealTime);
				return true;
			}
			
			if (command == RealTimeCommands.F)
			{
				UY.f.AM( !UY.f.Kt() );
				return true;
			}
			
			if (command == RealTimeCommands.d)
			{
				UY.f.Ad( !UY.f.SZ() );
				return true;
			}
			
			return false;
		}
		
		private void OnPlotClick(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Only a left click with no modifier keys, made while the plot is in real-time mode,
		/// switches it to Pan and sets args.V. Clicks in zoom or pan mode are left alone.
		/// </summary>
		private void OnPlotCommand(object sender, q.PlotCommandArgs args)
		{
			if (args.w == q.PlotMouseButton.Left)
			{
				if (plotControl.md() == q.PlotViewMode.RealTime)
				{
					if (args.C == q.PlotModifierKeys.None)
					{
						plotControl.mT(q.PlotViewMode.Pan);
						args.V = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Posts the grid's in-cell check value to the data source at once, so ticking "Graph"
		/// takes effect without moving focus out of the cell.
		/// </summary>
		private void OnGraphCheckChanged(object sender, System.EventArgs e)
		{
			classGridView.PostEditor();
		}
		
		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);
		}
	}
}
