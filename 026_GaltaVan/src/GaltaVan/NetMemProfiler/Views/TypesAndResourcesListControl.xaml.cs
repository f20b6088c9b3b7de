/*
 * Code-behind for a DevExpress grid of merged type and resource rows, plus a multi-value converter
 * that chooses group-row icons. The CustomSummary handler builds one TypesAndResourcesSummaryValue
 * per summary across the grid's Start, Calculate and Finalize steps. Start creates the value and
 * flags allocation-count columns as percentages when the view model shows utilisation percent.
 * Calculate adds each row's value to a managed or an unmanaged total by row kind, and Finalize
 * averages managed percentages and turns group summaries into text. The AllowProperty handler
 * keeps format conditions and column-chooser state out of saved grid layouts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.NetMemProfiler.ViewModels;

using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.Serialization;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypesAndResourcesListControl.xaml
    /// </summary>
    public partial class TypesAndResourcesListControl : UserControl
    {
        public TypesAndResourcesListControl()
        {
            this.InitializeComponent();
            // With ImmediateUpdateRowPosition turned off, a row keeps its place when its values
            // change instead of being re-sorted at once.
            this.gridControl.DataController.ImmediateUpdateRowPosition = false;

            ConditionalFormattingHelper conditionalFormattingHelper =
                new ConditionalFormattingHelper(this.tableView);
        }

        internal GridControlEx GridControl
        {
            get { return this.gridControl; }
        }

        private void gridControl_CustomSummary(object sender, DevExpress.Data.CustomSummaryEventArgs e)
        {
            switch (e.SummaryProcess)
            {
                // Start runs once per summary before any rows are read, so each summary
                // accumulates into a new object.
                case DevExpress.Data.CustomSummaryProcess.Start: // Initialization  
                    TypesAndResourcesSummaryValue sumValue = new TypesAndResourcesSummaryValue();
                    e.TotalValue = sumValue;

                    TypesAndResourcesListViewModel? viewModel = this.DataContext as TypesAndResourcesListViewModel;
                    // The percent flag is decided once here, from the current DataContext. A
                    // missing view model or ShowUtilPercent set to off leaves isPercent untouched.
                    if(viewModel != null && viewModel.FieldCaptions.ShowUtilPercent)
                    {
                        DevExpress.Xpf.Grid.GridSummaryItem? item = e.Item as DevExpress.Xpf.Grid.GridSummaryItem;
                        if(item != null)
                        {
                            switch (item.FieldName)
                            {
                                // Only these four allocation-count columns are treated as
                                // percentages; any other field name leaves isPercent unchanged.
                                case "Gen0AllocsCount":
                                case "Gen1AllocsCount":
                                case "Gen2AllocsCount":
                                case "LargeAllocsCount":
                                    sumValue.isPercent = true;
                                    break;
                            }
                        }
                    }

                    break;
                case DevExpress.Data.CustomSummaryProcess.Calculate: // Calculation  
                    // Null field values are skipped, so they add to neither total and do not raise
                    // nManaged.
                    if (e.FieldValue != null)
                    {
                        TypesAndResourcesSummaryValue? runningSum = (TypesAndResourcesSummaryValue)e.TotalValue;
                        object fieldValue = e.FieldValue;
                        // The row object, not the field value, decides which total receives the
                        // number.
                        object? rowHandle = this.gridControl.GetRow(e.RowHandle);
                        if (rowHandle is MergedInstanceSetEntry rowHandleSetEntry)
                        {
                            // A row with TypeInfo counts as managed even if it also has
                            // ResourceInfo; rows of another type, or with neither set, are
                            // ignored.
                            if (rowHandleSetEntry.TypeInfo != null)
                            {
                                runningSum.managed += Convert.ToDouble(fieldValue);
                                // For example, managed rows holding 30 and 50 leave managed at 80
                                // and nManaged at 2.
                                runningSum.nManaged++;
                            }
                            else if (rowHandleSetEntry.ResourceInfo is {})
                            {
                                // Unmanaged values are summed but not counted, so Finalize never
                                // averages them.
                                runningSum.unmanaged += Convert.ToDouble(fieldValue);
                                runningSum.HasUnmanaged = true;

                            }
                        }
                    }
                    break;
                case DevExpress.Data.CustomSummaryProcess.Finalize: // Finalization  
                    // Averaging tests ShowUtilPercent and the field name again here rather than
                    // reading the isPercent flag set in Start.
                    TypesAndResourcesSummaryValue? finalSum = (TypesAndResourcesSummaryValue)e.TotalValue;
                    if (finalSum != null)
                    {
                        TypesAndResourcesListViewModel? listViewModel = this.DataContext as TypesAndResourcesListViewModel;
                        if (listViewModel != null && listViewModel.FieldCaptions.ShowUtilPercent)
                        {
                            DevExpress.Xpf.Grid.GridSummaryItem? item = e.Item as DevExpress.Xpf.Grid.GridSummaryItem;
                            if (item != null)
                            {
                                switch (item.FieldName)
                                {
                                    case "Gen0AllocsCount":
                                    case "Gen1AllocsCount":
                                    case "Gen2AllocsCount":
                                    case "LargeAllocsCount":
                                        // Percent columns become the mean over managed rows: 80
                                        // summed over 2 rows gives 40. The nManaged check prevents
                                        // a division by zero when no managed row contributed.
                                        if (finalSum.nManaged > 0)
                                            finalSum.managed /= finalSum.nManaged;
                                        break;
                                }
                            }
                        }

                        // Group summaries are replaced by text: managed text if any managed row
                        // contributed, otherwise unmanaged text. Total summaries keep the
                        // accumulator object itself.
                        if (e.IsGroupSummary)
                        {
                            if(finalSum.nManaged > 0)
                                e.TotalValue = finalSum.ManagedText;
                            else
                                e.TotalValue = finalSum.UnmanagedText;
                        }
                    }

                    break;
            }
        }


        private void gridControl_AsyncOperationStarted(object sender, RoutedEventArgs e)
        {

        }

        private void gridControl_AsyncOperationCompleted(object sender, RoutedEventArgs e)
        {

        }

        private void tableView_CustomBestFit(object sender, CustomBestFitEventArgs e)
        {

        }

        private void gridControl_AllowProperty(object sender, AllowPropertyEventArgs e)
        {
        }


        /// <summary>
        /// Both branches set Allow to false and Handled to true, which excludes format conditions
        /// and column-chooser state from the saved layout. Every other property keeps the default
        /// handling.
        /// </summary>
        private void tableView_AllowProperty(object sender, AllowPropertyEventArgs e)
        {
            if(e.Property.Name == "FormatConditions")
            {
                e.Allow = false;
                e.Handled = true;
            }
            else if (e.DependencyProperty == DataViewBase.ColumnChooserStateProperty)
            {
                e.Allow = false;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Picks the icon for a group row from the grouped column and the row entry it belongs to.
    /// </summary>
    public class GroupRowImageConverter : System.Windows.Data.IMultiValueConverter
    {
        public object? Convert(object?[]? values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter needs exactly two values, a GridColumn followed by a
            // MergedInstanceSetEntry. Any other shape falls through to null, which means no icon.
            if(values != null 
                && values.Length==2
                && values[0] is GridColumn column
                && values[1] is MergedInstanceSetEntry rowHandle)
            {
                switch(column.FieldName)
                {
                    // The module column shows an unmanaged-module icon for resource rows and an
                    // assembly icon for all other rows.
                    case "AssemblyOrModule":
                        if(rowHandle.IsResource)
                            return WpfResources.GetResourceBitmap("UnmanagedModuleSmall");
                        else
                            return WpfResources.GetResourceBitmap("AssemblySmall");
                    case "NamespaceOrSystem":
                        // Resource rows get no namespace icon, and columns other than these two
                        // also end up returning null.
                        if(rowHandle.IsResource)
                            return null;
                        else
                            return WpfResources.GetResourceBitmap("NamespaceSmall");
                }
            }
            return null;
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotSupportedException();
        }

    }
}
