/*
 * Shows one grid row per call stack, each backed by either a type or a resource call stack, and
 * computes every cell on demand. The nested binding list maps each column's field name to a value
 * from the row object, using the shared display options to choose associated, per-second or
 * relative figures. The nested grid control picks a saved layout name from its new-only and peak
 * flags, retitles the heap allocation band, and turns the active column filters into a sentence.
 * Callers should pass the running time together with the items, because per-second values divide
 * by it when the cells are read later.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraGrid.Views.Base;

using GaltaVan.Metadata;
using GaltaVan.UI;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.VSPackageBase
{
    /// <summary>
    /// Lists the allocation call stacks of instances and resources.
    /// </summary>
    public partial class CallStackInstanceListControl : DialogBaseControl, ICallStackListControl, IProgressControl
	{
      /// <summary>
      /// The one list bound as the grid's data source. It also holds the display options and
      /// running time that every cell value depends on.
      /// </summary>
      private CallStackInstanceBindingList dataList;
      private IProgressIndicator progressIndicator;

      public CallStackInstanceListControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This needs the view and columns created by InitializeComponent, so it must stay
			// after that call.
			gridControl.InitializeGrid(gridView, ProfilerCommands.ShowResourceInstances, GridContextMenus.CallStacks);
			// Until Owner is set, UpdateColumns and GetFilterDescription skip the parts that touch
			// this control's bands and columns. Any UpdateColumns call made before this line
			// therefore leaves the band caption unchanged.
			gridControl.Owner = this;
			gridControl.AddContextCommand(ProfilerCommands.ShowTypeInstances);
			dataList = new CallStackInstanceBindingList();
			gridControl.DataSource = dataList;
			progressIndicator = new ProgressIndicator(progressBarControl, labelProgress);
		}

      #region ICallStackListControl Members

      /// <summary>
      /// The flags are set before the rows are added. Each flag setter reruns UpdateColumns only
      /// when its value actually changes. Rows are appended, and nothing here clears rows from an
      /// earlier call.
      /// </summary>
      public void AddInstanceItems( System.Collections.IList items, TimeSpan profilerRunningTime, 
         bool newOnly, bool peak )
      {
			gridControl.NewOnly = newOnly;
			gridControl.Peak = peak;
			// Per-second columns divide by this value, so 300 allocations over a 60-second run
			// show as 5.
			dataList.TotalSeconds = profilerRunningTime.TotalSeconds;
         dataList.AddRange(items);
		}

      /// <summary>
      /// The 'as' cast yields null when nothing is selected or when the selection is another type.
      /// </summary>
      public ComparedInstanceSetCallStack SelectedCallStackInstances
      {
         get { return gridControl.SelectedItem as ComparedInstanceSetCallStack;  }
      }

      public void RefreshValues()
      {
         // Makes the grid read every cell again through GetValue, so changed counts or options
         // show up.
         this.dataList.ResetBindings();
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      public ValueDisplayOptions DisplayOptions
      {
         get
         {
            return this.dataList.DisplayOptions;
         }
         set
         {
            // The check is by reference, so assigning the same options object again does nothing
            // even if its contents changed. Use RefreshValues in that case. Grid and list then
            // share one instance.
            if ( !object.ReferenceEquals(this.dataList.DisplayOptions, value) )
            {
               gridControl.DisplayOptions = value;
               this.dataList.DisplayOptions = value;
               this.dataList.ResetBindings();
            }
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [Browsable(false)]
      public bool ShowMemoryMetrics
      {
         get
         {
            return gridControl.ShowMemoryMetrics;
         }
         set
         {
            // The value is passed straight to the grid control. This control does not store it.
            gridControl.ShowMemoryMetrics = value;
         }
      }

      #endregion

      #region IProgressControl Members

      public IProgressIndicator ProgressIndicator
      {
         get
         {
            return progressIndicator;
         }
      }

      /// <summary>
      /// Handlers attach directly to the grid control's event, so removal must pass the same
      /// delegate to reach it.
      /// </summary>
      public event ProcessUICommandEventHandler ProcessUICommand
      {
         add
         {
            gridControl.ProcessUICommand += value;
         }
         remove
         {
            gridControl.ProcessUICommand -= value;
         }
      }

      public event UpdateUICommandEventHandler UpdateUICommand
      {
         add
         {
            gridControl.UpdateUICommand += value;
         }
         remove
         {
            gridControl.UpdateUICommand -= value;
         }
      }

      #endregion

      /// <summary>
      /// Exposes virtual properties, one per entry in the static table, and answers each cell read
      /// through GetValue instead of reflection.
      /// </summary>
      private sealed class CallStackInstanceBindingList : VirtualPropertyBindingList
      {
         /// <summary>
         /// Running time in seconds and the divisor in per-second mode. AddInstanceItems sets it.
         /// </summary>
         internal double TotalSeconds;
         /// <summary>
         /// Starts with a default instance so GetValue works before the DisplayOptions setter is
         /// ever used.
         /// </summary>
         internal ValueDisplayOptions DisplayOptions = new ValueDisplayOptions();
         /// <summary>
         /// Used only for type rows, to split a type into namespace and nested name in C# syntax.
         /// </summary>
         internal NameProvider nameProvider = new NameProvider(SyntaxLanguage.CSharp, true);

         /// <summary>
         /// The static table is initialized when the type is first used, so it is ready here even
         /// though it is declared below.
         /// </summary>
         internal CallStackInstanceBindingList() : base(properties)
         {
         }

         /// <summary>
         /// The item must be a ComparedInstanceSetCallStack, or the cast throws. The Namespace,
         /// Name and byte cases assume each row is either a type or a resource call stack, because
         /// they read Resource when the type cast fails. Returning null leaves the cell blank.
         /// </summary>
         public override object GetValue(object item, string propertyName)
         {
            ComparedInstanceSetCallStack callStack = (ComparedInstanceSetCallStack)item;
            ComparedTypeCallStack typeCallStack = callStack as ComparedTypeCallStack;
            ComparedResourceCallStack resourceCallStack = callStack as ComparedResourceCallStack;

            switch ( propertyName )
            {
               case "IsResource":
                  return resourceCallStack != null;
               case "Namespace":
                  if ( typeCallStack != null )
                  {
                     return nameProvider.GetNamespace(typeCallStack.Type);
                  }
                  return resourceCallStack.Resource.SystemName;
               case "Name":
                  if ( typeCallStack != null )
                  {
                     return nameProvider.GetNestedName(typeCallStack.Type);
                  }
                  return resourceCallStack.Resource.ResourceName;
               case "LiveInstancesCount":
                  // Associated counts replace a resource row's own counts only when the options
                  // ask for them. Type rows always show their own counts.
                  if ( DisplayOptions.ShowAssociated() && resourceCallStack != null )
                  {
                     return resourceCallStack.AssociatedLiveInstancesCount;
                  }
                  return callStack.LiveInstancesCount;
               case "NewLiveInstancesCount":
                  if ( DisplayOptions.ShowAssociated() && resourceCallStack != null )
                  {
                     return resourceCallStack.AssociatedNewLiveInstancesCount;
                  }
                  return callStack.NewLiveInstancesCount;
               case "LiveBytesCount":
                  // Type rows always show their own bytes. Resource rows show associated bytes in
                  // associated mode, their own bytes only for memory resources, and a blank cell
                  // otherwise.
                  if ( resourceCallStack == null )
                  {
                     return callStack.LiveBytesCount;
                  }
                  if ( DisplayOptions.ShowAssociated() )
                  {
                     return resourceCallStack.AssociatedLiveBytesCount;
                  }
                  if ( resourceCallStack.Resource.IsMemoryResource )
                  {
                     return callStack.LiveBytesCount;
                  }
                  return null;
               case "NewLiveBytesCount":
                  if ( resourceCallStack == null )
                  {
                     return callStack.NewLiveBytesCount;
                  }
                  if ( DisplayOptions.ShowAssociated() )
                  {
                     return resourceCallStack.AssociatedNewLiveBytesCount;
                  }
                  if ( resourceCallStack.Resource.IsMemoryResource )
                  {
                     return callStack.NewLiveBytesCount;
                  }
                  return null;
               case "AllocatedInstancesCount":
               {
                  // Per-second mode divides by the running time. A null count stays null through
                  // the lifted division.
                  double? allocs;
                  if ( DisplayOptions.ShowAssociated() && resourceCallStack != null )
                  {
                     allocs = resourceCallStack.AssociatedAllocatedInstancesCount;
                  }
                  else
                  {
                     allocs = callStack.AllocatedInstancesCount;
                  }
                  if ( DisplayOptions.ShowPerSecond() )
                  {
                     allocs = allocs / TotalSeconds;
                  }
                  return allocs;
               }
               case "AllocatedBytesCount":
               {
                  // This stays null for a non-memory resource outside associated mode, and a null
                  // stays null after the per-second division.
                  double? bytes = null;
                  if ( resourceCallStack == null )
                  {
                     bytes = callStack.AllocatedBytesCount;
                  }
                  else if ( DisplayOptions.ShowAssociated() )
                  {
                     bytes = resourceCallStack.AssociatedAllocatedBytesCount;
                  }
                  else if ( resourceCallStack.Resource.IsMemoryResource )
                  {
                     bytes = callStack.AllocatedBytesCount;
                  }
                  if ( DisplayOptions.ShowPerSecond() )
                  {
                     bytes = bytes / TotalSeconds;
                  }
                  return bytes;
               }
               case "DisposedInstancesCount":
                  // Disposal, leak, unreachable, peak and collected figures exist only on type
                  // rows. Resource rows get blank cells in these columns.
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.DisposedInstancesCount;
                  }
                  return null;
               case "DeltaUndisposedInstancesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.DeltaUndisposedInstancesCount;
                  }
                  return null;
               case "MemoryLeakInstancesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.MemoryLeakInstancesCount;
                  }
                  return null;
               // These four columns share one path and differ only in which generation count is
               // read.
               case "Gen0AllocsCount":
               case "Gen1AllocsCount":
               case "Gen2AllocsCount":
               case "LargeAllocsCount":
               {
                  if ( typeCallStack == null )
                  {
                     return null;
                  }
                  double? allocs = null;
                  switch ( propertyName )
                  {
                     case "Gen0AllocsCount":
                        allocs = typeCallStack.Gen0AllocsCount;
                        break;
                     case "Gen1AllocsCount":
                        allocs = typeCallStack.Gen1AllocsCount;
                        break;
                     case "Gen2AllocsCount":
                        allocs = typeCallStack.Gen2AllocsCount;
                        break;
                     case "LargeAllocsCount":
                        allocs = typeCallStack.LargeAllocsCount;
                        break;
                  }
                  // Relative mode takes precedence over per-second. For example, 30 gen 0
                  // allocations out of 120 allocated instances gives 0.25. No allocations gives a
                  // blank cell instead of a division by zero.
                  if ( DisplayOptions.ShowRelative() )
                  {
                     int? allocatedInstances = callStack.AllocatedInstancesCount;
                     if ( allocatedInstances == 0 )
                     {
                        return null;
                     }
                     allocs = allocs / allocatedInstances;
                  }
                  else if ( DisplayOptions.ShowPerSecond() )
                  {
                     allocs = allocs / TotalSeconds;
                  }
                  return allocs;
               }
               case "UnreachableInstancesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.UnreachableInstancesCount;
                  }
                  return null;
               case "UnreachableBytesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.UnreachableBytesCount;
                  }
                  return null;
               case "PeakInstancesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.PeakInstancesCount;
                  }
                  return null;
               case "PeakBytesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.PeakBytesCount;
                  }
                  return null;
               case "CollectedInstancesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.CollectedInstancesCount;
                  }
                  return null;
               case "CollectedBytesCount":
                  if ( typeCallStack != null )
                  {
                     return typeCallStack.CollectedBytesCount;
                  }
                  return null;
               // Any field name not in the table yields a blank cell.
               default:
                  return null;
            }
         }

         /// <summary>
         /// The names must match both the designer columns' FieldName values and the GetValue
         /// cases. The allocation columns are declared double because per-second and relative modes
         /// return fractions.
         /// </summary>
         private static PropertyDefinition[] properties = new PropertyDefinition[]
         {
            new PropertyDefinition("IsResource", typeof(bool)),
            new PropertyDefinition("Namespace", typeof(string)),
            new PropertyDefinition("Name", typeof(string)),
            new PropertyDefinition("LiveInstancesCount", typeof(int)),
            new PropertyDefinition("NewLiveInstancesCount", typeof(int)),
            new PropertyDefinition("LiveBytesCount", typeof(long)),
            new PropertyDefinition("NewLiveBytesCount", typeof(long)),
            new PropertyDefinition("AllocatedInstancesCount", typeof(double)),
            new PropertyDefinition("AllocatedBytesCount", typeof(double)),
            new PropertyDefinition("DisposedInstancesCount", typeof(int)),
            new PropertyDefinition("DeltaUndisposedInstancesCount", typeof(int)),
            new PropertyDefinition("MemoryLeakInstancesCount", typeof(int)),
            new PropertyDefinition("Gen0AllocsCount", typeof(double)),
            new PropertyDefinition("Gen1AllocsCount", typeof(double)),
            new PropertyDefinition("Gen2AllocsCount", typeof(double)),
            new PropertyDefinition("LargeAllocsCount", typeof(double)),
            new PropertyDefinition("UnreachableInstancesCount", typeof(int)),
            new PropertyDefinition("UnreachableBytesCount", typeof(long)),
            new PropertyDefinition("PeakInstancesCount", typeof(int)),
            new PropertyDefinition("PeakBytesCount", typeof(long)),
            new PropertyDefinition("CollectedInstancesCount", typeof(int)),
            new PropertyDefinition("CollectedBytesCount", typeof(long))
         };
      }

      /// <summary>
      /// A grid that chooses its saved layout from the new-only and peak flags and opens the
      /// matching instance view when a row is activated. Owner gives it access to the enclosing
      /// control's band and columns.
      /// </summary>
      internal sealed class CallStackGridControl : ProfilerGridControl
      {
         internal CallStackInstanceListControl Owner;
         private bool peak;
         /// <summary>
         /// The defaults mean that before AddInstanceItems is called, the standard view loads the
         /// "CallStacksStandard" layout.
         /// </summary>
         private bool newOnly = true;

         internal bool NewOnly
         {
            get
            {
               return newOnly;
            }
            set
            {
               // UpdateColumns runs only when the value changes, so repeating the same flag leaves
               // the columns alone.
               if ( newOnly != value )
               {
                  newOnly = value;
                  UpdateColumns();
               }
            }
         }

         internal bool Peak
         {
            get
            {
               return peak;
            }
            set
            {
               if ( peak != value )
               {
                  peak = value;
                  UpdateColumns();
               }
            }
         }

         /// <summary>
         /// Resource rows open the resource instance view, and every other row opens the type
         /// instance view. This grid is passed as the last argument of the call.
         /// </summary>
         protected override void OnItemActivated()
         {
            base.OnItemActivated();
            UICommand command = ProfilerCommands.ShowTypeInstances;
            if ( FocusedItem is ComparedResourceCallStack )
            {
               command = ProfilerCommands.ShowResourceInstances;
            }
            UICommandManager.InvokeCommand(command, (CommandState)null, (Control)null, this);
         }

         /// <summary>
         /// Only the Disposed column gets its own captions here. All other fields use the base
         /// captions.
         /// </summary>
         public override string GetColumnShortCaption(string fieldName)
         {
            if ( fieldName == "DisposedInstancesCount" )
            {
               return "Disposed";
            }
            return base.GetColumnShortCaption(fieldName);
         }

         public override string GetColumnCaption(string fieldName)
         {
            if ( fieldName == "DisposedInstancesCount" )
            {
               return "Disposed instances";
            }
            return base.GetColumnCaption(fieldName);
         }

         /// <summary>
         /// In the standard view, new-only with peak gives "_Peak", and new-only alone gives the
         /// plain name. Without new-only the layout is "_NoInstances" whatever peak is. Any view
         /// not listed throws.
         /// </summary>
         public override string GetLayoutName(DisplayClassListView classesView)
         {
            switch ( classesView )
            {
               case DisplayClassListView.StandardView:
                  if ( newOnly )
                  {
                     if ( peak )
                     {
                        return "CallStacksStandard_Peak";
                     }
                     return "CallStacksStandard";
                  }
                  return "CallStacksStandard_NoInstances";
               case DisplayClassListView.DisposedView:
                  return "CallStacksDisposed";
               case DisplayClassListView.HeapUtilizationView:
                  return "CallStacksHeapUtil";
               case DisplayClassListView.MemoryLeakView:
                  return "CallStacksMemLeaks";
               default:
                  throw new ArgumentException("Invalid classesView supplied", "classesView");
            }
         }

         /// <summary>
         /// The base runs first. The per-second caption is used only outside relative mode,
         /// matching GetValue, where relative mode beats per-second.
         /// </summary>
         public override void UpdateColumns()
         {
            base.UpdateColumns();
            if ( this.Owner != null )
            {
               if ( IsPerSecondMode && !IsRelativeMode )
               {
                  this.Owner.gridBandAllocs.Caption = "Allocs/sec in heap";
               }
               else
               {
                  this.Owner.gridBandAllocs.Caption = "Allocs in heap";
               }
            }
         }

         /// <summary>
         /// Builds one sentence from the filters on the resource, namespace and name columns.
         /// Without an Owner the result is empty.
         /// </summary>
         public override string GetFilterDescription(ViewFilter filter)
         {
            StringBuilder description = new StringBuilder();
            if ( this.Owner != null )
            {
               ViewColumnFilterInfo filterInfo = filter[this.Owner.gcIsResource];
               // A resource filter starts the sentence itself, so the later clauses skip the "Only
               // show items" prefix. This gives, for example, Only show managed types where
               // Namespace/System begins with "System".
               if ( filterInfo != null && filterInfo.Filter.Value is bool )
               {
                  if ( (bool)filterInfo.Filter.Value )
                  {
                     description.Append("Only show unmanaged resources");
                  }
                  else
                  {
                     description.Append("Only show managed types");
                  }
               }

               bool hasNamespaceFilter = false;
               filterInfo = filter[this.Owner.gcNamespace];
               if ( filterInfo != null && filterInfo.Filter.Value is string )
               {
                  string namespaceFilter = (string)filterInfo.Filter.Value;
                  if ( namespaceFilter.Length > 0 )
                  {
                     bool contains = false;
                     // A leading % or * means "contains". For example, "*Collections" reads as
                     // contains "Collections", and "System" reads as begins with "System". A lone
                     // "*" is empty after stripping and adds nothing.
                     if ( namespaceFilter[0] == '%' || namespaceFilter[0] == '*' )
                     {
                        namespaceFilter = namespaceFilter.Substring(1);
                        contains = true;
                     }
                     if ( namespaceFilter.Length > 0 )
                     {
                        hasNamespaceFilter = true;
                        if ( description.Length == 0 )
                        {
                           description.Append("Only show items");
                        }
                        if ( contains )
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

               filterInfo = filter[this.Owner.gcName];
               if ( filterInfo != null && filterInfo.Filter.Value is string )
               {
                  string nameFilter = (string)filterInfo.Filter.Value;
                  if ( nameFilter.Length > 0 )
                  {
                     bool contains = false;
                     if ( nameFilter[0] == '%' || nameFilter[0] == '*' )
                     {
                        nameFilter = nameFilter.Substring(1);
                        contains = true;
                     }
                     if ( nameFilter.Length > 0 )
                     {
                        if ( description.Length == 0 )
                        {
                           description.Append("Only show items");
                        }
                        // The name clause joins with " and " after a namespace clause. Otherwise
                        // it starts its own " where " clause, even after a resource filter.
                        if ( hasNamespaceFilter )
                        {
                           description.Append(" and ");
                        }
                        else
                        {
                           description.Append(" where ");
                        }
                        if ( contains )
                        {
                           description.Append(" Name/Resource contains \"" + nameFilter + "\"");
                        }
                        else
                        {
                           description.Append(" Name/Resource begins with \"" + nameFilter + "\"");
                        }
                     }
                  }
               }
            }
            return description.ToString();
         }

         public CallStackGridControl()
         {
         }
      }
   }

}
