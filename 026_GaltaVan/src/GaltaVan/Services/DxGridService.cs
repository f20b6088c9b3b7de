/*
 * Exposes grid layout persistence and per-field customization commands for whichever control
 * ActualDataControl currently holds. Each public method first type-tests that control and does
 * nothing, or returns a default, when it is not the expected grid type. Layout bytes pass through
 * memory streams into and out of GridControlEx. Named layouts are loaded, saved and reset with the
 * grid's own DefaultIncludeLayoutData. ClearFieldCustomizations strips formatting, sorting,
 * summaries and filters for given fields inside one data-update batch.
 */
using DevExpress.Xpf.Grid;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.WpfControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaltaVan.Services
{
    public class DxGridService : DxDataControlService, IGridService
    {

        private static readonly ILogger DbgLogger = LoggerManager.GetLogger(typeof(DxGridService));
        /// <summary>
        /// Null or empty layout data, or a control that is not a GridControlEx, is ignored without
        /// any log entry.
        /// </summary>
        public void ApplyLayoutData(byte[] layoutData, LayoutDataKind includeKind, bool reset)
        {
            if (ActualDataControl is GridControlEx grid  && layoutData != null && layoutData.Length > 0)
            {
                try
                {

                    using (MemoryStream stream = new MemoryStream(layoutData))
                    {
                        grid.LoadLayout(stream, includeKind, reset);
                    }
                }
                catch (Exception x)
                {
                    // Fatal exceptions propagate; any other load failure is logged and swallowed,
                    // so the grid keeps whatever state the failed load left.
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    DbgLogger.Error("Failed to apply layout data.", x);
                }


            }
        }

        public void ClearFieldCustomizations(IReadOnlyList<string> fields)
        {
            // The set gives exact-name lookups for field names and collapses duplicates; the
            // original list is still used for expression matching and column filters.
            HashSet<string> fieldsSet = new HashSet<string>();
            foreach (string f in fields)
            {
                fieldsSet.Add(f);
            }
            if (ActualDataControl is GridControl grid)
            {
                // Batches all removals into one data update; the finally block guarantees
                // EndDataUpdate runs even if a removal throws.
                grid.BeginDataUpdate();
                try
                {
                    // Only a TableView's format conditions are cleared. Matches are copied with
                    // ToList before removal so the collection is not changed while it is
                    // enumerated.
                    if (grid.View is TableView view)
                    {
                        // Clear format conditions.
                        foreach (FormatConditionBase condition in view.FormatConditions.Where(
                            c => ContainsField(c.Expression, fields) || fieldsSet.Contains(c.FieldName)).ToList())
                        {
                            view.FormatConditions.Remove(condition);
                        }
                    }

                    // Clear sorting
                    foreach (var sortInfo in grid.SortInfo.Where(s => fieldsSet.Contains(s.FieldName)).ToList())
                    {
                        // Removes from a ToList snapshot for the same reason as the format
                        // conditions.
                        grid.SortInfo.Remove(sortInfo);
                    }

                    // Clear totals
                    for (int i = grid.TotalSummary.Count - 1; i >= 0; i--)
                    {
                        // Walking from the end keeps indices valid after RemoveAt: with three
                        // items where 2 and 0 match, removing index 2 leaves index 0 unchanged.
                        var summaryItem = grid.TotalSummary[i];
                        if (fieldsSet.Contains(summaryItem.FieldName))
                        {
                            grid.TotalSummary.RemoveAt(i);
                        }
                    }

                    // Clear group summaries
                    for (int i = grid.GroupSummary.Count - 1; i >= 0; i--)
                    {
                        var summaryItem = grid.GroupSummary[i];
                        if (fieldsSet.Contains(summaryItem.FieldName))
                        {
                            grid.GroupSummary.RemoveAt(i);
                        }
                    }

                    // Columns not found by name come back null and are skipped.
                    foreach (var f in fields)
                    {
                        GridColumn c = grid.Columns[f];
                        if (c != null)
                        {
                            grid.ClearColumnFilter(c);
                        }
                    }
                }
                finally
                {
                    grid.EndDataUpdate();
                }
            }
        }

        /// <summary>
        /// Matching is a plain substring test, so field "Id" matches an expression containing
        /// "OrderId".
        /// </summary>
        private static bool ContainsField(string expression, IReadOnlyList<string> fields)
        {
            if (string.IsNullOrEmpty(expression))
                return false;

            foreach (string f in fields)
            {
                if (expression.Contains(f))
                    return true;
            }

            return false;
        }

        public void ExpandAllGroups()
        {
            if (this.ActualDataControl is GridControl grid)
                grid.ExpandAllGroups();
        }

        /// <summary>
        /// Returns null when the control is not a GridControlEx; ApplyLayoutData ignores such null
        /// input.
        /// </summary>
        public byte[] GetLayoutData(LayoutDataKind includeKind)
        {
            if (this.ActualDataControl is GridControlEx grid)
            {
                using (var stream = new MemoryStream())
                {
                    grid.SaveLayout(stream, includeKind);
                    return stream.ToArray();
                }
            }

            return default!;
        }

        public void ResetLayout(string? layoutName)
        {
            if (ActualDataControl is GridControlEx grid)
                grid.ResetLayout(layoutName, grid.DefaultIncludeLayoutData);
        }

        public void LoadLayout(string? layoutName)
        {
            if (ActualDataControl is GridControlEx grid)
                grid.LoadLayout(layoutName, grid.DefaultIncludeLayoutData);
        }

        public void SaveLayout(string? layoutName)
        {
            if (ActualDataControl is GridControlEx grid)
                grid.SaveLayout(layoutName, grid.DefaultIncludeLayoutData);
        }

        public void SaveDetailsLayout(object detailsItem, string? layoutName)
        {
            if (ActualDataControl is GridControlEx grid)
            {
                // Nothing is saved if the item has no row, or if that row's detail is not a
                // GridControlEx.
                int rowHandle = grid.FindRow(detailsItem);
                if (rowHandle != DataControlBase.InvalidRowHandle)
                {
                    if (grid.GetDetail(rowHandle) is GridControlEx detailControl)
                        detailControl.SaveLayout(layoutName, detailControl.DefaultIncludeLayoutData);
                }
            }
        }

        public void ShowColumnChooser()
        {
            if (ActualDataControl is GridControl grid)
            {
                grid.View.ShowColumnChooser();
            }
        }

        public void ShowConditionalFormatting()
        {
            // The null-conditional call makes this a no-op for views other than TableView.
            if (ActualDataControl is GridControl grid)
            {
                (grid.View as TableView)?.ShowConditionalFormattingManager();
            }

        }
    }
}
