/*
 * Backs a tree view of methods with allocation and memory statistics. It builds the view's 20 grid
 * columns, groups them into eleven captioned bands, and offers the option lists for allocation
 * inclusion, function visibility and method values. It also holds the selection, expanded-node and
 * layout state that the view binds to, along with command slots that other code in the assembly
 * fills. Instances are made through Create, which uses the DevExpress POCO view-model factory, so
 * the virtual properties get change notification. Settings must be assigned before UpdateSortItems
 * runs, because that method reads the chosen method values from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GaltaVan.Metadata;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.ViewModels
{
   /// <summary>
   /// Its constructor is protected, so callers go through Create. The generated POCO subclass is
   /// what makes the virtual auto-properties (ViewState, MethodValueSortItems, PrimaryIsSorted,
   /// SecondaryVisibility) raise PropertyChanged.
   /// </summary>
   public class HierarchialMethodsViewModel : ScreenViewModel
   {
      /// <summary>
      /// Supplies the shared captions and format strings that both InitColumns and InitBands read,
      /// so it must be set before either runs.
      /// </summary>
      private readonly FieldCaptions fieldCaptions;

      /// <summary>
      /// The call order matters here: InitColumns fills the column fields that InitBands puts into
      /// each band. If InitBands ran first, every band would hold null columns.
      /// </summary>
      protected HierarchialMethodsViewModel(NameProvider nameProvider, FieldCaptions fieldCaptions)
      {
         this.NameProvider = nameProvider;
         this.fieldCaptions = fieldCaptions;
         this.ProgressView = new ProgressViewModel();

         // Fixed option lists, each with one wrapper per choice and never rebuilt. Each list keeps
         // its insertion order for display.
         this.IncludeItems = new IncludeAllocationsItem[]
         {
                new IncludeAllocationsItem(IncludeAllocations.Direct),
                new IncludeAllocationsItem(IncludeAllocations.Indirect),
                new IncludeAllocationsItem(IncludeAllocations.Child)
         };
         this.VisibilityItems = new FunctionVisibilityItem[] {
              new FunctionVisibilityItem(FunctionVisibilityLevel.Source),
              new FunctionVisibilityItem(FunctionVisibilityLevel.ExternalPublic),
              new FunctionVisibilityItem(FunctionVisibilityLevel.All),
         };

         // Lists all three method-value choices. MethodValueSortItems, by contrast, holds only the
         // subset that UpdateSortItems finds sortable for the current setting.
         this.MethodValueItems = new MethodValueItem[] {
            new MethodValueItem(MethodValueFlag.All),
            new MethodValueItem(MethodValueFlag.Bytes),
            new MethodValueItem(MethodValueFlag.Invocations)
         };

         // Created once with a private setter, so a binding keeps the same instance. To change the
         // roots, fill or clear this collection rather than replacing it.
         this.RootItems = new Collections.BulkObservableCollection<MethodsViewItem>();

         InitColumns();
         InitBands();
      }

      /// <summary>
      /// Goes through ViewModelSource.Factory instead of calling new directly, so the returned
      /// object is the POCO-generated subclass with notifying virtual properties. Calling the
      /// protected constructor from a subclass would skip that.
      /// </summary>
      public static HierarchialMethodsViewModel Create(NameProvider nameProvider, FieldCaptions fieldCaptions)
      {
         return ViewModelSource.Factory((NameProvider np, FieldCaptions fc) => new HierarchialMethodsViewModel(np, fc))(nameProvider, fieldCaptions);
      }


      public NameProvider NameProvider { get; }

      public BandVM NameBand
      {
         get;
         private set;
      }

      public BandVM LiveInstancesBand
      {
         get;
         private set;
      }

      public BandVM LiveBytesBand
      {
         get;
         private set;
      }

      public BandVM AllocsAndBytesPerSecBand
      {
         get;
         private set;
      }

      public BandVM AllocsInHeapBand
      {
         get;
         private set;
      }

      public BandVM UnreachableBand
      {
         get;
         private set;
      }

      public BandVM MemoryLeakBand
      {
         get;
         private set;
      }

      public BandVM DisposedBand
      {
         get;
         private set;
      }

      public BandVM UndisposedBand
      {
         get;
         private set;
      }

      public BandVM TotalBeforeGCBand
      {
         get;
         private set;
      }

      public BandVM CollectedBand
      {
         get;
         private set;
      }

      public ColumnVM[] Columns
      {
         get; private set;
      }

      /// <summary>
      /// Backs LayoutName. The setter raises PropertyChanged only when the string actually differs,
      /// so setting the same name again causes no view update.
      /// </summary>
      private string layoutName;

      public string LayoutName
      {
         get
         {
            return layoutName;
         }
         set
         {
            if (layoutName != value)
            {
               layoutName = value;
               RaisePropertyChanged(nameof(LayoutName));
            }
         }
      }

      /// <summary>
      /// None of the command properties is assigned in this class. Each stays null until code in
      /// the same assembly sets it through its internal setter.
      /// </summary>
      public ICommand MethodNameToolTipCommand
      {
         get; internal set;
      }

      public ICommand ExpandingCommand
      {
         get;internal set;
      }

      public CommandBase<NewCommandData> ShowDetailsCommand
      {
         get; internal set;
      }

      public CommandBase<MethodsViewItem> ActivatedCommand
      {
         get; internal set;
      }

      public CommandBase<Object> GotoFunctionCommand
      {
         get; internal set;
      }

      public CommandBase<MethodsViewItem> ShowSourceCommand
      {
         get; internal set;
      }

      public CommandBase<MethodsViewItem> ExpandHotPathCommand
      {
         get; internal set;
      }

      public CommandBase CollapseAllCommand
      {
         get;
         internal set;
      }

      /// <summary>
      /// Plain auto-properties that raise no notification. A view bound to them before assignment
      /// will not see a later change.
      /// </summary>
      public ProfilerPresenterSettings ProfilerPresenterSettings
      {
         get;
         set;
      }

      public CallStacksAndMethodsViewSettings Settings
      {
         get;
         set;
      }

      public virtual TreeViewState ViewState
      {
         get; set;
      }

      public IncludeAllocationsItem[] IncludeItems { get; private set; }
      public FunctionVisibilityItem[] VisibilityItems { get; private set; }
      public MethodValueItem[] MethodValueItems { get; private set; }

      /// <summary>
      /// Its setter is protected internal and it is virtual, so the POCO subclass notifies the view
      /// whenever UpdateSortItems replaces the array.
      /// </summary>
      public virtual MethodValueItem[] MethodValueSortItems
      {
         get;
         protected internal set;
      }


      public Collections.BulkObservableCollection<MethodsViewItem> RootItems
      {
         get; private set;
      }

      private ICollection expandedNodes;
      /// <summary>
      /// The change test compares references. Assigning a different collection with the same
      /// contents still raises PropertyChanged, while changing the items inside the current
      /// collection raises nothing here.
      /// </summary>
      public ICollection ExpandedNodes
      {
         get
         {
            return expandedNodes;
         }
         set
         {
            if (expandedNodes != value)
            {
               expandedNodes = value;
               RaisePropertyChanged(nameof(ExpandedNodes));
            }
         }
      }


      private MethodsViewItem selectedItem;
      public MethodsViewItem SelectedItem
      {
         get
         {
            return selectedItem;
         }
         set
         {
            // Reference comparison: the same item reassigned raises no notification, which avoids
            // selection feedback loops with the view.
            if (selectedItem != value)
            {
               selectedItem = value;
               RaisePropertyChanged(nameof(SelectedItem));
            }
         }
      }

      /// <summary>
      /// True means sorting is on the primary value, Bytes; false means the secondary value,
      /// Invocations. UpdateSortItems is the only code in this class that sets it.
      /// </summary>
      public virtual bool PrimaryIsSorted
      {
         get;
         protected internal set;
      }

      /// <summary>
      /// By DevExpress POCO naming, this runs after PrimaryIsSorted changes. SecondaryIsSorted is
      /// computed and has no setter of its own, so without this call a binding to it would never
      /// refresh.
      /// </summary>
      protected void OnPrimaryIsSortedChanged()
      {
         RaisePropertyChanged(nameof(SecondaryIsSorted));
      }

      /// <summary>
      /// Always the inverse of PrimaryIsSorted, so exactly one of the two reads true at any time.
      /// </summary>
      public virtual bool SecondaryIsSorted
      {
         get
         {
            return !PrimaryIsSorted;
         }
      }

      /// <summary>
      /// Collapsed whenever only one value kind is shown, since the secondary sort choice then has
      /// nothing to offer.
      /// </summary>
      public virtual Visibility SecondaryVisibility
      {
         get;
         protected internal set;
      }

      public ProgressViewModel ProgressView
      {
         get; private set;
      }

      /// <summary>
      /// Rebuilds the sort choices from Settings.MethodValues, so Settings must be non-null first.
      /// Example: MethodValues = All with SortValue = Invocations gives two sort items,
      /// PrimaryIsSorted false, SecondaryIsSorted true, and SecondaryVisibility Visible.
      /// </summary>
      internal void UpdateSortItems()
      {
         // A MethodValues value outside these three cases matches no branch and leaves the
         // previous sort items and flags unchanged.
         switch (Settings.MethodValues)
         {
            case MethodValueFlag.All:
               this.MethodValueSortItems = new MethodValueItem[] {
                  new MethodValueItem(MethodValueFlag.Bytes),
                  new MethodValueItem(MethodValueFlag.Invocations)
               };
               // With both values shown, the stored SortValue decides which one is sorted. Any
               // value other than Bytes makes the secondary (Invocations) the sorted one.
               this.PrimaryIsSorted = this.Settings.SortValue == MethodValueFlag.Bytes;
               this.SecondaryVisibility = Visibility.Visible;
               break;

            case MethodValueFlag.Bytes:
               this.MethodValueSortItems = new MethodValueItem[] {
                  new MethodValueItem(MethodValueFlag.Bytes)
               };
               this.PrimaryIsSorted = true;
               this.SecondaryVisibility = Visibility.Collapsed;
               break;

            case MethodValueFlag.Invocations:
               this.MethodValueSortItems = new MethodValueItem[] {
                  new MethodValueItem(MethodValueFlag.Invocations)
               };
               // Shown alone, Invocations is sorted through the secondary flag, so PrimaryIsSorted
               // is set to false even though it is the only choice.
               this.PrimaryIsSorted = false;
               this.SecondaryVisibility = Visibility.Collapsed;
               break;
         }
      }

      /// <summary>
      /// Each of the 20 columns goes into exactly one of the eleven bands. Some bands take their
      /// caption from fieldCaptions, while others use fixed CaptionText or only a chooser caption.
      /// </summary>
      private void InitBands()
      {
         var fc = this.fieldCaptions;
         // The string passed to BandVM is its identifying name, distinct from the caption text
         // shown to the user.
         this.NameBand = new BandVM("Name")
         {
            ChooserCaption = fc.TypeOrResourceInfo,
            Columns = new[] { this.ShortNameColumn }
         };

         this.LiveInstancesBand = new BandVM("LiveInstances")
         {
            CaptionText = "Live instances",
            Columns = new[] { this.LiveInstancesColumn, this.NewLiveInstancesColumn }
         };

         this.LiveBytesBand = new BandVM("LiveBytes")
         {
            CaptionText = "Live bytes",
            Columns = new[] { this.LiveBytesColumn, this.NewLiveBytesColumn }
         };

         this.AllocsAndBytesPerSecBand = new BandVM("AllocsAndBytesPerSec")
         {
            ChooserCaption = fc.AllocsAndBytes,
            Columns = new[] { this.AllocatedInstancesColumn, this.AllocatedBytesColumn }
         };

         // This band groups the four per-generation and large-object allocation columns, which are
         // the only percentage-typed columns.
         this.AllocsInHeapBand = new BandVM("AllocsInHeap")
         {
            Caption = fc.GenAllocsCount,
            Columns = new[] { this.Gen0AllocsColumn, this.Gen1AllocsColumn, this.Gen2AllocsColumn, this.LargeAllocsColumn }
         };

         this.UnreachableBand = new BandVM("Unreachable")
         {
            CaptionText = "Unreachable instances",
            Columns = new[] { this.UnreachableInstancesColumn, this.UnreachableBytesColumn }
         };

         this.MemoryLeakBand = new BandVM("MemoryLeak")
         {
            CaptionText = "Memory leak instances",
            Columns = new[] { this.MemoryLeakInstancesColumn }
         };

         this.DisposedBand = new BandVM("Disposed")
         {
            CaptionText = "Disposed instances",
            Columns = new[] { this.DisposedInstancesColumn }
         };

         this.UndisposedBand = new BandVM("Undisposed")
         {
            CaptionText = "Undisposed instances",
            Columns = new[] { this.DeltaUndisposedInstancesColumn }
         };

         this.TotalBeforeGCBand = new BandVM("TotalBeforeGC")
         {
            CaptionText = "Total (before GC)",
            Columns = new[] { this.PeakInstancesColumn, this.PeakBytesColumn }
         };

         this.CollectedBand = new BandVM("Collected")
         {
            CaptionText = "Collected",
            Columns = new[] { this.CollectedInstancesColumn, this.CollectedBytesColumn }
         };
      }

      /// <summary>
      /// Assigned by InitColumns and then shared: the same instances go into Columns and into the
      /// bands, so changing a column's settings affects both places.
      /// </summary>
      internal ColumnVM ShortNameColumn;
      internal ColumnVM LiveInstancesColumn;
      internal ColumnVM NewLiveInstancesColumn;
      internal ColumnVM LiveBytesColumn;
      internal ColumnVM NewLiveBytesColumn;
      internal ColumnVM AllocatedInstancesColumn;
      internal ColumnVM AllocatedBytesColumn;
      internal ColumnVM DisposedInstancesColumn;
      internal ColumnVM DeltaUndisposedInstancesColumn;
      internal ColumnVM MemoryLeakInstancesColumn;
      internal ColumnVM Gen0AllocsColumn;
      internal ColumnVM Gen1AllocsColumn;
      internal ColumnVM Gen2AllocsColumn;
      internal ColumnVM LargeAllocsColumn;
      internal ColumnVM UnreachableInstancesColumn;
      internal ColumnVM UnreachableBytesColumn;
      internal ColumnVM PeakInstancesColumn;
      internal ColumnVM PeakBytesColumn;
      internal ColumnVM CollectedInstancesColumn;
      internal ColumnVM CollectedBytesColumn;

      /// <summary>
      /// Columns bound through nameof(MethodsViewItem...) follow renames of those properties. The
      /// ones given plain strings, such as DisposedInstancesCount and CollectedBytesCount, do not,
      /// so renaming the matching member would silently break their binding.
      /// </summary>
      private void InitColumns()
      {
         var fc = this.fieldCaptions;
         // This is the only custom column. It binds MergedShortName and renders through the
         // nameColumnTemplate resource, while its ColumnName stays ShortName.
         this.ShortNameColumn = new CustomColumnVM("MergedShortName", "nameColumnTemplate")
         {
            CaptionText = "Name",
            ColumnName = "ShortName"
         };
             
         this.LiveInstancesColumn = new ColumnVM(nameof(MethodsViewItem.LiveInstancesCount), ColumnType.Numeric)
         {
            CaptionText = "Total",
            ChooserCaptionText = "Live instances",
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         this.NewLiveInstancesColumn = new ColumnVM(nameof(MethodsViewItem.NewLiveInstancesCount), ColumnType.Numeric)
         {
            CaptionText = "New",
            ChooserCaptionText = "New live instances",
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         this.LiveBytesColumn = new ColumnVM(nameof(MethodsViewItem.LiveBytesCount), ColumnType.Numeric)
         {
            CaptionText = "Total",
            ChooserCaptionText = "Live bytes",
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         this.NewLiveBytesColumn = new ColumnVM(nameof(MethodsViewItem.NewLiveBytesCount), ColumnType.Numeric)
         {
            CaptionText = "New",
            ChooserCaptionText = "New live bytes",
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         this.AllocatedInstancesColumn = new ColumnVM(nameof(MethodsViewItem.AllocatedInstancesCount), ColumnType.Numeric)
         {
            Caption = fc.AllocatedInstancesCount,
            Format = fc.AllocsFormat,
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         this.AllocatedBytesColumn = new ColumnVM(nameof(MethodsViewItem.AllocatedBytesCount), ColumnType.Numeric)
         {
            Caption = fc.AllocatedBytesCount,
            Format = fc.BytesFormat,
            Visible = true,
            ProgressType = NumericProgressType.None
         };
         // The disposed, undisposed-delta and memory-leak columns leave Visible unset, so they
         // start with whatever ColumnVM defaults to, unlike the columns that set Visible = true.
         this.DisposedInstancesColumn = new ColumnVM("DisposedInstancesCount", ColumnType.Numeric)
         {
            CaptionText = "Total",
            ChooserCaptionText = "Disposed instances",
            ProgressType = NumericProgressType.None
         };
         this.DeltaUndisposedInstancesColumn = new ColumnVM("DeltaUndisposedInstancesCount", ColumnType.Numeric)
         {
            CaptionText = "Delta",
            ChooserCaptionText = "Delta undisposed instances",
            ProgressType = NumericProgressType.None
         };
         this.MemoryLeakInstancesColumn = new ColumnVM("MemoryLeakInstancesCount", ColumnType.Numeric)
         {
            CaptionText = "Total",
            ChooserCaptionText = "Memory leak instances",
            ProgressType = NumericProgressType.None
         };
         // The generation columns use Percentage type with the shared GenAllocsFormat. They also
         // leave Visible unset, so they follow the ColumnVM default.
         this.Gen0AllocsColumn = new ColumnVM(nameof(MethodsViewItem.Gen0AllocsCount), ColumnType.Percentage)
         {
            CaptionText = "Gen #0",
            ChooserCaption = fc.Gen0AllocsCount,
            Format = fc.GenAllocsFormat,
            ProgressType = NumericProgressType.None,
         };
             
         this.Gen1AllocsColumn = new ColumnVM(nameof(MethodsViewItem.Gen1AllocsCount), ColumnType.Percentage)
         {
            CaptionText = "Gen #1",
            ChooserCaption = fc.Gen1AllocsCount,
            Format = fc.GenAllocsFormat,
            ProgressType = NumericProgressType.None,
         };
         this.Gen2AllocsColumn = new ColumnVM(nameof(MethodsViewItem.Gen2AllocsCount), ColumnType.Percentage)
         {
            CaptionText = "Gen #2",
            ChooserCaption = fc.Gen2AllocsCount,
            Format = fc.GenAllocsFormat,
            ProgressType = NumericProgressType.None,
         };
         this.LargeAllocsColumn = new ColumnVM(nameof(MethodsViewItem.LargeAllocsCount), ColumnType.Percentage)
         {
            CaptionText = "Large",
            ChooserCaption = fc.LargeAllocsCount,
            Format = fc.GenAllocsFormat,
            ProgressType = NumericProgressType.None,
         };
         this.UnreachableInstancesColumn = new ColumnVM(nameof(MethodsViewItem.UnreachableInstancesCount), ColumnType.Numeric)
         {
            CaptionText = "Instances",
            ChooserCaptionText = "Unreachable instances",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };
         this.UnreachableBytesColumn = new ColumnVM(nameof(MethodsViewItem.UnreachableBytesCount), ColumnType.Numeric)
         {
            CaptionText = "Bytes",
            ChooserCaptionText = "Unreachable bytes",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };
         // The peak columns set no CaptionText. Only their chooser caption is given, and the
         // header comes from the TotalBeforeGC band.
         this.PeakInstancesColumn = new ColumnVM(nameof(MethodsViewItem.PeakInstancesCount), ColumnType.Numeric)
         {
            ChooserCaptionText = "Total instances (before GC)",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };
         this.PeakBytesColumn = new ColumnVM(nameof(MethodsViewItem.PeakBytesCount), ColumnType.Numeric)
         {
            ChooserCaptionText = "Total bytes (before GC)",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };
         this.CollectedInstancesColumn = new ColumnVM("CollectedInstancesCount", ColumnType.Numeric)
         {
            CaptionText = "Instances",
            ChooserCaptionText = "Collected instances",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };
         this.CollectedBytesColumn = new ColumnVM("CollectedBytesCount", ColumnType.Numeric)
         {
            CaptionText = "Bytes",
            ChooserCaptionText = "Collected bytes",
            Visible = true,
            ProgressType = NumericProgressType.None,
         };

         // Holds all 20 columns in a fixed order. A column added in InitColumns also needs adding
         // here and to a band in InitBands, or it will be missing from that list.
         this.Columns = new[]
         {
            ShortNameColumn,
            LiveInstancesColumn,
            NewLiveInstancesColumn,
            LiveBytesColumn,
            NewLiveBytesColumn,
            AllocatedInstancesColumn,
            AllocatedBytesColumn,
            DisposedInstancesColumn,
            DeltaUndisposedInstancesColumn,
            MemoryLeakInstancesColumn,
            Gen0AllocsColumn,
            Gen1AllocsColumn,
            Gen2AllocsColumn,
            LargeAllocsColumn,
            UnreachableInstancesColumn,
            UnreachableBytesColumn,
            PeakInstancesColumn,
            PeakBytesColumn,
            CollectedInstancesColumn,
            CollectedBytesColumn
         };
      }

      /// <summary>
      /// This class's own getter returns null. Since the property is virtual, a subclass can supply
      /// the tree service, but code using it must allow for null otherwise.
      /// </summary>
      protected internal virtual IMethodsTreeService TreeListService
      {
         get { return null; }
      }
   }

   /// <summary>
   /// Wraps one visibility level so a list control can show it as an option. VisibilityLevel is
   /// fixed at construction.
   /// </summary>
   public sealed class FunctionVisibilityItem
   {
      public FunctionVisibilityItem(FunctionVisibilityLevel visiblityLevel)
      {
         this.VisibilityLevel = visiblityLevel;
      }

      public FunctionVisibilityLevel VisibilityLevel { get; private set; }

      /// <summary>
      /// Returns the display text from PresentersCommon, so a list that shows items through
      /// ToString shows the level's readable name.
      /// </summary>
      public override string ToString()
      {
         return Profiler.Presenters.PresentersCommon.GetFunctionVisibilityText(this.VisibilityLevel);
      }

   }
}
