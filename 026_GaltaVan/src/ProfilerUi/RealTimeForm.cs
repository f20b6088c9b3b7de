/*
 * Hosts the profiler's real-time memory view: a graph-and-statistics page with a plot, legend
 * toggles with value labels and check boxes, and a second page with a grid of types or resources.
 * A session controller binds to it through IMemorySource, which hands out two helpers made once in
 * the constructor. DataSourceAdapter pushes list and selection changes into the grid, and PlotHost
 * lets the caller look up, add and remove plot items by PlotType and PlotMetric. Legend and check
 * box toggles come back to the caller as PlotHost events, and toolbar commands arrive through
 * UpdateCommand and ProcessCommand. Install must run before everything else, and SetDocument must
 * run before OnLoad and before any command is handled, because those read the stored controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.UI;
using b;
using j;

namespace ProfilerUi
{
	/// <summary>
	/// Panel that implements IMemorySource by delegating to its nested helpers, and
	/// IUICommandListener for the plot toolbar. Its state is the controls built in Install, three
	/// PlotItem arrays indexed by the integer value of PlotMetric, and the two helper objects. Data
	/// values are never computed here: the form only shows, hides and relays controls, and it sets
	/// the plot's mode in response to commands and clicks.
	/// </summary>
	public class RealTimeForm : DetailPanelBase, IUICommandListener, IMemorySource, IPresenterAware
	{
		/// <summary>
		/// One series description: legend title, plot group, metric, and whether the series appears
		/// in the graph and in the legend. The three shorter constructors all chain to the
		/// five-argument one. A missing flag pair defaults to true/true, and a missing plot type
		/// defaults to PlotType.Default, so new SeriesDefinition("x", m) equals new
		/// SeriesDefinition("x", PlotType.Default, m, true, true).
		/// </summary>
		private sealed class SeriesDefinition
		{
			internal string Title;
			internal bool ShowInGraph;
			internal bool ShowInLegend;
			internal PlotType PlotType;
			internal PlotMetric Metric;

			internal SeriesDefinition(string title, PlotType plotType, PlotMetric metric, bool showInGraph, bool showInLegend)
			{
				Title = title;
				ShowInGraph = showInGraph;
				ShowInLegend = showInLegend;
				PlotType = plotType;
				Metric = metric;
			}

			internal SeriesDefinition(string title, PlotType plotType, PlotMetric metric) :
				this(title, plotType, metric, true, true)
			{
			}

			/// <summary>
			/// Keeps the caller's graph and legend flags and fills in only PlotType.Default; this
			/// is the overload that can hide a series from the legend without naming a plot type.
			/// </summary>
			internal SeriesDefinition(string title, PlotMetric metric, bool showInGraph, bool showInLegend) :
				this(title, PlotType.Default, metric, showInGraph, showInLegend)
			{
			}

			internal SeriesDefinition(string title, PlotMetric metric) :
				this(title, PlotType.Default, metric, true, true)
			{
			}

			/// <summary>
			/// True for exactly four metrics: total instances, total bytes, allocations per second
			/// and bytes per second. Every other metric returns false, including the live counts,
			/// the disposed and undisposed counts, the GC counts, the reference counts and moved
			/// bytes. For example LiveBytesCount gives false while TotalBytesCount gives true.
			/// </summary>
			internal bool IsPrimary
			{
				get
				{
					switch (Metric)
					{
						case PlotMetric.TotalInstancesCount:
						case PlotMetric.TotalBytesCount:
						case PlotMetric.AllocsPerSec:
						case PlotMetric.BytesPerSec:
							return true;
						default:
							return false;
					}
				}
			}
		}

		/// <summary>
		/// IRealTimeDataAdapter that works directly on the grid of the types page. Source reads and
		/// writes profilingGridControl.DataSource, so the grid is the only store and there is no
		/// second copy to keep in step.
		/// </summary>
		private sealed class DataSourceAdapter : IRealTimeDataAdapter
		{
			private RealTimeForm owner;

			internal DataSourceAdapter(RealTimeForm owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Hands the new list and the selected indexes to the descriptor bound to the grid.
			/// When the grid has no descriptor the update is dropped, not queued, so changes sent
			/// before a source is assigned are lost and a later caller must resend the full list.
			/// </summary>
			public void UpdateData(IList dataSource, ICollection<int> selection)
			{
				ProfiledObjectDescriptor source = Source;
				if (source != null)
				{
					// NotifyListChanges runs inside the disposable scope returned by kh for this
					// grid view. The using block disposes that scope even when NotifyListChanges
					// throws.
					using (owner.profilingGridControl.kh(owner.profilingGridView))
					{
						source.NotifyListChanges(dataSource, selection);
					}
				}
			}

			public ProfiledObjectDescriptor Source
			{
				// The cast requires the grid's DataSource to be null or a
				// ProfiledObjectDescriptor. Any other object bound to the grid makes this getter,
				// and so UpdateData, throw InvalidCastException.
				get { return (ProfiledObjectDescriptor)owner.profilingGridControl.DataSource; }
				set { owner.profilingGridControl.DataSource = value; }
			}
		}

		/// <summary>
		/// IPlotHost built over the form's own controls. It resolves plot items from the
		/// metric-indexed arrays and adds and removes extra legend entries in panelCheckBoxes. It
		/// also turns UI toggles into events: legends created in Install raise LegendToggled, check
		/// boxes and entries from AddPlotItem raise OptionsChanged, and the Comments box raises
		/// CommentsToggled.
		/// </summary>
		private sealed class PlotHost : IPlotHost
		{
			private RealTimeForm owner;
			/// <summary>
			/// Starts false, which matches the layout Install builds: statusLabel sits in
			/// panelCheckBoxes and groupBoxLayout has no target.
			/// </summary>
			private bool placeholderVisible;

			internal PlotHost(RealTimeForm owner)
			{
				this.owner = owner;
				// This subscription needs checkBoxComments to exist, which is why the form
				// constructs PlotHost only after Install. Nothing in the shown code removes the
				// handler.
				this.owner.checkBoxComments.CheckedChanged += new EventHandler(checkBoxComments_CheckedChanged);
			}

			private void checkBoxComments_CheckedChanged(object sender, EventArgs e)
			{
				// Checked for null because nobody may have subscribed yet; invoking a null event
				// delegate would throw NullReferenceException.
				if (CommentsToggled != null)
				{
					CommentsToggled(this, EventArgs.Empty);
				}
			}

			public PlotControl PlotControl
			{
				get { return owner.plotControl; }
			}

			/// <summary>
			/// Main selects mainPlotItems (the overall statistics tab) and Follow selects
			/// typePlotItems (the followed-type tab). Any other PlotType throws
			/// ArgumentOutOfRangeException before any indexing takes place.
			/// </summary>
			public IPlotItem GetPlotItem(PlotType plotType, PlotMetric metric)
			{
				PlotItem[] plotItems;
				if (plotType == PlotType.Main)
				{
					plotItems = owner.mainPlotItems;
				}
				else if (plotType == PlotType.Follow)
				{
					plotItems = owner.typePlotItems;
				}
				else
				{
					throw new ArgumentOutOfRangeException("plotType");
				}

				// The metric's integer value is used as the array index, so the slot layout in the
				// constructor has to follow PlotMetric's numbering. The condition given to
				// ArgumentChecks.N is true for a negative value, a value past the end, or an empty
				// slot. For example, typePlotItems has nine slots with only 0, 2, 7 and 8 filled,
				// so a Follow request for the metric whose value is 1 meets that condition.
				int index = (int)metric;
				ArgumentChecks.N(index < 0 || index >= plotItems.Length || plotItems[index] == null, "plotType");
				return plotItems[index];
			}

			public IPlotItem GetPlotItemByMetric(PlotMetric metric)
			{
				// Same lookup against graphPlotItems, which holds the check boxes above the plot.
				// It has nine slots with slot 6 left empty, so the same out-of-range and
				// empty-slot condition applies.
				PlotItem[] plotItems = owner.graphPlotItems;
				int index = (int)metric;
				ArgumentChecks.N(index < 0 || index >= plotItems.Length || plotItems[index] == null, "plotType");
				return plotItems[index];
			}

			public bool PlaceholderVisible
			{
				get { return placeholderVisible; }
				set
				{
					// Controls are touched only when the value really changes. Setting the same
					// value twice therefore neither removes statusLabel twice nor re-adds it.
					if (value != placeholderVisible)
					{
						placeholderVisible = value;
						// Switching on takes statusLabel out of panelCheckBoxes and points
						// groupBoxLayout at that panel, whose children are then the legend entries
						// added by AddPlotItem. Because the label is removed before the layout is
						// attached, the flow layout never sees it among the entries.
						if (placeholderVisible)
						{
							owner.panelCheckBoxes.Controls.Remove(owner.statusLabel);
							owner.groupBoxLayout.Target = owner.panelCheckBoxes;
							return;
						}
						// Switching off reverses the steps in the opposite order: the layout is
						// detached first, and only then does statusLabel go back into the panel.
						owner.groupBoxLayout.Target = null;
						owner.panelCheckBoxes.Controls.Add(owner.statusLabel);
					}
				}
			}

			/// <summary>
			/// Builds a checked legend entry with the given text and color, appends it to
			/// panelCheckBoxes and sizes it to its text. Its CheckedChanged goes to infoChanged, so
			/// toggling one of these entries raises OptionsChanged, unlike the legends created in
			/// Install, which raise LegendToggled. The returned PlotItem has no value label, so its
			/// Visible and Enabled setters affect only the legend.
			/// </summary>
			public IPlotItem AddPlotItem(string text, Color color)
			{
				ColorLegendControl legendItem = new ColorLegendControl();
				legendItem.Checked = true;
				legendItem.Text = text;
				legendItem.LegendColor = color;
				owner.panelCheckBoxes.Controls.Add(legendItem);
				legendItem.AutoFitSize();
				legendItem.CheckedChanged += new EventHandler(owner.infoChanged);
				return new PlotItem(legendItem);
			}

			public void RemovePlotItem(IPlotItem plotItem)
			{
				// Casts back to the private PlotItem type, so only items handed out by this host
				// may be passed in. Any other IPlotItem throws InvalidCastException, and an item
				// whose LegendItem is null fails at the next line.
				PlotItem item = (PlotItem)plotItem;
				owner.panelCheckBoxes.Controls.Remove(item.LegendItem);
				// The handler is removed before Checked is cleared, so unchecking the entry on its
				// way out does not raise OptionsChanged. Removal works with a fresh EventHandler
				// because delegates to the same method on the same target compare equal.
				item.LegendItem.CheckedChanged -= new EventHandler(owner.infoChanged);
				item.LegendItem.Checked = false;
				// The legend has already left panelCheckBoxes, so disposing the panel would no
				// longer reach it; it is disposed here instead.
				item.LegendItem.Dispose();
			}

			public event EventHandler OptionsChanged;

			public event EventHandler LegendToggled;

			/// <summary>
			/// Reached through the form's legendItemChanged. That handler is wired to every legend
			/// created in Install except checkBoxComments, and to the two legends cloned by
			/// createLegendItem.
			/// </summary>
			internal void RaiseLegendToggled()
			{
				if (LegendToggled != null)
				{
					LegendToggled(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Reached through the form's infoChanged. That handler is wired to the six check boxes
			/// from Install, the two cloned by createCheckBox, and every entry from AddPlotItem.
			/// </summary>
			internal void RaiseOptionsChanged()
			{
				if (OptionsChanged != null)
				{
					OptionsChanged(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// No state is kept here; checkBoxComments is the only store, so reads always reflect
			/// what the user sees.
			/// </summary>
			public bool ShowComments
			{
				get { return owner.checkBoxComments.Checked; }
				set { owner.checkBoxComments.Checked = value; }
			}

			public event EventHandler CommentsToggled;
		}

		/// <summary>
		/// Adapts either a ColorLegendControl, optionally paired with a value label, or a
		/// DevExpress CheckEdit to IPlotItem. Each constructor sets exactly one of LegendItem and
		/// CheckBox. Every accessor tests LegendItem first and falls back to CheckBox, so an item
		/// built with both null would throw NullReferenceException on first use.
		/// </summary>
		private sealed class PlotItem : IPlotItem
		{
			/// <summary>
			/// Label showing the series' current number. It is set only by the two-argument
			/// constructor, and it follows the toggle control's Visible and Enabled state so that a
			/// hidden series also hides its number.
			/// </summary>
			private System.Windows.Forms.Label valueLabel;
			internal ColorLegendControl LegendItem;
			internal CheckEdit CheckBox;

			internal PlotItem(ColorLegendControl legendItem, System.Windows.Forms.Label valueLabel)
			{
				LegendItem = legendItem;
				this.valueLabel = valueLabel;
			}

			internal PlotItem(ColorLegendControl legendItem)
			{
				LegendItem = legendItem;
			}

			internal PlotItem(CheckEdit checkBox)
			{
				CheckBox = checkBox;
			}

			public bool Checked
			{
				get
				{
					if (LegendItem == null)
					{
						return CheckBox.Checked;
					}
					return LegendItem.Checked;
				}
				set
				{
					if (LegendItem != null)
					{
						LegendItem.Checked = value;
						return;
					}
					CheckBox.Checked = value;
				}
			}

			public bool Visible
			{
				get
				{
					if (LegendItem == null)
					{
						return CheckBox.Visible;
					}
					return LegendItem.Visible;
				}
				set
				{
					if (LegendItem != null)
					{
						LegendItem.Visible = value;
					}
					else
					{
						CheckBox.Visible = value;
					}
					// Check box items and items from AddPlotItem have no label, so the null test
					// skips them.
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
					if (LegendItem == null)
					{
						return CheckBox.Enabled;
					}
					return LegendItem.Enabled;
				}
				set
				{
					if (LegendItem != null)
					{
						LegendItem.Enabled = value;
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
			/// Check box items have no color: the getter reports Color.Transparent and the setter
			/// throws InvalidOperationException. Callers may only recolor legend-backed items,
			/// which are the entries in mainPlotItems, in typePlotItems and from AddPlotItem.
			/// </summary>
			public Color Color
			{
				get
				{
					if (LegendItem == null)
					{
						return Color.Transparent;
					}
					return LegendItem.LegendColor;
				}
				set
				{
					if (LegendItem != null)
					{
						LegendItem.LegendColor = value;
						return;
					}
					throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Grid shown on the types page. It supplies default sort directions, an English sentence
		/// describing the active column filters, captions for the profiler's fields, and the name
		/// of the saved column configuration. Owner is assigned by the form right after Install.
		/// Every override that reads Owner, and the filter text that reads its columns, depends on
		/// that assignment having happened.
		/// </summary>
		private sealed class ClassGridControl : IGridAccessor
		{
			/// <summary>
			/// Compared with the instance-tracking value in GetConfigurationName; any other value
			/// selects the _NoTracking configuration.
			/// </summary>
			private const InstanceTracking TrackingEnabled = (InstanceTracking)2;

			internal RealTimeForm Owner;

			/// <summary>
			/// Text columns (Namespace, System, Name) sort from A to Z by default, and every other
			/// field sorts from largest to smallest. The field name match is exact and
			/// case-sensitive, so "name" would sort descending.
			/// </summary>
			protected override DevExpress.Data.ColumnSortOrder GetDefaultSortOrder(string fieldName)
			{
				if (fieldName == "Namespace" || fieldName == "System" || fieldName == "Name")
				{
					return DevExpress.Data.ColumnSortOrder.Ascending;
				}
				return DevExpress.Data.ColumnSortOrder.Descending;
			}

			/// <summary>
			/// Builds one sentence from up to four column filters, always in the order Resource,
			/// Graph, Namespace, Name. The first part present supplies the opening words, either
			/// "Only show unmanaged resources", "Only show managed types" or "Only show items", and
			/// each later part attaches to the text built so far. An empty result means none of the
			/// four columns holds a usable filter.
			/// </summary>
			public override string GetFilterDescription(DevExpress.XtraGrid.Views.Base.ViewFilter filter)
			{
				StringBuilder description = new StringBuilder();
				DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo filterInfo = filter[Owner.colResource];
				// Only a boolean value counts here. A filter of any other value type on this
				// column contributes nothing.
				if (filterInfo != null && filterInfo.Filter.Value is bool)
				{
					if ((bool)filterInfo.Filter.Value)
					{
						description.Append("Only show unmanaged resources");
					}
					else
					{
						description.Append("Only show managed types");
					}
				}

				filterInfo = filter[Owner.colCollect];
				if (filterInfo != null && filterInfo.Filter.Value is bool)
				{
					// Without a Resource part the sentence still needs a subject. For example,
					// Resource=true with Graph=false gives "Only show unmanaged resources not
					// included in graph", while Graph=true alone gives "Only show items included
					// in graph".
					if (description.Length == 0)
					{
						description.Append("Only show items");
					}
					if ((bool)filterInfo.Filter.Value)
					{
						description.Append(" included in graph");
					}
					else
					{
						description.Append(" not included in graph");
					}
				}

				bool hasNamespaceFilter = false;
				filterInfo = filter[Owner.colNamespace];
				if (filterInfo != null && filterInfo.Filter.Value is string)
				{
					string namespaceFilter = (string)filterInfo.Filter.Value;
					if (namespaceFilter.Length > 0)
					{
						bool contains = false;
						// A leading % or * switches the wording from prefix to substring and is
						// stripped. Only the first character is examined, so "*Coll" reads as
						// contains "Coll" while "Coll*" is quoted whole as a prefix. A value made
						// of just "*" strips to empty and adds nothing.
						if (namespaceFilter[0] == '%' || namespaceFilter[0] == '*')
						{
							namespaceFilter = namespaceFilter.Substring(1);
							contains = true;
						}
						if (namespaceFilter.Length > 0)
						{
							// Remembered so that the Name part can join with " and " instead of
							// opening its own " where " clause.
							hasNamespaceFilter = true;
							if (description.Length == 0)
							{
								description.Append("Only show items");
							}
							if (contains)
							{
								description.Append(" where Namespace/System contains \"" + namespaceFilter + "\"");
							}
							else
							{
								description.Append(" where Namespace/System begins with \"" + namespaceFilter + "\"");
							}
						}
					}
				}

				filterInfo = filter[Owner.colName];
				if (filterInfo != null && filterInfo.Filter.Value is string)
				{
					string nameFilter = (string)filterInfo.Filter.Value;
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
							if (description.Length == 0)
							{
								description.Append("Only show items");
							}
							// Worked example: Namespace filter "System" and Name filter "%List",
							// with no boolean filters, gives: Only show items where
							// Namespace/System begins with "System" and Name/Resource contains
							// "List". The Name filter alone gives: Only show items where
							// Name/Resource contains "List".
							if (hasNamespaceFilter)
							{
								description.Append(" and ");
							}
							else
							{
								description.Append(" where ");
							}
							if (contains)
							{
								description.Append("Name/Resource contains \"" + nameFilter + "\"");
							}
							else
							{
								description.Append("Name/Resource begins with \"" + nameFilter + "\"");
							}
						}
					}
				}
				return description.ToString();
			}

			/// <summary>
			/// Fixed captions for the profiler's own fields, matching the captions Install sets on
			/// the columns, so refreshing captions leaves the headers as they were. Any other field
			/// name is passed to FieldFormatter.L, together with the l flag read through
			/// DetailPanelBase.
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
						return FieldFormatter.L(fieldName, false, false, ((DetailPanelBase)Owner).l);
				}
			}

			/// <summary>
			/// Only Collect gets a different editing caption, "Include in graph"; every other field
			/// reuses its column caption.
			/// </summary>
			public override string GetEditCaption(string fieldName)
			{
				if (fieldName == "Collect")
				{
					return "Include in graph";
				}
				return GetColumnCaption(fieldName);
			}

			/// <summary>
			/// Standard, Detailed and All share one configuration whose name depends only on
			/// instance tracking. When Owner.R is non-null its InstanceTracking is used; otherwise
			/// the default settings are read from Owner.C.l, which must then be a
			/// ProfilerApplicationCore or the cast throws. A value equal to TrackingEnabled gives
			/// "RealTimeStandard", and any other value gives "RealTimeStandard_NoTracking". Dispose
			/// maps to "RealTimeDispose", and all other kinds fall through to the base class.
			/// </summary>
			public override string GetConfigurationName(FieldSetKind kind)
			{
				switch (kind)
				{
					case FieldSetKind.Standard:
					case FieldSetKind.Detailed:
					case FieldSetKind.All:
						InstanceTracking tracking;
						if (Owner.R != null)
						{
							tracking = Owner.R.InstanceTracking;
						}
						else
						{
							tracking = ((ProfilerApplicationCore)Owner.C.l).DefaultSettings.InstanceTracking;
						}
						if (tracking == TrackingEnabled)
						{
							return "RealTimeStandard";
						}
						return "RealTimeStandard_NoTracking";
					case FieldSetKind.Dispose:
						return "RealTimeDispose";
					default:
						return base.GetConfigurationName(kind);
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

			public ClassGridControl()
			{
			}
		}

		/// <summary>
		/// View type that Install assigns to profilingGridView. It adds nothing beyond
		/// InstanceGridViewBase; its ResetCursor only calls the base.
		/// </summary>
		private sealed class ClassGridView : InstanceGridViewBase
		{
			public override void ResetCursor()
			{
				base.ResetCursor();
			}

			public ClassGridView()
			{
			}
		}

		private static readonly Color[] graphColors = new Color[]
			{
				Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink, Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen
			};
		private static readonly SeriesDefinition[] mainPlotDefs = new SeriesDefinition[]
			{
				new SeriesDefinition("Instances", PlotMetric.TotalInstancesCount, true, true),
				new SeriesDefinition("Instances", PlotMetric.LiveInstancesCount, true, true),
				new SeriesDefinition("Bytes", PlotMetric.TotalBytesCount, true, false),
				new SeriesDefinition("Bytes", PlotMetric.LiveBytesCount, true, false),
				new SeriesDefinition("Allocs/sec", PlotMetric.AllocsPerSec, true, false),
				new SeriesDefinition("Bytes/sec", PlotMetric.BytesPerSec, true, false),
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.DisposedInstancesCount, false, true),
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.UndisposedInstancesCount, false, true)
			};
		private static readonly SeriesDefinition[] typeRelPlotDefs = new SeriesDefinition[]
			{
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.TotalInstancesCount, true, true),
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.LiveInstancesCount, true, true),
				new SeriesDefinition("Bytes", PlotType.Main, PlotMetric.TotalBytesCount, true, false),
				new SeriesDefinition("Bytes", PlotType.Main, PlotMetric.LiveBytesCount, true, false),
				new SeriesDefinition("Allocs/sec", PlotType.Main, PlotMetric.AllocsPerSec, true, false),
				new SeriesDefinition("Bytes/sec", PlotType.Main, PlotMetric.BytesPerSec, true, false),
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.DisposedInstancesCount, false, true),
				new SeriesDefinition("Instances", PlotType.Main, PlotMetric.UndisposedInstancesCount, false, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.GenGCCount0, true, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.GenGCCount1, true, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.GenGCCount2, true, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.RootReferences, true, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.NonNullRootReferences, true, true),
				new SeriesDefinition("", PlotType.Main, PlotMetric.InstanceReferences, true, true),
				new SeriesDefinition("Bytes", PlotType.Main, PlotMetric.MovedBytes, true, true),
				new SeriesDefinition("Instances", PlotType.Follow, PlotMetric.TotalInstancesCount),
				new SeriesDefinition("Instances", PlotType.Follow, PlotMetric.LiveInstancesCount),
				new SeriesDefinition("Bytes", PlotType.Follow, PlotMetric.TotalBytesCount),
				new SeriesDefinition("Bytes", PlotType.Follow, PlotMetric.LiveBytesCount),
				new SeriesDefinition("Allocs/sec", PlotType.Follow, PlotMetric.AllocsPerSec),
				new SeriesDefinition("Bytes/sec", PlotType.Follow, PlotMetric.BytesPerSec)
			};

		private readonly CheckEdit[] mainCheckBoxes;
		/// <summary>
		/// Legend-backed items on the overall statistics tab, indexed by the integer value of
		/// PlotMetric: sixteen slots, with slot 6 left null.
		/// </summary>
		private PlotItem[] mainPlotItems;
		/// <summary>
		/// Legend-backed items on the followed-type tab: nine slots, with only 0, 2, 7 and 8
		/// filled.
		/// </summary>
		private PlotItem[] typePlotItems;
		/// <summary>
		/// Check box items above the plot: nine slots with slot 6 left null, looked up by
		/// GetPlotItemByMetric.
		/// </summary>
		private PlotItem[] graphPlotItems;

		#region Designer Variables

		private DevExpress.XtraGrid.Columns.GridColumn colUndisposedInstances;
		private System.Windows.Forms.GroupBox groupBox15;
		private System.Windows.Forms.Panel panelCheckBoxes;
		private GaltaVan.UI.Layouts.FlowLayout groupBoxLayout;
		private CheckEdit checkEditBytesSec;
		private CheckEdit checkEditTotalBytes;
		private CheckEdit checkEditAllocsSec;
		private CheckEdit checkEditTotalInstances;
		private CheckEdit checkEditLiveInstances;
		private CheckEdit checkEditLiveBytes;
		private System.Windows.Forms.Label movedBytesLabel;
		private System.Windows.Forms.Label gen2GCsLabel;
		private System.Windows.Forms.Label gen1GCsLabel;
		private System.Windows.Forms.Label gen0GCsLabel;
		private System.Windows.Forms.Label bytesSecLabel;
		private System.Windows.Forms.Label allocsSecLabel;
		private System.Windows.Forms.Label liveBytesLabel;
		private System.Windows.Forms.Label totalBytesLabel;
		private System.Windows.Forms.Label liveInstancesLabel;
		private System.Windows.Forms.Label totalInstancesLabel;
		private System.Windows.Forms.Label rootReferencesLabel;
		private System.Windows.Forms.Label nonNullRootReferencesLabel;
		private System.Windows.Forms.Label instanceReferencesLabel;
		private ColorLegendControl checkBoxInstanceReferences;
		private ColorLegendControl checkBoxNonNullRootReferences;
		private ColorLegendControl checkBoxRootReferences;
		private ColorLegendControl checkBoxBytesMoved;
		private ColorLegendControl checkBoxGCCount2;
		private ColorLegendControl checkBoxGCCount1;
		private ColorLegendControl checkBoxGCCount0;
		private ColorLegendControl checkBoxBytesSec;
		private ColorLegendControl checkBoxAllocsSec;
		private ColorLegendControl checkBoxLiveBytes;
		private ColorLegendControl checkBoxTotalBytes;
		private ColorLegendControl checkBoxLiveInstances;
		private ColorLegendControl checkBoxTotalInstances;
		private DevExpress.XtraEditors.LabelControl statusLabel;
		private System.Windows.Forms.Panel panelPlot;
		private PlotControl plotControl;
		private System.Windows.Forms.Label separatorLabel;
		private System.Windows.Forms.Label footnoteLabel;
		private System.ComponentModel.IContainer components;
		private ColorLegendControl checkBoxDisposedInstances;
		private System.Windows.Forms.Label disposedInstancesLabel;
		private ColorLegendControl checkBoxUndisposedInstances;
		private System.Windows.Forms.Label undisposedInstancesLabel;
		private CheckEdit checkEditDisposedInstances;
		private CheckEdit checkEditUndisposedInstances;
		private ColorLegendControl checkBoxComments;
		private System.Windows.Forms.Panel panelStatistics;
		private System.Windows.Forms.Panel panelClasses;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private ClassGridControl profilingGridControl;
		private InstanceGridViewBase profilingGridView;
		private DevExpress.XtraGrid.Columns.GridColumn colResource;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
		private DevExpress.XtraGrid.Columns.GridColumn colCollect;
		private DevExpress.XtraGrid.Columns.GridColumn colNamespace;
		private DevExpress.XtraGrid.Columns.GridColumn colName;
		private DevExpress.XtraGrid.Columns.GridColumn colTotalInstances;
		private DevExpress.XtraGrid.Columns.GridColumn colLiveInstances;
		private DevExpress.XtraGrid.Columns.GridColumn colTotalBytes;
		private DevExpress.XtraGrid.Columns.GridColumn colLiveBytes;
		private DevExpress.XtraGrid.Columns.GridColumn colAllocsSec;
		private DevExpress.XtraGrid.Columns.GridColumn colBytesSec;
		private DevExpress.XtraGrid.Columns.GridColumn colDisposedInstances;
		private DevExpress.XtraTab.XtraTabPage mainTypesTab;
		private DevExpress.XtraTab.XtraTabPage ntsFollowTypesTab;
		private DevExpress.XtraTab.XtraTabControl mainTabControl;
		private DevExpress.XtraTab.XtraTabPage mainStatsPage;
		private DevExpress.XtraTab.XtraTabControl tabControlTypes;
		private DevExpress.XtraTab.XtraTabPage typesPage;
		private ColorLegendControl typeCheckBoxTotalBytes;
		private ColorLegendControl typeCheckBoxAllocsSec;
		private ColorLegendControl typeCheckBoxBytesSec;
		private ColorLegendControl typeCheckBoxTotalInstances;
		private System.Windows.Forms.Label typeAllocsSecLabel;
		private System.Windows.Forms.Label typeTotalBytesLabel;
		private System.Windows.Forms.Label typeTotalInstancesLabel;
		private System.Windows.Forms.Label typeBytesSecLabel;
		private ImageCollection smallToolbarImages;
		private ImageCollection imageCollection4;
		private ImageCollection largeToolbarImages;
		private ImageCollection largeTabImages;
		#endregion

		/// <summary>
		/// Created once in the constructor and never reassigned, so IMemorySource always hands out
		/// the same adapter and host.
		/// </summary>
		private DataSourceAdapter dataAdapter;
		private PlotHost plotHost;
		/// <summary>
		/// Stays null until setupFont runs while the form has a parent.
		/// </summary>
		private FontDescr normalFont;

		/// <summary>
		/// Builds every control, wires the helpers and plot settings, then adds the extra disposed
		/// and undisposed controls and fills the metric-indexed arrays. The order matters. Install
		/// creates every control the later steps read, and Owner must be set before the grid asks
		/// for captions or filter text. PlotHost subscribes to checkBoxComments in its constructor,
		/// and the cloned controls must exist before the arrays reference them.
		/// </summary>
		public RealTimeForm()
		{
			Install();

			// ClassGridControl reads the form's columns, settings and session through this
			// reference.
			profilingGridControl.Owner = this;

			dataAdapter = new DataSourceAdapter(this);
			plotHost = new PlotHost(this);

			// Plot settings go through the plot control's own API. The form is registered as a
			// command listener for plotControl, and PlotRequest events go to
			// plotControl_PlotRequest. Wu is called again here with PlotStyle.Line, after
			// Install's call with PlotStyle.Area.
			plotControl.vv().sF(CultureHelper.FormatCulture);
			GaltaVan.UI.UICommandManager.AddDocCommandListener(plotControl, this);
			plotControl.vB().Fu(AxisScale.TimeSpan);
			plotControl.iq(PlotMode.AutoScroll);
			plotControl.Wu(PlotStyle.Line);
			plotControl.hP(new PlotRequestHandler(plotControl_PlotRequest));

			// The disposed and undisposed rows have no controls of their own in Install. They copy
			// the bounds, color and tab index of the Total bytes and Live bytes rows and start
			// hidden, so each pair overlaps on screen and shares a color. Which one shows depends
			// on Visible being set through the PlotItems in slots 2/4 and 3/5.
			checkBoxDisposedInstances = createLegendItem(checkBoxTotalBytes, "Disposed instances*:");
			disposedInstancesLabel = createDetailLabel(totalBytesLabel);
			checkBoxUndisposedInstances = createLegendItem(checkBoxLiveBytes, "Undisposed instances*:");
			undisposedInstancesLabel = createDetailLabel(liveBytesLabel);

			// The same overlay scheme for the check boxes above the plot: the disposed and
			// undisposed boxes sit exactly where Total bytes and Live bytes are and start hidden.
			checkEditDisposedInstances = createCheckBox(checkEditTotalBytes, "Disposed instances*");
			checkEditUndisposedInstances = createCheckBox(checkEditLiveBytes, "Undisposed instances*");

			// Each slot index is the integer value of the PlotMetric the item stands for, as
			// GetPlotItem reads it. Slot 6 stays null, so the metric with that value has no item
			// on this tab and a lookup for it meets the empty-slot condition.
			PlotItem[] plotItems = new PlotItem[16];
			plotItems[0] = new PlotItem(checkBoxTotalInstances, totalInstancesLabel);
			plotItems[1] = new PlotItem(checkBoxLiveInstances, liveInstancesLabel);
			plotItems[2] = new PlotItem(checkBoxTotalBytes, totalBytesLabel);
			plotItems[3] = new PlotItem(checkBoxLiveBytes, liveBytesLabel);
			plotItems[4] = new PlotItem(checkBoxDisposedInstances, disposedInstancesLabel);
			plotItems[5] = new PlotItem(checkBoxUndisposedInstances, undisposedInstancesLabel);
			plotItems[7] = new PlotItem(checkBoxAllocsSec, allocsSecLabel);
			plotItems[8] = new PlotItem(checkBoxBytesSec, bytesSecLabel);
			plotItems[9] = new PlotItem(checkBoxGCCount0, gen0GCsLabel);
			plotItems[10] = new PlotItem(checkBoxGCCount1, gen1GCsLabel);
			plotItems[11] = new PlotItem(checkBoxGCCount2, gen2GCsLabel);
			plotItems[12] = new PlotItem(checkBoxRootReferences, rootReferencesLabel);
			plotItems[13] = new PlotItem(checkBoxNonNullRootReferences, nonNullRootReferencesLabel);
			plotItems[14] = new PlotItem(checkBoxInstanceReferences, instanceReferencesLabel);
			plotItems[15] = new PlotItem(checkBoxBytesMoved, movedBytesLabel);
			mainPlotItems = plotItems;

			// The followed-type tab has only four series: total instances, total bytes,
			// allocations per second and bytes per second, in slots 0, 2, 7 and 8. Every other
			// slot stays null.
			PlotItem[] typeItems = new PlotItem[9];
			typeItems[0] = new PlotItem(typeCheckBoxTotalInstances, typeTotalInstancesLabel);
			typeItems[2] = new PlotItem(typeCheckBoxTotalBytes, typeTotalBytesLabel);
			typeItems[7] = new PlotItem(typeCheckBoxAllocsSec, typeAllocsSecLabel);
			typeItems[8] = new PlotItem(typeCheckBoxBytesSec, typeBytesSecLabel);
			typePlotItems = typeItems;

			// Check box items use the single-argument constructor, so they have no value label and
			// no color. The slots follow the same numbering as mainPlotItems, up to slot 8.
			PlotItem[] graphItems = new PlotItem[9];
			graphItems[0] = new PlotItem(checkEditTotalInstances);
			graphItems[1] = new PlotItem(checkEditLiveInstances);
			graphItems[2] = new PlotItem(checkEditTotalBytes);
			graphItems[3] = new PlotItem(checkEditLiveBytes);
			graphItems[4] = new PlotItem(checkEditDisposedInstances);
			graphItems[5] = new PlotItem(checkEditUndisposedInstances);
			graphItems[7] = new PlotItem(checkEditAllocsSec);
			graphItems[8] = new PlotItem(checkEditBytesSec);
			graphPlotItems = graphItems;

			mainCheckBoxes = new CheckEdit[]
				{
					checkEditTotalInstances, checkEditLiveInstances, checkEditTotalBytes, checkEditLiveBytes,
					checkEditAllocsSec, checkEditBytesSec, checkEditDisposedInstances, checkEditUndisposedInstances
				};

			// Usually does nothing here, because a new control may have no parent yet.
			// OnParentChanged and OnParentFontChanged call it again once there is one.
			setupFont();

			AxisFormatter axisFormatter = new AxisFormatter(plotControl.vc(), plotControl, false);
			axisFormatter.cD(LabelPlacement.Inside);
			axisFormatter.cm("#,0");
			plotControl.Tu(axisFormatter, true);

			// Clears the "123,123,123" sample text that Install puts in every value label, so no
			// placeholder numbers show before real values arrive.
			updateStatus();
			// Picks captions, status text and type tabs for the current base.l mode. Doing this
			// here overrides the "Classes" tab title and the two-tab list set in Install.
			updateShowStatus();
		}

		/// <summary>
		/// Binds the form to a session controller. mp is stored here and read later by OnLoad,
		/// UpdateCommand and ProcessCommand, so this call must come before the form loads and
		/// before any command reaches it. The grid is then set up with the view, base.Y and
		/// ReportFormat.Text.
		/// </summary>
		void IMemorySource.SetDocument(RealTimeSessionController controller)
		{
			base.We(((BrowserBase)controller).C);
			mp = controller;
			profilingGridControl.kc(profilingGridView, base.Y, null, ReportFormat.Text);
		}

		IRealTimeDataAdapter IMemorySource.DataAdapter
		{
			get { return dataAdapter; }
		}

		IPlotHost IMemorySource.Plots
		{
			get { return plotHost; }
		}

		/// <summary>
		/// Adds a toolbar to panelPlot with three plot-mode commands, a separator and the two
		/// presenter toggles, choosing the icon size from the settings of the bound controller.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			CommandData[] data = new CommandData[]
				{
					UICommandManager.getCommandData(ProfilerCommands.c),
					UICommandManager.getCommandData(ProfilerCommands.N),
					UICommandManager.getCommandData(ProfilerCommands.G),
					UICommandManager.getCommandData(UICommand.SEPARATOR),
					UICommandManager.getCommandData(RealTimeCommands.ConnectGcsCommand),
					UICommandManager.getCommandData(RealTimeCommands.IncludeZeroCommand)
				};
			ImageCollection imgs = this.smallToolbarImages;
			ProfileConfig config = ((BrowserBase)mp).C.l;
			// With large icons, both the toolbar images and the type-tab images switch to the
			// 24x24 collections. Otherwise tabControlTypes keeps imageCollection4 from Install.
			if (config.PD().UseLargeIcons)
			{
				imgs = this.largeToolbarImages;
				tabControlTypes.Images = this.largeTabImages;
			}
			// Image i goes to command i, except that entry 3 is the separator and gets no image,
			// so images 3 and 4 go to entries 4 and 5. Inserting a command means shifting both
			// these indexes and the image collections.
			data[0].SmallImage = imgs.Images[0];
			data[1].SmallImage = imgs.Images[1];
			data[2].SmallImage = imgs.Images[2];
			data[4].SmallImage = imgs.Images[3];
			data[5].SmallImage = imgs.Images[4];

			UIBuilder builder = UICommandManager.GetCommandUIBuilder(this);
			// StaticCommandSet wraps the fixed array; the toolbar shows only these six entries.
			builder.AddControlBar(panelPlot, new StaticCommandSet(data), null);
		}

		/// <summary>
		/// Makes a hidden copy of an existing legend with the same bounds, color and tab index, in
		/// the same parent, with the given text. Checked is left at the control's default.
		/// CheckedChanged goes to legendItemChanged, like the legends from Install, so toggling the
		/// copy raises LegendToggled.
		/// </summary>
		private ColorLegendControl createLegendItem(ColorLegendControl legendItem, string text)
		{
			ColorLegendControl newItem = new ColorLegendControl();
			newItem.Bounds = legendItem.Bounds;
			newItem.LegendColor = legendItem.LegendColor;
			newItem.Text = text;
			newItem.Visible = false;
			newItem.TabIndex = legendItem.TabIndex;
			newItem.CheckedChanged += new EventHandler(this.legendItemChanged);

			// Adding the copy to the template's parent, not to a fixed panel, keeps it on the same
			// tab and at the same coordinates.
			legendItem.Parent.Controls.Add(newItem);

			return newItem;
		}

		/// <summary>
		/// Hidden copy of a value label with the same bounds, tab index, alignment and flat style.
		/// It starts with no text, so updateStatus or a caller fills it in.
		/// </summary>
		private System.Windows.Forms.Label createDetailLabel(System.Windows.Forms.Label label)
		{
			System.Windows.Forms.Label detailLabel = new System.Windows.Forms.Label();
			detailLabel.Bounds = label.Bounds;
			detailLabel.Visible = false;
			detailLabel.TabIndex = label.TabIndex;
			detailLabel.TextAlign = label.TextAlign;
			detailLabel.FlatStyle = label.FlatStyle;

			label.Parent.Controls.Add(detailLabel);

			return detailLabel;
		}

		/// <summary>
		/// Clones a CheckEdit's bounds and top-right anchor, so the copy moves with the original
		/// when the page resizes. CheckedChanged goes to infoChanged, so toggling it raises
		/// OptionsChanged.
		/// </summary>
		private CheckEdit createCheckBox(CheckEdit checkBox, string text)
		{
			CheckEdit newCheckBox = new CheckEdit();

			newCheckBox.Bounds   = checkBox.Bounds;
			newCheckBox.Anchor   = checkBox.Anchor;
			newCheckBox.Text   = text;
			newCheckBox.Visible   = false;
			newCheckBox.TabIndex   = checkBox.TabIndex;
			newCheckBox.CheckedChanged +=  new System.EventHandler(this.infoChanged);

			checkBox.Parent.Controls.Add(newCheckBox);

			return newCheckBox;
		}

		/// <summary>
		/// Applies the form's font to the plot and makes the status label bold with the same face.
		/// Without a parent the call does nothing, and normalFont stays as it was.
		/// </summary>
		private void setupFont()
		{
			if (this.Parent != null)
			{
				plotControl.iR(this.Font);
				plotControl.iP(this.Font);
				normalFont = new FontDescr(Font);
				statusLabel.Appearance.Font = new Font(Font, FontStyle.Bold);
			}
		}

		/// <summary>
		/// Chooses between two modes on base.l. When it is true, the text mentions types and
		/// resources, the columns read Namespace/System and Name/Resource, and both type tabs are
		/// shown. When it is false, only types are mentioned and the followed-type tab is taken
		/// out. Clearing before AddRange keeps repeated calls from adding a tab twice.
		/// </summary>
		private void updateShowStatus()
		{
			if (base.l)
			{
				statusLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
				typesPage.Text = "Types/Resources";

				colNamespace.Caption = "Namespace/System";
				colName.Caption = "Name/Resource";
				tabControlTypes.TabPages.Clear();
				tabControlTypes.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.mainTypesTab, this.ntsFollowTypesTab });
			}
			else
			{
				statusLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
				typesPage.Text = "Types";

				colNamespace.Caption = "Namespace";
				colName.Caption = "Name";
				tabControlTypes.TabPages.Clear();
				tabControlTypes.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.mainTypesTab });
			}
		}

		/// <summary>
		/// The font can change through the parent as well as directly, so both the parent font and
		/// the parent itself trigger setupFont.
		/// </summary>
		protected override void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);
			setupFont();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			setupFont();
		}

		/// <summary>
		/// updateShowStatus depends only on base.l, so it is rerun whenever either of these events
		/// arrives.
		/// </summary>
		protected override void OnLayoutModeChanged(EventArgs e)
		{
			base.OnLayoutModeChanged (e);
			updateShowStatus();
		}

		protected override void OnSettingsChanged(EventArgs e)
		{
			base.OnSettingsChanged (e);
			updateShowStatus();
		}

		public void ResetData()
		{
		}

		/// <summary>
		/// Blanks every value label, including the two cloned detail labels and the four labels of
		/// the followed-type tab.
		/// </summary>
		private void updateStatus()
		{
			totalInstancesLabel.Text = "";
			totalBytesLabel.Text = "";
			allocsSecLabel.Text = "";
			bytesSecLabel.Text = "";
			liveInstancesLabel.Text = "";
			liveBytesLabel.Text = "";
			gen0GCsLabel.Text = "";
			gen1GCsLabel.Text = "";
			gen2GCsLabel.Text = "";
			movedBytesLabel.Text = "";
			rootReferencesLabel.Text = "";
			nonNullRootReferencesLabel.Text = "";
			instanceReferencesLabel.Text = "";
			disposedInstancesLabel.Text = "";
			undisposedInstancesLabel.Text = "";
			typeTotalInstancesLabel.Text = "";
			typeTotalBytesLabel.Text = "";
			typeAllocsSecLabel.Text = "";
			typeBytesSecLabel.Text = "";
		}

		/// <summary>
		/// ntsFollowTypesTab and statusLabel are disposed explicitly because updateShowStatus and
		/// PlaceholderVisible can take them out of the control tree. A control that is no longer a
		/// child is not disposed along with its former parent. components owns the image
		/// collections, since they were created with it as their container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				this.ntsFollowTypesTab.Dispose();
				this.statusLabel.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Prepared Method
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void Install()
		{
			// components is created first because each image collection is constructed with it as
			// its container, and Dispose releases them through it.
			this.components = new System.ComponentModel.Container();
			// Reads the form's embedded resources; the image streams and check box pictures below
			// come from here.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeForm));
			this.mainTabControl = new DevExpress.XtraTab.XtraTabControl();
			this.mainStatsPage = new DevExpress.XtraTab.XtraTabPage();
			this.panelStatistics = new System.Windows.Forms.Panel();
			this.tabControlTypes = new DevExpress.XtraTab.XtraTabControl();
			this.imageCollection4 = new DevExpress.Utils.ImageCollection(this.components);
			this.mainTypesTab = new DevExpress.XtraTab.XtraTabPage();
			this.totalInstancesLabel = new System.Windows.Forms.Label();
			this.checkBoxInstanceReferences = new ColorLegendControl();
			this.instanceReferencesLabel = new System.Windows.Forms.Label();
			this.checkBoxNonNullRootReferences = new ColorLegendControl();
			this.nonNullRootReferencesLabel = new System.Windows.Forms.Label();
			this.checkBoxRootReferences = new ColorLegendControl();
			this.rootReferencesLabel = new System.Windows.Forms.Label();
			this.checkBoxBytesMoved = new ColorLegendControl();
			this.movedBytesLabel = new System.Windows.Forms.Label();
			this.checkBoxGCCount2 = new ColorLegendControl();
			this.gen2GCsLabel = new System.Windows.Forms.Label();
			this.checkBoxGCCount1 = new ColorLegendControl();
			this.gen1GCsLabel = new System.Windows.Forms.Label();
			this.checkBoxGCCount0 = new ColorLegendControl();
			this.gen0GCsLabel = new System.Windows.Forms.Label();
			this.checkBoxBytesSec = new ColorLegendControl();
			this.bytesSecLabel = new System.Windows.Forms.Label();
			this.checkBoxAllocsSec = new ColorLegendControl();
			this.allocsSecLabel = new System.Windows.Forms.Label();
			this.checkBoxLiveBytes = new ColorLegendControl();
			this.liveBytesLabel = new System.Windows.Forms.Label();
			this.checkBoxTotalBytes = new ColorLegendControl();
			this.liveInstancesLabel = new System.Windows.Forms.Label();
			this.totalBytesLabel = new System.Windows.Forms.Label();
			this.checkBoxTotalInstances = new ColorLegendControl();
			this.checkBoxLiveInstances = new ColorLegendControl();
			this.ntsFollowTypesTab = new DevExpress.XtraTab.XtraTabPage();
			this.typeCheckBoxTotalBytes = new ColorLegendControl();
			this.typeCheckBoxAllocsSec = new ColorLegendControl();
			this.typeCheckBoxBytesSec = new ColorLegendControl();
			this.typeCheckBoxTotalInstances = new ColorLegendControl();
			this.typeAllocsSecLabel = new System.Windows.Forms.Label();
			this.typeTotalBytesLabel = new System.Windows.Forms.Label();
			this.typeTotalInstancesLabel = new System.Windows.Forms.Label();
			this.typeBytesSecLabel = new System.Windows.Forms.Label();
			this.panelPlot = new System.Windows.Forms.Panel();
			this.plotControl = new PlotControl();
			this.panelCheckBoxes = new System.Windows.Forms.Panel();
			this.statusLabel = new DevExpress.XtraEditors.LabelControl();
			this.checkEditLiveBytes = new CheckEdit();
			this.checkEditLiveInstances = new CheckEdit();
			this.checkEditBytesSec = new CheckEdit();
			this.checkEditTotalBytes = new CheckEdit();
			this.checkEditAllocsSec = new CheckEdit();
			this.checkEditTotalInstances = new CheckEdit();
			this.groupBox15 = new System.Windows.Forms.GroupBox();
			this.separatorLabel = new System.Windows.Forms.Label();
			this.checkBoxComments = new ColorLegendControl();
			this.footnoteLabel = new System.Windows.Forms.Label();
			this.typesPage = new DevExpress.XtraTab.XtraTabPage();
			this.panelClasses = new System.Windows.Forms.Panel();
			this.profilingGridControl = new ClassGridControl();
			this.profilingGridView = new ClassGridView();
			this.colResource = new DevExpress.XtraGrid.Columns.GridColumn();
			this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.colCollect = new DevExpress.XtraGrid.Columns.GridColumn();
			this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.colNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colTotalInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colLiveInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colTotalBytes = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colLiveBytes = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colAllocsSec = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colBytesSec = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colDisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colUndisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			this.groupBoxLayout = new GaltaVan.UI.Layouts.FlowLayout();
			this.smallToolbarImages = new DevExpress.Utils.ImageCollection(this.components);
			this.largeToolbarImages = new DevExpress.Utils.ImageCollection(this.components);
			this.largeTabImages = new DevExpress.Utils.ImageCollection(this.components);
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
			// Every BeginInit and SuspendLayout here is paired with an EndInit or ResumeLayout at
			// the end of the method, so the property changes in between are applied as one batch.
			this.mainTabControl.SuspendLayout();
			this.mainStatsPage.SuspendLayout();
			this.panelStatistics.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tabControlTypes)).BeginInit();
			this.tabControlTypes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).BeginInit();
			this.mainTypesTab.SuspendLayout();
			this.ntsFollowTypesTab.SuspendLayout();
			this.panelPlot.SuspendLayout();
			this.panelCheckBoxes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkEditLiveBytes.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditLiveInstances.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditBytesSec.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditTotalBytes.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditAllocsSec.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditTotalInstances.Properties)).BeginInit();
			this.typesPage.SuspendLayout();
			this.panelClasses.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.profilingGridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.profilingGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.smallToolbarImages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.largeToolbarImages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.largeTabImages)).BeginInit();
			this.SuspendLayout();
			// 
			// mainTabControl
			// 
			this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTabControl.Location = new System.Drawing.Point(0, 0);
			this.mainTabControl.Name = "mainTabControl";
			this.mainTabControl.SelectedTabPage = this.mainStatsPage;
			this.mainTabControl.Size = new System.Drawing.Size(874, 388);
			this.mainTabControl.TabIndex = 0;
			// Two top-level pages: the graph with statistics, and the types grid. The statistics
			// page is selected first.
			this.mainTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.mainStatsPage, this.typesPage });
			// 
			// mainStatsPage
			// 
			this.mainStatsPage.Controls.Add(this.panelStatistics);
			this.mainStatsPage.Name = "mainStatsPage";
			this.mainStatsPage.Size = new System.Drawing.Size(866, 360);
			this.mainStatsPage.Text = "Graph and statistics";
			// 
			// panelStatistics
			// 
			this.panelStatistics.Controls.Add(this.tabControlTypes);
			// Everything on the statistics page lives in panelStatistics. The check boxes made
			// later by createCheckBox land here too, because they are added to their template's
			// parent.
			this.panelStatistics.Controls.Add(this.panelPlot);
			this.panelStatistics.Controls.Add(this.panelCheckBoxes);
			this.panelStatistics.Controls.Add(this.checkEditLiveBytes);
			this.panelStatistics.Controls.Add(this.checkEditLiveInstances);
			this.panelStatistics.Controls.Add(this.checkEditBytesSec);
			this.panelStatistics.Controls.Add(this.checkEditTotalBytes);
			this.panelStatistics.Controls.Add(this.checkEditAllocsSec);
			this.panelStatistics.Controls.Add(this.checkEditTotalInstances);
			this.panelStatistics.Controls.Add(this.groupBox15);
			this.panelStatistics.Controls.Add(this.separatorLabel);
			this.panelStatistics.Controls.Add(this.checkBoxComments);
			this.panelStatistics.Controls.Add(this.footnoteLabel);
			this.panelStatistics.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelStatistics.Location = new System.Drawing.Point(0, 0);
			this.panelStatistics.Name = "panelStatistics";
			this.panelStatistics.Size = new System.Drawing.Size(866, 360);
			this.panelStatistics.TabIndex = 40;
			// 
			// tabControlTypes
			// 
			this.tabControlTypes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.tabControlTypes.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.tabControlTypes.Appearance.Options.UseBackColor = true;
			this.tabControlTypes.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
			this.tabControlTypes.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
			this.tabControlTypes.Images = this.imageCollection4;
			this.tabControlTypes.Location = new System.Drawing.Point(578, 6);
			this.tabControlTypes.Name = "tabControlTypes";
			this.tabControlTypes.SelectedTabPage = this.mainTypesTab;
			this.tabControlTypes.Size = new System.Drawing.Size(286, 310);
			this.tabControlTypes.TabIndex = 41;
			// Both type tabs start present; updateShowStatus replaces this list during
			// construction, depending on base.l.
			this.tabControlTypes.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.mainTypesTab, this.ntsFollowTypesTab });
			// 
			// imageCollection4
			// 
			this.imageCollection4.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mk.ImageStream")));
			this.imageCollection4.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// mainTypesTab
			// 
			this.mainTypesTab.Controls.Add(this.totalInstancesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxInstanceReferences);
			this.mainTypesTab.Controls.Add(this.instanceReferencesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxNonNullRootReferences);
			this.mainTypesTab.Controls.Add(this.nonNullRootReferencesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxRootReferences);
			this.mainTypesTab.Controls.Add(this.rootReferencesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxBytesMoved);
			this.mainTypesTab.Controls.Add(this.movedBytesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxGCCount2);
			this.mainTypesTab.Controls.Add(this.gen2GCsLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxGCCount1);
			this.mainTypesTab.Controls.Add(this.gen1GCsLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxGCCount0);
			this.mainTypesTab.Controls.Add(this.gen0GCsLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxBytesSec);
			this.mainTypesTab.Controls.Add(this.bytesSecLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxAllocsSec);
			this.mainTypesTab.Controls.Add(this.allocsSecLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxLiveBytes);
			this.mainTypesTab.Controls.Add(this.liveBytesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxTotalBytes);
			this.mainTypesTab.Controls.Add(this.liveInstancesLabel);
			this.mainTypesTab.Controls.Add(this.totalBytesLabel);
			this.mainTypesTab.Controls.Add(this.checkBoxTotalInstances);
			this.mainTypesTab.Controls.Add(this.checkBoxLiveInstances);
			this.mainTypesTab.ImageIndex = 0;
			this.mainTypesTab.Name = "mainTypesTab";
			this.mainTypesTab.Size = new System.Drawing.Size(251, 302);
			// 
			// totalInstancesLabel
			// 
			this.totalInstancesLabel.Location = new System.Drawing.Point(160, 8);
			this.totalInstancesLabel.Name = "totalInstancesLabel";
			this.totalInstancesLabel.Size = new System.Drawing.Size(82, 16);
			this.totalInstancesLabel.TabIndex = 1;
			// Sample text for layout only; updateStatus clears it at construction.
			this.totalInstancesLabel.Text = "123,123,123";
			this.totalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxInstanceReferences
			// 
			this.checkBoxInstanceReferences.Checked = false;
			this.checkBoxInstanceReferences.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.YellowGreen };
			this.checkBoxInstanceReferences.Location = new System.Drawing.Point(8, 218);
			this.checkBoxInstanceReferences.Name = "checkBoxInstanceReferences";
			this.checkBoxInstanceReferences.Size = new System.Drawing.Size(148, 18);
			this.checkBoxInstanceReferences.TabIndex = 22;
			this.checkBoxInstanceReferences.Text = "Instance references*:";
			// Every legend on this tab sends CheckedChanged to legendItemChanged, which raises
			// PlotHost.LegendToggled.
			this.checkBoxInstanceReferences.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// instanceReferencesLabel
			// 
			this.instanceReferencesLabel.Location = new System.Drawing.Point(161, 220);
			this.instanceReferencesLabel.Name = "instanceReferencesLabel";
			this.instanceReferencesLabel.Size = new System.Drawing.Size(81, 16);
			this.instanceReferencesLabel.TabIndex = 23;
			this.instanceReferencesLabel.Text = "123,123,123";
			this.instanceReferencesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxNonNullRootReferences
			// 
			this.checkBoxNonNullRootReferences.Checked = false;
			this.checkBoxNonNullRootReferences.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.OliveDrab };
			this.checkBoxNonNullRootReferences.Location = new System.Drawing.Point(8, 200);
			this.checkBoxNonNullRootReferences.Name = "checkBoxNonNullRootReferences";
			this.checkBoxNonNullRootReferences.Size = new System.Drawing.Size(170, 18);
			this.checkBoxNonNullRootReferences.TabIndex = 20;
			this.checkBoxNonNullRootReferences.Text = "Non-null root references*:";
			this.checkBoxNonNullRootReferences.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// nonNullRootReferencesLabel
			// 
			this.nonNullRootReferencesLabel.Location = new System.Drawing.Point(171, 202);
			this.nonNullRootReferencesLabel.Name = "nonNullRootReferencesLabel";
			this.nonNullRootReferencesLabel.Size = new System.Drawing.Size(71, 16);
			this.nonNullRootReferencesLabel.TabIndex = 21;
			this.nonNullRootReferencesLabel.Text = "123,123,123";
			this.nonNullRootReferencesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxRootReferences
			// 
			this.checkBoxRootReferences.Checked = false;
			this.checkBoxRootReferences.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Olive };
			this.checkBoxRootReferences.Location = new System.Drawing.Point(8, 182);
			this.checkBoxRootReferences.Name = "checkBoxRootReferences";
			this.checkBoxRootReferences.Size = new System.Drawing.Size(130, 18);
			this.checkBoxRootReferences.TabIndex = 18;
			this.checkBoxRootReferences.Text = "Root references*:";
			this.checkBoxRootReferences.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// rootReferencesLabel
			// 
			this.rootReferencesLabel.Location = new System.Drawing.Point(174, 184);
			this.rootReferencesLabel.Name = "rootReferencesLabel";
			this.rootReferencesLabel.Size = new System.Drawing.Size(68, 16);
			this.rootReferencesLabel.TabIndex = 19;
			this.rootReferencesLabel.Text = "123,123,123";
			this.rootReferencesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxBytesMoved
			// 
			this.checkBoxBytesMoved.Checked = false;
			this.checkBoxBytesMoved.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.PaleVioletRed };
			this.checkBoxBytesMoved.Location = new System.Drawing.Point(8, 240);
			this.checkBoxBytesMoved.Name = "checkBoxBytesMoved";
			this.checkBoxBytesMoved.Size = new System.Drawing.Size(120, 18);
			this.checkBoxBytesMoved.TabIndex = 24;
			this.checkBoxBytesMoved.Text = "Bytes moved*:";
			this.checkBoxBytesMoved.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// movedBytesLabel
			// 
			this.movedBytesLabel.Location = new System.Drawing.Point(134, 242);
			this.movedBytesLabel.Name = "movedBytesLabel";
			this.movedBytesLabel.Size = new System.Drawing.Size(108, 16);
			this.movedBytesLabel.TabIndex = 25;
			this.movedBytesLabel.Text = "123,123,123";
			this.movedBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxGCCount2
			// 
			this.checkBoxGCCount2.Checked = false;
			this.checkBoxGCCount2.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 192, 255) };
			this.checkBoxGCCount2.Location = new System.Drawing.Point(8, 160);
			this.checkBoxGCCount2.Name = "checkBoxGCCount2";
			this.checkBoxGCCount2.Size = new System.Drawing.Size(114, 18);
			this.checkBoxGCCount2.TabIndex = 16;
			this.checkBoxGCCount2.Text = "Gen #2 GCs*:";
			this.checkBoxGCCount2.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// gen2GCsLabel
			// 
			this.gen2GCsLabel.Location = new System.Drawing.Point(174, 162);
			this.gen2GCsLabel.Name = "gen2GCsLabel";
			this.gen2GCsLabel.Size = new System.Drawing.Size(68, 16);
			this.gen2GCsLabel.TabIndex = 17;
			this.gen2GCsLabel.Text = "123,123,123";
			this.gen2GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxGCCount1
			// 
			this.checkBoxGCCount1.Checked = false;
			this.checkBoxGCCount1.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 255) };
			this.checkBoxGCCount1.Location = new System.Drawing.Point(8, 142);
			this.checkBoxGCCount1.Name = "checkBoxGCCount1";
			this.checkBoxGCCount1.Size = new System.Drawing.Size(114, 18);
			this.checkBoxGCCount1.TabIndex = 14;
			this.checkBoxGCCount1.Text = "Gen #1 GCs*:";
			this.checkBoxGCCount1.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// gen1GCsLabel
			// 
			this.gen1GCsLabel.Location = new System.Drawing.Point(174, 144);
			this.gen1GCsLabel.Name = "gen1GCsLabel";
			this.gen1GCsLabel.Size = new System.Drawing.Size(68, 16);
			this.gen1GCsLabel.TabIndex = 15;
			this.gen1GCsLabel.Text = "123,123,123";
			this.gen1GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxGCCount0
			// 
			this.checkBoxGCCount0.Checked = false;
			this.checkBoxGCCount0.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Fuchsia };
			this.checkBoxGCCount0.Location = new System.Drawing.Point(8, 124);
			this.checkBoxGCCount0.Name = "checkBoxGCCount0";
			this.checkBoxGCCount0.Size = new System.Drawing.Size(114, 18);
			this.checkBoxGCCount0.TabIndex = 12;
			this.checkBoxGCCount0.Text = "Gen #0 GCs*:";
			this.checkBoxGCCount0.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// gen0GCsLabel
			// 
			this.gen0GCsLabel.Location = new System.Drawing.Point(174, 126);
			this.gen0GCsLabel.Name = "gen0GCsLabel";
			this.gen0GCsLabel.Size = new System.Drawing.Size(68, 16);
			this.gen0GCsLabel.TabIndex = 13;
			this.gen0GCsLabel.Text = "123,123,123";
			this.gen0GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxBytesSec
			// 
			this.checkBoxBytesSec.Checked = false;
			this.checkBoxBytesSec.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(128, 255, 128) };
			this.checkBoxBytesSec.Location = new System.Drawing.Point(8, 102);
			this.checkBoxBytesSec.Name = "checkBoxBytesSec";
			this.checkBoxBytesSec.Size = new System.Drawing.Size(96, 18);
			this.checkBoxBytesSec.TabIndex = 10;
			this.checkBoxBytesSec.Text = "Bytes/sec:";
			this.checkBoxBytesSec.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// bytesSecLabel
			// 
			this.bytesSecLabel.Location = new System.Drawing.Point(174, 104);
			this.bytesSecLabel.Name = "bytesSecLabel";
			this.bytesSecLabel.Size = new System.Drawing.Size(68, 16);
			this.bytesSecLabel.TabIndex = 11;
			this.bytesSecLabel.Text = "123,123,123";
			this.bytesSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxAllocsSec
			// 
			this.checkBoxAllocsSec.Checked = false;
			this.checkBoxAllocsSec.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Lime };
			this.checkBoxAllocsSec.Location = new System.Drawing.Point(8, 84);
			this.checkBoxAllocsSec.Name = "checkBoxAllocsSec";
			this.checkBoxAllocsSec.Size = new System.Drawing.Size(98, 18);
			this.checkBoxAllocsSec.TabIndex = 8;
			this.checkBoxAllocsSec.Text = "Allocs/sec:";
			this.checkBoxAllocsSec.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// allocsSecLabel
			// 
			this.allocsSecLabel.Location = new System.Drawing.Point(174, 86);
			this.allocsSecLabel.Name = "allocsSecLabel";
			this.allocsSecLabel.Size = new System.Drawing.Size(68, 16);
			this.allocsSecLabel.TabIndex = 9;
			this.allocsSecLabel.Text = "123,123,123";
			this.allocsSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxLiveBytes
			// 
			this.checkBoxLiveBytes.Checked = false;
			this.checkBoxLiveBytes.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 192, 192) };
			this.checkBoxLiveBytes.Location = new System.Drawing.Point(8, 60);
			this.checkBoxLiveBytes.Name = "checkBoxLiveBytes";
			this.checkBoxLiveBytes.Size = new System.Drawing.Size(158, 18);
			this.checkBoxLiveBytes.TabIndex = 6;
			this.checkBoxLiveBytes.Text = "Live bytes*:";
			this.checkBoxLiveBytes.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// liveBytesLabel
			// 
			this.liveBytesLabel.Location = new System.Drawing.Point(133, 62);
			this.liveBytesLabel.Name = "liveBytesLabel";
			this.liveBytesLabel.Size = new System.Drawing.Size(109, 16);
			this.liveBytesLabel.TabIndex = 7;
			this.liveBytesLabel.Text = "123,123,123";
			this.liveBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxTotalBytes
			// 
			this.checkBoxTotalBytes.Checked = false;
			this.checkBoxTotalBytes.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 128) };
			this.checkBoxTotalBytes.Location = new System.Drawing.Point(8, 42);
			this.checkBoxTotalBytes.Name = "checkBoxTotalBytes";
			this.checkBoxTotalBytes.Size = new System.Drawing.Size(148, 18);
			this.checkBoxTotalBytes.TabIndex = 4;
			this.checkBoxTotalBytes.Text = "Total bytes:";
			this.checkBoxTotalBytes.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// liveInstancesLabel
			// 
			this.liveInstancesLabel.Location = new System.Drawing.Point(154, 26);
			this.liveInstancesLabel.Name = "liveInstancesLabel";
			this.liveInstancesLabel.Size = new System.Drawing.Size(88, 16);
			this.liveInstancesLabel.TabIndex = 3;
			this.liveInstancesLabel.Text = "123,123,123";
			this.liveInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesLabel
			// 
			this.totalBytesLabel.Location = new System.Drawing.Point(133, 44);
			this.totalBytesLabel.Name = "totalBytesLabel";
			this.totalBytesLabel.Size = new System.Drawing.Size(109, 16);
			this.totalBytesLabel.TabIndex = 5;
			this.totalBytesLabel.Text = "123,123,123";
			this.totalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxTotalInstances
			// 
			this.checkBoxTotalInstances.Checked = false;
			this.checkBoxTotalInstances.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Red };
			this.checkBoxTotalInstances.Location = new System.Drawing.Point(8, 6);
			this.checkBoxTotalInstances.Name = "checkBoxTotalInstances";
			this.checkBoxTotalInstances.Size = new System.Drawing.Size(122, 18);
			this.checkBoxTotalInstances.TabIndex = 0;
			this.checkBoxTotalInstances.Text = "Total instances:";
			this.checkBoxTotalInstances.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// checkBoxLiveInstances
			// 
			this.checkBoxLiveInstances.Checked = false;
			this.checkBoxLiveInstances.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 96, 96) };
			this.checkBoxLiveInstances.Location = new System.Drawing.Point(8, 24);
			this.checkBoxLiveInstances.Name = "checkBoxLiveInstances";
			this.checkBoxLiveInstances.Size = new System.Drawing.Size(126, 18);
			this.checkBoxLiveInstances.TabIndex = 2;
			this.checkBoxLiveInstances.Text = "Live instances*:";
			this.checkBoxLiveInstances.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// ntsFollowTypesTab
			// 
			this.ntsFollowTypesTab.Controls.Add(this.typeCheckBoxTotalBytes);
			this.ntsFollowTypesTab.Controls.Add(this.typeCheckBoxAllocsSec);
			this.ntsFollowTypesTab.Controls.Add(this.typeCheckBoxBytesSec);
			this.ntsFollowTypesTab.Controls.Add(this.typeCheckBoxTotalInstances);
			this.ntsFollowTypesTab.Controls.Add(this.typeAllocsSecLabel);
			this.ntsFollowTypesTab.Controls.Add(this.typeTotalBytesLabel);
			this.ntsFollowTypesTab.Controls.Add(this.typeTotalInstancesLabel);
			this.ntsFollowTypesTab.Controls.Add(this.typeBytesSecLabel);
			this.ntsFollowTypesTab.ImageIndex = 1;
			this.ntsFollowTypesTab.Name = "ntsFollowTypesTab";
			this.ntsFollowTypesTab.Size = new System.Drawing.Size(251, 302);
			// 
			// typeCheckBoxTotalBytes
			// 
			this.typeCheckBoxTotalBytes.Checked = false;
			this.typeCheckBoxTotalBytes.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 128) };
			this.typeCheckBoxTotalBytes.Location = new System.Drawing.Point(8, 42);
			this.typeCheckBoxTotalBytes.Name = "typeCheckBoxTotalBytes";
			this.typeCheckBoxTotalBytes.Size = new System.Drawing.Size(148, 18);
			this.typeCheckBoxTotalBytes.TabIndex = 13;
			this.typeCheckBoxTotalBytes.Text = "Total bytes:";
			this.typeCheckBoxTotalBytes.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// typeCheckBoxAllocsSec
			// 
			this.typeCheckBoxAllocsSec.Checked = false;
			this.typeCheckBoxAllocsSec.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Lime };
			this.typeCheckBoxAllocsSec.Location = new System.Drawing.Point(8, 84);
			this.typeCheckBoxAllocsSec.Name = "typeCheckBoxAllocsSec";
			this.typeCheckBoxAllocsSec.Size = new System.Drawing.Size(98, 18);
			this.typeCheckBoxAllocsSec.TabIndex = 15;
			this.typeCheckBoxAllocsSec.Text = "Allocs/sec:";
			this.typeCheckBoxAllocsSec.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// typeCheckBoxBytesSec
			// 
			this.typeCheckBoxBytesSec.Checked = false;
			this.typeCheckBoxBytesSec.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(128, 255, 128) };
			this.typeCheckBoxBytesSec.Location = new System.Drawing.Point(8, 102);
			this.typeCheckBoxBytesSec.Name = "typeCheckBoxBytesSec";
			this.typeCheckBoxBytesSec.Size = new System.Drawing.Size(96, 18);
			this.typeCheckBoxBytesSec.TabIndex = 16;
			this.typeCheckBoxBytesSec.Text = "Bytes/sec:";
			this.typeCheckBoxBytesSec.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// typeCheckBoxTotalInstances
			// 
			this.typeCheckBoxTotalInstances.Checked = false;
			this.typeCheckBoxTotalInstances.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Red };
			this.typeCheckBoxTotalInstances.Location = new System.Drawing.Point(8, 6);
			this.typeCheckBoxTotalInstances.Name = "typeCheckBoxTotalInstances";
			this.typeCheckBoxTotalInstances.Size = new System.Drawing.Size(122, 18);
			this.typeCheckBoxTotalInstances.TabIndex = 11;
			this.typeCheckBoxTotalInstances.Text = "Total instances:";
			this.typeCheckBoxTotalInstances.CheckedChanged += new System.EventHandler(this.legendItemChanged);
			// 
			// typeAllocsSecLabel
			// 
			this.typeAllocsSecLabel.Location = new System.Drawing.Point(140, 86);
			this.typeAllocsSecLabel.Name = "typeAllocsSecLabel";
			this.typeAllocsSecLabel.Size = new System.Drawing.Size(102, 16);
			this.typeAllocsSecLabel.TabIndex = 21;
			this.typeAllocsSecLabel.Text = "123,123,123";
			this.typeAllocsSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// typeTotalBytesLabel
			// 
			this.typeTotalBytesLabel.Location = new System.Drawing.Point(122, 44);
			this.typeTotalBytesLabel.Name = "typeTotalBytesLabel";
			this.typeTotalBytesLabel.Size = new System.Drawing.Size(120, 16);
			this.typeTotalBytesLabel.TabIndex = 19;
			this.typeTotalBytesLabel.Text = "123,123,123";
			this.typeTotalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// typeTotalInstancesLabel
			// 
			this.typeTotalInstancesLabel.Location = new System.Drawing.Point(142, 8);
			this.typeTotalInstancesLabel.Name = "typeTotalInstancesLabel";
			this.typeTotalInstancesLabel.Size = new System.Drawing.Size(100, 16);
			this.typeTotalInstancesLabel.TabIndex = 17;
			this.typeTotalInstancesLabel.Text = "123,123,123";
			this.typeTotalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// typeBytesSecLabel
			// 
			this.typeBytesSecLabel.Location = new System.Drawing.Point(138, 104);
			this.typeBytesSecLabel.Name = "typeBytesSecLabel";
			this.typeBytesSecLabel.Size = new System.Drawing.Size(104, 16);
			this.typeBytesSecLabel.TabIndex = 22;
			this.typeBytesSecLabel.Text = "123,123,123";
			this.typeBytesSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panelPlot
			// 
			this.panelPlot.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// Anchored on all four sides so the plot grows with the page. OnLoad later adds the
			// command toolbar to this panel.
			this.panelPlot.Controls.Add(this.plotControl);
			this.panelPlot.Location = new System.Drawing.Point(6, 72);
			this.panelPlot.Name = "panelPlot";
			this.panelPlot.Size = new System.Drawing.Size(562, 282);
			this.panelPlot.TabIndex = 39;
			// 
			// plotControl
			// 
			this.plotControl.BackColor = System.Drawing.Color.Black;
			this.plotControl.WZ(System.Drawing.Color.White);
			this.plotControl.Dock = System.Windows.Forms.DockStyle.Fill;
			// Plot settings are set here through the plot control's own API. The constructor calls
			// Wu again with PlotStyle.Line after Install returns, so the style set here is not the
			// last one applied.
			this.plotControl.hq(60d);
			this.plotControl.Tc(true);
			this.plotControl.Location = new System.Drawing.Point(0, 0);
			this.plotControl.AT(System.Drawing.Color.DarkSlateBlue);
			this.plotControl.PG(System.Drawing.Color.White);
			this.plotControl.vP(System.Drawing.Color.Green);
			this.plotControl.Ps(System.Drawing.Color.White);
			this.plotControl.Name = "plotControl1";
			this.plotControl.fv(PlotDisplayMode.Continuous);
			this.plotControl.Size = new System.Drawing.Size(562, 282);
			this.plotControl.Tf(0d);
			this.plotControl.TabIndex = 0;
			this.plotControl.iT(System.Drawing.Color.White);
			this.plotControl.Wu(PlotStyle.Area);
			this.plotControl.WR(System.Drawing.Color.White);
			this.plotControl.Click += new System.EventHandler(this.plotControl_Click);
			// 
			// panelCheckBoxes
			// 
			this.panelCheckBoxes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// Starts holding only statusLabel. At run time PlotHost.PlaceholderVisible and
			// AddPlotItem change what it contains.
			this.panelCheckBoxes.Controls.Add(this.statusLabel);
			this.panelCheckBoxes.Location = new System.Drawing.Point(6, 8);
			this.panelCheckBoxes.Name = "panelCheckBoxes";
			this.panelCheckBoxes.Size = new System.Drawing.Size(298, 58);
			this.panelCheckBoxes.TabIndex = 0;
			// 
			// statusLabel
			// 
			this.statusLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.statusLabel.Appearance.Options.UseFont = true;
			this.statusLabel.Appearance.Options.UseTextOptions = true;
			this.statusLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.statusLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.statusLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.statusLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.statusLabel.Location = new System.Drawing.Point(0, 0);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(280, 56);
			this.statusLabel.TabIndex = 0;
			// Same text as the resource mode of updateShowStatus, which overwrites it during
			// construction either way.
			this.statusLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
			// 
			// checkEditLiveBytes
			// 
			this.checkEditLiveBytes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditLiveBytes.Location = new System.Drawing.Point(434, 28);
			this.checkEditLiveBytes.Name = "checkEditLiveBytes";
			this.checkEditLiveBytes.Properties.Caption = "Live bytes*";
			this.checkEditLiveBytes.Size = new System.Drawing.Size(128, 18);
			this.checkEditLiveBytes.TabIndex = 5;
			this.checkEditLiveBytes.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// checkEditLiveInstances
			// 
			this.checkEditLiveInstances.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditLiveInstances.Location = new System.Drawing.Point(434, 10);
			this.checkEditLiveInstances.Name = "checkEditLiveInstances";
			this.checkEditLiveInstances.Properties.Caption = "Live instances*";
			this.checkEditLiveInstances.Size = new System.Drawing.Size(100, 18);
			this.checkEditLiveInstances.TabIndex = 3;
			this.checkEditLiveInstances.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// checkEditBytesSec
			// 
			this.checkEditBytesSec.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditBytesSec.Location = new System.Drawing.Point(434, 46);
			this.checkEditBytesSec.Name = "checkEditBytesSec";
			this.checkEditBytesSec.Properties.Caption = "Bytes/sec";
			this.checkEditBytesSec.Size = new System.Drawing.Size(90, 18);
			this.checkEditBytesSec.TabIndex = 7;
			this.checkEditBytesSec.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// checkEditTotalBytes
			// 
			this.checkEditTotalBytes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditTotalBytes.Location = new System.Drawing.Point(314, 28);
			this.checkEditTotalBytes.Name = "checkEditTotalBytes";
			this.checkEditTotalBytes.Properties.Caption = "Total bytes";
			this.checkEditTotalBytes.Size = new System.Drawing.Size(118, 18);
			this.checkEditTotalBytes.TabIndex = 4;
			this.checkEditTotalBytes.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// checkEditAllocsSec
			// 
			this.checkEditAllocsSec.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditAllocsSec.Location = new System.Drawing.Point(314, 46);
			this.checkEditAllocsSec.Name = "checkEditAllocsSec";
			this.checkEditAllocsSec.Properties.Caption = "Allocs/sec";
			this.checkEditAllocsSec.Size = new System.Drawing.Size(84, 18);
			this.checkEditAllocsSec.TabIndex = 6;
			this.checkEditAllocsSec.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// checkEditTotalInstances
			// 
			this.checkEditTotalInstances.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkEditTotalInstances.Location = new System.Drawing.Point(314, 10);
			this.checkEditTotalInstances.Name = "checkEditTotalInstances";
			this.checkEditTotalInstances.Properties.Caption = "Total instances";
			this.checkEditTotalInstances.Size = new System.Drawing.Size(102, 18);
			this.checkEditTotalInstances.TabIndex = 2;
			this.checkEditTotalInstances.CheckedChanged += new System.EventHandler(this.infoChanged);
			// 
			// groupBox15
			// 
			this.groupBox15.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			// A group box only 2 pixels wide, drawn as a vertical line at x = 308. That is between
			// panelCheckBoxes, which ends at 6 + 298 = 304, and the check box column at 314. It
			// starts at y = -6, so its top edge falls above the panel.
			this.groupBox15.Location = new System.Drawing.Point(308, -6);
			this.groupBox15.Name = "groupBox15";
			this.groupBox15.Size = new System.Drawing.Size(2, 76);
			this.groupBox15.TabIndex = 1;
			this.groupBox15.TabStop = false;
			this.groupBox15.Text = "groupBox15";
			// 
			// separatorLabel
			// 
			this.separatorLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.separatorLabel.Location = new System.Drawing.Point(0, 68);
			this.separatorLabel.Name = "separatorLabel";
			this.separatorLabel.Size = new System.Drawing.Size(568, 2);
			this.separatorLabel.TabIndex = 8;
			// 
			// checkBoxComments
			// 
			this.checkBoxComments.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			// Starts checked and has no handler here. PlotHost's constructor attaches the one that
			// raises CommentsToggled.
			this.checkBoxComments.Checked = true;
			this.checkBoxComments.LegendColors = new System.Drawing.Color[] { System.Drawing.Color.Cyan };
			this.checkBoxComments.Location = new System.Drawing.Point(614, 318);
			this.checkBoxComments.Name = "checkBoxComments";
			this.checkBoxComments.Size = new System.Drawing.Size(176, 18);
			this.checkBoxComments.TabIndex = 27;
			this.checkBoxComments.Text = "Comments";
			// 
			// footnoteLabel
			// 
			this.footnoteLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.footnoteLabel.Location = new System.Drawing.Point(602, 336);
			this.footnoteLabel.Name = "footnoteLabel";
			this.footnoteLabel.Size = new System.Drawing.Size(192, 20);
			this.footnoteLabel.TabIndex = 26;
			this.footnoteLabel.Text = "*= Only updated at garbage collects";
			this.footnoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// typesPage
			// 
			this.typesPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
			this.typesPage.Appearance.PageClient.Options.UseBackColor = true;
			this.typesPage.Controls.Add(this.panelClasses);
			this.typesPage.Name = "typesPage";
			this.typesPage.Size = new System.Drawing.Size(866, 360);
			// Placeholder title; updateShowStatus sets it to "Types" or "Types/Resources".
			this.typesPage.Text = "Classes";
			// 
			// panelClasses
			// 
			this.panelClasses.BackColor = System.Drawing.SystemColors.Control;
			this.panelClasses.Controls.Add(this.profilingGridControl);
			this.panelClasses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelClasses.Location = new System.Drawing.Point(0, 0);
			this.panelClasses.Name = "panelClasses";
			this.panelClasses.Size = new System.Drawing.Size(866, 360);
			this.panelClasses.TabIndex = 3;
			// 
			// profilingGridControl
			// 
			this.profilingGridControl.i = false;
			this.profilingGridControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.profilingGridControl.Location = new System.Drawing.Point(4, 4);
			// The grid's main view is the ClassGridView instance, held through the
			// InstanceGridViewBase field.
			this.profilingGridControl.MainView = this.profilingGridView;
			this.profilingGridControl.Name = "profilingGridControl";
			this.profilingGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { this.repositoryItemCheckEdit1, this.repositoryItemCheckEdit2 });
			this.profilingGridControl.Size = new System.Drawing.Size(858, 354);
			this.profilingGridControl.TabIndex = 3;
			this.profilingGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.profilingGridView });
			this.profilingGridControl.d = null;
			// 
			// profilingGridView
			// 
			this.profilingGridView.ColumnPanelRowHeight = 40;
			// The order here gives VisibleIndex 0 to 11. The first two columns are fixed-width
			// check columns and the rest are text and number columns. This is the split
			// ClassGridControl.GetDefaultSortOrder uses to choose ascending or descending.
			this.profilingGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
				this.colResource,
				this.colCollect,
				this.colNamespace,
				this.colName,
				this.colTotalInstances,
				this.colLiveInstances,
				this.colTotalBytes,
				this.colLiveBytes,
				this.colAllocsSec,
				this.colBytesSec,
				this.colDisposedInstances,
				this.colUndisposedInstances});
			this.profilingGridView.GridControl = this.profilingGridControl;
			this.profilingGridView.Name = "realTimeGridView";
			this.profilingGridView.OptionsBehavior.AllowIncrementalSearch = true;
			this.profilingGridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
			this.profilingGridView.OptionsCustomization.AllowGroup = false;
			this.profilingGridView.OptionsFilter.AllowMRUFilterList = false;
			this.profilingGridView.OptionsMenu.EnableFooterMenu = false;
			this.profilingGridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.profilingGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			// The auto-filter row is where users type the Namespace and Name filters that
			// GetFilterDescription phrases. The numeric columns turn auto filtering off.
			this.profilingGridView.OptionsView.ShowAutoFilterRow = true;
			this.profilingGridView.OptionsView.ShowGroupPanel = false;
			this.profilingGridView.OptionsView.ShowIndicator = false;
			// 
			// colResource
			// 
			this.colResource.Caption = "Resource";
			this.colResource.ColumnEdit = this.repositoryItemCheckEdit2;
			this.colResource.FieldName = "IsResource";
			this.colResource.MinWidth = 26;
			this.colResource.Name = "gcResource";
			// Read-only icon column: no caption, a fixed 26-pixel width, and the custom pictures
			// of repositoryItemCheckEdit2.
			this.colResource.OptionsColumn.AllowEdit = false;
			this.colResource.OptionsColumn.AllowIncrementalSearch = false;
			this.colResource.OptionsColumn.AllowSize = false;
			this.colResource.OptionsColumn.FixedWidth = true;
			this.colResource.OptionsColumn.ReadOnly = true;
			this.colResource.OptionsColumn.ShowCaption = false;
			this.colResource.OptionsFilter.AllowFilter = false;
			this.colResource.Visible = true;
			this.colResource.VisibleIndex = 0;
			this.colResource.Width = 26;
			// 
			// repositoryItemCheckEdit2
			// 
			this.repositoryItemCheckEdit2.AutoHeight = false;
			this.repositoryItemCheckEdit2.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
			this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Tk.PictureChecked")));
			this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Tk.PictureGrayed")));
			this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Tk.PictureUnchecked")));
			// 
			// colCollect
			// 
			this.colCollect.Caption = "Graph";
			// The only editable column. Its editor's EditValueChanged posts each click straight to
			// the data row.
			this.colCollect.ColumnEdit = this.repositoryItemCheckEdit1;
			this.colCollect.FieldName = "Collect";
			this.colCollect.Name = "gcGraph";
			this.colCollect.OptionsColumn.AllowIncrementalSearch = false;
			this.colCollect.OptionsColumn.AllowSize = false;
			this.colCollect.OptionsColumn.FixedWidth = true;
			this.colCollect.OptionsFilter.AllowFilter = false;
			this.colCollect.Visible = true;
			this.colCollect.VisibleIndex = 1;
			this.colCollect.Width = 38;
			// 
			// repositoryItemCheckEdit1
			// 
			this.repositoryItemCheckEdit1.AutoHeight = false;
			this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
			this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit1_EditValueChanged);
			// 
			// colNamespace
			// 
			this.colNamespace.Caption = "Namespace/System";
			this.colNamespace.FieldName = "Namespace";
			this.colNamespace.Name = "gcNamespace";
			this.colNamespace.OptionsColumn.AllowEdit = false;
			this.colNamespace.OptionsColumn.ReadOnly = true;
			this.colNamespace.Visible = true;
			this.colNamespace.VisibleIndex = 2;
			this.colNamespace.Width = 128;
			// 
			// colName
			// 
			this.colName.Caption = "Name";
			this.colName.FieldName = "Name";
			this.colName.Name = "gcName";
			this.colName.OptionsColumn.AllowEdit = false;
			this.colName.OptionsColumn.ReadOnly = true;
			this.colName.Visible = true;
			this.colName.VisibleIndex = 3;
			this.colName.Width = 99;
			// 
			// colTotalInstances
			// 
			this.colTotalInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.colTotalInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colTotalInstances.Caption = "Total instances";
			// N0 formats with group separators and no decimals; for example 1234567 shows as
			// 1,234,567 under a culture that groups with commas.
			this.colTotalInstances.DisplayFormat.FormatString = "N0";
			this.colTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colTotalInstances.FieldName = "TotalInstancesCount";
			this.colTotalInstances.Name = "gcTotalInstances";
			this.colTotalInstances.OptionsColumn.AllowEdit = false;
			this.colTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.colTotalInstances.OptionsColumn.ReadOnly = true;
			this.colTotalInstances.OptionsFilter.AllowAutoFilter = false;
			this.colTotalInstances.OptionsFilter.AllowFilter = false;
			this.colTotalInstances.Visible = true;
			this.colTotalInstances.VisibleIndex = 4;
			this.colTotalInstances.Width = 69;
			// 
			// colLiveInstances
			// 
			this.colLiveInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.colLiveInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colLiveInstances.Caption = "Live instances (last GC)";
			this.colLiveInstances.DisplayFormat.FormatString = "N0";
			this.colLiveInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colLiveInstances.FieldName = "LiveInstancesCount";
			this.colLiveInstances.Name = "gcLiveInstances";
			this.colLiveInstances.OptionsColumn.AllowEdit = false;
			this.colLiveInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.colLiveInstances.OptionsColumn.ReadOnly = true;
			this.colLiveInstances.OptionsFilter.AllowAutoFilter = false;
			this.colLiveInstances.OptionsFilter.AllowFilter = false;
			this.colLiveInstances.Visible = true;
			this.colLiveInstances.VisibleIndex = 5;
			this.colLiveInstances.Width = 69;
			// 
			// colTotalBytes
			// 
			this.colTotalBytes.AppearanceHeader.Options.UseTextOptions = true;
			this.colTotalBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colTotalBytes.Caption = "Total bytes";
			this.colTotalBytes.DisplayFormat.FormatString = "N0";
			this.colTotalBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colTotalBytes.FieldName = "TotalBytesCount";
			this.colTotalBytes.Name = "gcTotalBytes";
			this.colTotalBytes.OptionsColumn.AllowEdit = false;
			this.colTotalBytes.OptionsColumn.AllowIncrementalSearch = false;
			this.colTotalBytes.OptionsColumn.ReadOnly = true;
			this.colTotalBytes.OptionsFilter.AllowAutoFilter = false;
			this.colTotalBytes.OptionsFilter.AllowFilter = false;
			this.colTotalBytes.Visible = true;
			this.colTotalBytes.VisibleIndex = 6;
			this.colTotalBytes.Width = 69;
			// 
			// colLiveBytes
			// 
			this.colLiveBytes.AppearanceHeader.Options.UseTextOptions = true;
			this.colLiveBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colLiveBytes.Caption = "Live bytes (last GC)";
			this.colLiveBytes.DisplayFormat.FormatString = "N0";
			this.colLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colLiveBytes.FieldName = "LiveBytesCount";
			this.colLiveBytes.Name = "gcLiveBytes";
			this.colLiveBytes.OptionsColumn.AllowEdit = false;
			this.colLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
			this.colLiveBytes.OptionsColumn.ReadOnly = true;
			this.colLiveBytes.OptionsFilter.AllowAutoFilter = false;
			this.colLiveBytes.OptionsFilter.AllowFilter = false;
			this.colLiveBytes.Visible = true;
			this.colLiveBytes.VisibleIndex = 7;
			this.colLiveBytes.Width = 69;
			// 
			// colAllocsSec
			// 
			this.colAllocsSec.Caption = "Allocs/sec";
			// Allocs/sec is the only column using N1, which keeps one decimal; for example 1234.56
			// shows as 1,234.6 under a culture that groups with commas.
			this.colAllocsSec.DisplayFormat.FormatString = "N1";
			this.colAllocsSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colAllocsSec.FieldName = "AllocsPerSec";
			this.colAllocsSec.Name = "gcAllocsPerSec";
			this.colAllocsSec.OptionsColumn.AllowEdit = false;
			this.colAllocsSec.OptionsColumn.AllowIncrementalSearch = false;
			this.colAllocsSec.OptionsColumn.ReadOnly = true;
			this.colAllocsSec.OptionsFilter.AllowAutoFilter = false;
			this.colAllocsSec.OptionsFilter.AllowFilter = false;
			this.colAllocsSec.Visible = true;
			this.colAllocsSec.VisibleIndex = 8;
			this.colAllocsSec.Width = 69;
			// 
			// colBytesSec
			// 
			this.colBytesSec.Caption = "Bytes/sec";
			this.colBytesSec.DisplayFormat.FormatString = "N0";
			this.colBytesSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colBytesSec.FieldName = "BytesPerSec";
			this.colBytesSec.Name = "gcBytesPerSec";
			this.colBytesSec.OptionsColumn.AllowEdit = false;
			this.colBytesSec.OptionsColumn.AllowIncrementalSearch = false;
			this.colBytesSec.OptionsColumn.ReadOnly = true;
			this.colBytesSec.OptionsFilter.AllowAutoFilter = false;
			this.colBytesSec.OptionsFilter.AllowFilter = false;
			this.colBytesSec.Visible = true;
			this.colBytesSec.VisibleIndex = 9;
			this.colBytesSec.Width = 73;
			// 
			// colDisposedInstances
			// 
			this.colDisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.colDisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colDisposedInstances.Caption = "Disposed instances";
			this.colDisposedInstances.DisplayFormat.FormatString = "N0";
			this.colDisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colDisposedInstances.FieldName = "DisposedInstancesCount";
			this.colDisposedInstances.Name = "gcDisposedInstances";
			this.colDisposedInstances.OptionsColumn.AllowEdit = false;
			this.colDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.colDisposedInstances.OptionsColumn.ReadOnly = true;
			this.colDisposedInstances.OptionsFilter.AllowAutoFilter = false;
			this.colDisposedInstances.OptionsFilter.AllowFilter = false;
			this.colDisposedInstances.Visible = true;
			this.colDisposedInstances.VisibleIndex = 10;
			// 
			// colUndisposedInstances
			// 
			this.colUndisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.colUndisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.colUndisposedInstances.Caption = "Undisposed instances";
			this.colUndisposedInstances.DisplayFormat.FormatString = "N0";
			this.colUndisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colUndisposedInstances.FieldName = "UndisposedInstancesCount";
			this.colUndisposedInstances.Name = "gcUndisposedInstances";
			this.colUndisposedInstances.OptionsColumn.AllowEdit = false;
			this.colUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.colUndisposedInstances.OptionsColumn.ReadOnly = true;
			this.colUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
			this.colUndisposedInstances.OptionsFilter.AllowFilter = false;
			this.colUndisposedInstances.Visible = true;
			this.colUndisposedInstances.VisibleIndex = 11;
			this.colUndisposedInstances.Width = 86;
			// 
			// groupBoxLayout
			// 
			this.groupBoxLayout.BottomMargin = 0;
			// Flow layout with 4-pixel gaps between children and no margins. Target stays null
			// until PlaceholderVisible is switched on.
			this.groupBoxLayout.FlowDirection = default(GaltaVan.UI.FlowDirection);
			this.groupBoxLayout.HorizontalAlignment = default(GaltaVan.UI.HorizontalAlignment);
			this.groupBoxLayout.HorizontalGap = 4;
			this.groupBoxLayout.HorizontalMargin = 0;
			this.groupBoxLayout.Target = null;
			this.groupBoxLayout.TopMargin = 0;
			this.groupBoxLayout.TrimChildren = false;
			this.groupBoxLayout.VerticalAlignment = default(GaltaVan.UI.VerticalAlignment);
			this.groupBoxLayout.VerticalGap = 4;
			// 
			// smallToolbarImages
			// 
			this.smallToolbarImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mh.ImageStream")));
			this.smallToolbarImages.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// largeToolbarImages
			// 
			this.largeToolbarImages.ImageSize = new System.Drawing.Size(24, 24);
			this.largeToolbarImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mw.ImageStream")));
			this.largeToolbarImages.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// largeTabImages
			// 
			this.largeTabImages.ImageSize = new System.Drawing.Size(24, 24);
			this.largeTabImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mx.ImageStream")));
			this.largeTabImages.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// RealTimeForm
			// 
			this.Controls.Add(this.mainTabControl);
			this.Name = "RealTimeForm";
			this.Size = new System.Drawing.Size(874, 388);
			((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
			this.mainTabControl.ResumeLayout(false);
			this.mainStatsPage.ResumeLayout(false);
			this.panelStatistics.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tabControlTypes)).EndInit();
			this.tabControlTypes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).EndInit();
			this.mainTypesTab.ResumeLayout(false);
			this.ntsFollowTypesTab.ResumeLayout(false);
			this.panelPlot.ResumeLayout(false);
			this.panelCheckBoxes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.checkEditLiveBytes.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditLiveInstances.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditBytesSec.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditTotalBytes.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditAllocsSec.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditTotalInstances.Properties)).EndInit();
			this.typesPage.ResumeLayout(false);
			this.panelClasses.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.profilingGridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.profilingGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.smallToolbarImages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.largeToolbarImages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.largeTabImages)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shared by every legend from Install except Comments, and by the two cloned legends. It
		/// ignores sender, so PlotHost listeners must read each item's Checked state themselves.
		/// </summary>
		private void legendItemChanged(object sender, EventArgs e)
		{
			plotHost.RaiseLegendToggled();
		}

		/// <summary>
		/// Shared by every check box and by the entries from AddPlotItem. It too ignores sender and
		/// only raises OptionsChanged.
		/// </summary>
		private void infoChanged(object sender, EventArgs e)
		{
			plotHost.RaiseOptionsChanged();
		}

		/// <summary>
		/// Reports checked state for the five toolbar commands and enables each one. Returning true
		/// claims the command, and false leaves it to other listeners. The three plot-mode commands
		/// are checked when iB returns Zoom, Select or AutoScroll, so at most one of them shows
		/// checked at a time. The two presenter toggles read mp.Presenter, so mp must already be
		/// set.
		/// </summary>
		public bool UpdateCommand(UICommand command, CommandUpdater updater)
		{
			if (command == ProfilerCommands.G)
			{
				updater.Checked = plotControl.iB() == PlotMode.Zoom;
				updater.enable();
				return true;
			}
			if (command == ProfilerCommands.N)
			{
				updater.Checked = plotControl.iB() == PlotMode.Select;
				updater.enable();
				return true;
			}
			if (command == ProfilerCommands.c)
			{
				updater.Checked = plotControl.iB() == PlotMode.AutoScroll;
				updater.enable();
				return true;
			}
			if (command == RealTimeCommands.ConnectGcsCommand)
			{
				updater.Checked = mp.Presenter.pY();
				updater.enable();
				return true;
			}
			if (command == RealTimeCommands.IncludeZeroCommand)
			{
				updater.Checked = mp.Presenter.pL();
				updater.enable();
				return true;
			}
			return false;
		}

		/// <summary>
		/// G and N set the plot mode directly. Command c first calls vR on the plot and then
		/// returns it to AutoScroll. The presenter toggles pass the negation of the current flag,
		/// so each click flips it, for example from true to false. Unknown commands return false.
		/// </summary>
		public bool ProcessCommand(UICommand command, CommandState state)
		{
			if (command == ProfilerCommands.G)
			{
				plotControl.iq(PlotMode.Zoom);
				return true;
			}
			if (command == ProfilerCommands.N)
			{
				plotControl.iq(PlotMode.Select);
				return true;
			}
			if (command == ProfilerCommands.c)
			{
				plotControl.vR();
				plotControl.iq(PlotMode.AutoScroll);
				return true;
			}
			if (command == RealTimeCommands.ConnectGcsCommand)
			{
				mp.Presenter.At(!mp.Presenter.pY());
				return true;
			}
			if (command == RealTimeCommands.IncludeZeroCommand)
			{
				mp.Presenter.Ae(!mp.Presenter.pL());
				return true;
			}
			return false;
		}

		private void plotControl_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only a plain left-button request during AutoScroll switches the plot to Select mode and
		/// sets e.w. Any modifier key, another button or another mode leaves the event untouched.
		/// Command c puts the plot back into AutoScroll.
		/// </summary>
		private void plotControl_PlotRequest(object sender, PlotEventArgs e)
		{
			if (e.A == MouseButton.Left && plotControl.iB() == PlotMode.AutoScroll && e.h == ModifierKey.None)
			{
				plotControl.iq(PlotMode.Select);
				e.w = true;
			}
		}

		/// <summary>
		/// PostEditor commits the check editor's value to the row right away instead of waiting for
		/// the editor to close, so a Graph click is saved on the click itself.
		/// </summary>
		private void repositoryItemCheckEdit1_EditValueChanged(object sender, System.EventArgs e)
		{
			this.profilingGridView.PostEditor();
		}

		protected override void OnRefreshing(EventArgs e)
		{
			base.OnRefreshing(e);
		}
	}
}
